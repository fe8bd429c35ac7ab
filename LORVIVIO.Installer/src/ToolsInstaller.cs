/*
 * Sets up a workstation for a project's tools. Install saves local settings and the
 * version-control config files, then rebuilds the start-menu shortcuts from an XML definition and
 * flags the 3ds Max menus for a rebuild. It then points each enabled, installed 3ds Max,
 * MotionBuilder and Mudbox version at the chosen tool set, writes the user environment variables
 * and PATH to the registry, restarts Explorer processes and writes a switch batch file. Paths come
 * from the config given to the constructor. SetEnvironment must run before
 * CreateLocalSwitchBatchFile, because it stores the rebuilt PATH in m_envPath, which the batch
 * file embeds. The GetInstalled methods read back the plugin paths that the install methods write,
 * to find which tool set a version already uses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using LORVIVIO.Base.Configuration;
using LORVIVIO.Base.Configuration.Installer;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Editor.Controls;
using LORVIVIO.Interop.Autodesk3dsmax;
using LORVIVIO.Interop.AutodeskMotionBuilder;
using LORVIVIO.Interop.AutodeskMudbox;
using LORVIVIO.Interop.Microsoft;
using LORVIVIO.Interop.Microsoft.Windows;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Installer
{

    /// <summary>
    /// Tools installer class.
    /// </summary>
    public class ToolsInstaller
    {
        #region Constants
        /// <summary>
        /// Context tag passed with every log call in this class, so all of its messages are grouped
        /// under one name.
        /// </summary>
        private static readonly string LOG_CTX = "Install";
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// Writable configuration given to the constructor; it supplies every project, branch and
        /// tools-root path, and SaveSettings writes InstallTime back into it before saving.
        /// </summary>
        private IWritableConfig m_Config;

        /// <summary>
        /// PATH value built by SetEnvironment; it stays null until that method runs, and
        /// CreateLocalSwitchBatchFile writes it into the batch file.
        /// </summary>
        private string m_envPath;

        /// <summary>
        /// The path to the DCC applications start menu group.
        /// </summary>
        private string m_appStartMenuPath;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="config"></param>
        public ToolsInstaller(IWritableConfig config)
        {
            this.m_Config = config;

            // The folder name joins a fixed label with the core project's friendly name, so each
            // project gets its own start-menu group.
            string appFolderName = string.Format("Solvitra Games ({0})", this.m_Config.CoreProject.FriendlyName);
            string startMenuFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);
            // CommonStartMenu is the all-users start menu; CreateShortcuts adds shortcuts in this
            // folder and deletes the folder when it ends up empty.
            this.m_appStartMenuPath = Path.Combine(startMenuFolder, appFolderName);
        }
        #endregion // Constructor(s)

        #region Public Functions
        /// <summary>
        /// 
        /// </summary>
        /// <returns>true iff everything succeeded.</returns>
        public bool Install(IUniversalLog log,
            string userDefaultBranch,
            DCCToolSet maxToolSet,
            DCCToolSet mbToolSet,
            DCCToolSet mudboxToolSet,
            bool mbInstallPython)
        {
            // The installer config built from the project lists which applications and versions
            // are handled; all three application installers below share it.
            IInstallerConfig installerConfig =
                ConfigFactory.CreateInstallerConfig(this.m_Config.Project);
            // success is ANDed with each step's result, so one false makes Install return false
            // while the later steps still run.
            bool success = true;
            // SaveSettings is not inside a try, so its exceptions (for example a P4CONFIG holding
            // path characters) leave Install before any other step runs.
            success &= this.SaveSettings(log);
            // Shortcut and 3ds Max menu failures are only logged; they do not change success.
            try
            {
                this.CreateShortcuts(log);
            }
            catch (Exception ex)
            {
                log.ToolExceptionCtx(LOG_CTX, ex, "Exception creating start menu shortcuts.");
            }
            try
            {
                this.ForceMaxMenuRebuild(log);
            }
            catch (Exception ex)
            {
                log.ToolExceptionCtx(LOG_CTX, ex, "Exception setting Autodesk ini value.");
            }

            // Each application installer catches only its own exception type; that exception is
            // logged and leaves success unchanged, and any other exception leaves Install. An
            // application whose tool set is Do Not Install is left as it is; None resets it to
            // the application's defaults.
            try
            {
                if (DCCToolSet.DoNotInstall != maxToolSet)
                {
                    success &= this.InstallAutodesk3dsmax(log, installerConfig, maxToolSet);
                }
            }
            catch (Autodesk3dsmaxException ex)
            {
                log.ToolExceptionCtx(LOG_CTX, ex, "Exception installing Autodesk 3dsmax.");
            }
            try
            {
                if (DCCToolSet.DoNotInstall != mbToolSet)
                {
                    success &= this.InstallAutodeskMotionBuilder(log, installerConfig, mbToolSet,
                                                                 mbInstallPython);
                }
            }
            catch (AutodeskMotionBuilderException ex)
            {
                log.ToolExceptionCtx(LOG_CTX, ex, "Exception installing Autodesk MotionBuilder.");
            }
            try
            {
                if (DCCToolSet.DoNotInstall != mudboxToolSet)
                {
                    success &= this.InstallAutodeskMudbox(log, installerConfig, mudboxToolSet);
                }
            }
            catch (AutodeskMudboxException ex)
            {
                log.ToolExceptionCtx(LOG_CTX, ex, "Exception installing Autodesk Mudbox.");
            }

            // SetEnvironment calls GenerateEnvironment, which throws ArgumentException for an
            // unknown branch; nothing here catches it, so it leaves Install. Processes are
            // restarted only after the environment has been written.
            if (this.SetEnvironment(log, userDefaultBranch))
            {
                log.MessageCtx(LOG_CTX, "Restarting selected resident processes.");
                try
                {
                    this.RestartProcesses();
                }
                catch (Exception ex)
                {
                    log.ToolExceptionCtx(LOG_CTX, ex, "Exception trying to restart selected resident processes.");
                    // A failed restart returns false at once, so the switch batch file is not
                    // written in that case.
                    return false;
                }
            }
            else
            {
                log.ErrorCtx(LOG_CTX, "Failed to set User-Environment.");
                success = false;
            }

            // Must follow SetEnvironment: the batch file's PATH line embeds the m_envPath value
            // stored there.
            if (!this.CreateLocalSwitchBatchFile(userDefaultBranch))
            {
                log.ErrorCtx(LOG_CTX, "Failed to create the local switch batch file.");
                success = false;
            }

            return success;

        }

        /// <summary>
        /// Create the tools start menu shortcuts.
        /// </summary>
        /// <param name="log"></param>
        public void CreateShortcuts(IUniversalLog log)
        {
            // Timestamp taken before any shortcut is written. Every shortcut written below gets a
            // later write time, and the tidy-up relies on that to tell current shortcuts from
            // stale ones.
            DateTime fileCheckTime = DateTime.UtcNow;

            #region LORVIVIO.Installer.Shortcuts
            // Definitions are read from shortcutMenu\shortcuts_tools.xml under the tools config
            // folder. If that file is absent, no shortcuts are written and the tidy-up below
            // removes the existing ones, since none of them were rewritten.
            string shortcutMenuXmlDefinitions = Path.Combine(this.m_Config.ToolsConfig,
                                                             "shortcutMenu\\shortcuts_tools.xml");

            if (File.Exists(shortcutMenuXmlDefinitions))
            {
                XmlDocument shortcutXml = new XmlDocument();
                shortcutXml.Load(shortcutMenuXmlDefinitions);

                // The //ExecutableTask XPath matches that element at any depth in the document,
                // not only directly under the root.
                XmlNodeList executableTasks = shortcutXml.DocumentElement.SelectNodes("//ExecutableTask");

                for (int i = 0; i < executableTasks.Count; i++)
                {
                    XmlNode task = executableTasks[i];
                    // A task without a name or command attribute is skipped; args is optional and
                    // defaults to an empty string.
                    XmlAttribute nameAttrib = task.Attributes["name"];

                    if (nameAttrib != null)
                    {
                        string name = nameAttrib.Value;

                        XmlAttribute commandAttrib = task.Attributes["command"];
                        if (commandAttrib != null)
                        {
                            string command = commandAttrib.Value;
                            XmlAttribute argsAttrib = task.Attributes["args"];
                            string args = "";
                            if (argsAttrib != null)
                            {
                                args = argsAttrib.Value;
                            }

                            // Only the command goes through the project environment's Subst; name
                            // and args are used as written.
                            command = this.m_Config.CoreProject.Environment.Subst(command);

                            // An empty name, or a command that is empty after Subst, is skipped,
                            // so no bare ".lnk" file is created.
                            if (!String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(command))
                            {
                                this.CreateStartMenuShortcut(name, command, args);
                            }
                        }
                    }
                }
            }

            // Tidy-up any unused shortcuts.
            if (Directory.Exists(this.m_appStartMenuPath))
            {
                // Every file in the folder is considered here, not only .lnk files.
                String[] shortcutFilenames = Directory.GetFiles(this.m_appStartMenuPath);
                foreach (String shortcutFilename in shortcutFilenames)
                {
                    // Example: a shortcut that an earlier run created but the XML no longer
                    // defines keeps its old write time and is deleted. A shortcut still in the XML
                    // was just resaved by CreateStartMenuShortcut, so it stays.
                    if (File.GetLastWriteTimeUtc(shortcutFilename).IsEarlierThan(fileCheckTime))
                        File.Delete(shortcutFilename);
                }

                // The folder itself is removed once nothing is left, for example when the XML
                // defines no tasks.
                if (Directory.GetFiles(this.m_appStartMenuPath).Count() == 0)
                    Directory.Delete(this.m_appStartMenuPath);
            }
            #endregion // LORVIVIO.Installer.Shortcuts
        }

        /// <summary>
        /// Autodesk3dsmax configuration validation.
        /// </summary>
        /// <param name="version">Autodesk 3dsmax product version.</param>
        /// <param name="is64bit">64-bit?</param>
        public void Autodesk3dsmaxConfigValidation(MaxVersion version, bool is64bit)
        {
            // Obtain the application ini configuration; have the application generate one if it
            // doesn't already exist.
            String pluginConfigFilename = "";
            // Autodesk3dsmaxException is rethrown so that Install's handler logs it; any other
            // failure is treated like a missing ini file.
            try
            {
                pluginConfigFilename = Autodesk3dsmax.GetPluginConfigFilename(version, is64bit);
            }
            catch (Autodesk3dsmaxException)
            {
                throw;
            }
            catch (Exception)
            {
                pluginConfigFilename = null;
            }
            // When there is no ini file, a modal box asks the user to start and close the
            // application once, which creates the file. The file is not checked again after OK.
            if (null == pluginConfigFilename || !File.Exists(pluginConfigFilename))
            {
                String message = String.Format("Fresh install detected. Open and close '{0}' then click OK.",
                                               version.GetDisplayName());
                RsMessageBox.Show(Application.Current.MainWindow, message, "Tools Installer", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Autodesk MotionBuilder configuration validation.
        /// </summary>
        /// <param name="version">Autodesk MotionBuilder product version.</param>
        /// <param name="is64bit">64-bit?</param>
        public void AutodeskMotionbuilderConfigValidation(MotionBuilderVersion version, bool is64bit)
        {
            // Obtain the application ini configuration; have the application generate one if it
            // doesn't already exist.
            String pluginConfigFilename = AutodeskMotionBuilder.GetPluginConfigFilename(version, is64bit);
            // Unlike the 3ds Max variant, exceptions from GetPluginConfigFilename are not caught
            // here, and the message box has no owner window.
            if (!File.Exists(pluginConfigFilename))
            {
                RsMessageBox.Show(String.Format("Fresh install detected. Open and close '{0}' then click OK.",
                                                version.GetDisplayName()),
                                                "Tools Installer", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Install/configure Autodesk 3ds Max.
        /// </summary>
        /// <returns></returns>
        public bool InstallAutodesk3dsmax(IUniversalLog log,
            IInstallerConfig installerConfig, DCCToolSet toolSet)
        {
            // If the installer config has no "Autodesk3dsmax" entry, nothing is done and the
            // result is success; with duplicate names only the first entry is used.
            IApplicationInstall appInstall = installerConfig.Installs.Where(i => i.Name == "Autodesk3dsmax").FirstOrDefault();
            if (null == appInstall)
                return true;

            // Versions maps a version name to an enabled flag. Disabled entries, names that don't
            // parse as MaxVersion and versions that aren't installed are all skipped silently. The
            // true argument passed throughout matches the is64bit parameter of the validation
            // method.
            foreach (KeyValuePair<String, Boolean> versionItem in appInstall.Versions)
            {
                if (!versionItem.Value)
                    continue;

                MaxVersion version;
                if (Enum.TryParse<MaxVersion>(versionItem.Key, out version) &&
                    Autodesk3dsmax.IsVersionInstalled(version, true))
                {
                    this.Autodesk3dsmaxConfigValidation(version, true);

                    if (DCCToolSet.None == toolSet)
                    {
                        // Set the DLC configuration to the default.
                        String userConfigPath = version.UserConfigPath(true);
                        String plugCfgDir = Path.Combine(userConfigPath, "plugcfg");
                        String pluginPath = Path.Combine(Autodesk3dsmax.GetInstallPath(version, true), "plugins");
                        String scriptPath = Path.Combine(userConfigPath, "scripts");
                        String startupScriptPath = Path.Combine(userConfigPath, "scripts", "startup");
                        String macrosScriptsPath = Path.Combine(userConfigPath, "usermacros");
                        String userIconPath = Path.Combine(userConfigPath, "UI", "usericons");

                        // Both branches register the plugin path under the same RsPluginPath key,
                        // so switching between None and a tool set replaces that one entry.
                        Autodesk3dsmax.SetAdditionalPluginPaths(version, true, new Dictionary<String, String>() 
                        {
                                { "RsPluginPath", pluginPath },
                        });
                        // Also validate the additional plugin paths.
                        Autodesk3dsmax.ValidateAdditionalPluginPaths(version, true);
                        Autodesk3dsmax.SetAdditionalConfigPaths(version, true,
                            plugCfgDir, scriptPath, startupScriptPath, macrosScriptsPath, userIconPath);
                    }
                    else
                    {
                        String toolPath = toolSet.ToolPath();
                        // Example: with tools root T, tool set path x and version path y, the root
                        // is T\dcc\x\y. Plugins go in T\dcc\x\y\plugins\x64 and macros in
                        // T\dcc\x\y\UI\MacroScripts.
                        String toolRootPath = Path.Combine(this.m_Config.ToolsRoot, "dcc", toolPath,
                                                           version.ToolPath());
                        String plugCfgDir = Path.Combine(toolRootPath, "plugcfg");
                        String pluginPath = Path.Combine(toolRootPath, "plugins", "x64");
                        String scriptPath = Path.Combine(toolRootPath, "scripts");
                        String startupScriptPath = Path.Combine(scriptPath, "startup");
                        String macrosScriptsPath = Path.Combine(toolRootPath, "UI", "MacroScripts");
                        String userIconPath = Path.Combine(toolRootPath, "UI", "usericons");

                        Autodesk3dsmax.SetAdditionalPluginPaths(version, true, new Dictionary<String, String>() 
                        {
                                { "RsPluginPath", pluginPath },
                        });
                        // Also validate the additional plugin paths.
                        Autodesk3dsmax.ValidateAdditionalPluginPaths(version, true);
                        Autodesk3dsmax.SetAdditionalConfigPaths(version, true,
                            plugCfgDir, scriptPath, startupScriptPath, macrosScriptsPath, userIconPath);
                        // Only the tool-set branch copies a default plug-in config into the tool
                        // set's plugcfg folder.
                        Autodesk3dsmax.CopyDefaultPlugCfg(version, true, plugCfgDir);
                    }
                }
            }
            // The result is true whenever the method returns; failures reach Install only as
            // exceptions.
            return (true);
        }

        /// <summary>
        /// Determine the currently installed Autodesk 3dsmax tool-set.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="installerConfig"></param>
        /// <returns></returns>
        public DCCToolSet GetInstalledAutodesk3dsmaxToolSet(IUniversalLog log, 
            IInstallerConfig installerConfig)
        {
            // None is returned when no enabled, installed version has a plugin path containing any
            // tool set's path.
            DCCToolSet installedToolSet = DCCToolSet.None;
            IApplicationInstall appInstall = installerConfig.Installs.Where(i => i.Name == "Autodesk3dsmax").FirstOrDefault();
            if (null == appInstall)
                return (installedToolSet);

            foreach (KeyValuePair<String, Boolean> versionItem in appInstall.Versions)
            {
                if (!versionItem.Value)
                    continue;

                MaxVersion version;
                if (Enum.TryParse<MaxVersion>(versionItem.Key, out version) &&
                    Autodesk3dsmax.IsVersionInstalled(version, true))
                {
                    // Tool sets are tried in enum order and the first one whose path occurs in a
                    // plugin path wins; Do Not Install and None have no path and are skipped.
                    foreach (DCCToolSet thisToolSet in Enum.GetValues(typeof(DCCToolSet)).Cast<DCCToolSet>())
                    {
                        if (DCCToolSet.DoNotInstall == thisToolSet || DCCToolSet.None == thisToolSet)
                            continue;
                        String toolSetPath = thisToolSet.ToolPath();
                        // Contains is a substring test on each registered plugin path, for example
                        // the T\dcc\x\y\plugins\x64 path written by InstallAutodesk3dsmax. The
                        // first matching version decides, and later versions are not checked.
                        if (Autodesk3dsmax.GetAdditionalPluginPaths(version, true).Values.Where(p => p.Contains(toolSetPath)).Any())
                            return (thisToolSet);
                    }
                }
            }
            return (installedToolSet);
        }

        /// <summary>
        /// Does for MotionBuilder what InstallAutodesk3dsmax does for 3ds Max. For each enabled,
        /// installed version, None clears the plugin list, the Python startup path and the
        /// additional plugin path; any other tool set points all three beneath
        /// ToolsRoot\dcc\&lt;tool set&gt;\&lt;version&gt;.
        /// </summary>
        public bool InstallAutodeskMotionBuilder(IUniversalLog log, 
            IInstallerConfig installerConfig, DCCToolSet toolSet, bool installPython)
        {
            IApplicationInstall appInstall = installerConfig.Installs.Where(i => i.Name == "AutodeskMotionBuilder").FirstOrDefault();
            if (null == appInstall)
                return true;

            foreach (KeyValuePair<String, Boolean> versionItem in appInstall.Versions)
            {
                if (!versionItem.Value)
                    continue;

                MotionBuilderVersion version;
                if (Enum.TryParse<MotionBuilderVersion>(versionItem.Key, out version) &&
                    AutodeskMotionBuilder.IsVersionInstalled(version, true))
                {
                    this.AutodeskMotionbuilderConfigValidation(version, true);

                    if (DCCToolSet.None == toolSet)
                    {
                        // Set the DLC configuration to the default.
                        AutodeskMotionBuilder.SetAdditionalPluginPaths(version, true, new String[] { });
                        // None writes an empty list and empty strings rather than removing the
                        // settings.
                        AutodeskMotionBuilder.SetPythonStartupPath(version, true, String.Empty);
                        AutodeskMotionBuilder.SetAdditionalSolvitraPluginPath(version, true, String.Empty);
                    }
                    else
                    {
                        String toolPath = toolSet.ToolPath();
                        String pluginPath = Path.Combine(this.m_Config.ToolsRoot, "dcc", toolPath,
                                                         version.ToolPath(), "plugins", 
                                                         "x64");
                        String expressionPluginPath = Path.Combine(this.m_Config.ToolsRoot, "dcc", toolPath,
                                                                   version.ToolPath(), "plugins",
                                                                   "x64", "expressions");
                        // Without installPython the startup path is set to the same empty string
                        // that None writes, so GetInstalledAutodeskMotionBuilderScripts then
                        // reports false.
                        String pythonPath = ((installPython) ? 
                            Path.Combine(this.m_Config.ToolsRoot, "dcc", toolPath, version.ToolPath(), "script") : 
                            string.Empty);
                        String additionalRSPluginPath = Path.Combine(this.m_Config.ToolsRoot, "dcc", toolPath,
                                                                    version.ToolPath(), "assemblies",
                                                                    "x64");
                        // Both folders go in as one list, in this order; the expressions folder
                        // lies inside the first one.
                        AutodeskMotionBuilder.SetAdditionalPluginPaths(version, true, new String[] { pluginPath, expressionPluginPath });
                        AutodeskMotionBuilder.SetPythonStartupPath(version, true, pythonPath);
                        AutodeskMotionBuilder.SetAdditionalSolvitraPluginPath(version, true, additionalRSPluginPath);
                    }
                }
            }
            // The result is true whenever the method returns; failures reach Install only as
            // AutodeskMotionBuilderException or other exceptions.
            return (true);
        }

        /// <summary>
        /// Determine the currently installed Autodesk MotionBuilder tool-set.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="installerConfig"></param>
        /// <returns></returns>
        public DCCToolSet GetInstalledAutodeskMotionBuilderToolSet(IUniversalLog log, 
            IInstallerConfig installerConfig)
        {
            DCCToolSet installedToolSet = DCCToolSet.None;
            IApplicationInstall appInstall = installerConfig.Installs.Where(i => i.Name == "AutodeskMotionBuilder").FirstOrDefault();
            if (null == appInstall)
                return (installedToolSet);

            foreach (KeyValuePair<String, Boolean> versionItem in appInstall.Versions)
            {
                if (!versionItem.Value)
                    continue;

                MotionBuilderVersion version;
                if (Enum.TryParse<MotionBuilderVersion>(versionItem.Key, out version) &&
                    AutodeskMotionBuilder.IsVersionInstalled(version, true))
                {
                    foreach (DCCToolSet thisToolSet in Enum.GetValues(typeof(DCCToolSet)).Cast<DCCToolSet>())
                    {
                        if (DCCToolSet.DoNotInstall == thisToolSet || DCCToolSet.None == thisToolSet)
                            continue;
                        String toolSetPath = thisToolSet.ToolPath();
                        if (AutodeskMotionBuilder.GetAdditionalPluginPaths(version, true).Where(p => p.Contains(toolSetPath)).Any())
                            return (thisToolSet);
                    }
                }
            }
            return (installedToolSet);
        }

        /// <summary>
        /// Determine if the current MotionBuilder environment has installed scripts that run at start-up.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="installerConfig"></param>
        /// <returns></returns>
        public bool GetInstalledAutodeskMotionBuilderScripts(IUniversalLog log,
            IInstallerConfig installerConfig)
        {
            // Only the first enabled, installed version decides. The result is true when that
            // version's Python startup path is anything other than the empty string.
            IApplicationInstall appInstall = installerConfig.Installs.Where(i => i.Name == "AutodeskMotionBuilder").FirstOrDefault();
            if (null == appInstall)
                return false;

            foreach (KeyValuePair<String, Boolean> versionItem in appInstall.Versions)
            {
                if (!versionItem.Value)
                    continue;

                MotionBuilderVersion version;
                if (Enum.TryParse<MotionBuilderVersion>(versionItem.Key, out version) &&
                    AutodeskMotionBuilder.IsVersionInstalled(version, true))
                {
                    return (AutodeskMotionBuilder.GetPythonStartupPath(version, true) != String.Empty);
                }
            }

            return false;
        }


        /// <summary>
        /// Mudbox versions are checked without a 64-bit flag. For every tool set other than None,
        /// the plugin path is ToolsRoot\techart\dcc\Mudbox\&lt;version tool path&gt;, so the choice
        /// of tool set does not change the path.
        /// </summary>
        public bool InstallAutodeskMudbox(IUniversalLog log, 
            IInstallerConfig installerConfig, DCCToolSet toolSet)
        {
            IApplicationInstall appInstall = installerConfig.Installs.Where(i => i.Name == "AutodeskMudbox").FirstOrDefault();
            if (null == appInstall)
                return true;

            foreach (KeyValuePair<String, Boolean> versionItem in appInstall.Versions)
            {
                if (!versionItem.Value)
                    continue;

                MudboxVersion version;
                if (Enum.TryParse<MudboxVersion>(versionItem.Key, out version) &&
                    AutodeskMudbox.IsVersionInstalled(version))
                {
                    if (DCCToolSet.None == toolSet)
                    {
                        // Set the DLC configuration to the default.
                        AutodeskMudbox.SetAdditionalPluginPaths(version, new String[] { });
                    }
                    else
                    {
                        String toolSetPath = Path.Combine(this.m_Config.ToolsRoot, "techart", 
                                                          "dcc", "Mudbox", 
                                                          version.ToolPath());
                        AutodeskMudbox.SetAdditionalPluginPaths(version, new String[] { toolSetPath });
                    }
                }
            }
            return (true);
        }

        /// <summary>
        /// Determine the currently installed Autodesk Mudbox tool-set.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="installerConfig"></param>
        /// <returns></returns>
        public DCCToolSet GetInstalledAutodeskMudboxToolSet(IUniversalLog log, 
            IInstallerConfig installerConfig)
        {
            DCCToolSet installedToolSet = DCCToolSet.None;
            IApplicationInstall appInstall = installerConfig.Installs.Where(i => i.Name == "AutodeskMudbox").FirstOrDefault();
            if (null == appInstall)
                return (installedToolSet);

            foreach (KeyValuePair<String, Boolean> versionItem in appInstall.Versions)
            {
                if (!versionItem.Value)
                    continue;

                MudboxVersion version;
                if (Enum.TryParse<MudboxVersion>(versionItem.Key, out version) &&
                    AutodeskMudbox.IsVersionInstalled(version))
                {
                    foreach (DCCToolSet thisToolSet in Enum.GetValues(typeof(DCCToolSet)).Cast<DCCToolSet>())
                    {
                        if (DCCToolSet.DoNotInstall == thisToolSet || DCCToolSet.None == thisToolSet)
                            continue;

                        if (AutodeskMudbox.GetAdditionalPluginPaths(version).Any())
                            return (thisToolSet);
                    }
                }
            }
            return (installedToolSet);
        }

        /// <summary>
        /// Builds the user environment variables for one branch; SetEnvironment writes them to the
        /// registry. It throws ArgumentException before building anything when the branch is not in
        /// the project's branch list.
        /// </summary>
        public IDictionary<String, String> GenerateEnvironment(String userDefaultBranch)
        {
            if (!this.m_Config.Project.Branches.ContainsKey(userDefaultBranch))
                throw new ArgumentException(String.Format("User-defined default branch {0} is not available.", userDefaultBranch), "defaultBranch");

            Dictionary<String, String> env = new Dictionary<String, String>();
            env.Add("RS_PROJECT", this.m_Config.Project.Name);
            env.Add("RS_PROJROOT", this.m_Config.Project.Root);
            env.Add("RS_TOOLSROOT", this.m_Config.ToolsRoot);

            // Branch-specific configuration.
            IBranch branch = this.m_Config.Project.Branches[userDefaultBranch];
            env.Add("RS_BUILDBRANCH", branch.Build);
            env.Add("RS_CODEBRANCH", branch.Code);
            env.Add("RS_SCRIPTBRANCH", branch.Script);
            env.Add("RAGE_DIR", branch.RageCode);

            // Other Environment Variables.
            env.Add("RUBYOPT", "rubygems");
            // RUBYLIB is the tools root's lib folder; CreateLocalSwitchBatchFile writes the same
            // value into the batch file.
            env.Add("RUBYLIB", Path.Combine(this.m_Config.ToolsRoot, "lib"));

            // Example: project root X:\proj has path root X:\, giving RAGE_3RDPARTY
            // X:\3rdparty\dev. The drive comes from the project root, not the tools root.
            string _3rdpartydev = Path.Combine(
                Path.GetPathRoot(this.m_Config.Project.Root), "3rdparty", "dev");
            env.Add("RAGE_3RDPARTY", _3rdpartydev);

            return (env);
        }

        public bool SetEnvironment(IUniversalLog log, String userDefaultBranch)
        {
            // The tools root from the previous install is read before any variable is rewritten,
            // so that PATH entries pointing into the old root can be moved to the new one.
            // GetFullPath puts it into the same form as the entries it is compared with below.
            string installedToolsRoot = Environment.GetEnvironmentVariable("RS_TOOLSROOT", EnvironmentVariableTarget.User);
            if (installedToolsRoot != null)
                installedToolsRoot = Path.GetFullPath(installedToolsRoot);

            // Setup environment variables.
            IDictionary<String, String> env = GenerateEnvironment(userDefaultBranch);
            
            // Each variable is written only when it differs. A missing variable reads as null,
            // which compares unequal to any non-null value, so it gets written; a null value with
            // an existing variable deletes it through SetUserEnvironmentVariable.
            foreach (KeyValuePair<String, String> kvp in env)
            {
                String existingValue = System.Environment.GetEnvironmentVariable(kvp.Key,
                    EnvironmentVariableTarget.User);
                if (0 != String.Compare(existingValue, kvp.Value))
                {
                    SetUserEnvironmentVariable(kvp.Key, kvp.Value);
                }
            }

            // Setup path environment variable.
            string p = System.Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.User);
            List<String> paths = new List<String>();
            if (!String.IsNullOrEmpty(p))
            {
                // Only the user-level PATH is read and rewritten. Empty segments, such as those
                // from ";;" or a trailing ';', are dropped.
                String[] existingPaths = p.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (String existingPath in existingPaths)
                {
                    // Quotes are removed only for the comparison; entries outside the old root are
                    // kept exactly as written, quotes included.
                    String trimmedPath = existingPath.Replace("\"", "");
                    String fullPath = trimmedPath;
                    // An entry that GetFullPath rejects is compared as it stands.
                    try
                    {
                        fullPath = Path.GetFullPath(trimmedPath);
                    }
                    catch (Exception) { /* Intentionally do nothing. */ }
                    if ((null != installedToolsRoot) && fullPath.StartsWith(installedToolsRoot))
                        paths.Add(fullPath.Replace(installedToolsRoot, this.m_Config.ToolsRoot));
                    else
                        paths.Add(existingPath);
                }
            }

            // The tools bin and bin\ruby\bin folders are appended at the end.
            paths.Add(Path.Combine(this.m_Config.ToolsRoot, "bin"));
            paths.Add(Path.Combine(this.m_Config.ToolsRoot, "bin", "ruby", "bin"));
            // Distinct keeps the first of each exact duplicate. If the bin folders were already
            // present, for example after being moved from the old root, they keep their earlier
            // place and the appended copies drop out. Entries that differ only in case or a
            // trailing slash both remain.
            this.m_envPath = String.Join(";", paths.Distinct());
            SetUserEnvironmentVariable("PATH", this.m_envPath);

            // Send a WM_SETTINGCHANGE message to HWND_BROADCAST so new shells will get the
            // new environment variables.
            int result;
            // Waits at most 5000 ms per window and skips hung windows. The result is ignored, so
            // the method returns true even if some windows did not answer.
            User32.SendMessageTimeout(
                (IntPtr)0xFFFF,
                0x001A,
                IntPtr.Zero,
                "Environment",
                LORVIVIO.Interop.Microsoft.Windows.SendMessageTimeoutFlags.SMTO_ABORTIFHUNG,
                5000,
                out result
            );

            return (true);
        }

        /// <summary>
        /// Create the local switch environment batch file.
        /// </summary>
        /// <returns></returns>
        public bool CreateLocalSwitchBatchFile(String userDefaultBranch)
        {
            // Any exception, including a branch missing from Branches or an I/O error, gives
            // false; Install then logs the failure and reports it.
            try
            {
                String batchFilename = Path.Combine(this.m_Config.ToolsRoot,
                    "script\\local\\switchenv.bat");

                // Create directory if it doesn't exist.        
                String directory = Path.GetDirectoryName(batchFilename);
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                // FileMode.Create replaces any earlier switchenv.bat.
                using (FileStream fileStream = File.Open(batchFilename, FileMode.Create, FileAccess.Write))
                {
                    StreamWriter writer = new StreamWriter(fileStream);
                    {
                        writer.WriteLine("@echo off");
                        writer.WriteLine("SET RS_PROJECT={0}", this.m_Config.Project.Name);
                        writer.WriteLine("SET RS_PROJROOT={0}", this.m_Config.Project.Root);
                        writer.WriteLine("SET RS_TOOLSROOT={0}", this.m_Config.ToolsRoot);

                        // Export branch-specific configuration.
                        IBranch branch = this.m_Config.Project.Branches[userDefaultBranch];
                        writer.WriteLine("SET RS_BUILDBRANCH={0}", branch.Build);
                        writer.WriteLine("SET RS_CODEBRANCH={0}", branch.Code);
                        writer.WriteLine("SET RS_SCRIPTBRANCH={0}", branch.Script);
                        writer.WriteLine("SET RAGE_DIR={0}", branch.RageCode);
                        writer.WriteLine("SET RUBYLIB={0}", 
                            Path.Combine(this.m_Config.ToolsRoot, "lib"));
                        // Passing nopath as the first argument jumps past the PATH line, so only
                        // the variables are set. Otherwise the stored PATH is prepended to the
                        // shell's current PATH.
                        writer.WriteLine("IF '%1'=='nopath' GOTO Continue");
                        writer.WriteLine("SET PATH={0};%PATH%", this.m_envPath);
                        writer.WriteLine(":Continue");
                        writer.WriteLine("");
                    }
                    // Close flushes the writer's buffered text into the stream before using
                    // disposes it.
                    writer.Close();
                }
            }
            catch (System.Exception)
            {
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// Returns true without restarting anything when Explorer's separate-process setting is
        /// off. Exceptions, for example from Kill, propagate; Install logs them and returns false.
        /// </summary>
        public bool RestartProcesses()
        {
            // Ensure separate processes are being used, if not an upgrade is needed
            if (!WindowsExplorer.IsSeparateProcessesSet())
                return true;
            
            // Send WM_CLOSE to all top level Windows.
            WindowsExplorer.CloseAllTopLevelWindows();

            // Kill any remaining Explorer tasks that are still runnings
            // these should be ones with handles opened to media files (thumbnail or preview handlers)
            // The taskbar may be restarted This happens when a thumbnail handler
            // is still registered but points to a non-existent dll.
            int taskbarPid = WindowsExplorer.GetTaskbarProcessId();
            // Every Explorer process except the one hosting the taskbar is killed. taskbarPid is
            // read after the windows were closed, so it reflects a restarted taskbar.
            foreach (Process process in Process.GetProcessesByName("explorer"))
            {
                if (process.Id == taskbarPid)
                    continue; // Ignore the taskbar if it has been restarted

                process.Kill();
            }
            return (true);
        }

        /// <summary>
        /// Marks the Rs3dsMax.ini file for rebuilding the menus.
        /// </summary>
        public void ForceMaxMenuRebuild(IUniversalLog log)
        {
            // Writing to the [RsSettings] RebuildMenus value will cause the tools menu to
            // rebuild when 3dsmax is restarted.
            string roaming = Environment.GetEnvironmentVariable("LocalAppData");
            // Resolves to %LocalAppData%\Autodesk\3dsMax\Rs3dsMax.ini. If LocalAppData is unset,
            // Path.Combine throws, and Install catches that exception.
            roaming = Path.Combine(roaming, "Autodesk", "3dsMax", "Rs3dsMax.ini");

            // A missing file is logged as an error and not created, so the flag is set only once
            // the application has written its ini.
            if (!File.Exists(roaming))
            {
                string msg = String.Format("Unable to write Autodesk 3ds Max settings.  The file {0} does not exist.", roaming);
                log.ErrorCtx(LOG_CTX, msg);
                return;
            }

            LORVIVIO.Base.IO.IniFile file = LORVIVIO.Base.IO.IniFile.Load(roaming);
            // Only RebuildMenus in the RsSettings section is set before the file is saved back to
            // the same path.
            file.SetValue("RebuildMenus", "RsSettings", "true");
            file.Save(roaming,  LORVIVIO.Base.IO.IniFileSaveOption.None);
        }
        #endregion // Public Functions

        #region Private Functions
        /// <summary>
        /// Save to the Tool's local configuration file.
        /// </summary>
        /// <returns></returns>
        private bool SaveSettings(IUniversalLog log)
        {
            // *** Old launcher (.tools) ***
            using (FileStream fileStream = new FileStream(
                Path.Combine(this.m_Config.CoreProject.Root, ".tools"),
                FileMode.Create, FileAccess.Write))
            {
                // Writes a single RS_TOOLSROOT=<tools root> line into .tools at the core project
                // root, replacing the file each time.
                using (StreamWriter writer = new StreamWriter(fileStream))
                {
                    writer.WriteLine("RS_TOOLSROOT={0}", this.m_Config.ToolsRoot);
                }
            }
            // *** Old launcher (.tools) ***

            if (this.m_Config.VersionControlEnabled)
            {
                using (P4 p4 = new P4())
                {
                    // Only the first version-control setting is used; First throws if the list is
                    // empty while version control is enabled.
                    p4.Port = this.m_Config.VersionControlSettings.First().Server.ToString();
                    p4.User = this.m_Config.VersionControlSettings.First().Username;
                    p4.Client = this.m_Config.VersionControlSettings.First().Workspace;
                    p4.Connect();

                    // A P4CONFIG from the process environment takes precedence over the Perforce
                    // setting and is written back to it, so both agree.
                    String originalEnv = System.Environment.GetEnvironmentVariable("P4CONFIG");
                    String p4Config = p4.Run_Set("P4CONFIG");
                    if (!String.IsNullOrEmpty(originalEnv))
                    {
                        log.WarningCtx(LOG_CTX, "P4CONFIG set as user/system Environment Variable: {0}.  Syncing Perforce registry value.", originalEnv);
                        p4.Run_Set("P4CONFIG", originalEnv);
                        p4Config = originalEnv;
                    }

                    // The final value must be a bare file name. Empty becomes ".p4config", and a
                    // value containing ':', '/' or '\' throws, which leaves Install because
                    // SaveSettings is not wrapped there.
                    if (string.IsNullOrEmpty(p4Config))
                    {
                        log.MessageCtx(LOG_CTX, "P4CONFIG not set; initialising to default.");
                        p4Config = ".p4config";
                        p4.Run_Set("P4CONFIG", p4Config);
                    }
                    else if (p4Config.IndexOfAny(new char[] { ':', '/', '\\' }) != -1)
                    {
                        log.ErrorCtx(LOG_CTX, "P4CONFIG set to {0} - it has path info in it. That's crazy. Aborting", p4Config);
                        throw new Exception("P4CONFIG contains path characters, aborting install");
                    }

                    // Create the config file needed in the root directory so it is picked up.
                    HashSet<string> roots = new HashSet<string>();
                    // Roots are lowercased so the HashSet drops a DLC root that equals the project
                    // root apart from letter case.
                    roots.Add(this.m_Config.Project.Root.ToLower());

                    if (this.m_Config.DLCProjects != null)
                    {
                        foreach (IProject dlcProject in this.m_Config.DLCProjects.Values)
                        {
                            // We want to grab the root, e.g. if it is x:\projecthome\dlc\foobar where projecthome is a client defined 
                            // in p4 we only need the first part (not x:\projecthome) as the client root is always the same.
                            DirectoryInfo di = new DirectoryInfo(dlcProject.Root);
                            DirectoryInfo prev = null;
                            // Walks up until the parent is null, leaving prev one level below the
                            // drive root. Example: x:\projecthome\dlc\foobar ends with di = x:\
                            // and prev = x:\projecthome. A DLC root that is itself a drive root
                            // leaves prev null and adds nothing.
                            while (di != null && di.Parent != null)
                            {
                                prev = di;
                                di = di.Parent;
                            }
                            if (prev != null && prev.FullName != null)
                            {
                                roots.Add(prev.FullName.ToLower());
                            }
                        }
                    }

                    // Each root gets a file, named by the P4CONFIG value, that holds client, port
                    // and user. The root folder is created if needed, and WriteAllLines replaces
                    // any existing file.
                    foreach (String p4Root in roots)
                    {
                        String path = Path.Combine(p4Root, p4Config);
                        if (!Directory.Exists(p4Root))
                        {
                            Directory.CreateDirectory(p4Root);
                        }

                        List<String> lines = new List<String>();
                        lines.Add(String.Format("P4CLIENT={0}", p4.Client));
                        lines.Add(String.Format("P4PORT={0}", p4.Port));
                        lines.Add(String.Format("P4USER={0}", p4.User));                        
                        System.IO.File.WriteAllLines(path, lines);
                    }
                }
            }

            // The install time is stamped in UTC just before saving, and SaveLocal's result
            // becomes SaveSettings' result.
            this.m_Config.InstallTime = DateTime.UtcNow;
            return (this.m_Config.SaveLocal());
        }

        /// <summary>
        /// User Environment Variable setting (Registry Modification).
        /// </summary>
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms682653(v=vs.85).aspx
        /// http://www.codeproject.com/Articles/4419/A-C-Wrapper-for-the-Environment-Strings-Registry
        /// <param name="variable"></param>
        /// <param name="value"></param>
        private void SetUserEnvironmentVariable(String variable, string value)
        {
            // Writes HKCU\Environment directly; if that key cannot be opened, nothing is written
            // and no error is raised.
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Environment", true))
            {
                if (null != key)
                {
                    // A null value deletes the variable; the false argument makes a value that is
                    // already missing not an error.
                    if (null == value)
                        key.DeleteValue(variable, false);
                    else
                        key.SetValue(variable, value);
                }
            }
        }

        /// <summary>
        /// Create a Startup menu shortcut for a named application.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="path"></param>
        /// <param name="args"></param>
        private void CreateStartMenuShortcut(String name, String path, String args)
        {
            // Ensure folder exists.            
            if (!Directory.Exists(this.m_appStartMenuPath))
                Directory.CreateDirectory(this.m_appStartMenuPath);

            // An existing shortcut with the same name is overwritten, which refreshes its write
            // time so the tidy-up in CreateShortcuts keeps it.
            String shortcutPath = Path.Combine(this.m_appStartMenuPath, name + ".lnk");
            // A late-bound COM object is created from this class id; its CreateShortcut result is
            // cast to IWshShortcut, filled in, and saved to the .lnk path.
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutPath);
            shortcut.Description = name;
            shortcut.TargetPath = path;
            // The working directory is the folder that contains the target, taken from the command
            // after Subst.
            shortcut.WorkingDirectory = Path.GetDirectoryName(path);
            shortcut.Arguments = args;
            shortcut.Save();
        }
        #endregion
    } // ToolsInstaller class
} // LORVIVIO.Installer namespace
