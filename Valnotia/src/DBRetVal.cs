using System;
using System.Linq;

namespace Valnotia
{
    /// <summary>
    /// These are the kinds of return values that queries can fetch.
    /// </summary>
    public enum DBRetValEnum
    {
       /// <summary>
       /// Order matters here: the enum's default (0) is VALUE_FETCHED, so a freshly constructed
       /// DBRetVal reports a fetched value until RetValType is set.
       /// </summary>
       VALUE_FETCHED,//as a rule, value_fetched is used for query and procedure returns
       VALUE_NOTFETCHED,//as a rule, value_notfetched is used for output fetched return through output parameters
       /// <summary>
       /// The three NQ_ values report how many rows a non-query affected: none, exactly one, or
       /// more than one.
       /// </summary>
       NQ_NO_ROWS_AFFECTED,
       NQ_ONE_ROW_AFFECTED,
       NQ_MULTIPLE_ROWS_AFFECTED,
       /// <summary>
       /// Only this state comes with an ExceptionMessage. In every other state that message stays
       /// empty.
       /// </summary>
       FAILED
    }
    /// <summary>
    /// The DBRetVal class houses the return value from a Query, Procedure, Step or a Transaction.
    /// </summary>
    public partial class DBRetVal
    {
        #region Members
        /// <summary>
        /// The value returned in Short, Int, Long, Single; also used as a storage for Boolean values i.e. if Val is known to hold a boolean value it is queried with Convert.ToBoolean which is a complete implementation.
        /// </summary>
        public long LongRetVal;
        /// <summary>
        /// Set if the return value is a DateTime
        /// </summary>
        public DateTime DateTimeRetVal;
        /// <summary>
        /// The string return value.
        /// </summary>
        public string StringRetVal;
        /// <summary>
        /// Type of value returned; this flag should always be checked before fetching the value.
        /// </summary>
        public DBRetValEnum RetValType;
        /// <summary>
        /// If an exception occurs before any data can be fetched, the DBRetVal is returned in a Failed state and this is the exception message.
        /// </summary>
        public string ExceptionMessage = "";
        #endregion
    }
}
