using System;
using System.ComponentModel;

namespace LORVIVIO.Base.Attributes
{

    /// <summary>
    /// Display name of an enumeration member; read back as a DisplayNameAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class FieldDisplayNameAttribute : DisplayNameAttribute
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public FieldDisplayNameAttribute(String displayName)
            : base(displayName)
        {
        }
    }

} // LORVIVIO.Base.Attributes namespace
