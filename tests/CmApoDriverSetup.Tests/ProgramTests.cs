using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CmApoDriverSetup.Tests
{
    public class ProgramTests
    {
        internal static readonly string OutputFolder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Runs a program of the test's output folder, or the copy of one, and returns what it
        /// printed.
        /// </summary>
        internal static string Run(string exePath, string arguments)
        {
            var info = new ProcessStartInfo(exePath, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void NoArgumentPrintsUsageAndAnyOtherWordIsUnknown()
        {
            string exe = Path.Combine(OutputFolder, "CmApoDriverSetup.exe");

            Assert.Equal("Usage: CmApoDriverSetup.exe install\nUsage: CmApoDriverSetup.exe uninstall\n", Run(exe, "").Replace("\r", ""));
            Assert.Equal("Error: Unknown arguments.", Run(exe, "Install").Trim());
        }
    }
}
