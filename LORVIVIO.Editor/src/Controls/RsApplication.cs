using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;

namespace LORVIVIO.Editor.Controls
{

    /// <summary>
    /// Colour themes an application can switch among.
    /// </summary>
    public enum ApplicationTheme
    {
        ExpressionDark,
        DarkBlue,
    }

    /// <summary>
    /// How an application runs.
    /// </summary>
    public enum ApplicationMode
    {
        /// <summary>
        /// Unhandled exceptions are shown, with the address to report them to, and the
        /// application goes on.
        /// </summary>
        Production,
    }

    /// <summary>
    /// WPF application that runs one instance per UniqueName, creates and shows its main window,
    /// and keeps the user's theme.
    /// </summary>
    public abstract class RsApplication : Application
    {
        #region Member Data
        private ApplicationTheme m_CurrentTheme;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Theme used until the user has chosen one.
        /// </summary>
        protected abstract ApplicationTheme DefaultTheme { get; }

        /// <summary>
        /// Name that identifies the running instance.
        /// </summary>
        public abstract String UniqueName { get; }

        /// <summary>
        /// Address that errors are reported to.
        /// </summary>
        public abstract String AuthorEmailAddress { get; }

        /// <summary>
        /// Name of the application in message boxes: the product of its assembly.
        /// </summary>
        public String ProductName
        {
            get
            {
                AssemblyProductAttribute product = this.GetType().Assembly.GetCustomAttribute<AssemblyProductAttribute>();
                return (null != product ? product.Product : this.UniqueName);
            }
        }

        public ApplicationTheme CurrentTheme
        {
            get { return (this.m_CurrentTheme); }
        }

        public static IEnumerable<ApplicationTheme> AvailableThemes
        {
            get { return (Enum.GetValues(typeof(ApplicationTheme)).Cast<ApplicationTheme>()); }
        }

        private String SettingsKey
        {
            get { return (@"Software\LORVIVIO\" + this.UniqueName); }
        }
        #endregion // Properties

        #region Static Methods
        /// <summary>
        /// Run the application, unless an instance with the same UniqueName is running: then
        /// hand this executable's path and arguments to that instance and return.
        /// </summary>
        public static void OnEntry(RsApplication app, ApplicationMode mode)
        {
            String name = String.Format("LORVIVIO.{0}.{1}", app.UniqueName, Process.GetCurrentProcess().SessionId);
            bool firstInstance;
            using (Mutex mutex = new Mutex(true, name, out firstInstance))
            {
                if (!firstInstance)
                {
                    using (NamedPipeClientStream client = new NamedPipeClientStream(".", name, PipeDirection.Out))
                    {
                        client.Connect(5000);
                        using (StreamWriter writer = new StreamWriter(client))
                        {
                            foreach (String arg in Environment.GetCommandLineArgs())
                                writer.WriteLine(arg);
                        }
                    }
                    return;
                }

                if (ApplicationMode.Production == mode)
                    app.DispatcherUnhandledException += app.OnUnhandledException;
                Thread listener = new Thread(() => app.ListenForArguments(name));
                listener.IsBackground = true;
                listener.Start();
                app.Run();
            }
        }
        #endregion // Static Methods

        #region Public Methods
        /// <summary>
        /// Whether the windows may close without asking the user.
        /// </summary>
        public virtual bool CanCloseWithoutInteraction(ISet<Window> windows)
        {
            return (true);
        }

        /// <summary>
        /// Asked when windows close that CanCloseWithoutInteraction holds back; may cancel.
        /// </summary>
        public virtual void HandleWindowsClosing(ISet<Window> windows, CancelEventArgs e)
        {
        }

        public void SetTheme(ApplicationTheme theme)
        {
            Color background = (ApplicationTheme.DarkBlue == theme) ? Color.FromRgb(0x1E, 0x2A, 0x3F) : Color.FromRgb(0x2D, 0x2D, 0x30);
            Color control = (ApplicationTheme.DarkBlue == theme) ? Color.FromRgb(0x2E, 0x40, 0x5E) : Color.FromRgb(0x3F, 0x3F, 0x46);
            this.Resources[SystemColors.WindowBrushKey] = new SolidColorBrush(background);
            this.Resources[SystemColors.ControlBrushKey] = new SolidColorBrush(control);
            this.Resources[SystemColors.WindowTextBrushKey] = Brushes.WhiteSmoke;
            this.Resources[SystemColors.ControlTextBrushKey] = Brushes.WhiteSmoke;
            this.m_CurrentTheme = theme;
        }

        /// <summary>
        /// Keep the current theme for the next start.
        /// </summary>
        public void SaveEditorValues()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(this.SettingsKey))
                key.SetValue("Theme", this.CurrentTheme.ToString());
        }
        #endregion // Public Methods

        #region Protected Methods
        protected abstract Window CreateMainWindow();

        /// <summary>
        /// Called once the main window is shown.
        /// </summary>
        protected virtual Task OnMainWindowShown(Window mainWindow)
        {
            return (Task.FromResult(0));
        }

        /// <summary>
        /// Receives the executable path and arguments of a second launch; returns whether they
        /// were handled.
        /// </summary>
        protected virtual bool HandleExternalArgumentsCore(String[] args)
        {
            return (false);
        }

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            ApplicationTheme theme;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(this.SettingsKey))
            {
                if (null == key || !Enum.TryParse((String)key.GetValue("Theme"), out theme))
                    theme = this.DefaultTheme;
            }
            this.SetTheme(theme);

            Window mainWindow = this.CreateMainWindow();
            this.MainWindow = mainWindow;
            mainWindow.Show();
            await this.OnMainWindowShown(mainWindow);
        }
        #endregion // Protected Methods

        #region Internal Methods
        /// <summary>
        /// Called by RsWindow when it is closing.
        /// </summary>
        internal void OnWindowClosing(Window window, CancelEventArgs e)
        {
            ISet<Window> windows = new HashSet<Window>() { window };
            if (!this.CanCloseWithoutInteraction(windows))
                this.HandleWindowsClosing(windows, e);
        }
        #endregion // Internal Methods

        #region Private Methods
        private void ListenForArguments(String pipeName)
        {
            while (true)
            {
                List<String> args = new List<String>();
                using (NamedPipeServerStream server = new NamedPipeServerStream(pipeName, PipeDirection.In))
                {
                    server.WaitForConnection();
                    using (StreamReader reader = new StreamReader(server))
                    {
                        String line;
                        while (null != (line = reader.ReadLine()))
                            args.Add(line);
                    }
                }
                this.Dispatcher.BeginInvoke(new Action(() => this.HandleExternalArgumentsCore(args.ToArray())));
            }
        }

        private void OnUnhandledException(Object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            RsMessageBox.Show(String.Format("An unexpected error occurred:\n\n{0}\n\nPlease report it to {1}.",
                e.Exception.Message, this.AuthorEmailAddress), null, MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Editor.Controls namespace
