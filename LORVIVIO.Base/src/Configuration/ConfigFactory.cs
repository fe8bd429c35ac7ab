using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Configuration.Installer;

namespace LORVIVIO.Base.Configuration
{

    /// <summary>
    /// Creates configuration objects.
    /// </summary>
    public static class ConfigFactory
    {
        /// <summary>
        /// Build the configuration. The tools root is the RS_TOOLSROOT environment variable when it
        /// is set, else the folder above the one that holds the running program.
        /// </summary>
        public static IWritableConfig CreateWritableConfig()
        {
            String toolsRoot = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            if (String.IsNullOrEmpty(toolsRoot))
                toolsRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
            return (new Config(toolsRoot));
        }

        /// <summary>
        /// Read the installer configuration (installer.xml in the project's tools config folder).
        /// </summary>
        public static IInstallerConfig CreateInstallerConfig(IProject project)
        {
            String filename = Path.Combine(project.Environment.Subst("$(toolsconfig)"), "installer.xml");
            return (new InstallerConfig(XDocument.Load(filename).Root.Elements("install").Select(
                i => new ApplicationInstall((String)i.Attribute("name"), i.Elements("version").ToDictionary(
                    v => (String)v.Attribute("name"), v => (bool?)v.Attribute("enabled") ?? true)))));
        }
    }

} // LORVIVIO.Base.Configuration namespace
