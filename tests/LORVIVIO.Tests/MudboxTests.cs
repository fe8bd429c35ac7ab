/*
 * Tests how AutodeskMudbox finds an installed version: it reads the Location value under the
 * version's registry key, which InstalledKey creates in the 64-bit HKEY_LOCAL_MACHINE view and
 * deletes afterwards. Other tests check Mudbox file detection by extension and the attributes
 * attached to MudboxVersion values. The assembly attribute below turns off parallel runs for the
 * whole test assembly.
 */
using System;
using System.IO;
using LORVIVIO.Interop.AutodeskMudbox;
using Xunit;

// Tests share the process environment (RS_TOOLSROOT) and registry keys: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LORVIVIO.Tests
{
    public class MudboxTests
    {
        /// <summary>
        /// The key comes from the version's attribute, the same value VersionAttributesAreRead
        /// checks.
        /// </summary>
        private static readonly String KEY = MudboxVersion.AutodeskMudbox2014.RegistryKey();


        [Fact]
        public void InstalledVersionIsFoundThroughItsLocation()
        {
            String location = Path.Combine(Path.GetTempPath(), "Mudbox 2014");
            // The Location folder is never created, yet the version counts as installed and both
            // paths are built from the value alone.
            using (new InstalledKey(KEY, "Location", location))
            {
                Assert.True(AutodeskMudbox.IsInstalled());
                Assert.True(AutodeskMudbox.IsVersionInstalled(MudboxVersion.AutodeskMudbox2014));
                Assert.Equal(location, AutodeskMudbox.GetInstallPath(MudboxVersion.AutodeskMudbox2014));
                Assert.Equal(Path.Combine(location, "mudbox.exe"),
                    AutodeskMudbox.GetExecutablePath(MudboxVersion.AutodeskMudbox2014));
            }
        }

        /// <summary>
        /// A null row creates the key with no value, and a whitespace-only row stores blanks. In
        /// both cases the version is not installed, and both path getters throw
        /// AutodeskMudboxException.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("  ")]
        public void KeyWithoutLocationIsNotInstalled(String location)
        {
            using (new InstalledKey(KEY, "Location", location))
            {
                Assert.False(AutodeskMudbox.IsInstalled());
                Assert.Throws<AutodeskMudboxException>(() => AutodeskMudbox.GetInstallPath(MudboxVersion.AutodeskMudbox2014));
                Assert.Throws<AutodeskMudboxException>(() => AutodeskMudbox.GetExecutablePath(MudboxVersion.AutodeskMudbox2014));
            }
        }

        [Fact]
        public void MissingKeyIsNotInstalled()
        {
            // No InstalledKey is created here, so the key does not exist and the lookup returns
            // false.
            Assert.False(AutodeskMudbox.IsVersionInstalled(MudboxVersion.AutodeskMudbox2014));
        }

        /// <summary>
        /// Only the last extension counts, and it is compared without regard to case.
        /// </summary>
        [Theory]
        [InlineData("head.mud", true)]
        [InlineData(@"c:\sculpts\head.mud", true)]
        [InlineData("head.MUD", true)]
        [InlineData("head.mud.bak", false)]
        [InlineData("head", false)]
        public void MudboxFilesAreKnownByExtension(String filename, bool expected)
        {
            Assert.Equal(expected, AutodeskMudbox.IsMudboxFile(filename));
        }

        [Fact]
        public void VersionAttributesAreRead()
        {
            Assert.Equal("Mudbox 2014", MudboxVersion.AutodeskMudbox2014.GetDisplayName());
            Assert.Equal(@"Software\Autodesk\Common\Mudbox\2014", MudboxVersion.AutodeskMudbox2014.RegistryKey());
            Assert.Equal("Mudbox2014", MudboxVersion.AutodeskMudbox2014.ToolPath());
        }

        [Fact]
        public void VersionWithoutAttributesThrows()
        {
            Assert.Throws<ArgumentException>(() => MudboxVersion.None.GetDisplayName());
            Assert.Throws<ArgumentException>(() => MudboxVersion.None.RegistryKey());
            Assert.Throws<ArgumentException>(() => MudboxVersion.None.ToolPath());
            // None carries no attributes and throws ArgumentException. An undefined value such as
            // 42 fails differently, with NullReferenceException.
            Assert.Throws<NullReferenceException>(() => ((MudboxVersion)42).GetDisplayName());
        }
    }
}
