using System;

namespace LORVIVIO.Base.Attributes
{

    /// <summary>
    /// Windows registry key (relative to a hive) where an application keeps its install
    /// parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class RegistryKeyAttribute : Attribute
    {
        /// <summary>
        /// Registry key.
        /// </summary>
        public String Key { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public RegistryKeyAttribute(String key)
        {
            this.Key = key;
        }
    }

} // LORVIVIO.Base.Attributes namespace
