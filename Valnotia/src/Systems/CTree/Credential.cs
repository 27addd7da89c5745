/*
 * Declares the internal Credential class, which has no members.
 */
using System.Data.Odbc;

namespace Valnotia.Systems.CTree
{
    internal class Credential
    {
    }
}
