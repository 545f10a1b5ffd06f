using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace CmApoDriverSetup.Tests
{
    public class UninstallTests : PackageRoot
    {
        [Fact]
        public void UninstallRemovesApoThenExtensionThenDriverAroundAudiosrv()
        {
            // Another provider's package of the same original name comes first in the store.
            string other = WriteInf("Other", "drv.inf", "Contoso", "9.0.0.1");
            // Added before the flat layout, this package is listed first in the store. Uninstall
            // must pass over it, because it has the same original name drv.inf but a different
            // provider.
            Pnputil("/add-driver \"" + other + "\" /install");
            WriteFlatLayout();
            Setup("install");
            // The original name is matched without regard to case.
            File.Move(Path.Combine(Root, "Driver", "drv.inf"), Path.Combine(Root, "Driver", "DRV.inf"));

            string output = Setup("uninstall").Replace("\r", "").Trim();

            int apo = output.IndexOf("APO uninstallation is complete.");
            int extension = output.IndexOf("Extension uninstallation is complete.");
            int driver = output.IndexOf("Driver uninstallation is complete.");
            // The Audiosrv stop message must come before anything else is printed, and the start
            // message after everything else.
            Assert.StartsWith("Stopping the Audiosrv service...", output);
            Assert.True(apo >= 0 && apo < extension && extension < driver, output);
            Assert.EndsWith("Starting the Audiosrv service...", output);
            string drivers = Pnputil("/enum-drivers");
            Assert.DoesNotContain("ZalreRel", drivers);
            Assert.Contains("Contoso", drivers);
        }

        [Fact]
        public void AnInfWithoutMatchStopsOnlyItsOwnComponent()
        {
            WriteFlatLayout();
            Setup("install");
            // No stored package has the original name new.inf, so only the APO step fails.
            File.Move(Path.Combine(Root, "Apo", "02_APO", "apo.inf"), Path.Combine(Root, "Apo", "02_APO", "new.inf"));

            string output = Setup("uninstall");

            Assert.Contains("Error: Unable to find Published name", output);
            Assert.DoesNotContain("APO uninstallation is complete.", output);
            Assert.Contains("Extension uninstallation is complete.", output);
            Assert.Contains("Driver uninstallation is complete.", output);
            string drivers = Pnputil("/enum-drivers");
            // The APO package stays, and its Provider Name line is the only ZalreRel left.
            Assert.Single(Regex.Matches(drivers, @"Original Name:\s+apo\.inf"));
            Assert.Single(Regex.Matches(drivers, "ZalreRel"));
        }
    }
}
