using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Mono has been seen to crash when test classes start programs and load classes on several
// threads at once, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CmApoDriverSetup.Tests
{
    public class ProgramTests
    {
        internal static readonly string OutputFolder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Runs a program with the pnputil.exe stand-in of the test's output folder on PATH, its
        /// driver store in the given folder, and returns what the program printed.
        /// </summary>
        internal static string Run(string exePath, string arguments, string store = "")
        {
            var info = new ProcessStartInfo(exePath, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            info.EnvironmentVariables["PATH"] = OutputFolder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            info.EnvironmentVariables["PNPUTIL_STORE"] = store;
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
