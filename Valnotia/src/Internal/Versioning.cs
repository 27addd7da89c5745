/*
 * Holds a three-part version (major, minor, build) in which any part may be the wildcard STAR_ALL,
 * written "*" in strings. Strings are checked by IsValidVersionStr, split into parts by
 * ParseVersion and written back by VersionToVersionString. CompareTo orders versions by major,
 * then minor, then build. IsSupported uses that order plus a per-part wildcard match to decide
 * whether a concrete version fits this one used as a pattern.
 */
using System;
using System.IO;
using System.Linq;

namespace Valnotia.Internal
{
    /// <summary>
    /// Version Info with wildcard support
    /// </summary>
    internal class Versioning : ICloneable, IComparable, IVersionSupported
    {
        /// <summary>
        /// Wildcard marker; because it is -1, it sorts below every concrete part, which is 0 or
        /// more.
        /// </summary>
        internal const int STAR_ALL = -1;

        /// <summary>
        /// The Major Version
        /// </summary>
        private int _MajorVersion = STAR_ALL;

        /// <summary>
        /// The Minor Version
        /// </summary>
        private int _MinorVersion = STAR_ALL;

        /// <summary>
        /// The Revsion Number
        /// </summary>
        private int _BuildNumber = STAR_ALL;

        internal Versioning(string strVersion)
        {
            // A ';' passes the character check in IsValidVersionStr but is refused here, as it
            // also is in the Version setter and in ParseVersion.
            if (!IsValidVersionStr(strVersion) || strVersion.Contains(";"))
                throw new ArgumentException("Invalid Version String");

            ParseVersion(strVersion, out _MajorVersion, out _MinorVersion, out _BuildNumber);
        }

        /// <summary>
        /// The build part keeps its STAR_ALL default, so (1, 2) gives "1.2.*"; each given part must
        /// be -1 or greater.
        /// </summary>
        internal Versioning(int MajorVersion, int MinorVersion)
        {
            if (MajorVersion >= STAR_ALL &&
                MinorVersion >= STAR_ALL)
            {
                _MajorVersion = MajorVersion;
                _MinorVersion = MinorVersion;
            }
            else
                throw new ArgumentException("MajorVersion or MinorVersion is invalid");
        }
        internal Versioning(int MajorVersion, int MinorVersion, int BuildNumber)
        {
            if (MajorVersion >= STAR_ALL &&
                MinorVersion >= STAR_ALL &&
                _BuildNumber >= STAR_ALL)
            {
                _MajorVersion = MajorVersion;
                _MinorVersion = MinorVersion;
                _BuildNumber = BuildNumber;
            }
            else
                throw new ArgumentException("MajorVersion,MinorVersion, or BuildNumber is invalid");
        }

        internal string Version
        {
            get
            {
                return VersionToVersionString(_MajorVersion, _MinorVersion, _BuildNumber);
            }
            set
            {
                if (IsValidVersionStr(value) && !value.Contains(";"))
                    ParseVersion(value, out _MajorVersion, out _MinorVersion, out _BuildNumber);
                else
                    throw new ArgumentException("Invalid Version String");
            }
        }

