/*
 * Gives each test its own uniquely named directory under the temp path, made on construction and
 * deleted recursively on Dispose. SqliteFile runs its statements in order on one open connection.
 */
using System;
using System.IO;

using Mono.Data.Sqlite;

namespace Valnotia.Tests
{
    /// <summary>
    /// A folder of its own for each test, removed afterwards.
    /// </summary>
    public class TempFolder : IDisposable
    {
        /// <summary>
        /// The GUID in N format, 32 hex digits, keeps folders of parallel tests apart.
        /// </summary>
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "valnotia-" + Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            Directory.CreateDirectory(Path);
        }

        public string File(string name)
        {
            return System.IO.Path.Combine(Path, name);
        }

        /// <summary>
        /// Makes a SQLite file and runs the statements in it.
        /// </summary>
        public static void SqliteFile(string file, params string[] statements)
        {
            // Makes missing parent folders first, since opening the connection creates only the
            // file.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                foreach (string statement in statements)
                    using (SqliteCommand command = new SqliteCommand(statement, connection))
                        command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // An IOException leaves the folder behind rather than failing the test.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
