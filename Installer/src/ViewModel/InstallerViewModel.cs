/*
 * Backs the installer window: its bindable properties hold the directory login, the Perforce
 * connection, the project branch, the theme, the log level and one DCC toolset choice per
 * supported package. The constructor seeds values from the writable config, then InitConstants
 * builds the option lists and detects which packages are installed, and LoadSettings maps stored
 * config values onto those options; LoadSettings depends on both results, so that order must hold.
 * TryLogin, TryGetPerforceWorkspaces and TryPerforceSettings check user input and attach errors to
 * property names through AddError. Install copies the view state back into the config with
 * SetupConfig and then runs ToolsInstaller, logging through the shared static Log.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.DirectoryServices;
using System.Linq;
using System.Windows;
using LORVIVIO.Base.Configuration;
using LORVIVIO.Base.Configuration.Installer;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Net;
using LORVIVIO.Editor.Controls;
using LORVIVIO.Installer;
using LORVIVIO.Interop.Autodesk3dsmax;
using LORVIVIO.Interop.AutodeskMotionBuilder;
using LORVIVIO.Interop.AutodeskMudbox;
using LORVIVIO.Interop.Microsoft;
using LORVIVIO.SourceControl.Perforce;
using Installer.Resources;
using P4API;

namespace Installer.ViewModel
{
    /// <summary>
    /// Main view model object for the universal installer.
    /// </summary>
    internal class InstallerViewModel : ViewModelBase
    {
        #region Constants

        /// <summary>
        /// Used as the name of the shared log in the static constructor and as the context of every
        /// error that Install and LoadSettings write.
        /// </summary>
        private static readonly string LOG_CTX = "Installer";

        #endregion // Constants

        #region Properties

        /// <summary>
        /// Directory user name read by TryLogin. A change here or in Password recomputes
        /// HasLoginCredentials, so the flag tracks both fields together.
        /// </summary>
        public string Username
        {
            get { return m_sUsername; }
            set
            {
                if (m_sUsername != value)
                {
                    m_sUsername = value;
                    NotifyPropertyChanged("Username");
                    // True only when both fields hold non-blank text. For example, Username "abc"
                    // with Password " " gives false because the password is whitespace only.
                    HasLoginCredentials = (!String.IsNullOrWhiteSpace(m_sPassword) &&
                                           !String.IsNullOrWhiteSpace(m_sUsername) &&
                                           m_sPassword.Length > 0 &&
                                           m_sUsername.Length > 0);
                }
            }
        }
        private string m_sUsername;

        /// <summary>
        /// Perforce user, kept apart from the directory user. It is used by the workspace listing
        /// and the settings check, and SetupConfig writes it into the version-control settings.
        /// LoadSettings fills it only when stored settings exist, so otherwise it stays null after
        /// construction.
        /// </summary>
        public string PerforceUsername
        {
            get { return m_sPerforceUsername; }
            set
            {
                if (m_sPerforceUsername != value)
                {
                    m_sPerforceUsername = value;
                    NotifyPropertyChanged("PerforceUsername");
                }
            }
        }
        private string m_sPerforceUsername;

        /// <summary>
        /// Held only in memory: SetupConfig does not write it to the config.
        /// </summary>
        public string Password
        {
            get { return m_sPassword; }
            set
            {
                if (m_sPassword != value)
                {
                    m_sPassword = value;
                    NotifyPropertyChanged("Password");
                    HasLoginCredentials = (!String.IsNullOrWhiteSpace(m_sPassword) &&
                                           !String.IsNullOrWhiteSpace(m_sUsername) &&
                                           m_sPassword.Length > 0 &&
                                           m_sUsername.Length > 0);
                }
            }
        }
        private string m_sPassword;

        /// <summary>
        /// Passed to the Perforce Connect calls. SetupConfig does not store it in the config
        /// either.
        /// </summary>
        public string PerforcePassword
        {
            get { return m_sPerforcePassword; }
            set 
            {
                if (m_sPerforcePassword != value)
                {
                    m_sPerforcePassword = value;
                    NotifyPropertyChanged("PerforcePassword");
                }
            }
        }
        private string m_sPerforcePassword;

        /// <summary>
        /// Normally derived by the Username and Password setters. The constructor and
        /// ResetToDefaults set it back to false.
        /// </summary>
        public bool HasLoginCredentials
        {
            get { return m_bHasLoginCredentials; }
            set
            {
                if (m_bHasLoginCredentials != value)
                {
                    m_bHasLoginCredentials = value;
                    NotifyPropertyChanged("HasLoginCredentials");
                }
            }
        }
        private bool m_bHasLoginCredentials;

        /// <summary>
        /// Starts false in the constructor and in ResetToDefaults. TryLogin reports its outcome
        /// only through its return value and leaves this flag as it is.
        /// </summary>
        public bool ValidLogin
        {
            get { return m_bValidLogin; }
            set
            {
                if (m_bValidLogin != value)
                {
                    m_bValidLogin = value;
                    NotifyPropertyChanged("ValidLogin");
                }
            }
        }
        private bool m_bValidLogin;

        /// <summary>
        /// Set to true by a successful TryPerforceSettings call, or whenever version control is
        /// switched off. With version control disabled, the Perforce step therefore counts as
        /// valid.
        /// </summary>
        public bool ValidPerforceLogin
        {
            get { return m_bValidPerforceLogin; }
            set
            {
                if (m_bValidPerforceLogin != value)
                {
                    m_bValidPerforceLogin = value;
                    NotifyPropertyChanged("ValidPerforceLogin");
                }
            }
        }
        private bool m_bValidPerforceLogin;

        public string UserEmailAddress
        {
            get { return m_sUserEmailAddress; }
            set
            {
                if (m_sUserEmailAddress != value)
                {
                    m_sUserEmailAddress = value;
                    NotifyPropertyChanged("UserEmailAddress");
                }
            }
        }
        private string m_sUserEmailAddress;

        public string UserStudio
        {
            get { return m_sUserStudio; }
            set
            {
                if (m_sUserStudio != value)
                {
                    m_sUserStudio = value;
                    NotifyPropertyChanged("UserStudio");
                }
            }
        }
        private string m_sUserStudio;

        public IUsertype UserRole
        {
            get { return m_UserRole; }
            set
            {
                if (m_UserRole != value)
                {
                    m_UserRole = value;
                    NotifyPropertyChanged("UserRole");
                }
            }
        }
        private IUsertype m_UserRole;

        public ObservableCollection<IUsertype> AvailableUserRoles
        {
            get { return m_AvailableUserRoles; }
            set
            {
                if (m_AvailableUserRoles != value)
                {
                    m_AvailableUserRoles = value;
                    NotifyPropertyChanged("AvailableUserRoles");
                }
            }
        }
        private ObservableCollection<IUsertype> m_AvailableUserRoles;

        public bool EnabledVersionControl
        {
            get { return m_bEnableVersionControl; }
            set
            {
                if (m_bEnableVersionControl != value)
                {
                    m_bEnableVersionControl = value;
                    // Turning version control off forces ValidPerforceLogin to true, but turning
                    // it back on does not reset it. In the constructor the field starts false, so
                    // the first set to true only notifies; if LoadSettings then applies a stored
                    // false, ValidPerforceLogin becomes true.
                    if (!m_bEnableVersionControl)
                    {
                        ValidPerforceLogin = true;
                    }

                    NotifyPropertyChanged("EnabledVersionControl");
                }
            }
        }
        private bool m_bEnableVersionControl;

        /// <summary>
        /// Only stored and notified; nothing in this class reads it.
        /// </summary>
        public bool OverridePerforceLogin
        {
            get { return m_bOverridePerforceLogin; }
            set
            {
                if (m_bOverridePerforceLogin != value)
                {
                    m_bOverridePerforceLogin = value;
                    NotifyPropertyChanged("OverridePerforceLogin");
                }
            }
        }
        private bool m_bOverridePerforceLogin;

        /// <summary>
        /// The constructor seeds this from the studio's default server. LoadSettings overwrites it
        /// with the stored server text when stored version-control settings exist.
        /// </summary>
        public string PerforceServer
        {
            get { return m_sPerforceServer; }
            set
            {
                if (m_sPerforceServer != value)
                {
                    m_sPerforceServer = value;
                    NotifyPropertyChanged("PerforceServer");
                }
            }
        }
        private string m_sPerforceServer;

        /// <summary>
        /// Filled by TryGetPerforceWorkspaces, which calls Clear on it, so it must already exist
        /// before that call. The constructor creates it for that reason.
        /// </summary>
        public ObservableCollection<string> AvailablePerforceWorkspaces
        {
            get { return m_AvailablePerforceWorkspaces; }
            set
            {
                if (m_AvailablePerforceWorkspaces != value)
                {
                    m_AvailablePerforceWorkspaces = value;
                    NotifyPropertyChanged("AvailablePerforceWorkspaces");
                }
            }
        }
        private ObservableCollection<string> m_AvailablePerforceWorkspaces;

        /// <summary>
        /// Becomes the Perforce client on each connection. When it is blank,
        /// TryGetPerforceWorkspaces fills it with the first workspace it finds.
        /// </summary>
        public string PerforceWorkspace
        {
            get { return m_sPerforceWorkspace; }
            set
            {
                if (m_sPerforceWorkspace != value)
                {
                    m_sPerforceWorkspace = value;
                    NotifyPropertyChanged("PerforceWorkspace");
                }
            }
        }
        private string m_sPerforceWorkspace;

        /// <summary>
        /// Holds a single ProjectViewModel built from config.CoreProject. SetupConfig asks every
        /// entry to write its own settings.
        /// </summary>
        public ObservableCollection<ProjectViewModel> Projects
        {
            get { return m_Projects; }
            set
            {
                if (m_Projects != value)
                {
                    m_Projects = value;
                    NotifyPropertyChanged("Projects");
                }
            }
        }
        private ObservableCollection<ProjectViewModel> m_Projects;

        /// <summary>
        /// Gets or sets the currently selected project view model object.
        /// </summary>
        public ProjectViewModel SelectedProject
        {
            // LoadSettings, SetupConfig and Install all reach DefaultBranch through this value, so
            // the constructor selects the first project before calling LoadSettings.
            get { return m_SelectedProject; }
            set
            {
                if (m_SelectedProject != value)
                {
                    m_SelectedProject = value;
                    NotifyPropertyChanged("SelectedProject");
                }
            }
        }
        private ProjectViewModel m_SelectedProject;

        /// <summary>
        /// Gets or sets the currently selected modern theme.
        /// </summary>
        public ApplicationTheme ModernTheme
        {
            get { return m_eModernTheme; }
            set
            {
                if (m_eModernTheme != value)
                {
                    m_eModernTheme = value;
                    // The theme is applied to the owning application as soon as it changes. This
                    // is why the constructor stores the application before it assigns ModernTheme:
                    // without it this call would fail with a null reference.
                    m_Application.SetTheme(value);
                    NotifyPropertyChanged("ModernTheme");
                }
            }
        }
        private ApplicationTheme m_eModernTheme;

        public ObservableCollection<ApplicationTheme> AvailableThemes
        {
            get { return m_AvailableThemes; }
            set
            {
                if (m_AvailableThemes != value)
                {
                    m_AvailableThemes = value;
                    NotifyPropertyChanged("AvailableThemes");
                }
            }
        }
        private ObservableCollection<ApplicationTheme> m_AvailableThemes;

        public bool CanSelectDCCToolSet3dsmax
        {
            get { return m_CanSelectDCCToolSet3dsmax; }
            set 
            {
                // Set by InitConstants from each package's installed check. Both LoadSettings (for
                // preselection) and Install (for the toolset it passes) decide by this flag.
                base.SetProperty(ref m_CanSelectDCCToolSet3dsmax, value, "CanSelectDCCToolSet3dsmax");
            }
        }
        private bool m_CanSelectDCCToolSet3dsmax;

        public bool CanSelectDCCToolSetMotionBuilder
        {
            get { return m_CanSelectDCCToolSetMotionBuilder; }
            set
            {
                base.SetProperty(ref m_CanSelectDCCToolSetMotionBuilder, value, "CanSelectDCCToolSetMotionBuilder");
            }
        }
        private bool m_CanSelectDCCToolSetMotionBuilder;

        public bool CanSelectDCCToolSetMudbox
        {
            get { return m_CanSelectDCCToolSetMudbox; }
            set
            {
                base.SetProperty(ref m_CanSelectDCCToolSetMudbox, value, "CanSelectDCCToolSetMudbox");
            }
        }
        private bool m_CanSelectDCCToolSetMudbox;

        public DCCToolSetViewModel SelectedDCCToolSet3dsmax
        {
            get { return m_SelectedDCCToolSet3dsmax; }
            // Holds one entry of AvailableDCCToolSets. LoadSettings assigns it by matching a
            // DCCToolSet value; Install reads its ToolSet only when the matching CanSelect flag is
            // true.
            set { base.SetProperty(ref m_SelectedDCCToolSet3dsmax, value, "SelectedDCCToolSet3dsmax"); }
        }
        private DCCToolSetViewModel m_SelectedDCCToolSet3dsmax;

        public DCCToolSetViewModel SelectedDCCToolSetMotionBuilder
        {
            get { return m_SelectedDCCToolSetMotionBuilder; }
            set { base.SetProperty(ref m_SelectedDCCToolSetMotionBuilder, value, "SelectedDCCToolSetMotionBuilder"); }
        }
        private DCCToolSetViewModel m_SelectedDCCToolSetMotionBuilder;

        public DCCToolSetViewModel SelectedDCCToolSetMudbox
        {
            get { return m_SelectedDCCToolSetMudbox; }
            set { base.SetProperty(ref m_SelectedDCCToolSetMudbox, value, "SelectedDCCToolSetMudbox"); }
        }
        private DCCToolSetViewModel m_SelectedDCCToolSetMudbox;

        public bool InstallDCCPythonScripts
        {
            get { return m_InstallDCCPythonScripts; }
            // Passed as the last argument to ToolsInstaller.Install. LoadSettings sets it only in
            // the MotionBuilder branch.
            set { base.SetProperty(ref m_InstallDCCPythonScripts, value, "InstallDCCPythonScripts"); }
        }
        private bool m_InstallDCCPythonScripts;

        /// <summary>
        /// InitConstants rebuilds this list with new view model instances every time it runs,
        /// including after ResetToDefaults.
        /// </summary>
        public ObservableCollection<DCCToolSetViewModel> AvailableDCCToolSets
        {
            get { return m_AvailableDCCToolSets; }
            set
            {
                if (m_AvailableDCCToolSets != value)
                {
                    m_AvailableDCCToolSets = value;
                    NotifyPropertyChanged("AvailableDCCToolSets");
                }
            }
        }
        private ObservableCollection<DCCToolSetViewModel> m_AvailableDCCToolSets;

        /// <summary>
        /// Gets or sets a list of available log levels.
        /// </summary>
        public ObservableCollection<LogLevel> AvailableLogLevels
        {
            // Filled by InitConstants with every LogLevel value, in ascending order of the values
            // underneath them, as Enum.GetValues returns them.
            get { return m_AvailableLogLevels; }
            set
            {
                if (m_AvailableLogLevels != value)
                {
                    m_AvailableLogLevels = value;
                    NotifyPropertyChanged("AvailableLogLevels");
                }
            }
        }
        private ObservableCollection<LogLevel> m_AvailableLogLevels;

        /// <summary>
        /// Gets or sets the currently selected log level.
        /// </summary>
        public LogLevel LogLevel
        {
            get { return m_eLogLevel; }
            set
            {
                if (m_eLogLevel != value)
                {
                    // This class only stores the log level and LogTracing and raises notifications
                    // for them; neither value is passed to Log here.
                    m_eLogLevel = value;
                    NotifyPropertyChanged("LogLevel");
                }
            }
        }
        private LogLevel m_eLogLevel;

        /// <summary>
        /// Gets or sets whether logging tracing messages are displayed.
        /// </summary>
        public bool LogTracing
        {
            get { return m_bLogTracing; }
            set
            {
                if (m_bLogTracing != value)
                {
                    m_bLogTracing = value;
                    NotifyPropertyChanged("LogTracing");
                }
            }
        }
        private bool m_bLogTracing;

        #endregion // Properties

        #region Member Data
        /// <summary>
        /// Installer configuration data that can be written to.
        /// </summary>
        private IWritableConfig m_Config;

        /// <summary>
        /// The application that owns this set of data.  This is really only used to
        /// change the application to color to match the currently selected theme.
        /// </summary>
        private RsApplication m_Application;

        #endregion
        #region Public Data
        /// <summary>
        /// Push log object used by all installer commands.
        /// </summary>
        public static IUniversalLog Log;
        #endregion
        #region Constructor
        /// <summary>
        /// Default constructor.
        /// </summary>
        public InstallerViewModel(RsApplication app, IWritableConfig config)
        {
            // Both references are stored first: the ModernTheme setter calls m_Application, and
            // LoadSettings reads m_Config through the ToolsInstaller it builds.
            m_Config = config;
            m_Application = app;

            // All three flags start false, so no login counts as checked until a Try method
            // succeeds or version control is turned off.
            ValidLogin = false;
            HasLoginCredentials = false;
            ValidPerforceLogin = false;
            // Every studio default below reads ThisStudio. When it is missing, the user sees the
            // message and the process ends with exit code 1, so the code after this block runs
            // only with a studio set.
            if (config.Studios.ThisStudio == null)
            {
                RsMessageBox.Show("Unable to continue, the installer was unable to determine " +
                    "the current studio from the list of subnets inside config.xml",
                    "Installer Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(1);
            }

            // Display text only. For example, friendly name "North" with domain "north.local"
            // gives "North (north.local)".
            UserStudio = String.Format("{0} ({1})", config.Studios.ThisStudio.FriendlyName, config.Studios.ThisStudio.ActiveDirectoryDomain);

            // This is a default only; LoadSettings replaces it with the stored server when one
            // exists.
            PerforceServer = config.Studios.ThisStudio.DefaultPerforceServer;
            EnabledVersionControl = true;

            // SetTheme is reached only if the application's current theme differs from the field's
            // initial enum value.
            ModernTheme = app.CurrentTheme;
            AvailableThemes = new ObservableCollection<ApplicationTheme>(RsApplication.AvailableThemes);

            Projects = new ObservableCollection<ProjectViewModel>();
            Projects.Add(new ProjectViewModel(config.CoreProject));
            // The project is selected before LoadSettings runs, because LoadSettings writes the
            // default branch onto SelectedProject.
            SelectedProject = Projects.FirstOrDefault();

            // Created here because TryGetPerforceWorkspaces clears this collection before filling
            // it.
            AvailablePerforceWorkspaces = new ObservableCollection<string>();

            // InitConstants must run first: LoadSettings checks the CanSelect flags and looks up
            // entries in AvailableDCCToolSets, and both are set by InitConstants. The bool that
            // LoadSettings returns is ignored.
            InitConstants(config);
            LoadSettings(config);
        }

        /// <summary>
        /// Initializes the static members.
        /// </summary>
        static InstallerViewModel()
        {
            // Runs once, before the first use of the type, so one log and its log file are shared
            // by every instance and handed to the installer.
            Log = LogFactory.CreateUniversalLog(LOG_CTX);
            LogFactory.CreateUniversalLogFile(Log);
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Restores defaults without reading the stored user settings. Both usernames become the
        /// Windows login name, the secrets, email and workspace are cleared, the studio server and
        /// the DarkBlue theme are applied, and the project list is rebuilt. LoadSettings is not
        /// called, so the user role and the DCC selections keep their current values. ThisStudio is
        /// read without the check the constructor makes.
        /// </summary>
        public void ResetToDefaults(IConfig config)
        {
            ValidLogin = false;
            HasLoginCredentials = false;
            ValidPerforceLogin = false;
            Username = Environment.UserName;
            PerforceUsername = Environment.UserName;
            Password = String.Empty;
            PerforcePassword = String.Empty;
            UserEmailAddress = String.Empty;
            // Unlike the constructor, this stores only the friendly name, without the domain in
            // parentheses.
            UserStudio = config.Studios.ThisStudio.FriendlyName;

            // ValidPerforceLogin was cleared just above, and turning version control on leaves it
            // false.
            EnabledVersionControl = true;
            PerforceServer = config.Studios.ThisStudio.DefaultPerforceServer;
            PerforceWorkspace = String.Empty;

            // Through the setter, the theme is also applied to the application right away.
            ModernTheme = ApplicationTheme.DarkBlue;

            Projects = new ObservableCollection<ProjectViewModel>();
            Projects.Add(new ProjectViewModel(config.CoreProject));
            SelectedProject = Projects.FirstOrDefault();
            // Reuses the existing collection where possible, so views bound to it stay attached to
            // the same instance.
            if (AvailablePerforceWorkspaces == null)
            {
                AvailablePerforceWorkspaces = new ObservableCollection<string>();
            }
            else
            {
                AvailablePerforceWorkspaces.Clear();
            }

            // Rebuilds the option lists and checks again which packages are installed.
            InitConstants(config);
        }

        /// <summary>
        /// Tries to login with the specified username and password.
        /// This also tries to get the rest of the user's data based off of this.
        /// </summary>
        public bool TryLogin()
        {
            try
            {
                // Errors are keyed by property name. Clearing them first means a successful retry
                // leaves no old errors showing.
                ClearAllErrors("Username");
                ClearAllErrors("Password");

                IStudio studio = m_Config.Studios.ThisStudio;
                IDictionary<String, Object> results;

                // Queries the directory with the entered credentials against the studio's domain.
                // On success, results maps attribute names to their values.
                if (ActiveDirectory.TryGetUserProperties(Username, Password, studio.ActiveDirectoryDomain, out results))
                {
                    if (results.ContainsKey("mail"))
                    {
                        // The first value of the mail attribute becomes the address. A user with
                        // no mail attribute gets the text "unknown" instead.
                        ResultPropertyValueCollection emails = (ResultPropertyValueCollection)results["mail"];
                        UserEmailAddress = (String)emails[0];
                    }
                    else
                    {
                        UserEmailAddress = "unknown";
                    }
                }
                else
                {
                    // The same login error is attached to both fields, and the method returns
                    // false.
                    AddError("Username", StringTableErrors.Login, false);
                    AddError("Password", StringTableErrors.Login, false);
                    return false;
                }
            }
            catch (System.Exception)
            {
                // Any exception, whether from the directory query or from reading the mail value,
                // is treated as a failed login with the same errors.
                AddError("Username", StringTableErrors.Login, false);
                AddError("Password", StringTableErrors.Login, false);
                return false;
            }

            // On success only UserEmailAddress changes; ValidLogin keeps its current value.
            return true;
        }

        /// <summary>
        /// Tries to get all available perforce workspaces.
        /// </summary>
        public bool TryGetPerforceWorkspaces()
        {
            try
            {
                // The list is cleared first, so blank input or a failure leaves it empty.
                AvailablePerforceWorkspaces.Clear();
                // When the user, password or server is missing, the method returns true without
                // connecting. Here true means no error occurred, not that any workspaces were
                // found.
                if (String.IsNullOrWhiteSpace(PerforceUsername) || 
                    String.IsNullOrWhiteSpace(PerforcePassword) ||
                    String.IsNullOrWhiteSpace(PerforceServer))
                {
                    return true;
                }

                using (P4 connection = new P4())
                {
                    // Errors reported by the server do not throw at this level. Exceptions that
                    // still occur go to the catch, and the method returns false.
                    connection.ExceptionLevel = P4ExceptionLevels.NoExceptionOnErrors;
                    connection.Port = PerforceServer;
                    connection.User = PerforceUsername;
                    // The current workspace, which may be empty, is used as the client during the
                    // query.
                    connection.Client = PerforceWorkspace;
                    connection.Connect(PerforcePassword);

                    // Lists the workspaces owned by the Perforce user. Each record's "client"
                    // field holds a workspace name, and records without that field are skipped.
                    P4API.P4RecordSet workFolderRecordSet = connection.Run("clients", new String[] { "-u", PerforceUsername });

                    foreach (P4Record record in workFolderRecordSet)
                    {
                        if (record.Fields.ContainsKey("client"))
                        {
                            AvailablePerforceWorkspaces.Add(record["client"]);
                        }
                    }
                    // An existing choice is kept. A blank one takes the first listed workspace, or
                    // null when none were found.
                    if (String.IsNullOrWhiteSpace(PerforceWorkspace))
                    {
                        PerforceWorkspace = AvailablePerforceWorkspaces.FirstOrDefault();
                    }

                    // The using block still disposes the connection if an exception skips this
                    // call.
                    connection.Disconnect();
                }
                
            }
            catch(System.Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tries to login with the specified perforce settings.
        /// </summary>
        public bool TryPerforceSettings()
        {
            try
            {
                // Errors are cleared per field, so only the failures from this attempt remain.
                ClearAllErrors("PerforceServer");
                ClearAllErrors("PerforceWorkspace");

                // These local checks run before any connection is attempted. The Perforce user
                // name itself is not checked here.
                if (String.IsNullOrWhiteSpace(PerforceServer))
                {
                    AddError("PerforceServer", StringTableErrors.PerforceNoServer, false);
                    return false;
                }

                if (String.IsNullOrWhiteSpace(PerforceWorkspace))
                {
                    AddError("PerforceWorkspace", StringTableErrors.PerforceNoWorkspace, false);
                    return false;
                }

                using (P4 connection = new P4())
                {
                    // Unlike the workspace listing, both errors and warnings throw here. The catch
                    // then attaches the exception message to both fields.
                    connection.ExceptionLevel = P4ExceptionLevels.ExceptionOnBothErrorsAndWarnings;
                    connection.Port = PerforceServer;
                    connection.User = PerforceUsername;
                    connection.Client = PerforceWorkspace;
                    connection.Connect(PerforcePassword);

                    // The connection is checked twice, first without and then with the workspace
                    // check. This way a failure is reported on the server field or on the
                    // workspace field.
                    if (!connection.IsValidConnection(true, false))
                    {
                        // The message is formatted with the port, user and client that were
                        // actually used.
                        AddError(
                            "PerforceServer", 
                            StringTableErrors.PerforceConnection.FormatCurrent(
                                connection.Port,
                                connection.User,
                                connection.Client),
                            false);
                        return false;
                    }

                    if (!connection.IsValidConnection(true, true))
                    {
                        AddError(
                            "PerforceWorkspace",
                            StringTableErrors.PerforceWorkspace.FormatCurrent(
                                connection.Port,
                                connection.User,
                                connection.Client),
                            false);
                        return false;
                    }

                    connection.Disconnect();
                    // This is the only place in the method that sets the flag. A failed check does
                    // not reset it, so a true value from an earlier success, or from disabling
                    // version control, stays.
                    ValidPerforceLogin = true;
                }
            }
            catch (System.Exception ex)
            {
                // The exception text is shown on both fields, because the failing step is not
                // known here.
                AddError("PerforceServer", StringTableErrors.PerforceConnectionOnException.FormatCurrent(ex.Message), false);
                AddError("PerforceWorkspace", StringTableErrors.PerforceWorkspaceOnException.FormatCurrent(ex.Message), false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tries to install all selected options.
        /// </summary>
        public bool Install()
        {
            // Holds the installer's result. An exception returns false after logging instead.
            bool result = true;
            try
            {
                // The view state is written into m_Config before ToolsInstaller is built from it,
                // so the installer sees the chosen user, branch and Perforce settings.
                SetupConfig();
                ToolsInstaller installer = new ToolsInstaller(m_Config);

                DCCToolSet eAutodesk3dsmaxToolSet = DCCToolSet.DoNotInstall;
                // A package that is not installed is always passed as DoNotInstall, whatever
                // toolset is selected for it.
                if (CanSelectDCCToolSet3dsmax)
                {
                    // LoadSettings always assigns this from AvailableDCCToolSets, which has an
                    // entry for every DCCToolSet value, so the selection exists here.
                    eAutodesk3dsmaxToolSet = this.SelectedDCCToolSet3dsmax.ToolSet;
                }

                DCCToolSet eAutodeskMotionBuilderToolSet = DCCToolSet.DoNotInstall;
                if (CanSelectDCCToolSetMotionBuilder)
                {
                    eAutodeskMotionBuilderToolSet = this.SelectedDCCToolSetMotionBuilder.ToolSet;
                }

                DCCToolSet eAutodeskMudboxToolSet = DCCToolSet.DoNotInstall;
                if (CanSelectDCCToolSetMudbox)
                {
                    eAutodeskMudboxToolSet = this.SelectedDCCToolSetMudbox.ToolSet;
                }

                // The same branch key that SetupConfig just wrote into the project.
                String branchName = SelectedProject.DefaultBranch.Key;
                // For example, with only MotionBuilder installed and its Current toolset selected,
                // the call receives DoNotInstall, Current, DoNotInstall and the scripts flag.
                result = installer.Install(
                    Log,
                    branchName,
                    eAutodesk3dsmaxToolSet,
                    eAutodeskMotionBuilderToolSet,
                    eAutodeskMudboxToolSet,
                    InstallDCCPythonScripts);

                // Editor values are saved whenever no exception occurred, even when the installer
                // returned false.
                m_Application.SaveEditorValues();
            }
            catch (Exception ex)
            {
                // The exception is logged under the installer context, and false is returned.
                Log.ToolExceptionCtx(LOG_CTX, ex, "Exception during installation");
                return false;
            }

            return result;
        }

        #endregion // Public Functions

        #region Private Functions

        /// <summary>
        /// Builds the option lists and the installed-package flags. Both the constructor and
        /// ResetToDefaults call it, and each call replaces every list with a new collection.
        /// </summary>
        private void InitConstants(IConfig config)
        {
            AvailableThemes = new ObservableCollection<ApplicationTheme>(RsApplication.AvailableThemes);
            // Contains every LogLevel value, so any stored level has a matching entry.
            AvailableLogLevels = new ObservableCollection<LogLevel>(Enum.GetValues(typeof(LogLevel)).Cast<LogLevel>());
            // One view model is made for each DCCToolSet value, DoNotInstall included. The lookups
            // in LoadSettings depend on DoNotInstall having an entry.
            AvailableDCCToolSets = new ObservableCollection<DCCToolSetViewModel>(
                from t in Enum.GetValues(typeof(DCCToolSet)).Cast<DCCToolSet>()
                    select new DCCToolSetViewModel(t));
            // Pseudo user types are left out, and the rest are sorted by FriendlyName using string
            // comparison. For example, "Programmer" and "Artist" become "Artist", "Programmer".
            List<IUsertype> sortedUsertypes = config.Usertypes.Where(t => !t.Pseudo).ToList();
            sortedUsertypes.Sort((x, y) => x.FriendlyName.CompareTo(y.FriendlyName));
            this.AvailableUserRoles = new ObservableCollection<IUsertype>();
            this.AvailableUserRoles.AddRange(sortedUsertypes);
            // Each flag comes from its package's installed check. These flags decide both the
            // preselection in LoadSettings and what Install passes to the installer.
            CanSelectDCCToolSet3dsmax = Autodesk3dsmax.IsInstalled();
            CanSelectDCCToolSetMotionBuilder = AutodeskMotionBuilder.IsInstalled();
            CanSelectDCCToolSetMudbox = AutodeskMudbox.IsInstalled();
        }

        /// <summary>
        /// Maps the stored config values onto the properties and option lists that InitConstants
        /// built. It always returns true.
        /// </summary>
        private bool LoadSettings(IConfig config)
        {
            Username = config.Username;
            UserEmailAddress = config.EmailAddress;
            // Matches on Flags equal to the stored user type. If nothing matches, the first user
            // type is used. Both lookups search the full Usertypes list, including the Pseudo
            // entries that AvailableUserRoles leaves out, and an empty list makes First throw.
            UserRole = config.Usertypes.Where((u) => (u.Flags == config.Usertype)).FirstOrDefault();
            if (UserRole == null)
            {
                UserRole = config.Usertypes.First();
            }

            // Picks the branch whose key equals the stored default branch name, or else the first
            // branch. An empty branch list makes First throw.
            SelectedProject.DefaultBranch = SelectedProject.Branches.Where((b) => (b.Key.Equals(config.Project.DefaultBranchName))).FirstOrDefault();
            if (SelectedProject.DefaultBranch == null)
            {
                SelectedProject.DefaultBranch = SelectedProject.Branches.First();
            }

            // Goes through the setter, so a stored false also forces ValidPerforceLogin to true.
            EnabledVersionControl = config.VersionControlEnabled;
            // Only the first stored entry is used. With no entries, the server stays at the studio
            // default and the Perforce user and workspace stay unset.
            if (config.VersionControlSettings.Any())
            {
                PerforceUsername = config.VersionControlSettings.First().Username;
                PerforceServer = config.VersionControlSettings.First().Server.ToString();
                PerforceWorkspace = config.VersionControlSettings.First().Workspace;
            }

            // Both objects are built from m_Config, which in the constructor path is the same
            // object as config.
            ToolsInstaller installer = new ToolsInstaller(m_Config);
            IInstallerConfig installerConfig = ConfigFactory.CreateInstallerConfig(m_Config.Project);
            if (CanSelectDCCToolSet3dsmax)
            {
                try
                {
                    // This reads the toolset currently set up for the package so the installer
                    // preselects it. It falls back to the DoNotInstall entry if the read fails.
                    DCCToolSet ts = installer.GetInstalledAutodesk3dsmaxToolSet(Log, installerConfig);
                    // Looks up the entry by enum value; every value has one, so the match
                    // succeeds.
                    SelectedDCCToolSet3dsmax = this.AvailableDCCToolSets.Where(d => (d.ToolSet == ts)).FirstOrDefault();
                }
                catch (Exception)
                {
                    Log.ErrorCtx(LOG_CTX, "Error reading Autodesk 3dsmax toolset setup.");
                    SelectedDCCToolSet3dsmax = this.AvailableDCCToolSets.Where(d => (d.ToolSet == DCCToolSet.DoNotInstall)).FirstOrDefault();
                }
            }
            else
            {
                // A package that is not installed shows the DoNotInstall entry.
                SelectedDCCToolSet3dsmax = this.AvailableDCCToolSets.Where(d => (d.ToolSet == DCCToolSet.DoNotInstall)).FirstOrDefault();
            }

            if (CanSelectDCCToolSetMotionBuilder)
            {
                try
                {
                    DCCToolSet ts = installer.GetInstalledAutodeskMotionBuilderToolSet(Log, installerConfig);
                    // A read failure in this block falls back to DoNotInstall, just as for the
                    // first package.
                    SelectedDCCToolSetMotionBuilder = this.AvailableDCCToolSets.Where(d => (d.ToolSet == ts)).FirstOrDefault();
                    // The scripts flag is read back only for the Current toolset and defaults to
                    // true for any other toolset. After an exception it keeps its previous value.
                    if (ts == DCCToolSet.Current)
                    {
                        InstallDCCPythonScripts = installer.GetInstalledAutodeskMotionBuilderScripts(Log, installerConfig);
                    }
                    else
                    {
                        InstallDCCPythonScripts = true;
                    }
                }
                catch (Exception)
                {
                    Log.ErrorCtx(LOG_CTX, "Error reading Autodesk MotionBuilder toolset setup.");
                    SelectedDCCToolSetMotionBuilder = this.AvailableDCCToolSets.Where(d => (d.ToolSet == DCCToolSet.DoNotInstall)).FirstOrDefault();
                }
            }
            else
            {
                SelectedDCCToolSetMotionBuilder = this.AvailableDCCToolSets.Where(d => (d.ToolSet == DCCToolSet.DoNotInstall)).FirstOrDefault();
            }

            if (CanSelectDCCToolSetMudbox)
            {
                try
                {
                    DCCToolSet ts = installer.GetInstalledAutodeskMudboxToolSet(Log, installerConfig);
                    // Same pattern as the other packages: read the installed toolset, select its
                    // entry, and fall back to DoNotInstall on any exception.
                    SelectedDCCToolSetMudbox = this.AvailableDCCToolSets.Where(d => (d.ToolSet == ts)).FirstOrDefault();
                }
                catch (Exception)
                {
                    Log.ErrorCtx(LOG_CTX, "Error reading Autodesk Mudbox toolset setup.");
                    SelectedDCCToolSetMudbox = this.AvailableDCCToolSets.Where(d => (d.ToolSet == DCCToolSet.DoNotInstall)).FirstOrDefault();
                }
            }
            else
            {
                SelectedDCCToolSetMudbox = this.AvailableDCCToolSets.Where(d => (d.ToolSet == DCCToolSet.DoNotInstall)).FirstOrDefault();
            }

            return true;
        }

        /// <summary>
        /// Writes the view state into m_Config for Install. UserRole and
        /// SelectedProject.DefaultBranch must be set, which LoadSettings ensures. The branch is
        /// then looked up by key in the config project's own Branches.
        /// </summary>
        private void SetupConfig()
        {
            m_Config.Username = this.Username;
            m_Config.EmailAddress = this.UserEmailAddress;
            m_Config.Usertype = this.UserRole.Flags;
            m_Config.VersionControlEnabled = this.EnabledVersionControl;

            ((IWritableProject)m_Config.Project).DefaultBranchName = this.SelectedProject.DefaultBranch.Key;
            ((IWritableProject)m_Config.Project).DefaultBranch = m_Config.Project.Branches[this.SelectedProject.DefaultBranch.Key];

            // Add Perforce settings for this studio.
            IVersionControlSettings settings = 
                new VersionControlSettings(this.PerforceServer, this.PerforceUsername, this.PerforceWorkspace);
            // Replaces any stored settings with this single entry, so extra stored entries are
            // dropped. The Perforce password is not part of it.
            m_Config.VersionControlSettings = new IVersionControlSettings[] { settings };

            // Each project view model writes its own settings into the same config.
            foreach (ProjectViewModel vm in this.Projects)
            {
                vm.SetupConfig(m_Config);
            }
        }
        #endregion
    }
} // Installer.ViewModel namespace
