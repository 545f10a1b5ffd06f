using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace CmApoDriverSetup.Tests
{
    public class InstallTests : PackageRoot
    {
        [Fact]
        public void FlatLayoutInstallsDriverThenExtensionThenApo()
        {
            WriteFlatLayout();

            string output = Setup("install");

            // IndexOf gives -1 for a missing message. Requiring driver >= 0 and strictly rising
            // indexes means all three messages were found, in order: if the extension message were
            // missing, -1 < driver would fail the check.
            int driver = output.IndexOf("Driver installation is complete.");
            int extension = output.IndexOf("Extension installation is complete.");
            int apo = output.IndexOf("APO installation is complete.");
            Assert.True(driver >= 0 && driver < extension && extension < apo, output);
            // Carriage returns are dropped so the comparison holds for both \r\n and \n line
            // endings.
            Assert.EndsWith("Sleeping 3000ms...\nProgram exits", output.Replace("\r", "").Trim());
            string drivers = Pnputil("/enum-drivers");
            // Each of the three infs names its provider as %Mfg%, which the store resolves from
            // [Strings], so three ZalreRel providers means all three packages were added.
            Assert.Equal(3, Regex.Matches(drivers, @"Provider Name:\s+ZalreRel").Count);
            Assert.Contains("01/02/2024 1.0.0.3", drivers);
        }

        [Fact]
        public void WithoutDriverOrApoAtTheTopEachVersionFolderIsInstalled()
        {
            // With no Driver or Apo folder directly under the root, each version folder is treated
            // as a root of its own, so both 1.0 and 2.0 packages must be stored.
            WriteInf(Path.Combine("1.0", "Driver"), "drv.inf", "ZalreRel", "1.0.0.1");
            WriteInf(Path.Combine("2.0", "Driver"), "drv.inf", "ZalreRel", "2.0.0.1");
            WriteInf(Path.Combine("2.0", "Apo", "02_APO"), "apo.inf", "ZalreRel", "2.0.0.3");

            Setup("install");

            string drivers = Pnputil("/enum-drivers");
            Assert.Equal(3, Regex.Matches(drivers, @"Provider Name:\s+ZalreRel").Count);
            Assert.Contains("01/02/2024 1.0.0.1", drivers);
            Assert.Contains("01/02/2024 2.0.0.1", drivers);
        }

        [Fact]
        public void MissingFoldersAndFoldersWithoutInfAddNothing()
        {
            // An empty Driver folder makes the run report a folder with no inf, and report the
            // Extension and APO folders missing.
            Directory.CreateDirectory(Path.Combine(Root, "Driver"));

            string output = Setup("install");

            Assert.Contains("No inf file found. Folder: ", output);
            Assert.Contains("Extension Folder Not Found: ", output);
            Assert.Contains("APO Folder Not Found: ", output);

            Directory.Delete(Path.Combine(Root, "Driver"));
            // With the Driver folder gone as well, the run stops before its closing message, and
            // no package ever reaches the store.
            output = Setup("install");

            Assert.Contains("No Apo or Driver Folder Found!", output);
            Assert.DoesNotContain("Program exits", output);
            Assert.Equal("", Pnputil("/enum-drivers").Trim());
        }
    }
}
