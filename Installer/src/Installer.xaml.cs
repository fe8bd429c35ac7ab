/*
 * Starts the installer application, builds its main window and runs the wizard that collects
 * settings and performs the install. After the window is shown, App creates a writable config on a
 * background task and only then sets an InstallerViewModel as the window's DataContext; every
 * MainWindow handler casts the wizard's DataContext to that view model. MainWindow guards forward
 * moves by comparing page headers: leaving the user-account page for source control requires a
 * login, and leaving source control for projects requires valid source-control settings when
 * version control is enabled. Finish closes Explorer windows, installs, reports the result and
 * closes the window. Setting IsFinishing before the install lets App's closing handler skip the
 * cancel prompt, which otherwise asks the user and sets exit code 2 when they confirm.
 */
using LORVIVIO.Editor.Controls;
using LORVIVIO.Editor.Controls.Wizard;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Installer.ViewModel;
using LORVIVIO.Interop.Microsoft;
using LORVIVIO.Base.Configuration.Installer;
using LORVIVIO.Base.Configuration;

namespace Installer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public class App : RsApplication
    {
        #region Properties
        /// <summary>
        /// Gets the default theme the application uses when the user hasn't yet made a manual
        /// choice about which theme to use.
        /// </summary>
        protected override ApplicationTheme DefaultTheme
        {
            get { return ApplicationTheme.ExpressionDark; }
        }

        /// <summary>
        /// Identifies the application to the base class by the constant APPNAME, "Installer".
        /// </summary>
        public override string UniqueName
        {
            get { return APPNAME; }
        }

        public override string AuthorEmailAddress
        {
            get { return "*tools@jalbenix.com"; }
        }
        #endregion // Properties

        /// <summary>
        /// WPF windows must be created on a single-threaded apartment thread, so the entry point
        /// carries STAThread.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            App app = new App();
            // The process ends only when the last open window closes, not as soon as the main
            // window closes.
            app.ShutdownMode = ShutdownMode.OnLastWindowClose;
            // Hands startup to the base class in production mode; the window it shows comes from
            // the CreateMainWindow override below.
            OnEntry(app, LORVIVIO.Editor.Controls.ApplicationMode.Production);
        }

        protected override Window CreateMainWindow()
        {
            return new MainWindow();
        }

        /// <summary>
        /// Creating the config runs on a thread-pool task so the window stays responsive; the view
        /// model is assigned only after the await, so handlers that run earlier find no
        /// InstallerViewModel.
        /// </summary>
        protected override async Task OnMainWindowShown(Window mainWindow)
        {
            IWritableConfig config = null;
            // The lambda writes the captured local, and awaiting the task guarantees the write is
            // finished before config is passed on.
            await Task.Run(() => { config = LORVIVIO.Base.Configuration.ConfigFactory.CreateWritableConfig(); });
            mainWindow.DataContext = new InstallerViewModel(this, config);
        }

        #region Methods
        /// <summary>
        /// Closing the main window always needs interaction, namely the prompt in
        /// HandleWindowsClosing; a set that holds only other windows, such as the platform dialog,
        /// closes without it.
        /// </summary>
        public override bool CanCloseWithoutInteraction(ISet<Window> windows)
        {
            if (windows.Contains(this.MainWindow))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Receives the arguments of a second launch and takes args[0] as that launch's executable
        /// path. Returns false only when there are no arguments; after a warning it still returns
        /// true.
        /// </summary>
        protected override bool HandleExternalArgumentsCore(string[] args)
        {
            if (args.Length < 1)
                return false;

            // Check to see if we're currently running from a different location.
            String runningExecutablePath = System.IO.Path.GetFullPath(args[0]);
            // The current process's first command-line argument is its own executable path.
            string currentExecutablePath = System.IO.Path.GetFullPath(Environment.GetCommandLineArgs().First());

            // If the paths don't match then warn the user.
            if (!String.Equals(runningExecutablePath, currentExecutablePath, StringComparison.InvariantCultureIgnoreCase))
            {
                RsMessageBox.Show(
                    String.Format("You've just tried to launch the installer from '{0}' while running the installer from '{1}'.\n\nThis is not supported an you should consider closing the installer to make sure you're running the correct one.", runningExecutablePath, currentExecutablePath),
                    null,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand
                );
            }

            return true;
        }

        public override void HandleWindowsClosing(ISet<Window> windows, System.ComponentModel.CancelEventArgs e)
        {
            // A close that something else already cancelled is left as it is.
            if (e.Cancel)
                return;

            MainWindow window = this.MainWindow as MainWindow;
            if (window == null)
                return;

            // While finishing, the close goes ahead without a prompt, because WizardFinish sets
            // the flag before installing and closes the window itself.
            if (window.IsFinishing)
            {
                e.Cancel = false;
                return;
            }

            // No is the default button, so pressing Enter keeps the installer open and cancels the
            // close.
            if (RsMessageBox.Show(Installer.Resources.StringTable.InstallerCancelConfirm,
                this.ProductName,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question,
                MessageBoxResult.No) == MessageBoxResult.No)
            {
                e.Cancel = true;
            }
            else
            {
                // A confirmed cancel leaves exit code 2 for whatever launched the installer.
                Environment.ExitCode = 2;
            }
        }
        #endregion // Methods

        #region Constants
        private static readonly String APPNAME = "Installer";
        #endregion // Constants
    }

    // MainWindow.xaml.cs
    public partial class MainWindow : LORVIVIO.Editor.Controls.RsWindow
    {
        #region Fields
        /// <summary>
        /// Becomes true when WizardFinish starts the install and is never reset;
        /// App.HandleWindowsClosing reads it through IsFinishing.
        /// </summary>
        private bool _isFinishing;
        #endregion

        #region Constructor(s)
        public MainWindow()
        {
            this.InitializeComponent();
            _isFinishing = false;
            // The first page is activated before the handlers are subscribed, so this initial
            // activation does not reach WizardPageChanging or WizardPageChanged.
            this.Wizard.ActivePage = this.Wizard.Pages.First();
            this.Wizard.PageChanging += this.WizardPageChanging;
            this.Wizard.PageChanged += this.WizardPageChanged;
        }
        #endregion // Constructors

        #region Properties
        internal bool IsFinishing
        {
            get { return _isFinishing; }
        }
        #endregion

        #region RoutedEvents
        /// <summary>
        /// Lets the user query the workspace list again, for example after changing credentials.
        /// </summary>
        private void WorkspaceRefreshClicked(object sender, RoutedEventArgs e)
        {
            InstallerViewModel viewModel = (InstallerViewModel)this.Wizard.DataContext;
            viewModel.TryGetPerforceWorkspaces();
        }

        /// <summary>
        /// Cancelling e keeps the wizard on the current page. Only the two forward transitions
        /// tested below are checked, so moving back or between any other pages always passes.
        /// </summary>
        private void WizardPageChanging(object sender, WizardPageChangingEventArgs e)
        {
            InstallerViewModel viewModel = (InstallerViewModel)this.Wizard.DataContext;
            // Pages are identified by their header text from the string table, so changing a
            // header string changes which transition is guarded.
            if (e.FromPage.Header == Installer.Resources.StringTable.InstallerUserAccount_Header)
            {
                if (e.ToPage.Header == Installer.Resources.StringTable.InstallerSourceControl_Header)
                {
                    if (!viewModel.TryLogin())
                    {
                        e.Cancel = true;
                    }
                }
            }
            else if (e.FromPage.Header == Installer.Resources.StringTable.InstallerSourceControl_Header)
            {
                // The && short-circuits, so TryPerforceSettings runs only when version control is
                // enabled, and its failure is the only case that blocks the move.
                if (e.ToPage.Header == Installer.Resources.StringTable.InstallerProjects_Header &&
                    viewModel.EnabledVersionControl && !viewModel.TryPerforceSettings())
                {
                    e.Cancel = true;
                }
            }
        }

        private void WizardPageChanged(object sender, WizardPageChangedEventArgs e)
        {
            InstallerViewModel viewModel = (InstallerViewModel)this.Wizard.DataContext;
            // Each time the source-control page is entered, blank credentials are seeded from the
            // user-account ones, while values the user already typed are kept.
            if (e.ToPage.Header == Installer.Resources.StringTable.InstallerSourceControl_Header)
            {
                if (String.IsNullOrWhiteSpace(viewModel.PerforceUsername))
                {
                    viewModel.PerforceUsername = viewModel.Username;
                }

                if (String.IsNullOrWhiteSpace(viewModel.PerforcePassword))
                {
                    viewModel.PerforcePassword = viewModel.Password;
                }

                // Runs after the seeding so the workspace query uses the credentials just filled
                // in.
                viewModel.TryGetPerforceWorkspaces();
            }
        }

        private void AdvancedPlatformSelectionClicked(object sender, RoutedEventArgs e)
        {
            AdvancedPlatformSelection selection = new AdvancedPlatformSelection();
            // The dialog shares this window's DataContext, so its bindings edit the same view
            // model. Owner keeps it tied to this window, and ShowDialog blocks until it closes.
            selection.DataContext = this.DataContext;
            selection.Owner = this;
            selection.ShowDialog();
        }

        #region Command Handlers
        /// <summary>
        /// On the projects page, a selected project whose default branch has no enabled target
        /// triggers a warning, and answering No stops the navigation. The check is skipped when no
        /// project or no default branch is selected.
        /// </summary>
        private void WizardNext(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (this.Wizard.ActivePage.Header == Installer.Resources.StringTable.InstallerProjects_Header)
            {
                InstallerViewModel viewModel = (InstallerViewModel)this.Wizard.DataContext;
                if (viewModel.SelectedProject != null && viewModel.SelectedProject.DefaultBranch != null)
                {
                    if (!viewModel.SelectedProject.DefaultBranch.Targets.Any(t => t.IsEnabled))
                    {
                        if (RsMessageBox.Show(Installer.Resources.StringTable.InstallerTargets_Warning, "Installer", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                        {
                            return;
                        }
                    }
                }
            }

            // When there is no further page to move to and the summary page is active, Next acts
            // as Finish. With no active page, nothing happens.
            if (!this.Wizard.NavigateNext())
            {
                if (this.Wizard.ActivePage == null)
                {
                    return;
                }

                if (this.Wizard.ActivePage.Header == Installer.Resources.StringTable.InstallerSummary_Header)
                {
                    WizardCommands.Finish.Execute(null, this.Wizard);
                }
            }
        }

        private void WizardNextCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void WizardPrevious(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            this.Wizard.NavigatePrevious();
        }

        private void WizardPreviousCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void WizardCancel(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        private void WizardCancelCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void WizardFinish(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            bool cancel = false;
            // The prompt appears only when Explorer has open top-level windows; No, the default,
            // abandons Finish before anything is closed or installed.
            if (WindowsExplorer.GetAllTopLevelWindows().Any() && MessageBoxResult.No == RsMessageBox.Show(this, Installer.Resources.StringTable.InstallerSummary_RunningProcesses, this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
            {
                cancel = true;
            }

            if (cancel)
            {
                return;
            }

            // Explorer windows are closed before the install starts.
            WindowsExplorer.CloseAllTopLevelWindows();

            InstallerViewModel viewModel = (InstallerViewModel)this.Wizard.DataContext;

            // Set before Install so that the Close call at the end bypasses the cancel prompt in
            // App.HandleWindowsClosing.
            _isFinishing = true;
            if (viewModel.Install())
            {
                // On success, if Explorer's separate-process flag is off, it is switched on and
                // the user is told to restart; otherwise a plain success message is shown.
                if (!WindowsExplorer.IsSeparateProcessesSet())
                {
                    InstallerViewModel.Log.Message("Windows Explorer separate process flag not set.  Setting and prompting to restart.");
                    WindowsExplorer.SetSeparateProcess(true);
                    RsMessageBox.Show(this, Installer.Resources.StringTable.InstallerSuccessAndRestart, this.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    InstallerViewModel.Log.Message("Windows Explorer separate process flag already set.");
                    RsMessageBox.Show(this, Installer.Resources.StringTable.InstallerSuccess, this.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            else
            {
                RsMessageBox.Show(this, Installer.Resources.StringTable.InstallerFailed, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // The window closes after success and failure alike. Because IsFinishing is set, there
            // is no prompt and exit code 2 is not set.
            Close();
        }

        private void WizardFinishCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Finish is disabled only on the first page.
            e.CanExecute = this.Wizard.ActivePageIndex != 0;
        }
        #endregion // Command Handlers

        #endregion // RoutedEvents

        #region Methods
        protected override void HandleContextHelp()
        {
            // Hands the help entry from the string table to the shell to open.
            System.Diagnostics.Process.Start(Installer.Resources.StringTable.InstallerHelp);
        }
        #endregion // Methods
    }
} // Installer namespace
