using System;

namespace LORVIVIO.Platform
{

    /// <summary>
    /// Target platforms of a project branch.
    /// </summary>
    public enum Platform
    {
        Win64,
        PS4,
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
                case Platform.Win64: return ("Windows 64-bit");
                case Platform.PS4: return ("PlayStation 4");
                case Platform.XboxOne: return ("Xbox One");
                default: throw (new ArgumentException("Unknown platform.", "platform"));
            }
        }
    }

} // LORVIVIO.Platform namespace
