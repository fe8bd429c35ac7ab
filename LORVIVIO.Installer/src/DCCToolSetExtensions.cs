/*
 * Reads per-member attributes off the DCCToolSet enum by reflection: each method finds the enum
 * field whose name matches the value and returns a string from its attribute. If a member lacks
 * the attribute, the call throws ArgumentException rather than returning null.
 */
using System;
using System.Linq;

namespace LORVIVIO.Installer
{
    public static class DCCToolSetExtensions
    {
        public static string GetDisplayName(this DCCToolSet version)
        {
            var displayName =
                version.GetType().GetField(version.ToString()).
                            GetCustomAttributes(typeof(Base.Attributes.FieldDisplayNameAttribute), false) as
                Base.Attributes.FieldDisplayNameAttribute[];
            // Only the first attribute counts; if there is none, this is null and the throw below
            // runs.
            var firstOrDefault = displayName.FirstOrDefault();
            if (firstOrDefault != null) return firstOrDefault.DisplayName;
            throw new ArgumentException("DCC Tool Set has no FieldDisplayName defined.");
        }

        public static string ToolPath(this DCCToolSet version)
        {
            // Same lookup as GetDisplayName, but reads Path from ToolPathAttribute.
            var toolPath =
                version.GetType().GetField(version.ToString()).
                            GetCustomAttributes(typeof(Base.Attributes.ToolPathAttribute), false) as
                Base.Attributes.ToolPathAttribute[];
            var firstOrDefault = toolPath.FirstOrDefault();
            if (firstOrDefault != null)
                return firstOrDefault.Path;
            throw new ArgumentException("DCC Tool Set has no Tool Path defined.");
        }
    }
}
