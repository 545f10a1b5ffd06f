/*
 * Checks Helper.Tools against the real registry. One test sets the build number under
 * HKEY_LOCAL_MACHINE, which needs write access there. The other test uses a fresh key under
 * HKEY_CURRENT_USER and removes it afterwards.
 */
using System;
using Helper;
using Microsoft.Win32;
using Xunit;

namespace CmApoDriverSetup.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void Windows11IsBuild22000OrAbove()
        {
            const string keyName = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyName))
            {
                try
                {
                    // Deleting the value first covers the missing case, which must count as not
                    // Windows 11. 19045 lies below 22000 and 22621 lies above it.
                    key.DeleteValue("CurrentBuildNumber", false);
                    Assert.False(Tools.IsWin11OrAbove());
                    key.SetValue("CurrentBuildNumber", "19045");
                    Assert.False(Tools.IsWin11OrAbove());
                    key.SetValue("CurrentBuildNumber", "22621");
                    Assert.True(Tools.IsWin11OrAbove());
                }
                finally
                {
                    // The value is removed again even when an assertion fails.
                    key.DeleteValue("CurrentBuildNumber", false);
                }
            }
        }

        [Fact]
        public void UserValuesReadBackAndMissingOnesGiveMinusOneOrEmpty()
        {
            // A new GUID per run keeps this test's key apart from keys left by other runs.
            string subKey = @"Software\CmApoDriverSetup.Tests\" + Guid.NewGuid().ToString("N");
            try
            {
                Assert.Equal(-1, Tools.GetRegistryDataInt(subKey, "Level"));
                Assert.Equal("", Tools.GetRegistryDataString(subKey, "Name"));

                Assert.Equal(0, Tools.SetRegistryDataInt(subKey, "Level", 7));
                // Setting the same value twice checks that an existing value is overwritten, and
                // that 0 is returned both times.
                Assert.Equal(0, Tools.SetRegistryDataInt(subKey, "Level", 8));
                Assert.Equal(8, Tools.GetRegistryDataInt(subKey, "Level"));
                Assert.Equal(-1, Tools.GetRegistryDataInt(subKey, "Other"));

                Registry.CurrentUser.OpenSubKey(subKey, true).SetValue("Name", "Speakers");
                Assert.Equal("Speakers", Tools.GetRegistryDataString(subKey, "Name"));
                Assert.Equal("", Tools.GetRegistryDataString(subKey, "Other"));
            }
            finally
            {
                // Passing false means no exception is thrown if the key was never created.
                Registry.CurrentUser.DeleteSubKeyTree(subKey, false);
            }
        }
    }
}
