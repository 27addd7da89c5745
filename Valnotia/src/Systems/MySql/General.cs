/*
 * Declares an empty General class in the MySql adaptor namespace.
 */
using System.Data.Common;

namespace Valnotia.Systems.MySql
{
    class General
    {
    }
}
