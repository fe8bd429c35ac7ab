using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace LORVIVIO.Editor.Controls.Wizard
{

    /// <summary>
    /// A page of a Wizard.
    /// </summary>
    public class WizardPage : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(String), typeof(WizardPage));

        public String Header
        {
            get { return ((String)this.GetValue(HeaderProperty)); }
            set { this.SetValue(HeaderProperty, value); }
        }
    }

    public class WizardPageChangingEventArgs : CancelEventArgs
    {
        public WizardPage FromPage { get; private set; }
        public WizardPage ToPage { get; private set; }

        public WizardPageChangingEventArgs(WizardPage fromPage, WizardPage toPage)
        {
            this.FromPage = fromPage;
            this.ToPage = toPage;
        }
    }

    public class WizardPageChangedEventArgs : EventArgs
    {
        public WizardPage ToPage { get; private set; }

        public WizardPageChangedEventArgs(WizardPage toPage)
        {
            this.ToPage = toPage;
        }
    }

    /// <summary>
    /// Commands of the wizard's buttons; the window that holds the wizard binds them.
    /// </summary>
    public static class WizardCommands
    {
        public static readonly RoutedUICommand Next = new RoutedUICommand("Next", "Next", typeof(WizardCommands));
        public static readonly RoutedUICommand Previous = new RoutedUICommand("Back", "Previous", typeof(WizardCommands));
        public static readonly RoutedUICommand Cancel = new RoutedUICommand("Cancel", "Cancel", typeof(WizardCommands));
        public static readonly RoutedUICommand Finish = new RoutedUICommand("Finish", "Finish", typeof(WizardCommands));
    }

    /// <summary>
    /// Shows one page at a time, with its header above and Back, Next, Finish and Cancel buttons
    /// below (Themes/Generic.xaml).
    /// </summary>
    [ContentProperty("Pages")]
    public class Wizard : Control
    {
        #region Dependency Properties
        public static readonly DependencyProperty ActivePageProperty =
            DependencyProperty.Register("ActivePage", typeof(WizardPage), typeof(Wizard));
        #endregion // Dependency Properties

        #region Events
        /// <summary>
        /// Raised before the active page changes; setting Cancel keeps the page.
        /// </summary>
        public event EventHandler<WizardPageChangingEventArgs> PageChanging;

        /// <summary>
        /// Raised once the active page has changed.
        /// </summary>
        public event EventHandler<WizardPageChangedEventArgs> PageChanged;
        #endregion // Events

        #region Properties
        public ObservableCollection<WizardPage> Pages { get; private set; }

        /// <summary>
        /// The page shown. Setting it raises PageChanging, then, unless that cancels,
        /// PageChanged.
        /// </summary>
        public WizardPage ActivePage
        {
            get { return ((WizardPage)this.GetValue(ActivePageProperty)); }
            set
            {
                WizardPage fromPage = this.ActivePage;
                if (fromPage == value)
                    return;

                WizardPageChangingEventArgs changing = new WizardPageChangingEventArgs(fromPage, value);
                if (null != this.PageChanging)
                    this.PageChanging(this, changing);
                if (changing.Cancel)
                    return;

                this.SetValue(ActivePageProperty, value);
                if (null != this.PageChanged)
                    this.PageChanged(this, new WizardPageChangedEventArgs(value));
            }
        }

        public int ActivePageIndex
        {
            get { return (this.Pages.IndexOf(this.ActivePage)); }
        }

        protected override IEnumerator LogicalChildren
        {
            get { return (this.Pages.GetEnumerator()); }
        }
        #endregion // Properties

        #region Constructors
        static Wizard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(typeof(Wizard)));
        }

        public Wizard()
        {
            // The pages are logical children, so they inherit the wizard's DataContext.
            this.Pages = new ObservableCollection<WizardPage>();
            this.Pages.CollectionChanged += (sender, e) =>
            {
                if (null != e.OldItems)
                    foreach (Object page in e.OldItems)
                        this.RemoveLogicalChild(page);
                if (null != e.NewItems)
                    foreach (Object page in e.NewItems)
                        this.AddLogicalChild(page);
            };
        }
        #endregion // Constructors

        #region Public Methods
        /// <summary>
        /// Move to the next page; returns whether the wizard moved.
        /// </summary>
        public bool NavigateNext()
        {
            return (this.NavigateTo(this.ActivePageIndex + 1));
        }

        /// <summary>
        /// Move to the previous page; returns whether the wizard moved.
        /// </summary>
        public bool NavigatePrevious()
        {
            return (this.NavigateTo(this.ActivePageIndex - 1));
        }
        #endregion // Public Methods

        #region Private Methods
        private bool NavigateTo(int index)
        {
            if (index < 0 || index >= this.Pages.Count)
                return (false);

            WizardPage page = this.Pages[index];
            this.ActivePage = page;
            return (this.ActivePage == page);
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Editor.Controls.Wizard namespace
