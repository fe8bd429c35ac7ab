/*
 * Tests that the 3ds Max and MotionBuilder interop classes write plugin and config paths into INI
 * settings files in the user config folder, and that their getters read the same values back. Each
 * test wraps that folder in a ScratchFolder, so it starts empty and any existing user folder is
 * restored afterwards. The 3ds Max tests seed or prepare files first, then call setters, getters
 * and the validator in turn. The MotionBuilder test starts with no settings file, checks the empty
 * defaults, then writes and reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LORVIVIO.Base.IO;
using LORVIVIO.Interop.Autodesk3dsmax;
using LORVIVIO.Interop.AutodeskMotionBuilder;
using Xunit;

namespace LORVIVIO.Tests
{
    public class AutodeskInteropTests
    {
        /// <summary>
        /// Every call in this class passes true as its second argument, like UserConfigPath(true);
        /// the 3dsmax.ini read at the end of the first test sits in folder.Path, so the writes land
        /// in the emptied folder.
        /// </summary>
        private const MaxVersion MAX = MaxVersion.Autodesk3dsmax2014;
        private const MotionBuilderVersion MOBU = MotionBuilderVersion.AutodeskMotionBuilder2014;

        [Fact]
        public void MaxPathsRoundTripThroughItsSettingsFiles()
        {
            using (ScratchFolder folder = new ScratchFolder(MAX.UserConfigPath(true)))
            {
                String plugins = Path.Combine(folder.Path, "plugins");
                Directory.CreateDirectory(plugins);
                // The plugin config is seeded with an existing Studio entry so that the next
                // assertion can show SetAdditionalPluginPaths adds RsPluginPath beside it instead
                // of replacing the whole section.
                File.WriteAllLines(Autodesk3dsmax.GetPluginConfigFilename(MAX, true), new[] { "[Directories]", "Studio=" + folder.Path });
                Autodesk3dsmax.SetAdditionalPluginPaths(MAX, true, new Dictionary<String, String>() { { "RsPluginPath", plugins } });
                Assert.Equal(new Dictionary<String, String>() { { "Studio", folder.Path }, { "RsPluginPath", plugins } },
                    Autodesk3dsmax.GetAdditionalPluginPaths(MAX, true));
                // Both paths exist on disk here, so validation has to pass without throwing.
                Autodesk3dsmax.ValidateAdditionalPluginPaths(MAX, true);

                // This replaces RsPluginPath with an x64 subfolder that is never created, so
                // validation now throws, and the exception message names the failing key.
                Autodesk3dsmax.SetAdditionalPluginPaths(MAX, true, new Dictionary<String, String>() { { "RsPluginPath", Path.Combine(plugins, "x64") } });
                Autodesk3dsmaxException ex = Assert.Throws<Autodesk3dsmaxException>(() => Autodesk3dsmax.ValidateAdditionalPluginPaths(MAX, true));
                Assert.Contains("RsPluginPath", ex.Message);

                // The five arguments map in order to PlugCFG, Additional Scripts, Additional
                // Startup Scripts, Additional Macros and Additional Icons in the Directories
                // section of 3dsmax.ini, which is read back directly below.
                Autodesk3dsmax.SetAdditionalConfigPaths(MAX, true, "cfg", "scripts", "startup", "macros", "icons");
                IDictionary<String, String> directories = IniFile.Load(Path.Combine(folder.Path, "3dsmax.ini")).GetValues("Directories");
                Assert.Equal(new[] { "cfg", "scripts", "startup", "macros", "icons" }, new[] { directories["PlugCFG"],
                    directories["Additional Scripts"], directories["Additional Startup Scripts"], directories["Additional Macros"], directories["Additional Icons"] });
            }
        }

        [Fact]
        public void MaxDefaultPlugCfgIsCopiedWithoutOverwriting()
        {
            using (ScratchFolder folder = new ScratchFolder(MAX.UserConfigPath(true)))
            {
                String defaults = Path.Combine(folder.Path, "plugcfg");
                String target = Path.Combine(folder.Path, "tools", "plugcfg");
                Directory.CreateDirectory(defaults);
                Directory.CreateDirectory(target);
                File.WriteAllText(Path.Combine(defaults, "a.ini"), "default a");
                File.WriteAllText(Path.Combine(defaults, "b.ini"), "default b");
                // The target already holds its own b.ini, while a.ini exists only among the
                // defaults.
                File.WriteAllText(Path.Combine(target, "b.ini"), "tools b");

                // After the copy, a.ini arrives with the default text but b.ini keeps "tools b",
                // so files already in the target are not overwritten.
                Autodesk3dsmax.CopyDefaultPlugCfg(MAX, true, target);
                Assert.Equal("default a", File.ReadAllText(Path.Combine(target, "a.ini")));
                Assert.Equal("tools b", File.ReadAllText(Path.Combine(target, "b.ini")));
            }
        }

        [Fact]
        public void MotionBuilderPathsRoundTripThroughItsApplicationSettings()
        {
            using (new ScratchFolder(MOBU.UserConfigPath(true)))
            {
                // No settings file exists yet, so the getters return an empty list and an empty
                // string instead of throwing.
                Assert.Empty(AutodeskMotionBuilder.GetAdditionalPluginPaths(MOBU, true));
                Assert.Equal(String.Empty, AutodeskMotionBuilder.GetPythonStartupPath(MOBU, true));

                AutodeskMotionBuilder.SetAdditionalPluginPaths(MOBU, true, new[] { "p0", "p1", "p2" });
                // A second, shorter list replaces the first one entirely; no p2 is left over from
                // the three-item call.
                AutodeskMotionBuilder.SetAdditionalPluginPaths(MOBU, true, new[] { "q0", "q1" });
                Assert.Equal(new[] { "q0", "q1" }, AutodeskMotionBuilder.GetAdditionalPluginPaths(MOBU, true));

                AutodeskMotionBuilder.SetPythonStartupPath(MOBU, true, "python");
                // The Solvitra path is stored in the plugin config file as key PluginPath in
                // section Solvitra, and the last assertion reads it there with IniFile.
                AutodeskMotionBuilder.SetAdditionalSolvitraPluginPath(MOBU, true, "assemblies");
                Assert.Equal("python", AutodeskMotionBuilder.GetPythonStartupPath(MOBU, true));
                // Setting an empty string clears the startup path, so the getter returns empty
                // again.
                AutodeskMotionBuilder.SetPythonStartupPath(MOBU, true, String.Empty);
                Assert.Equal(String.Empty, AutodeskMotionBuilder.GetPythonStartupPath(MOBU, true));
                Assert.Equal("assemblies", IniFile.Load(AutodeskMotionBuilder.GetPluginConfigFilename(MOBU, true)).GetValue("PluginPath", "Solvitra"));
            }
        }
    }
}
