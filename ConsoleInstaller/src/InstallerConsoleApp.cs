/*
 * Runs a console tools installation. When any top-level windows are found and popups are allowed,
 * it asks whether to continue and returns 2 if the answer is No. Otherwise it builds the writable
 * and installer configurations and picks the default branch. It reads which 3ds Max, MotionBuilder
 * and Mudbox toolsets are already installed and passes them to the installer, so current choices
 * carry over. The exit code is 0 on success and 1 when the install reports failure or throws.
 */
using System;
using System.Linq;
using System.Windows;

using LORVIVIO.Base.Configuration;
using LORVIVIO.Base.Configuration.Installer;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.OS;
using LORVIVIO.Editor.Controls;
using LORVIVIO.Installer;
using LORVIVIO.Interop.Microsoft;

namespace ConsoleInstaller
{
    public class InstallerConsoleApp : RsConsoleApplication
    {
        #region Program Entry Point

        /// <summary>
        /// Program entry point.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            new InstallerConsoleApp().Run();
        }

        #endregion // Program Entry Point

        #region Constructor

        public InstallerConsoleApp()
        {
            // Registered at construction so that ConsoleMain can later test for it with HasOption
            // and read it through CommandLineOptions; the argument is optional.
            this.RegisterCommandlineArg("default_branch", LongOption.ArgType.Optional,
                "Optional default branch to change the installation to.");
        }

        #endregion // Constructor

        #region Protected Member Functions

        /// <summary>
        /// Console application entry point; called by RsConsoleApplication derived classes.
        /// </summary>
        protected override int ConsoleMain()
        {
            bool runningProcessesFound = false;
            if (WindowsExplorer.GetAllTopLevelWindows().Any())
            {
                // With NoPopups set, no prompt is shown and the run continues even when windows
                // were found; only an explicit No, which is also the preselected button, stops it.
                if (!this.CommandOptions.NoPopups && (MessageBoxResult.No == RsMessageBox.Show(Installer.Resources.StringTable.InstallerSummary_RunningProcesses,
                        Installer.Resources.StringTable.InstallerWindow_Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)))
                {
                    runningProcessesFound = true;
                }
            }
            
            
            if (runningProcessesFound)
            {
                // Exit code 2 marks a run stopped at the prompt, distinct from 1 for a failed
                // installation.
                return (2);
            }

            IWritableConfig config = ConfigFactory.CreateWritableConfig();
            IInstallerConfig installerConfig = ConfigFactory.CreateInstallerConfig(config.Project);
            ToolsInstaller installer = new ToolsInstaller(config);
            string defaultBranch = config.Project.DefaultBranchName;

            // Check for command line branch override
            if (base.CommandLineOptions.HasOption("default_branch") == true)
            {
                String defaultBranchArg = (String)base.CommandLineOptions["default_branch"];
                // A branch name that is not a key in Branches is ignored without a message,
                // leaving the project's DefaultBranchName in place.
                if (config.Project.Branches.ContainsKey(defaultBranchArg) == true)
                    defaultBranch = defaultBranchArg;
            }

            // Do Not Install stands in when reading the installed setup throws, so the install
            // still runs; a failed read is only logged.
            DCCToolSet maxToolSet = DCCToolSet.DoNotInstall;
            DCCToolSet mbToolSet = DCCToolSet.DoNotInstall;
            DCCToolSet mudboxToolSet = DCCToolSet.DoNotInstall;
            bool mobuScripts = false;

            #region Query Local System

            // Figure out what is already installed so if the users hasn't asked for new
            // versions nothing will be changed.
            try
            {
                maxToolSet = installer.GetInstalledAutodesk3dsmaxToolSet(base.Log, installerConfig);
            }
            catch (Exception)
            {
                base.Log.Error("Error reading Autodesk 3dsmax toolset setup.");
            }

            try
            {
                mbToolSet = installer.GetInstalledAutodeskMotionBuilderToolSet(base.Log, installerConfig);
                // Both reads share one try block, so if the toolset read throws, this line never
                // runs and mobuScripts stays false.
                mobuScripts = installer.GetInstalledAutodeskMotionBuilderScripts(base.Log, installerConfig);
            }
            catch (Exception)
            {
                base.Log.Error("Error reading Autodesk MotionBuilder toolset setup.");
            }

            try
            {
                mudboxToolSet = installer.GetInstalledAutodeskMudboxToolSet(base.Log, installerConfig);
            }
            catch (Exception)
            {
                base.Log.Error("Error reading Autodesk Mudbox toolset setup.");
            }

            #endregion // Query Local System

            #region Perform Installation

            bool result;
            try
            {
                result = installer.Install(
                    base.Log,
                    defaultBranch,
                    maxToolSet,
                    mbToolSet,
                    mudboxToolSet,
                    mobuScripts
                );
            }
            catch (Exception ex)
            {
                // Any exception from Install is logged and turned into a false result, so the
                // method returns 1 instead of letting the exception escape.
                base.Log.ToolException(ex, "Exception performing the installation");
                result = false;
            }

            #endregion // Perform Installation

            // Only a true result from Install gives exit code 0.
            if (result == true) return 0;
            return 1;
        }
        #endregion // Protected Member Functions
    }

} // ConsoleInstaller namespace
