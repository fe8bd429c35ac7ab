/*
 * Makes PasswordBox.Password bindable through attached properties. Setting Attach to true
 * subscribes PasswordChanged, which copies the typed text into the Password attached property.
 * Changes made to that property from outside, such as through a binding, are written back into the
 * box by OnPasswordPropertyChanged. The private IsUpdating flag marks writes that come from the
 * box itself, so the callback does not rewrite the box with its own value.
 */
using System.Windows;
using System.Windows.Controls;

namespace Installer
{
    /// <summary>
    /// Just code to setup the passwordbox, the actual bindable property that will be exposed is 'Password'
    /// </summary>
    public static class PasswordBoxHelper
    {
        // Password
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached("Password", typeof(string), typeof(PasswordBoxHelper),
            new FrameworkPropertyMetadata(string.Empty, OnPasswordPropertyChanged));

        // Attached Property used as an alternative attachment point
        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach", typeof(bool), typeof(PasswordBoxHelper),
            new PropertyMetadata(false, Attach));

        // Internal private state tracking property
        private static readonly DependencyProperty IsUpdatingProperty =
            DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordBoxHelper));

        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }

        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        public static string GetPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject dp, string value)
        {
            dp.SetValue(PasswordProperty, value);
        }

        private static bool GetIsUpdating(DependencyObject dp)
        {
            return (bool)dp.GetValue(IsUpdatingProperty);
        }

        private static void SetIsUpdating(DependencyObject dp, bool value)
        {
            dp.SetValue(IsUpdatingProperty, value);
        }

        /// <summary>
        /// The handler is removed before writing and added again afterwards, so setting Password
        /// does not re-enter PasswordChanged. The -= then += pair also means the handler is never
        /// subscribed twice, and it ends up subscribed even if Attach was never set.
        /// </summary>
        private static void OnPasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;

            // Needed to prevent triggering change event below
            passwordBox.PasswordChanged -= PasswordChanged;

            // Skipped when the change came from the box, which already holds this value.
            if (!GetIsUpdating(passwordBox))
            {
                passwordBox.Password = (string)e.NewValue;
            }

            passwordBox.PasswordChanged += PasswordChanged;
        }

        private static void Attach(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;

            if (passwordBox == null)
            {
                return;
            }

            // Unsubscribing when the old value was true means toggling Attach never leaves
            // duplicate handlers.
            if ((bool)e.OldValue)
            {
                passwordBox.PasswordChanged -= PasswordChanged;
            }

            if ((bool)e.NewValue)
            {
                passwordBox.PasswordChanged += PasswordChanged;
            }
        }

        // Event Handlers

        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;

            // The flag surrounds SetPassword so the change callback it triggers sees that the box
            // is the source.
            SetIsUpdating(passwordBox, true);
            SetPassword(passwordBox, passwordBox.Password);
            SetIsUpdating(passwordBox, false);
        }
    }
} // Installer {Namespace}
