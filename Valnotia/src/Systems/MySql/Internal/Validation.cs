 
/*
 * Declares an internal class with no members in the MySql internal namespace.
 */
namespace Valnotia.Systems.MySql.Internal
{
    class Validation
    {
    }
}
