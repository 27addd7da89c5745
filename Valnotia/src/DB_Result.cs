/*
 * Carries the outcome of a database call: DBError holds an error number, a message and an optional
 * collection of SqlError objects, and DBRetVal adds one result slot chosen by a private mode.
 * After a command runs, one of the internal Set methods sets the mode, fills the matching slot,
 * clears the other slots and classifies Result. Callers then check IsValid and read the value with
 * the Get method for that same mode, because the other two Get methods throw. An error number of
 * -1 with an empty message means no error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Valnotia
{
    public class DBError
    {
        #region CONSTANTS

        /// <summary>
        /// Number given to every error built by Create, so such errors pass the ErrorOccured check
        /// whenever their message is non-empty.
        /// </summary>
        private const int DATABASE_LAYER_ERROR_NUMBER = 1978;

        #endregion

        #region PROPERTIES

        public int nError
        {
            get;
            set;
        }

        public string ErrorMsg
        {
            get;
            set;
        }

        /// <remarks>Should accept any type of dynamic collection not just sqlErrorCollection.</remarks>
        public System.Collections.ICollection Errors { get; set; }

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// The defaults -1 and an empty message are the no-error state that ErrorOccured tests for.
        /// </summary>
        public DBError()
        {
            this.nError = -1;
            this.ErrorMsg = string.Empty;
            this.Errors = null;
        }

        /// <summary>
        /// Stores the arguments as given; ErrorOccured is true only when nError is not -1 and
        /// ErrorMsg is non-empty, so an error number with a null message still reads as no error.
        /// </summary>
        public DBError(int nError, string ErrorMsg, System.Collections.ICollection Errors)
        {
            this.nError = nError;
            this.ErrorMsg = ErrorMsg;
            this.Errors = Errors;
        }

        #endregion

        #region STATIC METHODS

        /// <summary>
        /// Creates a DBError object given an appropriate error message and assigns it an arbitrary error numer
        /// </summary>
        internal static DBError Create(string ErrorMsg)
        {
            // Errors is null here, so GetErrorCount gives 0 and GetAllErrorNumbers gives null for
            // errors built this way.
            DBError error = new DBError(DBError.DATABASE_LAYER_ERROR_NUMBER, ErrorMsg, null);
            return error;
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Determines whether there has been a SqlError encountered.  If the result is false, there is no error.
        /// </summary>
        public bool ErrorOccured
        {
            get
            {
                // Both parts are needed, so nError 1978 with an empty message gives false, and so
                // does nError -1 with a message.
                return (this.nError != -1 && !string.IsNullOrEmpty(this.ErrorMsg));
            }
        }

        /// <summary>
        /// Returns the number of errors stored in SqlErrorCollection
        /// </summary>
        public int GetErrorCount
        {
            get
            {
                if (this.Errors != null)
                {
                    return this.Errors.Count;
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Gets all the numeric error numbers returned and stored in SqlErrorCollection in form of a collection of integers
        /// </summary>
        public List<int> GetAllErrorNumbers
        {
            get
            {
                // Returns null, not an empty list, when Errors is null.
                if (this.Errors != null)
                {
                    List<int> err = new List<int>();

                    // The foreach casts every element to SqlError, so Errors must hold only
                    // SqlError objects here or the cast throws InvalidCastException.
                    foreach (SqlError sqlError in this.Errors)
                    {
                        err.Add(sqlError.Number);
                    }

                    return err;
                }
                else
                    return null;
            }
        }

        #endregion
    }

    /// <remarks>Once Constructed RetVal variables cannot be changed</remarks>
    public partial class DBRetVal : DBError
    {
        #region CONSTANTS

        /// <summary>
        /// Records which Set method ran last, which decides the slot IsValid checks and which Get
        /// method may be called.
        /// </summary>
        private enum Mode { MODE_INIT, MODE_VALUE_DT, MODE_VALUE_STR, MODE_NQ_INT }

        #endregion

        #region PROPERTIES

        private Mode _Mode = Mode.MODE_INIT;

        public DBRetValEnum Result { get; private set; }
        
        private DataTable RetVal_datatable { get; set; }

        private string RetVal_string { get; set; }

        private int RetVal_int { get; set; }

        #endregion

        #region CONSTRUCTORS

        public DBRetVal()
            : base()
        {
            this._Mode = Mode.MODE_INIT;

            this.Result = DBRetValEnum.FAILED;
            this.RetVal_datatable = null;
            this.RetVal_string = string.Empty;
            // int.MinValue marks the integer slot as unset, and IsValid treats that as invalid in
            // non-query mode.
            this.RetVal_int = int.MinValue;

            return;
        }

        public DBRetVal(int nError, string ErrorMsg, System.Collections.ICollection Errors)
            : base(nError, ErrorMsg, Errors)
        {
            this._Mode = Mode.MODE_INIT;

            // An object made with an error starts in MODE_INIT with Result FAILED, so IsValid
            // stays false until a Set method runs.
            this.Result = DBRetValEnum.FAILED;
            this.RetVal_datatable = null;
            this.RetVal_string = string.Empty;
            this.RetVal_int = int.MinValue;

            return;
        }

        #endregion

        #region METHODS

        public bool IsValid
        {
            get
            {
                bool isValid = false;

                // Each mode checks its own slot for a value and rejects FAILED and
                // VALUE_NOTFETCHED. For example, a non-query with 0 rows gives RetVal_int 0 and
                // NQ_NO_ROWS_AFFECTED, which still counts as valid.
                switch (this._Mode)
                {
                    case Mode.MODE_INIT:
                        isValid = false;
                        break;
                    case Mode.MODE_NQ_INT:
                        isValid = ((RetVal_int != int.MinValue) && Result != DBRetValEnum.FAILED && Result != DBRetValEnum.VALUE_NOTFETCHED) ? true : false;
                        break;
                    case Mode.MODE_VALUE_DT:
                        isValid = ((RetVal_datatable != null) && Result != DBRetValEnum.FAILED && Result != DBRetValEnum.VALUE_NOTFETCHED) ? true : false;
                        break;
                    case Mode.MODE_VALUE_STR:
                        isValid = ((!string.IsNullOrEmpty(RetVal_string)) && Result != DBRetValEnum.FAILED && Result != DBRetValEnum.VALUE_NOTFETCHED) ? true : false;
                        break;
                    default:
                        isValid = false;
                        break;
                }

                // A valid value is still rejected if the base error state reports an error.
                if (isValid == true)
                    isValid = !base.ErrorOccured;

                return isValid;
            }
        }

        public DataTable GetDataTableRetVal()
        {
            // Throws unless SetDataTableRetVal was the last Set method called; the same rule holds
            // for the scalar and non-query getters below.
            if (this._Mode == Mode.MODE_VALUE_DT)
            {
                return this.RetVal_datatable;
            }
            else
            {
                throw new Exception(string.Format("Invalid State {0}. Can not call GetRetVal() for DataTable right now", this._Mode.ToString()));
            }
        }

        public string GetScalarRetVal()
        {
            if (this._Mode == Mode.MODE_VALUE_STR)
            {
                return this.RetVal_string;
            }
            else
            {
                throw new Exception(string.Format("Invalid State {0}. Can not call GetRetVal() for String right now", this._Mode.ToString()));
            }
        }

        public int GetNonQueryRetVal()
        {
            if (this._Mode == Mode.MODE_NQ_INT)
            {
                return this.RetVal_int;
            }
            else
            {
                throw new Exception(string.Format("Invalid State {0}. Can not call GetRetValNQ() right now", this._Mode.ToString()));
            }
        }

        /// <remarks>internal to this dll only</remarks>
        internal void SetDataTableRetVal(DataTable datatable)
        {
            this._Mode = Mode.MODE_VALUE_DT;

            // A null or row-less table leaves the slot unassigned and marks VALUE_NOTFETCHED, so
            // IsValid is false for empty query results.
            if (datatable == null || datatable.Rows.Count == 0)
            {
                this.Result = DBRetValEnum.VALUE_NOTFETCHED;
            }
            else
            {
                this.Result = DBRetValEnum.VALUE_FETCHED;
                this.RetVal_datatable = datatable;
            }

            this.RetVal_string = string.Empty;
            this.RetVal_int = int.MinValue;

            return;
        }

        internal void SetScalarRetVal(object o)
        {
            this._Mode = Mode.MODE_VALUE_STR;

            // A null value, or one whose ToString is empty, counts as not fetched. Any other
            // object is stored as its string form, so the integer 5 becomes "5".
            if (o == null || o.ToString() == string.Empty)
            {
                this.Result = DBRetValEnum.VALUE_NOTFETCHED;
            }
            else
            {
                this.RetVal_string = o.ToString();
                this.Result = DBRetValEnum.VALUE_FETCHED;
            }

            this.RetVal_datatable = null;
            this.RetVal_int = int.MinValue;

            return;
        }

        internal void SetNonQueryRetVal(int nRows)
        {
            this._Mode = Mode.MODE_NQ_INT;

            this.RetVal_int = nRows;

            // Classifies the count: 0 or below gives NQ_NO_ROWS_AFFECTED and 1 gives
            // NQ_ONE_ROW_AFFECTED, while 7, for example, gives NQ_MULTIPLE_ROWS_AFFECTED. The raw
            // count is kept in every case.
            if (nRows <= 0)
                this.Result = DBRetValEnum.NQ_NO_ROWS_AFFECTED;
            else if (nRows == 1)
                this.Result = DBRetValEnum.NQ_ONE_ROW_AFFECTED;
            else
                this.Result = DBRetValEnum.NQ_MULTIPLE_ROWS_AFFECTED;

            this.RetVal_datatable = null;
            this.RetVal_string = string.Empty;

            return;
        }

        #endregion
    }
}
