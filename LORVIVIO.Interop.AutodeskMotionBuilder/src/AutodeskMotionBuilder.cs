using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Base.IO;
using Microsoft.Win32;

namespace LORVIVIO.Interop.AutodeskMotionBuilder
{

    /// <summary>
    /// Autodesk MotionBuilder: installed versions (from HKEY_LOCAL_MACHINE) and the user's
    /// application settings file (<machine name>.Application.txt in the version's
    /// UserConfigPath): additional plug-in paths, the Python start-up folder and the studio's
    /// additional plug-in path.
    /// </summary>
    public static class AutodeskMotionBuilder
    {
        #region Constants
        private const String PLUGIN_SECTION = "AdditionnalPluginPath";
        private const String PYTHON_SECTION = "Python";
        private const String SOLVITRA_SECTION = "Solvitra";
        #endregion // Constants

        /// <summary>
        /// Returns true iff a 64-bit version of MotionBuilder is installed.
        /// </summary>
        public static bool IsInstalled()
        {
            return (Enum.GetValues(typeof(MotionBuilderVersion)).Cast<MotionBuilderVersion>().
                Where(v => MotionBuilderVersion.None != v).Any(v => IsVersionInstalled(v, true)));
        }

        /// <summary>
        /// Returns true iff a given version of MotionBuilder is installed.
        /// </summary>
        public static bool IsVersionInstalled(MotionBuilderVersion version, bool is64bit)
        {
            RegistryKey openKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                is64bit ? RegistryView.Registry64 : RegistryView.Registry32);
            using (RegistryKey key = openKey.OpenSubKey(version.RegistryKey()))
            {
                return (null != key && !String.IsNullOrWhiteSpace((String)key.GetValue("InstallPath")));
            }
        }

        /// <summary>
        /// Return the filename of the user's application settings, which MotionBuilder writes
        /// when it first runs.
        /// </summary>
        public static String GetPluginConfigFilename(MotionBuilderVersion version, bool is64bit)
        {
            return (Path.Combine(version.UserConfigPath(is64bit),
                String.Format("{0}.Application.txt", Environment.MachineName)));
        }

        /// <summary>
        /// Set the additional plug-in paths.
        /// </summary>
        public static void SetAdditionalPluginPaths(MotionBuilderVersion version, bool is64bit, IEnumerable<String> paths)
        {
            List<String> pathList = paths.ToList();
            SetValues(version, is64bit, "Failed to set plugin paths.", (file) =>
            {
                file.SetValue("Count", PLUGIN_SECTION, pathList.Count.ToString());
                for (int i = 0; i < pathList.Count; ++i)
                    file.SetValue(String.Format("PlugInPath{0}", i), PLUGIN_SECTION, pathList[i]);
            });
        }

        /// <summary>
        /// Return the additional plug-in paths.
        /// </summary>
        public static IEnumerable<String> GetAdditionalPluginPaths(MotionBuilderVersion version, bool is64bit)
        {
            try
            {
                IDictionary<String, String> values = IniFile.Load(GetPluginConfigFilename(version, is64bit)).GetValues(PLUGIN_SECTION);
                String count;
                int pathCount = values.TryGetValue("Count", out count) ? int.Parse(count) : 0;
                IList<String> result = new List<String>();
                for (int i = 0; i < pathCount; ++i)
                {
                    String path;
                    if (values.TryGetValue(String.Format("PlugInPath{0}", i), out path) && !String.IsNullOrEmpty(path))
                        result.Add(path);
                }
                return (result);
            }
            catch (Exception ex)
            {
                throw (new AutodeskMotionBuilderException("Failed to get plugin paths.", ex));
            }
        }

        /// <summary>
        /// Set the folder of the Python scripts run at start-up (empty for none).
        /// </summary>
        public static void SetPythonStartupPath(MotionBuilderVersion version, bool is64bit, String path)
        {
            SetValues(version, is64bit, "Failed to set Python startup path.",
                (file) => file.SetValue("PythonStartup", PYTHON_SECTION, path));
        }

        /// <summary>
        /// Return the folder of the Python scripts run at start-up; empty when unset.
        /// </summary>
        public static String GetPythonStartupPath(MotionBuilderVersion version, bool is64bit)
        {
            try
            {
                return (IniFile.Load(GetPluginConfigFilename(version, is64bit)).GetValue("PythonStartup", PYTHON_SECTION) ?? String.Empty);
            }
            catch (Exception ex)
            {
                throw (new AutodeskMotionBuilderException("Failed to get Python startup path.", ex));
            }
        }

        /// <summary>
        /// Set the studio's additional plug-in path (empty for none).
        /// </summary>
        public static void SetAdditionalSolvitraPluginPath(MotionBuilderVersion version, bool is64bit, String path)
        {
            SetValues(version, is64bit, "Failed to set Solvitra plugin path.",
                (file) => file.SetValue("PluginPath", SOLVITRA_SECTION, path));
        }

        #region Private Methods
        private static void SetValues(MotionBuilderVersion version, bool is64bit, String error, Action<IniFile> set)
        {
            try
            {
                String filename = GetPluginConfigFilename(version, is64bit);
                IniFile file = IniFile.Load(filename);
                set(file);
                file.Save(filename, IniFileSaveOption.None);
            }
            catch (Exception ex)
            {
                throw (new AutodeskMotionBuilderException(error, ex));
            }
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Interop.AutodeskMotionBuilder namespace
