using LORVIVIO.Base.Attributes;

namespace LORVIVIO.Installer
{
    /// <summary>
    /// Determines which tool set will be installed
    /// </summary>
    public enum DCCToolSet
    {
        /// <summary>
        /// Do not install
        /// </summary>
        [FieldDisplayName("Do Not Install")]
        DoNotInstall = 0,

        /// <summary>
        /// None
        /// </summary>
        [FieldDisplayName("None")]
        None = 1,

        /// <summary>
        /// Current
        /// </summary>
        [FieldDisplayName("Current")]
        [ToolPath("current")]
        Current = 2,
    }
}
