/*
 * Checks shared by the Systems classes: whether a connection object may be used for a DBSystem,
 * whether text holds only allowed characters, and (in Generic) the server, instance, user and
 * password name rules, which are those of Systems/Postgres/Internal/Validation.cs.
 */
namespace Valnotia
{
    internal static class ValidationConsts
    {
        /// <summary>
        /// Returns an error for a null or invalid connection object, or one of another DBType;
        /// otherwise a DBError with no error.
        /// </summary>
        internal static DBError IsCredentialValid(IConnectDb credential, DBSystem dbType)
        {
            if (credential == null)
                return DBError.Create("Credential is null");
            else if (credential.IsValid == false)
                return DBError.Create("Credential is invalid");
            else if (credential.DBType != dbType)
                return DBError.Create(string.Format("Credential is not a {0} Credential", dbType));

            return new DBError();
        }

        internal static bool ContainsOnlyLegalChars(string TextToEvaluate, string TextToEvaluateWith)
        {
            return Systems.Postgres.Internal.Validation.ContainsOnlyLegalChars(TextToEvaluate, TextToEvaluateWith);
        }

        /// <summary>
        /// The server, instance and password checks come from the Postgres Validation class, which
        /// serves SQL Server too.
        /// </summary>
        internal class Generic : Systems.Postgres.Internal.Validation
        {
            //names of sql server logins and users - sysname, max 128 chars
            private const string CharSet_AllowedCharsUserName = @"abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789\ _!@#$%^&()-+{}[],.;`~";

            internal static bool IsValidUserName(string strUserName)
            {
                if (string.IsNullOrEmpty(strUserName)) { return false; }

                if (strUserName.Length < 1 || strUserName.Length > 128) { return false; }

                if (!ContainsOnlyLegalChars(strUserName, CharSet_AllowedCharsUserName)) { return false; }

                return true;
            }
        }
    }
}
