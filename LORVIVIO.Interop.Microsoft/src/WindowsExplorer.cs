using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LORVIVIO.Interop.Microsoft.Windows;
using Microsoft.Win32;

namespace LORVIVIO.Interop.Microsoft
{

    /// <summary>
    /// Windows Explorer: its folder windows, its taskbar and its separate-process setting.
    /// </summary>
    public static class WindowsExplorer
    {
        #region Constants
        private const String ADVANCED_KEY = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced";
        private const String SEPARATE_PROCESS = "SeparateProcess";
        private static readonly String[] FOLDER_WINDOW_CLASSES = new String[] { "CabinetWClass", "ExploreWClass" };
        #endregion // Constants

        /// <summary>
        /// Return Explorer's visible top-level folder windows.
        /// </summary>
        public static IEnumerable<IntPtr> GetAllTopLevelWindows()
        {
            List<IntPtr> windows = new List<IntPtr>();
            User32.EnumWindows((hWnd, lParam) =>
            {
                StringBuilder className = new StringBuilder(256);
                User32.GetClassName(hWnd, className, className.Capacity);
                if (User32.IsWindowVisible(hWnd) && FOLDER_WINDOW_CLASSES.Contains(className.ToString()))
                    windows.Add(hWnd);
                return (true);
            }, IntPtr.Zero);
            return (windows);
        }

        /// <summary>
        /// Send WM_CLOSE to Explorer's top-level folder windows.
        /// </summary>
        public static void CloseAllTopLevelWindows()
        {
            foreach (IntPtr hWnd in GetAllTopLevelWindows())
                User32.PostMessage(hWnd, User32.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Returns true iff Explorer opens folder windows in a separate process.
        /// </summary>
        public static bool IsSeparateProcessesSet()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ADVANCED_KEY))
            {
                return (null != key && 1 == Convert.ToInt32(key.GetValue(SEPARATE_PROCESS, 0)));
            }
        }

        /// <summary>
        /// Set whether Explorer opens folder windows in a separate process.
        /// </summary>
        public static void SetSeparateProcess(bool separate)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ADVANCED_KEY))
            {
                key.SetValue(SEPARATE_PROCESS, separate ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Return the id of the process that owns the taskbar (0 when there is none).
        /// </summary>
        public static int GetTaskbarProcessId()
        {
            uint processId;
            User32.GetWindowThreadProcessId(User32.FindWindow("Shell_TrayWnd", null), out processId);
            return ((int)processId);
        }
    }

} // LORVIVIO.Interop.Microsoft namespace
