/*
 * Imports the Postgres internal namespace and declares an internal class with no members.
 */
using Valnotia.Systems.Postgres.Internal;


namespace Valnotia.Systems.Postgres
{
    class General
    {
    }
}
