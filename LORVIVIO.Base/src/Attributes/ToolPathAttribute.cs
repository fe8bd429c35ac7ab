using System;

namespace LORVIVIO.Base.Attributes
{

    /// <summary>
    /// Folder name under the tools tree that belongs to an enumeration member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class ToolPathAttribute : Attribute
    {
        /// <summary>
        /// Tool path.
        /// </summary>
        public String Path { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ToolPathAttribute(String path)
        {
            this.Path = path;
        }
    }

} // LORVIVIO.Base.Attributes namespace
