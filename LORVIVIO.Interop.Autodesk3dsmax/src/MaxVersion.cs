using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using LORVIVIO.Base.Attributes;

namespace LORVIVIO.Interop.Autodesk3dsmax
{

    /// <summary>
    /// Autodesk 3ds Max version enumeration.
    /// </summary>
    /// <remarks>
    /// Each version has the FieldDisplayName, RegistryKey (relative to HKEY_LOCAL_MACHINE, holding
    /// the Installdir value) and ToolPath attributes, and a user config folder in
    /// MaxVersionUtils.UserConfigPath.
    /// </remarks>
    [DataContract]
    public enum MaxVersion
    {
        /// <summary>
        /// Placeholder without attributes.
        /// </summary>
        [EnumMember]
        None,

        [EnumMember]
        [FieldDisplayName(@"3ds Max 2014")]
        [RegistryKey(@"Software\Autodesk\3dsMax\16.0")]
        [ToolPath(@"3dsmax2014")]
        Autodesk3dsmax2014,
    }

    /// <summary>
    /// Attribute and folder helpers of MaxVersion.
    /// </summary>
    public static class MaxVersionUtils
    {
        #region Static Methods
        public static String GetDisplayName(this MaxVersion version)
        {
            return (Attribute<FieldDisplayNameAttribute>(version, "FieldDisplayName").DisplayName);
        }

        public static String RegistryKey(this MaxVersion version)
        {
            return (Attribute<RegistryKeyAttribute>(version, "Registry Key").Key);
        }

        public static String ToolPath(this MaxVersion version)
        {
            return (Attribute<ToolPathAttribute>(version, "Tool Path").Path);
        }

        /// <summary>
        /// Return the per-user settings folder of a 3ds Max version
        /// (<local application data>\Autodesk\3dsMax\<release> - 64bit\ENU).
        /// </summary>
        public static String UserConfigPath(this MaxVersion version, bool is64bit)
        {
            String release;
            switch (version)
            {
                case MaxVersion.Autodesk3dsmax2014: release = "2014"; break;
                default: throw (new ArgumentException("3ds Max version has no user config path defined."));
            }
            return (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Autodesk", "3dsMax", String.Format("{0} - {1}", release, is64bit ? "64bit" : "32bit"), "ENU"));
        }
        #endregion // Static Methods

        #region Private Methods
        private static T Attribute<T>(MaxVersion version, String name) where T : Attribute
        {
            T attr = version.GetType().GetField(version.ToString()).
                GetCustomAttributes(typeof(T), false).Cast<T>().FirstOrDefault();
            if (null != attr)
                return (attr);

            throw (new ArgumentException(String.Format("3ds Max version has no {0} defined.", name)));
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Interop.Autodesk3dsmax namespace
