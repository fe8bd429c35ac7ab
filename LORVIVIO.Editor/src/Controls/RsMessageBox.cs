/*
 * Every overload forwards to the six-argument Show, passing null for a missing owner and None for
 * a missing image or default result. That method fills a null caption from the running
 * RsApplication's ProductName, or from the entry assembly's name when the current application is
 * not an RsApplication. It then calls the WPF MessageBox with or without an owner.
 */
using System;
using System.Reflection;
using System.Windows;

namespace LORVIVIO.Editor.Controls
{

    /// <summary>
    /// Message boxes; a null caption means the application's ProductName.
    /// </summary>
    public static class RsMessageBox
    {
        public static MessageBoxResult Show(String text, String caption, MessageBoxButton button)
        {
            return (Show(null, text, caption, button, MessageBoxImage.None, MessageBoxResult.None));
        }

        public static MessageBoxResult Show(String text, String caption, MessageBoxButton button, MessageBoxImage image)
        {
            return (Show(null, text, caption, button, image, MessageBoxResult.None));
        }

        public static MessageBoxResult Show(String text, String caption, MessageBoxButton button, MessageBoxImage image,
            MessageBoxResult defaultResult)
        {
            return (Show(null, text, caption, button, image, defaultResult));
        }

        public static MessageBoxResult Show(Window owner, String text, String caption, MessageBoxButton button)
        {
            return (Show(owner, text, caption, button, MessageBoxImage.None, MessageBoxResult.None));
        }

        public static MessageBoxResult Show(Window owner, String text, String caption, MessageBoxButton button,
            MessageBoxImage image)
        {
            return (Show(owner, text, caption, button, image, MessageBoxResult.None));
        }

        /// <summary>
        /// Show a message box; with no owner it belongs to no window.
        /// </summary>
        public static MessageBoxResult Show(Window owner, String text, String caption, MessageBoxButton button,
            MessageBoxImage image, MessageBoxResult defaultResult)
        {
            // Only null is replaced here; an empty caption is shown as it is.
            if (null == caption)
            {
                RsApplication application = Application.Current as RsApplication;
                // ProductName itself falls back to the application's UniqueName when its assembly
                // has no product attribute.
                caption = (null != application) ? application.ProductName : Assembly.GetEntryAssembly().GetName().Name;
            }
            // WPF MessageBox.Show has separate owner and ownerless overloads, so a null owner
            // selects the ownerless one.
            if (null == owner)
                return (MessageBox.Show(text, caption, button, image, defaultResult));
            return (MessageBox.Show(owner, text, caption, button, image, defaultResult));
        }
    }

} // LORVIVIO.Editor.Controls namespace
