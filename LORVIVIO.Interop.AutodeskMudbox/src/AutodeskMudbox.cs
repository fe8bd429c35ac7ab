using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Win32;

namespace LORVIVIO.Interop.AutodeskMudbox
{

    /// <summary>
    /// All lookups read HKEY_LOCAL_MACHINE through the 64-bit registry view, so a 32-bit process
    /// sees the same keys as a 64-bit one.
    /// </summary>
    public static class AutodeskMudbox
    {
        #region Constants
        private const String MUDBOX_PLUGIN_ENVIRONMENT_VARIABLE = "MUDBOX_PLUG_IN_PATH";
        private static readonly String MUDBOX_EXE = "mudbox.exe";

        /// <summary>
        /// Extensions include the leading dot, as Path.GetExtension returns them. They are
        /// compared without regard to case, as Windows does, so ".MUD" matches.
        /// </summary>
        private static readonly ISet<String> EXTENSIONS = new HashSet<String>(
            new String[] { 
                ".mud" 
            }, StringComparer.OrdinalIgnoreCase);
        #endregion // Constants

        /// <summary>
        /// Returns true iff a version of Mudbox is installed.
        /// </summary>
        public static bool IsInstalled()
        {
            bool isInstalled = false;
            MudboxVersion[] versions = Enum.GetValues(typeof(MudboxVersion)).Cast<MudboxVersion>().ToArray();
            foreach (MudboxVersion version in versions)
            {
                // None has no RegistryKey attribute, so RegistryKey() would throw for it.
                if (MudboxVersion.None == version)
                    continue; // Skip none entry.

                // Every version is queried; the loop does not stop at the first one found.
                isInstalled |= IsVersionInstalled(version);
            }
            return (isInstalled);
        }

        /// <summary>
        /// Returns true iff a given version of Mudbox is installed.
        /// </summary>
        public static bool IsVersionInstalled(MudboxVersion version)
        {
            RegistryKey openKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, 
                RegistryView.Registry64);
            using (RegistryKey key = openKey.OpenSubKey(version.RegistryKey()))
            {
                if (null == key)
                    return (false);

                // A key with a missing, empty or whitespace Location counts as not installed.
                return (!String.IsNullOrWhiteSpace((string)key.GetValue(@"Location")));
            }
        }

        /// <summary>
        /// Return an installed version of Mudbox.
        /// </summary>
        /// <remarks>Exception thrown if no Mudbox of this given version installed.</remarks>
        public static string GetInstallPath(MudboxVersion version)
        {
            // This check guarantees the key below exists and has a Location, so the cast and
            // return are non-null.
            if (!IsVersionInstalled(version))
                throw (new AutodeskMudboxException("Mudbox version not installed."));

            RegistryKey openKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, 
                RegistryView.Registry64);
            using (RegistryKey key = openKey.OpenSubKey(version.RegistryKey()))
            {
                return ((String)key.GetValue(@"Location"));
            }
        }

        /// <summary>
        /// Return installed Autodesk Mudbox executable path.
        /// </summary>
        ///
        /// <remarks>An exception will be thrown if the given Mudbox version is 
        /// not installed.
        /// </remarks>
        /// 
        /// <param name="version">Mudbox version.</param>
        /// <returns>The full path to the installed Mudbox executable.</returns>
        public static String GetExecutablePath(MudboxVersion version)
        {
            if (!IsVersionInstalled(version))
                throw (new AutodeskMudboxException("Mudbox version not installed."));

            return (Path.Combine(AutodeskMudbox.GetInstallPath(version), AutodeskMudbox.MUDBOX_EXE));
        }

        /// <summary>
        /// Returns true iff the give filename is a valid Mudbox file based on
        /// its extension.
        /// </summary>
        public static bool IsMudboxFile(String filename)
        {
            String extension = Path.GetExtension(filename);
            return (EXTENSIONS.Contains(extension));
        }

        
        /// <summary>
        /// Set additional paths to add to Mudbox plugin path
        /// </summary>
        public static void SetAdditionalPluginPaths(MudboxVersion version, IEnumerable<String> paths)
        {
            // This tests the user environment, where the value below is written, so an empty list
            // still deletes a value set earlier.
            if (Environment.GetEnvironmentVariable(MUDBOX_PLUGIN_ENVIRONMENT_VARIABLE, EnvironmentVariableTarget.User) == null && !paths.Any())
                return; // No point proceeding if we don't have any additional plugins.

            try
            {   
                String installPluginPath = Path.Combine(AutodeskMudbox.GetInstallPath(version), "plugins");
                String pluginPath = null;
                // With no paths, pluginPath stays null, and setting a null value deletes the user
                // variable.
                if (paths.Any())
                {
                    // The install plugins folder always comes first. For example,
                    // "X\plugins;D:\a;D:\b".
                    pluginPath = String.Format("{0};{1}", installPluginPath, String.Join(";", paths));
                }

                Environment.SetEnvironmentVariable(MUDBOX_PLUGIN_ENVIRONMENT_VARIABLE, 
                    pluginPath, EnvironmentVariableTarget.User);
            }
            catch (Exception ex)
            {
                // Any failure, including an uninstalled version, is wrapped in
                // AutodeskMudboxException.
                throw (new AutodeskMudboxException("Failed to set plugin paths.", ex));
            }
        }

        /// <summary>
        /// Return additional paths to add to Mudbox plugin path
        /// </summary>
        public static IEnumerable<String> GetAdditionalPluginPaths(MudboxVersion version)
        {
            IList<String> result = new List<String>();
            try
            {
                String installPluginPath = Path.Combine(AutodeskMudbox.GetInstallPath(version), "plugins");
                String pluginPath = Environment.GetEnvironmentVariable(MUDBOX_PLUGIN_ENVIRONMENT_VARIABLE, 
                    EnvironmentVariableTarget.User);
                if (null != pluginPath)
                {
                    String[] pluginParts = pluginPath.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (String pluginPart in pluginParts)
                    {
                        // This drops the install plugins folder that SetAdditionalPluginPaths
                        // prepends. Like Windows paths, it is matched without regard to case.
                        if (String.Equals(pluginPart, installPluginPath, StringComparison.OrdinalIgnoreCase))
                            continue;
                        result.Add(pluginPart);
                    }
                }
            }
            catch (Exception ex)
            {
                throw (new AutodeskMudboxException("Failed to get plugin paths.", ex));
            }
            return (result);
        }
    }

} // AutodeskMudbox namespace
