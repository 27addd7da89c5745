/*
 * Starts the built app.exe as a child process under mono, pointing it at a temp share folder
 * through the ADS_SHARE_ROOT environment variable, and checks what it prints. One test places a
 * SQLite dictionary at the path the app reads below the share; the other leaves the share empty.
 */
using System;
using System.Diagnostics;
using System.IO;

using Xunit;

namespace Valnotia.Tests
{
    /// <summary>
    /// Starts the built app.exe under mono against a share folder that the test makes.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        private readonly TempFolder _Share = new TempFolder();

        public void Dispose()
        {
            _Share.Dispose();
        }

        private string RunApp()
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app.exe") + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            // The app looks for its dictionary below this folder, so each test decides what the
            // app finds.
            start.EnvironmentVariables["ADS_SHARE_ROOT"] = _Share.Path;
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                // The app exits with 0 even when it prints an error, which the second test relies
                // on; the output of both streams is compared after trimming.
                Assert.Equal(0, process.ExitCode);
                return output.Trim();
            }
        }

        [Fact]
        public void Program_FetchesFromTheDictionaryOnTheShare()
        {
            TempFolder.SqliteFile(_Share.File("dbserver.example/medidata/Sample Practice LLC/mwddf.add"),
                "CREATE TABLE MWPAT (Chart TEXT)",
                "INSERT INTO MWPAT VALUES ('A1')");

            Assert.Equal("Fetched successfully", RunApp());
        }

        [Fact]
        public void Program_WithoutTheDictionary_PrintsTheError()
        {
            Assert.StartsWith("The database file cannot be found.", RunApp());
        }
    }
}
