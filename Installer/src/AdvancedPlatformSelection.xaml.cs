using System.Windows;

namespace Installer
{
    /// <summary>
    /// Interaction logic for AdvancedPlatformSelection.xaml
    /// </summary>
    public partial class AdvancedPlatformSelection : LORVIVIO.Editor.Controls.RsWindow
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedPlatformSelection"/> class.
        /// </summary>
        public AdvancedPlatformSelection()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Setting DialogResult closes the dialog. The owner ignores the result, so selections made
        /// here take effect at once through the shared DataContext.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
        #endregion
    } // Installer.AdvancedPlatformSelection {Class}
} // Installer {Namespace}
