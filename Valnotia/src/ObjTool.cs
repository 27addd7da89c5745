/*
 * Helpers that turn stored values into typed results. One tests for a non-null value whose text is
 * not empty; the other parses a string into T and falls back to default(T) on any failure.
 */
using System;

namespace Valnotia
{
    static class ObjTool
    {
        internal static bool IsNotNullAndNotEmpty(Object oToValidate)
        {
            // Compares the ToString text, so any object whose text is empty counts as empty.
            if ((oToValidate != null) && (oToValidate.ToString() != String.Empty))
                return true;
            else
                return false;
        }

        /// <summary>
        /// The target type is chosen by testing the boxed default(T), so only value types can match
        /// these checks; for a reference type the default is null and control reaches the last
        /// branch. Any parse or cast exception is swallowed and default(T) is returned, so "abc"
        /// read as Int32 gives 0 and an empty string read as Char gives '\0'.
        /// </summary>
        internal static T ConvertStringToObj<T>(string strToConvert)
        {
            T Obj = default(T);
            try
            {
                if (Obj is Char)
                {
                    Obj = (T)(object)strToConvert[0];
                }
                else if (Obj is String)
                {
                    Obj = (T)(object)strToConvert;
                }
                else if (Obj is Decimal)
                {
                    Obj = (T)(object)Decimal.Parse(strToConvert);
                }
                else if (Obj is Int32)
                {
                    Obj = (T)(object)Int32.Parse(strToConvert);
                }
                else if (Obj is Int64)
                {
                    Obj = (T)(object)Int64.Parse(strToConvert);
                }
                else if (Obj is Single)
                {
                    Obj = (T)(object)Single.Parse(strToConvert);
                }
                else if (Obj is Double)
                {
                    Obj = (T)(object)Double.Parse(strToConvert);
                }
                else if (Obj is Boolean)
                {
                    Obj = (T)(object)Boolean.Parse(strToConvert);
                }
                else if (Obj is DateTime)
                {
                    Obj = (T)(object)DateTime.Parse(strToConvert);
                }
                else if (Obj is IntPtr)
                {
                    // The text is read as a 32-bit number, so a value outside the Int32 range
                    // fails and yields a zero IntPtr.
                    Obj = (T)(object)new IntPtr(Int32.Parse(strToConvert));
                }
                else if (Obj is UInt32)
                {
                    Obj = (T)(object)UInt32.Parse(strToConvert);
                }
                else if (Obj is UInt64)
                {
                    Obj = (T)(object)UInt64.Parse(strToConvert);
                }
                else
                {
                    // A string T gets the text back unchanged; any other reference type fails the
                    // cast and yields null.
                    Obj = (T)(object)strToConvert;
                }
            }
            catch (Exception)
            { }

            return Obj;
        }
    }
}
