namespace Valnotia
{
    /// <summary>
    /// A list of DBSystem types that a DB object can accept.
    /// </summary>
    public enum DBSystem
    {
        /// <summary>
        /// Members take implicit values from their order (SQL_SERVER is 0), so reordering or
        /// inserting changes any stored or compared numeric value.
        /// </summary>
        SQL_SERVER,
        SQL_CE,
        ADVANTAGE,
        CTREE,
        MYSQL,
        POSTGRES
    }
    /// <summary>
    /// The list of InstallOrUpdateType's
    /// </summary>
    public enum InstallOrUpdateType
    {
        /// <summary>
        /// ALL_IF_EXISTS is the default (0) value. The other members narrow an install or update to
        /// a single object kind.
        /// </summary>
        ALL_IF_EXISTS,
        TABLES,
        VIEWS,
        SPROCS
    }
    /// <summary>
    /// Registry root hives
    /// </summary>
    internal enum HKEYRoot
    {
        ClassesRoot,
        CurrentUser,
        LocalMachine
    }
    /// <summary>
    /// Registry sub key locations
    /// </summary>
    internal enum KeySub
    {
        Software,
        Custom
    }
}