        /// <summary>
        /// Reads the major, minor and build parts from the file's version resource; an empty path,
        /// a missing file or any exception yields null.
        /// </summary>
        internal static Versioning GetFileVersioning(string FileNameNPath)
        {
            if (!string.IsNullOrEmpty(FileNameNPath) && 
                System.IO.File.Exists(FileNameNPath))
            {
                try
                {
                    System.Diagnostics.FileVersionInfo verInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(FileNameNPath);
                    Versioning fileVersion = new Versioning(verInfo.FileMajorPart,verInfo.FileMinorPart,verInfo.FileBuildPart);
                    return fileVersion;
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Parts are filled from left to right and start as STAR_ALL, so "1.2" gives (1, 2, -1),
        /// "*.3" gives (-1, 3, -1), and parts past the third are ignored. A part that does not
        /// parse, such as the empty one in "1..2", raises an exception that is caught here, leaving
        /// that part and all later parts at STAR_ALL.
        /// </summary>
        internal static void ParseVersion(string strVersion, out int MajorVersion, out int MinorVersion, out int BuildNumber)
        {
            if (!IsValidVersionStr(strVersion) || strVersion.Contains(";"))
                throw new ArgumentException( "Invalid Version String");

            MajorVersion = STAR_ALL;
            MinorVersion = STAR_ALL;
            BuildNumber = STAR_ALL;

            string[] strVersionArr = strVersion.Split(new char[] { '.' });
            try
            {
                for (int i = 0; i < strVersionArr.Length; i++)
                {
                    if (i == 0)
                    {
                        if (!strVersionArr[0].Equals("*"))
                            MajorVersion = Int32.Parse(strVersionArr[0]);
                    }
                    else if (i == 1)
                    {
                        if (!strVersionArr[1].Equals("*"))
                            MinorVersion = Int32.Parse(strVersionArr[1]);
                    }
                    else if (i == 2)
                    {
                        if (!strVersionArr[2].Equals("*"))
                            BuildNumber = Int32.Parse(strVersionArr[2]);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes "*" for STAR_ALL and the number otherwise, joined by dots; a part below STAR_ALL
        /// is left out, and a major part below it gives an empty string. For example, (1, STAR_ALL,
        /// 7) gives "1.*.7".
        /// </summary>
        internal static string VersionToVersionString(int MajorVersion, int MinorVersion = STAR_ALL, int BuildNumber = STAR_ALL)
        {
            string strVersion = string.Empty;
            
            if (MajorVersion >= STAR_ALL)
            {
                if (MajorVersion == STAR_ALL)
                    strVersion += "*";
                else
                    strVersion += MajorVersion.ToString();

                if (MinorVersion >= STAR_ALL)
                {
                    strVersion += ".";
                    if (MinorVersion == STAR_ALL)
                        strVersion += "*";
                    else
                        strVersion += MinorVersion.ToString();
                }

                if (BuildNumber >= STAR_ALL)
                {
                    strVersion += ".";
                    if (BuildNumber == STAR_ALL)
                        strVersion += "*";
                    else
                        strVersion += BuildNumber.ToString();
                }
            }
            return strVersion;

        }


        /// <summary>
        /// True when every character of the text appears in the allowed set; empty text gives true.
        /// </summary>
        private static bool ContainsOnlyLegalChars(string TextToEvaluate, string TextToEvaluateWith)
        {
            foreach (char eachChar in TextToEvaluate.ToCharArray())
            {
                bool retVal = TextToEvaluateWith.IndexOf(eachChar) >= 0;
                if (retVal == false)
                    return false;
            }
            return true;
        }
        private const string CharSet_AllowedNumeric = "0123456789";
        private const string CharSet_AllowedVersionChars = "0123456789*;.";
        /// <summary>
        /// Accepts non-empty strings made only of digits, '*', ';' and '.', so the shape of a
        /// string, such as "1..2" or "**", is not checked here.
        /// </summary>
        public static bool IsValidVersionStr(string VersionStr)
        {
            if (string.IsNullOrEmpty(VersionStr))
            {
                return false;
            }
            else if (VersionStr.Length < 1 && VersionStr.Length > 50)
            {
                return false;
            }
            else if (!ContainsOnlyLegalChars(VersionStr, CharSet_AllowedVersionChars))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// ICloneable
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Copies all three parts into a new instance through the three-part constructor.
            return new Versioning(this._MajorVersion, this._MinorVersion, this._BuildNumber);
        }
        #endregion ICloneable Members

        #region IComparable Members

        /// <summary>
        /// Compares major, then minor, then build, stopping at the first difference; a wildcard
        /// part is lower than any concrete part, so "1.*" sorts before "1.0". An argument that is
        /// not a Versioning throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is Versioning)
            {
                Versioning ver = (Versioning)obj;
                int retVal = 0;
                retVal = _MajorVersion.CompareTo(ver._MajorVersion);
                if (retVal == 0)
                    retVal = _MinorVersion.CompareTo(ver._MinorVersion);

                if (retVal == 0)
                    retVal = _BuildNumber.CompareTo(ver._BuildNumber);
                return retVal;
            }
            else
            {
                throw new System.ArgumentException("object is not a Versioning");
            }
        }

        #endregion IComparable Members

        #region IVersionSupported
        /// <summary>
        /// Parses the string through the constructor, so an invalid string throws instead of
        /// returning false.
        /// </summary>
        public bool IsSupported(string Version)
        {
            Versioning ver = new Versioning(Version);
            return IsSupported(ver);
        }

        /// <summary>
        /// Treats this instance as a pattern: equal versions match, no match is found if this sorts
        /// higher, and if it sorts lower each part must be a wildcard or equal. For example,
        /// pattern 1.*.* against 1.2.3 ties on major, then -1 &lt; 2 gives -1, and every part
        /// passes, so the result is true. Pattern 1.2.3 against 1.2.4 also gives -1, but build 3
        /// differs from 4, so the result is false. A null version gives false.
        /// </summary>
        public bool IsSupported(Versioning Version)
        {
            if (Version != null)
            {
                int result = CompareTo(Version);
                if (result == 0)
                {
                    return true;
                }
                else if (result == 1)
                {
                    return false; //Not supported
                }
                else if (result == -1)//if this valid but has a wildcoard
                {
                    if ((_MajorVersion == STAR_ALL || _MajorVersion == Version._MajorVersion) && //If Major Version is * OR has this Major Number
                        (_MinorVersion == STAR_ALL || _MinorVersion == Version._MinorVersion) && //if MinVersion is * or has that Min Number
                        (_BuildNumber == STAR_ALL || _BuildNumber == Version._BuildNumber))//if Build Number is * or has this BuildNo
                    {
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }
        #endregion IVersionSupported
    }
}
