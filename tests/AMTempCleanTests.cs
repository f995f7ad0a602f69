/*
 * Runs AMTempClean.exe under mono with its temp folder pointed at a fresh scratch folder, then
 * checks which seeded subfolders it deleted and what it printed.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class AMTempCleanTests
    {
        [Fact]
        public void RemovesOnlySubfoldersHoldingGameFiles()
        {
            string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(temp);
            // Two subfolders hold a game file directly, one with the header name in other case;
            // 'other' holds none, and 'nested' holds one only a level deeper.
            foreach (var file in new[] { "info/info.bin", "header/Header.BIN", "other/readme.txt", "nested/deep/gameinfo.bin" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(temp, file)));
                File.WriteAllText(Path.Combine(temp, file), "x");
            }
            // A game file lying loose in the temp folder itself is expected to stay.
            File.WriteAllText(Path.Combine(temp, "gameinfo.bin"), "x");

            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "AMTempClean.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // Mono takes its temp path from TMPDIR, so the child cleans the scratch folder and not
            // the real temp directory.
            start.EnvironmentVariables["TMPDIR"] = temp;
            string output;
            using (var process = Process.Start(start))
            {
                // Reading all output before waiting keeps the child from blocking on a full pipe.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }

            Assert.Contains("Removing 'info': Removed.", output);
            Assert.Contains("Removing 'header': Removed.", output);
            Assert.False(Directory.Exists(Path.Combine(temp, "info")));
            Assert.False(Directory.Exists(Path.Combine(temp, "header")));
            Assert.True(Directory.Exists(Path.Combine(temp, "other")));
            Assert.True(Directory.Exists(Path.Combine(temp, "nested")));
            Assert.True(File.Exists(Path.Combine(temp, "gameinfo.bin")));
            Directory.Delete(temp, true);
        }
    }
}
