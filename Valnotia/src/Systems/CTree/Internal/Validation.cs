/*
 * Declares an empty Validation class in the CTree internal namespace.
 */
namespace Valnotia.Systems.CTree.Internal
{
    class Validation
    {
    }
}
