using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace LORVIVIO.Editor.Controls
{

    /// <summary>
    /// Application window: F1 (the Help command) calls HandleContextHelp, and closing is put to
    /// the RsApplication.
    /// </summary>
    public class RsWindow : Window
    {
        public RsWindow()
        {
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, (sender, e) => this.HandleContextHelp()));
        }

        /// <summary>
        /// Show help for the window.
        /// </summary>
        protected virtual void HandleContextHelp()
        {
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            RsApplication application = Application.Current as RsApplication;
            if (null != application)
                application.OnWindowClosing(this, e);
        }
    }

} // LORVIVIO.Editor.Controls namespace
