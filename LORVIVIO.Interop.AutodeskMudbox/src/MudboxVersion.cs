using System;
using System.Linq;
using System.Reflection;
using LORVIVIO.Base.Attributes;
using System.Runtime.Serialization;


namespace LORVIVIO.Interop.AutodeskMudbox
{

    /// <summary>
    /// Autodesk Mudbox version enumeration.
    /// </summary>
    /// 
    /// <remarks>
    /// The members of this enumeration have the FieldDisplayName attribute 
    /// defined so the display text can be customised and the RegistryKey 
    /// attribute defining the root Windows registry key where Autodesk stores 
    /// this sofwares install parameters under: 
    ///   HKEY_LOCAL_MACHINE\Software\Autodesk\Common\Mudbox
    /// 
    /// These attributes can be accessed in a type-safe way via:
    ///   - GetDisplayName() which returns (String)
    ///   - RegistryKey() which returns (String)
    ///   
    /// </remarks>
    [DataContract]
    public enum MudboxVersion
    {
        /// <summary>
        /// This placeholder carries no attributes. The MudboxVersionUtils methods throw
        /// ArgumentException for it, and IsInstalled skips it.
        /// </summary>
        [EnumMember]
        None,

        /// <summary>
        /// Each new version needs RegistryKey, FieldDisplayName and ToolPath attributes. The key is
        /// relative to HKEY_LOCAL_MACHINE and must hold a Location value naming the folder that
        /// contains mudbox.exe.
        /// </summary>
        [EnumMember]
        [FieldDisplayName(@"Mudbox 2014")]
        [RegistryKey(@"Software\Autodesk\Common\Mudbox\2014")]
        [ToolPath(@"Mudbox2014")]
        AutodeskMudbox2014,
    }

    /// <summary>
    /// Attributes are found by the member's name. A numeric value with no named member gives a null
    /// FieldInfo and throws NullReferenceException, not ArgumentException. Inherited attributes are
    /// not searched.
    /// </summary>
    public static class MudboxVersionUtils
    {
        #region Static Methods
        /// <summary>
        /// Return FieldDisplayName attribute from a Mudbox version
        /// </summary>
        public static String GetDisplayName(this MudboxVersion version)
        {
            // Only the first FieldDisplayName attribute is used.
            FieldDisplayNameAttribute attr = (version.GetType().GetField(version.ToString()).
                GetCustomAttributes(typeof(FieldDisplayNameAttribute), false) as 
                    FieldDisplayNameAttribute[]).FirstOrDefault();
            if (null != attr)
                return (attr.DisplayName);

            throw (new ArgumentException("Mudbox version has no FieldDisplayName defined."));
        }

        /// <summary>
        /// Return RegistryKey attribute from a Mudbox version
        /// </summary>
        public static String RegistryKey(this MudboxVersion version)
        {
            RegistryKeyAttribute attr = (version.GetType().GetField(version.ToString()).
                GetCustomAttributes(typeof(RegistryKeyAttribute), false) as 
                    RegistryKeyAttribute[]).FirstOrDefault();
            if (null != attr)
                return (attr.Key);

            throw (new ArgumentException("Mudbox version has no Registry Key defined."));
        }

        /// <summary>
        /// Return Tool Path attribute of a Mudbox version.
        /// </summary>
        public static String ToolPath(this MudboxVersion version)
        {
            ToolPathAttribute attr = (version.GetType().GetField(version.ToString()).
                GetCustomAttributes(typeof(ToolPathAttribute), false) as ToolPathAttribute[]).FirstOrDefault();
            if (null != attr)
                return (attr.Path);

            throw (new ArgumentException("Mudbox version has no Tool Path defined."));
        }
        #endregion // Static Methods
    }

} // AutodeskMudbox namespace
