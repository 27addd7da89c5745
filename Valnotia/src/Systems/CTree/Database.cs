/*
 * Declares the internal Database class, which has no members.
 */
namespace Valnotia.Systems.CTree
{
    internal class Database
    {
    }
}
