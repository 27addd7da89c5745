/*
 * Declares an internal class with no members in the Advantage namespace.
 */
namespace Valnotia.Systems.Advantage
{
    class AdvantageDatabase
    {
    }
}
