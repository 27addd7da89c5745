/*
 * Declares an empty General class in the Advantage adaptor namespace.
 */
using System.Data.Common;

namespace Valnotia.Systems.Advantage
{
    class General
    {
    }
}
