/*
 * Declares the internal Validation class of this namespace, which holds no members.
 */
namespace Valnotia.Systems.Advantage.Internal
{
    internal class Validation
    {
    }
}
