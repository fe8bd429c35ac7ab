/*
 * Tests ToolsInstaller against a temporary tools root: detecting installed DCC tool sets,
 * generating the environment, writing the switch batch file and marking the menu rebuild in the
 * 3ds Max ini. Each test opens a TestToolsRoot in a using block, so its setup is disposed when the
 * test ends. The DCC tests also nest InstalledKey and ScratchFolder blocks, which C# disposes in
 * reverse order. Every installer is built from a fresh writable config. Detection calls get an
 * installer config derived from that config's project.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LORVIVIO.Base.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Installer;
using LORVIVIO.Interop.Autodesk3dsmax;
using LORVIVIO.Interop.AutodeskMotionBuilder;
using Xunit;

namespace LORVIVIO.Tests
{
    public class ToolsInstallerTests
    {
        /// <summary>
        /// Shared logger passed to the installer calls that take a log.
        /// </summary>
        private static readonly IUniversalLog LOG = LogFactory.CreateUniversalLog("Tests");

        /// <summary>
        /// Only the folder segment after dcc differs between cases: a plugin path under dcc\current
        /// is expected to detect Current, and one under dcc\other is expected to give None.
        /// </summary>
        [Theory]
        [InlineData("current", DCCToolSet.Current)]
        [InlineData("other", DCCToolSet.None)]
        public void Installed3dsmaxToolSetIsFoundInThePluginSettings(String toolPath, DCCToolSet expected)
        {
            MaxVersion version = MaxVersion.Autodesk3dsmax2014;
            // The install key points at the temporary root, and a user config path for the 2014
            // version is provided before any plugin paths are written.
            using (TestToolsRoot root = new TestToolsRoot())
            using (new InstalledKey(version.RegistryKey(), "Installdir", root.Root))
            using (new ScratchFolder(version.UserConfigPath(true)))
            {
                IWritableConfig config = ConfigFactory.CreateWritableConfig();
                ToolsInstaller installer = new ToolsInstaller(config);
                // Plugin paths are written to the user settings (the true flag matches the one
                // given to UserConfigPath) before the installer reads them back.
                Autodesk3dsmax.SetAdditionalPluginPaths(version, true, new Dictionary<String, String>()
                {
                    { "RsPluginPath", Path.Combine(root.Root, "dcc", toolPath, "3dsmax2014", "plugins", "x64") },
                });
                Assert.Equal(expected, installer.GetInstalledAutodesk3dsmaxToolSet(LOG, ConfigFactory.CreateInstallerConfig(config.Project)));
            }
        }

        [Theory]
        [InlineData("current", DCCToolSet.Current)]
        [InlineData("other", DCCToolSet.None)]
        public void InstalledMotionBuilderToolSetIsFoundInTheApplicationSettings(String toolPath, DCCToolSet expected)
        {
            MotionBuilderVersion version = MotionBuilderVersion.AutodeskMotionBuilder2014;
            using (TestToolsRoot root = new TestToolsRoot())
            using (new InstalledKey(version.RegistryKey(), "InstallPath", root.Root))
            using (new ScratchFolder(version.UserConfigPath(true)))
            {
                IWritableConfig config = ConfigFactory.CreateWritableConfig();
                ToolsInstaller installer = new ToolsInstaller(config);
                // Example: with toolPath "current", toolRoot is
                // root\dcc\current\motionbuilder2014, and the plugin path appends plugins\x64.
                String toolRoot = Path.Combine(root.Root, "dcc", toolPath, "motionbuilder2014");
                AutodeskMotionBuilder.SetAdditionalPluginPaths(version, true, new String[] { Path.Combine(toolRoot, "plugins", "x64") });
                Assert.Equal(expected, installer.GetInstalledAutodeskMotionBuilderToolSet(LOG, ConfigFactory.CreateInstallerConfig(config.Project)));

                // Scripts count as missing until a Python startup path under the same tool root is
                // set, after which the same query returns true.
                Assert.False(installer.GetInstalledAutodeskMotionBuilderScripts(LOG, ConfigFactory.CreateInstallerConfig(config.Project)));
                AutodeskMotionBuilder.SetPythonStartupPath(version, true, Path.Combine(toolRoot, "script"));
                Assert.True(installer.GetInstalledAutodeskMotionBuilderScripts(LOG, ConfigFactory.CreateInstallerConfig(config.Project)));
            }
        }

        [Fact]
        public void ToolSetIsNoneWhenTheApplicationIsNotInstalled()
        {
            // No install key is created here, so both 3ds Max and Mudbox detection are expected to
            // report None.
            using (new TestToolsRoot())
            {
                IWritableConfig config = ConfigFactory.CreateWritableConfig();
                ToolsInstaller installer = new ToolsInstaller(config);
                Assert.Equal(DCCToolSet.None, installer.GetInstalledAutodesk3dsmaxToolSet(LOG, ConfigFactory.CreateInstallerConfig(config.Project)));
                Assert.Equal(DCCToolSet.None, installer.GetInstalledAutodeskMudboxToolSet(LOG, ConfigFactory.CreateInstallerConfig(config.Project)));
            }
        }

        [Fact]
        public void EnvironmentComesFromTheProjectAndTheChosenBranch()
        {
            using (TestToolsRoot root = new TestToolsRoot())
            {
                ToolsInstaller installer = new ToolsInstaller(ConfigFactory.CreateWritableConfig());
                // Each branch value is expected to be a one-letter prefix plus the branch name, so
                // "dev" gives b/dev for the build branch and r/dev for RAGE_DIR.
                IDictionary<String, String> env = installer.GenerateEnvironment("dev");
                Assert.Equal("proj", env["RS_PROJECT"]);
                Assert.Equal(Path.Combine(root.Root, "proj"), env["RS_PROJROOT"]);
                Assert.Equal(root.Root, env["RS_TOOLSROOT"]);
                Assert.Equal(new[] { "b/dev", "c/dev", "s/dev", "r/dev" },
                    new[] { env["RS_BUILDBRANCH"], env["RS_CODEBRANCH"], env["RS_SCRIPTBRANCH"], env["RAGE_DIR"] });
                Assert.Equal(Path.Combine(root.Root, "lib"), env["RUBYLIB"]);
                // RAGE_3RDPARTY sits under the drive root of the tools root, not inside the tools
                // root itself.
                Assert.Equal(Path.Combine(Path.GetPathRoot(root.Root), "3rdparty", "dev"), env["RAGE_3RDPARTY"]);
                // Nine keys are checked above, so exactly one more entry exists without being
                // asserted by name.
                Assert.Equal(10, env.Count);

                // An unknown branch throws, and the message must name the branch.
                ArgumentException ex = Assert.Throws<ArgumentException>(() => installer.GenerateEnvironment("missing"));
                Assert.Contains("missing", ex.Message);
            }
        }

        [Fact]
        public void SwitchBatchFileSetsTheBranchEnvironment()
        {
            using (TestToolsRoot root = new TestToolsRoot())
            {
                ToolsInstaller installer = new ToolsInstaller(ConfigFactory.CreateWritableConfig());
                // The whole-line assertions below require the file to hold exact SET lines, with
                // no spaces around the equals sign.
                Assert.True(installer.CreateLocalSwitchBatchFile("main"));
                String[] lines = File.ReadAllLines(Path.Combine(root.Root, "script\\local\\switchenv.bat"));
                Assert.Equal("@echo off", lines[0]);
                Assert.Contains("SET RS_PROJECT=proj", lines);
                Assert.Contains("SET RS_TOOLSROOT=" + root.Root, lines);
                Assert.Contains("SET RS_BUILDBRANCH=b/main", lines);
                Assert.Contains("SET RAGE_DIR=r/main", lines);
                // A first argument of "nopath" makes the batch file jump to the Continue label.
                Assert.Contains("IF '%1'=='nopath' GOTO Continue", lines);

                // Unlike GenerateEnvironment, an unknown branch here returns false instead of
                // throwing.
                Assert.False(installer.CreateLocalSwitchBatchFile("missing"));
            }
        }

        [Fact]
        public void MaxMenuRebuildIsMarkedOnlyInAnExistingIniFile()
        {
            // LocalAppData is redirected to the temporary root so the ini path resolves there; the
            // finally block restores the saved value even if an assertion fails.
            String localAppData = Environment.GetEnvironmentVariable("LocalAppData");
            using (TestToolsRoot root = new TestToolsRoot())
            {
                Environment.SetEnvironmentVariable("LocalAppData", root.Root);
                try
                {
                    ToolsInstaller installer = new ToolsInstaller(ConfigFactory.CreateWritableConfig());
                    String ini = Path.Combine(root.Root, "Autodesk", "3dsMax", "Rs3dsMax.ini");
                    // With no ini present, the call must not create one.
                    installer.ForceMaxMenuRebuild(LOG);
                    Assert.False(File.Exists(ini));

                    Directory.CreateDirectory(Path.GetDirectoryName(ini));
                    // Only the RebuildMenus value may change; the section header and the other key
                    // must keep their text and order.
                    File.WriteAllLines(ini, new[] { "[RsSettings]", "RebuildMenus=false", "Other=1" });
                    installer.ForceMaxMenuRebuild(LOG);
                    Assert.Equal(new[] { "[RsSettings]", "RebuildMenus=true", "Other=1" }, File.ReadAllLines(ini));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("LocalAppData", localAppData);
                }
            }
        }
    }
}
