/*
 * Represents one command block of a SQL script resource: a start line made of "--#" plus bracketed
 * tokens, an end line that is just "--#", and the SQL statements between them. The constructor
 * parses the start line into a command type, a Versioning and any extra arguments.
 * ExecuteScriptBlock runs the held statements in order against a credential. The static line tests
 * let a parser find where each block opens and closes.
 */
using System;
using System.Text.RegularExpressions;

namespace Valnotia.Internal
{
    internal class MySQLCommand
    {
        internal const string IDENTIFY_SQLSCRIPT_COMMAND = "--#";
        internal uint Line_CommandStart { get; private set; }
        internal uint Line_CommandEnd { get; private set; }

        internal string[] SQLScriptBlock { get; private set; }
        internal MySQLCommandType Command { get; private set; }
        internal string Version
        {
            get
            {
                if (_Versioning != null)
                    return _Versioning.Version;
                return string.Empty;
            }
        }
        /// <summary>
        /// True only when the end line comes at least two lines after the start line, leaving room
        /// for content, and the block holds statements; for example, start 4 and end 5 gives false.
        /// </summary>
        internal bool ContainsSQLScript
        {
            get
            {
                if (Line_CommandStart >= Line_CommandEnd) //Start cannot Occur After End
                    return false;
                if ((Line_CommandStart + 1) == Line_CommandEnd) //If Start and End are Consecutive
                    return false;
                if (SQLScriptBlock != null && SQLScriptBlock.Length > 0)// If All Previous Cases were False, then if theres a SQLScript Block return true ELSE return false
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Opens a new DB for each statement and stops at the first failure, so the result is
        /// either the first error or the last statement's result; an empty or null block returns
        /// the "No Script Block to Execute" error.
        /// </summary>
        internal DBError ExecuteScriptBlock(IConnectDb credential)
        {
            DBError e = DBError.Create("No Script Block to Execute");
            if (SQLScriptBlock != null && SQLScriptBlock.Length > 0)
            {
                foreach (string script in SQLScriptBlock)
                {
                    DB db = DB.Create(credential);

                    e = db.ExecuteNonQuery(script);
                    if (e.ErrorOccured) break;

                }
            }
            return e;
        }


        internal Versioning _Versioning = null;
        internal string[] Arguments = null;
        internal MySQLCommand(uint Line_CommandStart, string Line_CommandStartString, uint Line_CommandEnd, string[] sqlScriptBlock)
        {
            this.Line_CommandStart = Line_CommandStart;
            this.Line_CommandEnd = Line_CommandEnd;
            ParseLine_CommandStartString(Line_CommandStartString);
            SQLScriptBlock = sqlScriptBlock;
        }
        /// <summary>
        /// Each regex match is one bracketed token, and fewer than two tokens throws. The first
        /// token is uppercased and parsed as a MySQLCommandType, the second becomes the Versioning,
        /// and any further tokens fill Arguments in order, so three tokens give one argument;
        /// Enum.Parse and the Versioning constructor throw on an unknown name or a bad version.
        /// </summary>
        private void ParseLine_CommandStartString(string LineCommandStartString)
        {

            Regex r = new Regex(@"\[([\w\a-\?\.\*\+]+)\]");

            MatchCollection mc = r.Matches(LineCommandStartString);
            if (mc.Count < 2)
                throw new ArgumentException("LineIdentifierString is Invalid");

            //Validate
            string sCommand = mc[0].ToString().Trim('[', ']');
            string sVersion = mc[1].ToString().Trim('[', ']');

            Command = (MySQLCommandType)System.Enum.Parse(typeof(MySQLCommandType), sCommand.ToUpper());
            _Versioning = new Versioning(sVersion);


            int iArgumentCount = mc.Count - 2;
            if (iArgumentCount > 0)
            {
                Arguments = new string[iArgumentCount];
                for (int i = 0; i < iArgumentCount; i++)
                    Arguments[i] = mc[i + 2].ToString().Trim('[', ']');
            }
        }
        internal static bool IsMySQLCommandStartLine(string line)
        {
            string sLine = line.Trim();
            // After trimming, a start line is "--#" followed by more text, while an end line is
            // "--#" and nothing else, so both tests can never hold for the same line.
            if (sLine.StartsWith(IDENTIFY_SQLSCRIPT_COMMAND) &&
                sLine.Length != IDENTIFY_SQLSCRIPT_COMMAND.Length)
                return true;
            return false;
        }
        internal static bool IsMySQLCommandEndLine(string line)
        {
            string sLine = line.Trim();
            if (sLine.StartsWith(IDENTIFY_SQLSCRIPT_COMMAND) &&
                sLine.Length == IDENTIFY_SQLSCRIPT_COMMAND.Length)
                return true;
            return false;
        }
    }
}
