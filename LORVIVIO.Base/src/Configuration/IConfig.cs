using System;
using System.Collections.Generic;

namespace LORVIVIO.Base.Configuration
{

    /// <summary>
    /// Tools configuration: the project, studios and user types of <tools root>/etc/config.xml,
    /// with the user's own values of <tools root>/local.xml over them.
    /// </summary>
    public interface IConfig
    {
        IProject Project { get; }
        IProject CoreProject { get; }
        IDictionary<String, IProject> DLCProjects { get; }
        IStudioCollection Studios { get; }
        IEnumerable<IUsertype> Usertypes { get; }
        uint Usertype { get; }
        String Username { get; }
        String EmailAddress { get; }
        bool VersionControlEnabled { get; }
        IEnumerable<IVersionControlSettings> VersionControlSettings { get; }
        String ToolsRoot { get; }
        String ToolsConfig { get; }
    }

    /// <summary>
    /// Configuration whose user values can be set and saved to <tools root>/local.xml.
    /// </summary>
    public interface IWritableConfig : IConfig
    {
        new uint Usertype { get; set; }
        new String Username { get; set; }
        new String EmailAddress { get; set; }
        new bool VersionControlEnabled { get; set; }
        new IEnumerable<IVersionControlSettings> VersionControlSettings { get; set; }
        DateTime InstallTime { get; set; }

        /// <summary>
        /// Save the user values; returns false when they could not be written.
        /// </summary>
        bool SaveLocal();
    }

    public interface IProject
    {
        String Name { get; }
        String FriendlyName { get; }
        String Root { get; }
        IDictionary<String, IBranch> Branches { get; }
        IBranch DefaultBranch { get; }
        String DefaultBranchName { get; }
        IDictionary<Platform.Platform, bool> DefaultPlatforms { get; }
        IEnvironment Environment { get; }
    }

    public interface IWritableProject : IProject
    {
        new String DefaultBranchName { get; set; }
        new IBranch DefaultBranch { get; set; }
    }

    public interface IBranch
    {
        String Name { get; }
        String Build { get; }
        String Code { get; }
        String Script { get; }
        String RageCode { get; }
        IDictionary<Platform.Platform, ITarget> Targets { get; }
    }

    public interface ITarget
    {
        Platform.Platform Platform { get; }
        bool Enabled { get; set; }
    }

    public interface IStudio
    {
        String FriendlyName { get; }
        String ActiveDirectoryDomain { get; }
        String DefaultPerforceServer { get; }
    }

    /// <summary>
    /// The studios; ThisStudio is the one whose subnets hold an IPv4 address of this machine
    /// (null when none does).
    /// </summary>
    public interface IStudioCollection : IEnumerable<IStudio>
    {
        IStudio ThisStudio { get; }
    }

    public interface IUsertype
    {
        String FriendlyName { get; }
        uint Flags { get; }
        bool Pseudo { get; }
    }

    public interface IVersionControlSettings
    {
        String Server { get; }
        String Username { get; }
        String Workspace { get; }
    }

    /// <summary>
    /// Replaces the tokens $(toolsroot), $(toolsbin), $(toolsconfig) and $(projroot) with the
    /// configuration's folders.
    /// </summary>
    public interface IEnvironment
    {
        String Subst(String value);
    }

    public class VersionControlSettings : IVersionControlSettings
    {
        public String Server { get; private set; }
        public String Username { get; private set; }
        public String Workspace { get; private set; }

        public VersionControlSettings(String server, String username, String workspace)
        {
            this.Server = server;
            this.Username = username;
            this.Workspace = workspace;
        }
    }

} // LORVIVIO.Base.Configuration namespace
