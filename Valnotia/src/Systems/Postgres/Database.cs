/*
 * Declares an empty Database class in the Postgres adaptor namespace.
 */
using System.Data.Common;

namespace Valnotia.Systems.Postgres
{
    class Database
    {
    }
}
