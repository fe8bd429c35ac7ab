using System;
using System.Collections.Generic;

namespace LORVIVIO.Base.Configuration.Installer
{

    /// <summary>
    /// Installer configuration (<tools root>/etc/installer.xml): the applications to set up.
    /// </summary>
    public interface IInstallerConfig
    {
        IEnumerable<IApplicationInstall> Installs { get; }
    }

    /// <summary>
    /// An application and its versions (version enumeration name to enabled flag).
    /// </summary>
    public interface IApplicationInstall
    {
        String Name { get; }
        IDictionary<String, Boolean> Versions { get; }
    }

} // LORVIVIO.Base.Configuration.Installer namespace
