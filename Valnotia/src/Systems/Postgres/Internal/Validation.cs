/*
 * Checks server, instance, password and table names against a maximum length and an allowed
 * character set. A check returns true only when the string is non-empty, within its limit and made
 * up solely of allowed characters. Every check rejects null or empty input before calling
 * ContainsOnlyLegalChars, so that helper never receives null. IsValidServerNameAndInstanceName
 * splits a 'server\instance' string and runs the server check and the instance check on the two
 * halves.
 */
using System;

namespace Valnotia.Systems.Postgres.Internal
{
    internal class Validation
    {
        //these for Database, the server, instance and object name
        //this does not pertain to data values
        //

        //http://msdn.microsoft.com/en-us/library/ms189822.aspx
        //names of sql server objects: tables/stored procs - max 128 chars
        //or instance max lenght is 16 + 1 backslash
        //names of the SQL Server 2000 relational database engine objects and instances

        private const string CharSet_AllowedCharsAlphaNum = @"abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        //allow for now sqlserver amd postgres
        private const string CharSet_AllowedCharsServerName = @"abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789:\ _!@#$%^&()-+{}[],.;`~";

        /// <summary>
        /// Holds exactly the same characters as the server-name set, so an instance name differs
        /// from a server name only in its 18-character limit.
        /// </summary>
        private const string CharSet_AllowedCharsInstanceName = @"abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789:\ _!@#$%^&()-+{}[],.;`~";

        /// <summary>
        /// Unlike the server and instance sets, this set has no space, colon or backslash.
        /// </summary>
        private const string CharSet_AllowedCharsPassword = @"abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_!@#$%^&()-+{}[],.;`~";


        /// <summary>
        /// Allows only letters, digits, space, hyphen and underscore; a dot, for example, makes a
        /// table name invalid.
        /// </summary>
        private const string CharSet_AllowedCharsTableName = @"abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789 -_";



        /// <summary>
        /// Looks up each character with IndexOf(char), an ordinal search of the allowed set, and
        /// returns false at the first character not found. An empty string yields true. For example
        /// 'srv-01' passes the server set, while 'a*b' fails on '*'.
        /// </summary>
        internal static bool ContainsOnlyLegalChars(string TextToEvaluate, string TextToEvaluateWith)
        {
            char[] arrChars = TextToEvaluate.ToCharArray();
            for (int i = 0; i < arrChars.Length; i++)
            {
                char theChar = arrChars[i];
                bool bFound = TextToEvaluateWith.IndexOf(theChar) >= 0;
                if (!bFound) return false;
            }
            return true;
        }



        //One or more names of the computer that is running an instance of SQL Server 200
        //Length = 1 <= length <= 248   an == 0 || > 248 is invalid // n1 instance @sqlcluster\myinstance

        internal static bool IsValidServerName(string strServerName)
        {
            //null or empty means using the local default instance
            if (string.IsNullOrEmpty(strServerName)) { return false; }

            //or a known length
            if (strServerName.Length < 1 || strServerName.Length > 248) { return false; }

            //specific chars
            if (!ContainsOnlyLegalChars(strServerName, CharSet_AllowedCharsServerName))
            {
                //or a known length with
                return false;
            }

            // Reached only for 1 to 248 characters that are all in the server set, such as
            // 'HOST_01'.
            return true;
        }


        //One or more names of the instances of SQL Server 200 installed on that server

        internal static bool IsValidInstanceName(string strInstanceName)
        {
            //null or empty means using the local default instance
            if (string.IsNullOrEmpty(strInstanceName)) { return false; }

            //or a known length
            if (strInstanceName.Length < 1 || strInstanceName.Length > 18) { return false; }

            //specific chars
            if (!ContainsOnlyLegalChars(strInstanceName, CharSet_AllowedCharsInstanceName))
            {
                //or a known length with
                return false;
            }

            // Reached only for 1 to 18 allowed characters: 'SQLEXPRESS' (10 characters) passes,
            // while any 19-character name is rejected.
            return true;
        }


        internal static bool IsValidPassword(string strPassword)
        {
            //null or empty means using trusted connection
            if (string.IsNullOrEmpty(strPassword)) { return false; }

            // Passwords must be 1 to 40 characters long.
            if (strPassword.Length < 1 || strPassword.Length > 40) { return false; }

            //specific chars
            if (!ContainsOnlyLegalChars(strPassword, CharSet_AllowedCharsPassword))
            {
                //or a known length with
                return false;
            }

            return true;
        }



        /// <summary>
        /// Accepts 1 to 52 characters from the table set, so 'Order Items' passes and 'dbo.Orders'
        /// fails on the dot.
        /// </summary>
        internal static bool IsValidTableName(string strTableName)
        {
            //null or empty means using the local default instance
            if (string.IsNullOrEmpty(strTableName)) return false;

            //or a known length
            //based off http://msdn.microsoft.com/en-us/library/ms189822.aspx
            if (strTableName.Length < 1 || strTableName.Length > 52) return false;
            
            //specific chars
            if (!ContainsOnlyLegalChars(strTableName, CharSet_AllowedCharsTableName)) return false;

            return true;
        }



        /// <summary>
        /// Splits at the last backslash: 'HOST\SQLEXPRESS' yields 'HOST' and 'SQLEXPRESS'. 'A\B\C'
        /// yields server 'A\B', which passes because backslash is in the server set, and instance
        /// 'C'. Input with no backslash, or ending in one so the instance part is empty, returns
        /// false.
        /// </summary>
        internal static bool IsValidServerNameAndInstanceName(string strServerNameNInstance)
        {
            if (!string.IsNullOrEmpty(strServerNameNInstance))
            {
                if (strServerNameNInstance.IndexOf('\\') >= 0)
                {
                    int iPos = strServerNameNInstance.LastIndexOf('\\');

                    string[] arr = new string[] { strServerNameNInstance.Substring(0, iPos), strServerNameNInstance.Substring(iPos + 1) };

                    if (arr.Length == 2)
                        return IsValidServerName(arr[0]) && IsValidInstanceName(arr[1]);
                }
            }
            return false;
        }


    }
}
