using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Base.IO;
using Microsoft.Win32;

namespace LORVIVIO.Interop.Autodesk3dsmax
{

    /// <summary>
    /// Autodesk 3ds Max: installed versions (from HKEY_LOCAL_MACHINE) and the per-user settings
    /// files in the version's UserConfigPath: plug-in paths in the [Directories] section of
    /// Plugin.UserSettings.ini, and the other folders in the [Directories] section of 3dsmax.ini.
    /// </summary>
    public static class Autodesk3dsmax
    {
        #region Constants
        private const String DIRECTORIES = "Directories";
        private const String PLUGIN_CONFIG = "Plugin.UserSettings.ini";
        private const String MAX_CONFIG = "3dsmax.ini";
        #endregion // Constants

        /// <summary>
        /// Returns true iff a 64-bit version of 3ds Max is installed.
        /// </summary>
        public static bool IsInstalled()
        {
            return (Enum.GetValues(typeof(MaxVersion)).Cast<MaxVersion>().
                Where(v => MaxVersion.None != v).Any(v => IsVersionInstalled(v, true)));
        }

        /// <summary>
        /// Returns true iff a given version of 3ds Max is installed.
        /// </summary>
        public static bool IsVersionInstalled(MaxVersion version, bool is64bit)
        {
            return (!String.IsNullOrWhiteSpace(ReadInstallDir(version, is64bit)));
        }

        /// <summary>
        /// Return the install folder of a 3ds Max version.
        /// </summary>
        /// <remarks>Exception thrown if the version is not installed.</remarks>
        public static String GetInstallPath(MaxVersion version, bool is64bit)
        {
            String installDir = ReadInstallDir(version, is64bit);
            if (String.IsNullOrWhiteSpace(installDir))
                throw (new Autodesk3dsmaxException("3ds Max version not installed."));
            return (installDir);
        }

        /// <summary>
        /// Return the filename of the user's plug-in configuration, which 3ds Max writes when it
        /// first runs.
        /// </summary>
        public static String GetPluginConfigFilename(MaxVersion version, bool is64bit)
        {
            return (Path.Combine(version.UserConfigPath(is64bit), PLUGIN_CONFIG));
        }

        /// <summary>
        /// Set additional plug-in paths (name to folder); other names are kept.
        /// </summary>
        public static void SetAdditionalPluginPaths(MaxVersion version, bool is64bit, IDictionary<String, String> paths)
        {
            SetDirectories(version, is64bit, PLUGIN_CONFIG, paths, "Failed to set plugin paths.");
        }

        /// <summary>
        /// Return the additional plug-in paths (name to folder).
        /// </summary>
        public static IDictionary<String, String> GetAdditionalPluginPaths(MaxVersion version, bool is64bit)
        {
            try
            {
                return (IniFile.Load(GetPluginConfigFilename(version, is64bit)).GetValues(DIRECTORIES));
            }
            catch (Exception ex)
            {
                throw (new Autodesk3dsmaxException("Failed to get plugin paths.", ex));
            }
        }

        /// <summary>
        /// Check that each additional plug-in path is an existing folder.
        /// </summary>
        /// <remarks>Exception thrown naming the folders that do not exist.</remarks>
        public static void ValidateAdditionalPluginPaths(MaxVersion version, bool is64bit)
        {
            IEnumerable<String> missing = GetAdditionalPluginPaths(version, is64bit).
                Where(p => !Directory.Exists(p.Value)).Select(p => String.Format("{0}={1}", p.Key, p.Value)).ToList();
            if (missing.Any())
                throw (new Autodesk3dsmaxException(String.Format("Plugin paths do not exist: {0}.", String.Join(", ", missing))));
        }

        /// <summary>
        /// Set the plug-in configuration, additional script, start-up script, macro script and
        /// icon folders.
        /// </summary>
        public static void SetAdditionalConfigPaths(MaxVersion version, bool is64bit, String plugCfgPath,
            String scriptPath, String startupScriptPath, String macroScriptPath, String iconPath)
        {
            SetDirectories(version, is64bit, MAX_CONFIG, new Dictionary<String, String>()
            {
                { "PlugCFG", plugCfgPath },
                { "Additional Scripts", scriptPath },
                { "Additional Startup Scripts", startupScriptPath },
                { "Additional Macros", macroScriptPath },
                { "Additional Icons", iconPath },
            }, "Failed to set config paths.");
        }

        /// <summary>
        /// Copy the user's default plug-in configuration files (UserConfigPath\plugcfg) into a
        /// plug-in configuration folder; files already there are kept.
        /// </summary>
        public static void CopyDefaultPlugCfg(MaxVersion version, bool is64bit, String plugCfgPath)
        {
            try
            {
                String defaultPlugCfgPath = Path.Combine(version.UserConfigPath(is64bit), "plugcfg");
                if (!Directory.Exists(defaultPlugCfgPath))
                    return;

                Directory.CreateDirectory(plugCfgPath);
                foreach (String source in Directory.GetFiles(defaultPlugCfgPath))
                {
                    String destination = Path.Combine(plugCfgPath, Path.GetFileName(source));
                    if (!File.Exists(destination))
                        File.Copy(source, destination);
                }
            }
            catch (Exception ex)
            {
                throw (new Autodesk3dsmaxException("Failed to copy default plugcfg files.", ex));
            }
        }

        #region Private Methods
        /// <summary>
        /// Set values in the [Directories] section of one of the version's settings files.
        /// </summary>
        private static void SetDirectories(MaxVersion version, bool is64bit, String settingsFile,
            IDictionary<String, String> values, String error)
        {
            try
            {
                String filename = Path.Combine(version.UserConfigPath(is64bit), settingsFile);
                IniFile file = IniFile.Load(filename);
                foreach (KeyValuePair<String, String> value in values)
                    file.SetValue(value.Key, DIRECTORIES, value.Value);
                file.Save(filename, IniFileSaveOption.None);
            }
            catch (Exception ex)
            {
                throw (new Autodesk3dsmaxException(error, ex));
            }
        }

        private static String ReadInstallDir(MaxVersion version, bool is64bit)
        {
            RegistryKey openKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                is64bit ? RegistryView.Registry64 : RegistryView.Registry32);
            using (RegistryKey key = openKey.OpenSubKey(version.RegistryKey()))
            {
                return ((null == key) ? null : (String)key.GetValue("Installdir"));
            }
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Interop.Autodesk3dsmax namespace
