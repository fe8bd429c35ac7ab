/*
 * Tests that ConfigFactory builds configs from the files a TestToolsRoot writes, with RS_TOOLSROOT
 * pointing at a fresh temp root for each test. The fixture's config.xml is the reference for the
 * expected values: two branches with main as the default, targets per branch, one DLC, two
 * studios, three usertypes and version control off. Values saved with SaveLocal are checked by
 * building a second config over the same root. A further test builds the installer config from the
 * project.
 */
using System;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Configuration;
using LORVIVIO.Base.Configuration.Installer;
using LORVIVIO.Platform;
using Xunit;

namespace LORVIVIO.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void ProjectBranchesTargetsAndUsertypesComeFromConfigXml()
        {
            using (TestToolsRoot root = new TestToolsRoot())
            {
                IWritableConfig config = ConfigFactory.CreateWritableConfig();
                // ToolsRoot is taken from RS_TOOLSROOT, and ToolsConfig is its etc subfolder,
                // where the fixture writes config.xml.
                Assert.Equal(root.Root, config.ToolsRoot);
                Assert.Equal(Path.Combine(root.Root, "etc"), config.ToolsConfig);
                Assert.Same(config.Project, config.CoreProject);
                Assert.Equal("proj", config.Project.Name);
                Assert.Equal("Project", config.Project.FriendlyName);
                // Branches keep their order from config.xml, main before dev; the installer view
                // model sorts them by name later.
                Assert.Equal(new[] { "main", "dev" }, config.Project.Branches.Keys);
                Assert.Equal("main", config.Project.DefaultBranchName);
                Assert.Same(config.Project.Branches["main"], config.Project.DefaultBranch);

                IBranch dev = config.Project.Branches["dev"];
                // The build, code, script and rageCode attributes of a branch come back exactly as
                // written.
                Assert.Equal(new[] { "b/dev", "c/dev", "s/dev", "r/dev" }, new[] { dev.Build, dev.Code, dev.Script, dev.RageCode });
                IBranch main = config.Project.Branches["main"];
                // XboxOne has no enabled attribute and counts as enabled, Win64 says
                // enabled='false', and PS4, which main does not list, has no entry at all.
                Assert.True(main.Targets[Platform.Platform.XboxOne].Enabled);
                Assert.False(main.Targets[Platform.Platform.Win64].Enabled);
                Assert.False(main.Targets.ContainsKey(Platform.Platform.PS4));
                Assert.Equal(Path.Combine(root.Root, "dlc", "extra"), config.DLCProjects["extra"].Root);

                // Usertypes keep their file order, and pseudo is false where the attribute is
                // absent.
                Assert.Equal(new[] { "Tools", "Artist", "Everyone" }, config.Usertypes.Select(u => u.FriendlyName));
                Assert.Equal(new[] { 8u, 2u, 10u }, config.Usertypes.Select(u => u.Flags));
                Assert.Equal(new[] { false, false, true }, config.Usertypes.Select(u => u.Pseudo));
                // The user element sets versionControl='false' and lists no settings, so the list
                // is empty.
                Assert.False(config.VersionControlEnabled);
                Assert.Empty(config.VersionControlSettings);
            }
        }

        /// <summary>
        /// With the fixture's studios the match is Here, the studio that lists the loopback range.
        /// With only Nowhere listed, no subnet matches and ThisStudio is null.
        /// </summary>
        [Theory]
        [InlineData(TestToolsRoot.STUDIOS, "Here")]
        [InlineData("<studio friendlyName='Nowhere'><subnet>198.51.100.0/24</subnet></studio>", null)]
        public void ThisStudioIsTheOneWhoseSubnetHoldsAnAddressOfThisMachine(String studios, String expected)
        {
            using (new TestToolsRoot(studios))
            {
                IStudio studio = ConfigFactory.CreateWritableConfig().Studios.ThisStudio;
                // The null-conditional lets the no-match row compare null with null instead of
                // throwing.
                Assert.Equal(expected, studio?.FriendlyName);
            }
        }

        [Fact]
        public void SavedUserValuesComeBackInAFreshConfig()
        {
            using (new TestToolsRoot())
            {
                IWritableConfig config = ConfigFactory.CreateWritableConfig();
                DateTime installTime = new DateTime(2026, 12, 1, 8, 30, 0, DateTimeKind.Utc);
                config.Username = "jdoe";
                config.EmailAddress = "jdoe@example.com";
                config.Usertype = 2;
                config.VersionControlEnabled = true;
                // Settings are built from server, username and workspace in that order, which is
                // how they are compared after reloading.
                config.VersionControlSettings = new IVersionControlSettings[] { new VersionControlSettings("p4:1666", "jdoe", "jdoe_ws") };
                config.InstallTime = installTime;
                ((IWritableProject)config.Project).DefaultBranchName = "dev";
                config.Project.Branches["main"].Targets[Platform.Platform.Win64].Enabled = true;
                config.Project.Branches["dev"].Targets[Platform.Platform.PS4].Enabled = false;
                // DefaultPlatforms is stored apart from the branch targets and is checked on its
                // own after the reload.
                config.Project.DefaultPlatforms[Platform.Platform.PS4] = false;
                // SaveLocal returns true when the write succeeds. The next test blocks local.xml
                // under the tools root and makes it fail, so that file is where the saved values
                // go.
                Assert.True(config.SaveLocal());

                // A fresh config reads config.xml again with the saved local values layered over
                // it.
                IWritableConfig saved = ConfigFactory.CreateWritableConfig();
                Assert.Equal("jdoe", saved.Username);
                Assert.Equal("jdoe@example.com", saved.EmailAddress);
                Assert.Equal(2u, saved.Usertype);
                Assert.True(saved.VersionControlEnabled);
                IVersionControlSettings settings = saved.VersionControlSettings.Single();
                Assert.Equal(new[] { "p4:1666", "jdoe", "jdoe_ws" }, new[] { settings.Server, settings.Username, settings.Workspace });
                // The expected time is UTC, so the reloaded value is converted to UTC before
                // comparing.
                Assert.Equal(installTime, saved.InstallTime.ToUniversalTime());
                Assert.Equal("dev", saved.Project.DefaultBranchName);
                Assert.Same(saved.Project.Branches["dev"], saved.Project.DefaultBranch);
                Assert.True(saved.Project.Branches["main"].Targets[Platform.Platform.Win64].Enabled);
                Assert.False(saved.Project.Branches["dev"].Targets[Platform.Platform.PS4].Enabled);
                // The dev Win64 target was not touched and is still enabled as in config.xml, so
                // settings that were not changed survive the save.
                Assert.True(saved.Project.Branches["dev"].Targets[Platform.Platform.Win64].Enabled);
                Assert.False(saved.Project.DefaultPlatforms[Platform.Platform.PS4]);
            }
        }

        [Fact]
        public void SaveLocalSaysWhenItCannotWrite()
        {
            using (TestToolsRoot root = new TestToolsRoot())
            {
                IWritableConfig config = ConfigFactory.CreateWritableConfig();
                // A directory now stands where local.xml would be written, with a child so that it
                // is not empty. SaveLocal reports this by returning false, not by throwing.
                Directory.CreateDirectory(Path.Combine(root.Root, "local.xml", "blocked"));
                Assert.False(config.SaveLocal());
            }
        }

        [Fact]
        public void InstallerConfigListsApplicationsAndVersions()
        {
            using (new TestToolsRoot())
            {
                IInstallerConfig installerConfig = ConfigFactory.CreateInstallerConfig(ConfigFactory.CreateWritableConfig().Project);
                Assert.Equal(new[] { "Autodesk3dsmax", "AutodeskMotionBuilder" }, installerConfig.Installs.Select(i => i.Name));
                IApplicationInstall max = installerConfig.Installs.First();
                // Versions keep their order from installer.xml. The one without an enabled
                // attribute counts as enabled and the one with enabled='false' as disabled.
                Assert.Equal(new[] { "Autodesk3dsmax2014", "Autodesk3dsmax2099" }, max.Versions.Keys);
                Assert.Equal(new[] { true, false }, max.Versions.Values);
            }
        }

        [Fact]
        public void SubstReplacesTheConfigFolders()
        {
            using (TestToolsRoot root = new TestToolsRoot())
            {
                IEnvironment environment = ConfigFactory.CreateWritableConfig().Project.Environment;
                // Known variables become the tools root, its bin and etc folders, and the project
                // root. The unknown $(other) is left as written.
                Assert.Equal(String.Join("|", root.Root, Path.Combine(root.Root, "bin"), Path.Combine(root.Root, "etc"), Path.Combine(root.Root, "proj"), "$(other)"),
                    environment.Subst("$(toolsroot)|$(ToolsBin)|$(toolsconfig)|$(projroot)|$(other)"));
            }
        }
    }
}
