/*
 * Splits a marked SQL script into runnable commands and identifier lines.
 * SQLParser.ParseSQLScriptForMySQLCommandsAndIdentifiers reads the lines once. Each line that
 * MySQLIdentifier.IsMySQLIdentifier accepts becomes a MySQLIdentifier. Each span between a
 * MySQLCommand start line and end line is cleaned by GetExecutableSqlTextFromSQLScriptBlock into
 * batches of runnable text and wrapped in a MySQLCommand. The commands come back sorted, not in
 * script order, and GetValueForFirstFoundMySQLIdentifierType then reads identifier values out of
 * the parsed array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Valnotia.Internal
{
    #region General Classes
    /// <summary>
    /// Holds one identifier line of a script: the index of the line it came from, the type named in
    /// its first bracket and the text in its second bracket.
    /// </summary>
    public class MySQLIdentifier
    {
        internal UInt32 Line_IdentifierStart { get; private set; }
        internal MySQLIdentifierType Identity { get; private set; }
        internal string Value { get; private set; }
        internal const string IDENTIFY_SQLSCRIPT_IDENTIFIER = "--$";

        /// <summary>
        /// Parsing runs inside the constructor. A line with fewer than two bracketed groups, or
        /// whose first group does not name a MySQLIdentifierType member, throws here, so no
        /// half-built identifier is ever returned.
        /// </summary>
        internal MySQLIdentifier(UInt32 Line_IdentifierStart, string Line_IdentifierString)
        {
            this.Line_IdentifierStart = Line_IdentifierStart;
            ParseLine_IndentifierStartString(Line_IdentifierString);
        }

        private void ParseLine_IndentifierStartString(string LineIdentifierString)
        {
            // Each match is a bracketed run of the characters allowed by the class; only the first
            // two matches are used and any later ones are ignored.
            Regex regEx = new Regex(@"\[([\w\a-\?\.\*\+]+)\]");
            MatchCollection col = regEx.Matches(LineIdentifierString);
            if (col.Count < 2) { throw new ArgumentException("LineIdentifierString is Invalid"); }

            // Trim strips every leading and trailing bracket, so for a line ending in [x][1.2] the
            // type text is x and the value text is 1.2.
            string strMySQLIdentifierType = col[0].ToString().Trim(new char[] { '[', ']' });
            string strValue = col[1].ToString().Trim(new char[] { '[', ']' });

            // The type text is uppercased before Enum.Parse, so x is looked up as X. The bracket
            // may be written in any case as long as its uppercased text is a member name.
            Identity = (MySQLIdentifierType)Enum.Parse(typeof(MySQLIdentifierType), strMySQLIdentifierType.ToUpper());
            Value = strValue;
        }

        /// <summary>
        /// True when the trimmed line starts with --$ and has something after it. A bare --$ is
        /// rejected because its length equals the marker's, and a null line throws on Trim.
        /// </summary>
        internal static bool IsMySQLIdentifier(string line)
        {
            string strLine = line.Trim();
            if ((strLine.StartsWith(IDENTIFY_SQLSCRIPT_IDENTIFIER)) && (strLine.Length != IDENTIFY_SQLSCRIPT_IDENTIFIER.Length))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    #endregion



    #region MySQLParser Functions

    internal static class SQLParser
    {
        /// <summary>
        /// Returns the Value of the first identifier, in array order, whose type equals Identity. A
        /// null array, an empty array or no match gives string.Empty.
        /// </summary>
        internal static string GetValueForFirstFoundMySQLIdentifierType(MySQLIdentifierType Identity, MySQLIdentifier[] identifiers)
        {
            if ((identifiers != null) && (identifiers.Length > 0))
            {
                foreach (MySQLIdentifier id in identifiers)
                    if (id.Identity == Identity) { return id.Value; }
            }

            return string.Empty;
        }

        /// <summary>
        /// Identifier lines are tested before command markers, so a line that would pass both
        /// checks is kept as an identifier. A start line seen while a block is open replaces that
        /// block, and a block still open when the script ends is dropped.
        /// </summary>
        internal static void ParseSQLScriptForMySQLCommandsAndIdentifiers(string[] sqlscript, out MySQLCommand[] commands, out MySQLIdentifier[] identifiers)
        {
            commands = null;
            identifiers = null;

            List<MySQLCommand> commandsList = new List<MySQLCommand>();
            List<MySQLIdentifier> identifierList = new List<MySQLIdentifier>();

            // A lineNumStart of -1 together with an empty lineIdentifierText means no command
            // block is open.
            int lineNumStart = -1;
            string lineIdentifierText = string.Empty;
            for (int lineNum = 0; lineNum < sqlscript.Length; ++lineNum)
            {
                string line = sqlscript[lineNum];
                if (MySQLIdentifier.IsMySQLIdentifier(line)) //Found Identifer.
                {
                    identifierList.Add(new MySQLIdentifier((uint)lineNum, line));
                    continue;
                }
                else if (MySQLCommand.IsMySQLCommandStartLine(line)) //Found Command Start.
                {
                    lineNumStart = lineNum;
                    lineIdentifierText = line;
                    continue;
                }
                else if (MySQLCommand.IsMySQLCommandEndLine(line)) //Found Command End.
                {
                    // The do/while(false) lets break leave the end-line handling early while the
                    // continue after it still runs.
                    do
                    {
                        if ((lineNumStart == -1) || (string.IsNullOrEmpty(lineIdentifierText)))
                        {
                            Debug.Assert(false); //We should not have gotten here as we have found the \end without a matching \begin.
                            break; //exit loop.
                        }

                        if ((lineNumStart == lineNum) || (lineNumStart == (lineNum - 1)))
                        {
                            Debug.Assert(false); //This is an invalid command script...We should not find the \end right after the \begin.
                            lineNumStart = -1;
                            lineIdentifierText = string.Empty;
                            break;
                        }

                        List<string> lineArr = new List<string>();
                        // The start marker line itself is part of the block handed on for
                        // cleaning, while the end marker line is never included.
                        for (int indexNum = lineNumStart; indexNum < lineNum; ++indexNum) // Start at the speific start of \begin and stop and the specific index of \end
                        {
                            lineArr.Add(sqlscript[indexNum]);
                        }

                        string[] sqlCommandTextArray = GetExecutableSqlTextFromSQLScriptBlock(lineArr.ToArray());
                        commandsList.Add(new MySQLCommand((uint)lineNumStart, lineIdentifierText, (uint)lineNum, sqlCommandTextArray));

                        lineNumStart = -1;
                        lineIdentifierText = string.Empty;
                    } while (false);

                    continue;
                }
                else
                {
                    continue; //Ignore non-command and non-identifier line.
                }
        
            }

            // Orders commands by Command and then by _Versioning, so the returned array follows
            // those values, not the line order of the script.
            Comparison<MySQLCommand> sorterFunc = (MySQLCommand x, MySQLCommand y) =>
                {
                    int cmd = x.Command.CompareTo(y.Command);
                    if (cmd == 0)
                        cmd = x._Versioning.CompareTo(y._Versioning);

                    return cmd;
                };

            commandsList.Sort(sorterFunc);
            commands = commandsList.ToArray();
            identifiers = identifierList.ToArray();
        }

        /// <summary>
        /// Drops comment lines and splits the rest into batches at lines that read exactly GO in
        /// any case, appending each kept line with a trailing space. The lines SELECT 1, GO, SELECT
        /// 2 give "SELECT 1 " and "SELECT 2 ". Two GO lines in a row add no empty batch, because
        /// empty text is never stored.
        /// </summary>
        internal static string[] GetExecutableSqlTextFromSQLScriptBlock(string[] sqlscriptBlock)
        {
            bool lookingForEndMarker = false;
            StringBuilder sbText = new StringBuilder();
            List<string> executableSQLTextList = new List<string>();
            foreach (string scriptLine in sqlscriptBlock)
            {
                if (lookingForEndMarker) //we have not found an end marker ([*/]) for this block comment...continue.
                {
                    // The line holding the closing marker is skipped too. All tests use the
                    // untrimmed text, so an indented marker is not recognised.
                    if (scriptLine.StartsWith("*/") || scriptLine.EndsWith("*/"))  lookingForEndMarker = false;
                    continue;
                }
                
                if ((scriptLine.StartsWith("/*")) && (!scriptLine.EndsWith("*/"))) //we found the start block comment marker.
                {
                    lookingForEndMarker = true;
                    continue;
                }
                else if ((scriptLine.StartsWith("/*")) && (scriptLine.EndsWith("*/"))) //we found slash line comment just continue.
                {
                    continue;
                }
                else if (scriptLine.StartsWith("--")) //We found the line comment marker just continue.
                {
                    continue;
                }
                else
                {
                    // Only a two-character line counts, so an indented GO, or one with trailing
                    // spaces, is kept as ordinary text.
                    if ((scriptLine.Length == 2) && (scriptLine.ToUpper().StartsWith("GO")))
                    {
                        if (sbText.Length > 0)
                            executableSQLTextList.Add(sbText.ToString());

                        sbText.Remove(0, sbText.Length);
                    }
                    else
                        sbText.Append(scriptLine + " ");

                    continue;
                }
            }

            //cache leftover.
            if (sbText.Length > 0)
                executableSQLTextList.Add(sbText.ToString());

            return executableSQLTextList.ToArray();
        }

    }

    #endregion
}
