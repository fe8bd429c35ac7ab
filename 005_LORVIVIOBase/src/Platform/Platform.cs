using System;

namespace LORVIVIO.Platform
{

    /// <summary>
    /// Target platforms of a project branch.
    /// </summary>
    public enum Platform
    {
        Win32,
        Win64,
        PS3,
        PS4,
        Xbox360,
        XboxOne,
    }

    /// <summary>
    /// Platform helpers.
    /// </summary>
    public static class PlatformUtils
    {
        /// <summary>
        /// Return the name a platform is shown by.
        /// </summary>
        public static String PlatformToFriendlyName(Platform platform)
        {
            switch (platform)
            {
                case Platform.Win32: return ("Windows 32-bit");
                case Platform.Win64: return ("Windows 64-bit");
                case Platform.PS3: return ("PlayStation 3");
                case Platform.PS4: return ("PlayStation 4");
                case Platform.Xbox360: return ("Xbox 360");
                case Platform.XboxOne: return ("Xbox One");
                default: throw (new ArgumentException("Unknown platform.", "platform"));
            }
        }
    }

} // LORVIVIO.Platform namespace
