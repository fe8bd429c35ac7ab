using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LORVIVIO.Interop.Microsoft.Windows
{

    /// <summary>
    /// SendMessageTimeout flags.
    /// </summary>
    [Flags]
    public enum SendMessageTimeoutFlags : uint
    {
        /// <summary>
        /// Return without waiting for the time-out when the receiving thread appears to hang.
        /// </summary>
        SMTO_ABORTIFHUNG = 0x0002,
    }

    /// <summary>
    /// user32.dll functions.
    /// </summary>
    public static class User32
    {
        internal const uint WM_CLOSE = 0x0010;

        internal delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        /// <summary>
        /// Send a message with a string parameter and wait at most timeout milliseconds for it to
        /// be handled; result receives the message's result.
        /// </summary>
        public static IntPtr SendMessageTimeout(IntPtr hWnd, uint msg, IntPtr wParam, String lParam,
            SendMessageTimeoutFlags flags, uint timeout, out int result)
        {
            UIntPtr messageResult;
            IntPtr returnValue = NativeSendMessageTimeout(hWnd, msg, wParam, lParam, flags, timeout, out messageResult);
            result = (int)messageResult.ToUInt64();
            return (returnValue);
        }

        [DllImport("user32.dll", EntryPoint = "SendMessageTimeoutW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr NativeSendMessageTimeout(IntPtr hWnd, uint msg, IntPtr wParam, String lParam,
            SendMessageTimeoutFlags flags, uint timeout, out UIntPtr result);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr FindWindow(String className, String windowName);

        [DllImport("user32.dll")]
        internal static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
    }

} // LORVIVIO.Interop.Microsoft.Windows namespace
