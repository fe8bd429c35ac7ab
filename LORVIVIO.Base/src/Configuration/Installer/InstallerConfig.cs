/*
 * Holds the parsed installer settings in memory: InstallerConfig keeps a list of
 * ApplicationInstall entries, each pairing an application name with its version-name-to-enabled
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Base.Configuration.Installer
{

    internal class InstallerConfig : IInstallerConfig
    {
        public IEnumerable<IApplicationInstall> Installs { get; private set; }

        public InstallerConfig(IEnumerable<IApplicationInstall> installs)
        {
            // ToList runs the incoming query once, here, so later reads of Installs do not
            // re-evaluate the query that produced it.
            this.Installs = installs.ToList();
        }
    }

    internal class ApplicationInstall : IApplicationInstall
    {
        public String Name { get; private set; }
        public IDictionary<String, Boolean> Versions { get; private set; }

        public ApplicationInstall(String name, IDictionary<String, Boolean> versions)
        {
            this.Name = name;
            this.Versions = versions;
        }
    }

} // LORVIVIO.Base.Configuration.Installer namespace
