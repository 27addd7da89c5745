using System;

/// <summary>
/// This is the namespace that holds the interface(s) for all database engines.
/// </summary>
namespace Valnotia.Internal
{
    public enum MySQLCommandType
    {
        /// <summary>
        /// Each operation has a PRE, main and POST member, in that order. Keep the triples
        /// together, because the numeric values follow declaration order.
        /// </summary>
        PRE_CREATE,
        CREATE,
        POST_CREATE,
        PRE_ALTER,
        ALTER,
        POST_ALTER,
        PRE_DROP,
        DROP,
        POST_DROP,
        PRE_RENAME,
        RENAME,
        POST_RENAME
    }
    public enum MySQLIdentifierType
    {
        SCRIPTID,
        SCRIPTVERSION
    }
    interface IVersionSupported
    {
        /// <summary>
        /// There are two overloads, so a version can be checked either as raw text or as a parsed
        /// Versioning.
        /// </summary>
        Boolean IsSupported(String Version);
        Boolean IsSupported(Versioning Version);
    }
}
