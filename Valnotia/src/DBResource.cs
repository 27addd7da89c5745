/*
 * Keeps a process-wide registry of DBResource entries. Each entry pairs an assembly with the
 * resource-name prefixes of its table, view and stored-procedure SQL scripts, plus the script file
 * extension. Callers must register an entry with AddDBResource under a unique name first. The
 * internal getters then look it up by that name and list the matching embedded resource names in
 * sorted order. Read_FRLCS_Script reads one of those resources into trimmed lines. All callers
 * share the one static dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Valnotia
{
    /// <summary>
    /// Because this is a struct, every GetDBResource call returns a copy, so changing a returned
    /// value does not change the registered entry.
    /// </summary>
    public struct DBResource
    {
        public Assembly AssemblyContainingResources;

        public string FullResourceLocationContaingScripts_Tables;
        public string FullResourceLocationContaingScripts_Views;
        public string FullResourceLocationContaingScripts_Sprocs;

        public string SQLScript_FileExt;

        /// <summary>
        /// Table-only form: the view and sproc locations become empty, so their getters return
        /// null. The extension defaults to '.sqlce'.
        /// </summary>
        public DBResource(Assembly asm, string FRLCS_Tables, string FileExt = ".sqlce")
        {
            AssemblyContainingResources = asm;
            FullResourceLocationContaingScripts_Tables = FRLCS_Tables;
            FullResourceLocationContaingScripts_Views = string.Empty;
            FullResourceLocationContaingScripts_Sprocs = string.Empty;

            SQLScript_FileExt = FileExt;
        }

        /// <summary>
        /// Full form with all three locations; here the extension defaults to '.sql'.
        /// </summary>
        public DBResource(Assembly asm, string FRLCS_Tables, string FRLCS_Views, string FRLCS_Sprocs, string FileExt = ".sql")
        {
            AssemblyContainingResources = asm;
            FullResourceLocationContaingScripts_Tables = FRLCS_Tables;
            FullResourceLocationContaingScripts_Views = FRLCS_Views;
            FullResourceLocationContaingScripts_Sprocs = FRLCS_Sprocs;

            SQLScript_FileExt = FileExt;
        }

    }

    public static class DBResources
    {
        /// <summary>
        /// Uses the default string comparer, so names match exactly and case-sensitively.
        /// </summary>
        static Dictionary<string, DBResource> _DBResources = new Dictionary<string, DBResource>();

        //GENERAL DBResorce Handling STUFF
        public static bool AddDBResource(string uniqueName, DBResource dbResource)
        {
            // A null or empty name, or one already registered, is refused with false; an existing
            // entry is never replaced.
            if (!string.IsNullOrEmpty(uniqueName) && !_DBResources.ContainsKey(uniqueName))
            {
                _DBResources.Add(uniqueName, dbResource);
                return true;
            }
            return false;
        }

        public static bool DeleteDBResource(string uniqueName)
        {
            if (!string.IsNullOrEmpty(uniqueName) &&  _DBResources.ContainsKey(uniqueName) )
            {
                _DBResources.Remove(uniqueName);
                return true;
            }
            return false;
        }

        public static DBResource GetDBResource(string uniqueName)
        {
            if (!string.IsNullOrEmpty(uniqueName) && _DBResources.ContainsKey(uniqueName)) return _DBResources[uniqueName];
            // An unknown name throws instead of returning a default struct, so every getter below
            // fails the same way for an unregistered name.
            throw new Exception("DBResource not found. Call AddDBResource First");
        }


        //EMMBEDDED RESOURCES
        internal static string[] GetTableDBResourceScripts(string uniqueName)
        {
            // Returns null only when the table location is empty; an unregistered name throws from
            // GetDBResource.
            if (!string.IsNullOrEmpty( GetDBResource(uniqueName).FullResourceLocationContaingScripts_Tables ))
                return GetScriptsFromResourceLocation(GetDBResource(uniqueName).AssemblyContainingResources, GetDBResource(uniqueName).FullResourceLocationContaingScripts_Tables, GetDBResource(uniqueName).SQLScript_FileExt);
            return null;
        }

        internal static string[] GetViewsDBResourceScripts(string uniqueName)
        {
            if (!string.IsNullOrEmpty(GetDBResource(uniqueName).FullResourceLocationContaingScripts_Views))
                return GetScriptsFromResourceLocation(GetDBResource(uniqueName).AssemblyContainingResources, GetDBResource(uniqueName).FullResourceLocationContaingScripts_Views, GetDBResource(uniqueName).SQLScript_FileExt);
            return null;
        }

        internal static string[] GetSprocsDBResourceScripts(string uniqueName)
        {
            if (!string.IsNullOrEmpty(GetDBResource(uniqueName).FullResourceLocationContaingScripts_Sprocs))
                return GetScriptsFromResourceLocation(GetDBResource(uniqueName).AssemblyContainingResources, GetDBResource(uniqueName).FullResourceLocationContaingScripts_Sprocs, GetDBResource(uniqueName).SQLScript_FileExt);
            return null;
        }

        internal static string[] Read_FRLCS_Script(string uniqueName, string FRLCS_Script_Name)
        {
            // Looks up the resource by its full manifest name. A name the assembly does not
            // contain gives a null stream, which the StreamReader constructor rejects by throwing.
            using (StreamReader sr = new StreamReader(GetDBResource(uniqueName).AssemblyContainingResources.GetManifestResourceStream(FRLCS_Script_Name)))
                if (sr != null)
                {
                    string lines = sr.ReadToEnd();
                    // Drops every '\r', splits on '\n' and trims each line, so 'a\r\n  b \r\n'
                    // gives 'a', 'b' and a final empty string.
                    string[] arrlines = lines.Replace("\r", "").Split(new char[] { '\n' });
                    for (int i = 0; i < arrlines.Length; i++)
                        arrlines[i] = arrlines[i].Trim();
                    return arrlines;
                }
            return null;
        }

        private static string[] GetScriptsFromResourceLocation(Assembly asm, string ResourceLocation, string FileExt)
        {
            List<string> filesFoundInResources = new List<string>();

            string[] names = asm.GetManifestResourceNames();
            foreach (string name in names)
            {
                //only get files in the Schema directory
                if ((name.StartsWith(ResourceLocation) && name.EndsWith(FileExt)))
                    filesFoundInResources.Add(name);
            }

            // Sorting fixes the run order by name, so '01_A' comes before '02_B' whatever order
            // the assembly lists them in.
            filesFoundInResources.Sort();
            return filesFoundInResources.ToArray();
        }
    }

}
