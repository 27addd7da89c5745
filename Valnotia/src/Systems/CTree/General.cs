/*
 * Declares an empty General class in the CTree adaptor namespace.
 */
namespace Valnotia.Systems.CTree
{
    class General
    {
    }
}
