using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using LORVIVIO.Base.Attributes;

namespace LORVIVIO.Interop.AutodeskMotionBuilder
{

    /// <summary>
    /// Autodesk MotionBuilder version enumeration.
    /// </summary>
    /// <remarks>
    /// Each version has the FieldDisplayName, RegistryKey (relative to HKEY_LOCAL_MACHINE, holding
    /// the InstallPath value) and ToolPath attributes, and a user config folder in
    /// MotionBuilderVersionUtils.UserConfigPath.
    /// </remarks>
    [DataContract]
    public enum MotionBuilderVersion
    {
        /// <summary>
        /// Placeholder without attributes.
        /// </summary>
        [EnumMember]
        None,

        [EnumMember]
        [FieldDisplayName(@"MotionBuilder 2014")]
        [RegistryKey(@"Software\Autodesk\MotionBuilder\2014")]
        [ToolPath(@"motionbuilder2014")]
        AutodeskMotionBuilder2014,
    }

    /// <summary>
    /// Attribute and folder helpers of MotionBuilderVersion.
    /// </summary>
    public static class MotionBuilderVersionUtils
    {
        #region Static Methods
        public static String GetDisplayName(this MotionBuilderVersion version)
        {
            return (Attribute<FieldDisplayNameAttribute>(version, "FieldDisplayName").DisplayName);
        }

        public static String RegistryKey(this MotionBuilderVersion version)
        {
            return (Attribute<RegistryKeyAttribute>(version, "Registry Key").Key);
        }

        public static String ToolPath(this MotionBuilderVersion version)
        {
            return (Attribute<ToolPathAttribute>(version, "Tool Path").Path);
        }

        /// <summary>
        /// Return the per-user config folder of a MotionBuilder version
        /// (<documents>\MB\<release>-x64\config).
        /// </summary>
        public static String UserConfigPath(this MotionBuilderVersion version, bool is64bit)
        {
            String release;
            switch (version)
            {
                case MotionBuilderVersion.AutodeskMotionBuilder2014: release = "2014"; break;
                default: throw (new ArgumentException("MotionBuilder version has no user config path defined."));
            }
            return (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "MB", is64bit ? release + "-x64" : release, "config"));
        }
        #endregion // Static Methods

        #region Private Methods
        private static T Attribute<T>(MotionBuilderVersion version, String name) where T : Attribute
        {
            T attr = version.GetType().GetField(version.ToString()).
                GetCustomAttributes(typeof(T), false).Cast<T>().FirstOrDefault();
            if (null != attr)
                return (attr);

            throw (new ArgumentException(String.Format("MotionBuilder version has no {0} defined.", name)));
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Interop.AutodeskMotionBuilder namespace
