/*
 * Loads the tools configuration. The constructor reads etc/config.xml under the tools root into a
 * Project (with its branches, targets and ConfigEnvironment), the DLC projects, the studios and
 * the user types. ApplyUserValues then lays the user values of config.xml and, when it exists,
 * local.xml over them, in that order, so local.xml wins. SaveLocal writes the current user values
 * back to local.xml in the same element shapes that ApplyUserValues reads, so a save followed by a
 * load gives the same values back. StudioCollection matches this machine's IPv4 addresses against
 * studio subnets on first use, and ConfigEnvironment expands $(...) tokens from the config's
 * folders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace LORVIVIO.Base.Configuration
{

    /// <summary>
    /// Configuration read from <tools root>/etc/config.xml, then from <tools root>/local.xml
    /// (the user's own values, written by SaveLocal) when that exists. Both files give the user
    /// values in the same elements: user, versionControlSettings and project (defaultBranch,
    /// branch/target enabled flags, defaultPlatform).
    /// </summary>
    internal class Config : IWritableConfig
    {
        #region Member Data
        /// <summary>
        /// The one project built from the project element; Project and CoreProject both return it,
        /// and user values are applied to it alone.
        /// </summary>
        private readonly Project m_Project;
        #endregion // Member Data

        #region Properties
        public IProject Project { get { return (this.m_Project); } }
        public IProject CoreProject { get { return (this.m_Project); } }
        /// <summary>
        /// Keyed by each dlc element's name attribute; two dlc elements with the same name make
        /// ToDictionary throw during construction.
        /// </summary>
        public IDictionary<String, IProject> DLCProjects { get; private set; }
        public IStudioCollection Studios { get; private set; }
        public IEnumerable<IUsertype> Usertypes { get; private set; }
        public uint Usertype { get; set; }
        public String Username { get; set; }
        public String EmailAddress { get; set; }
        public bool VersionControlEnabled { get; set; }
        public IEnumerable<IVersionControlSettings> VersionControlSettings { get; set; }
        /// <summary>
        /// Keeps the DateTime default until some user element supplies installTime.
        /// </summary>
        public DateTime InstallTime { get; set; }
        public String ToolsRoot { get; private set; }
        public String ToolsConfig { get; private set; }

        private String LocalFilename
        {
            // Sits directly in the tools root, beside the etc folder rather than inside it.
            get { return (Path.Combine(this.ToolsRoot, "local.xml")); }
        }
        #endregion // Properties

        #region Constructor
        public Config(String toolsRoot)
        {
            this.ToolsRoot = toolsRoot;
            this.ToolsConfig = Path.Combine(toolsRoot, "etc");
            // Starts as an empty array so the property is not null when neither file has
            // versionControlSettings elements.
            this.VersionControlSettings = new IVersionControlSettings[0];

            // A missing or malformed config.xml throws from XDocument.Load and construction fails;
            // there is no fallback file.
            XElement root = XDocument.Load(Path.Combine(this.ToolsConfig, "config.xml")).Root;
            // Each project keeps this Config so its environment can read ToolsRoot and ToolsConfig
            // whenever Subst is called.
            this.m_Project = new Project(this, root.Element("project"));
            this.DLCProjects = root.Elements("dlc").Select(e => new Project(this, e)).ToDictionary(p => p.Name, p => (IProject)p);
            this.Studios = new StudioCollection(root.Elements("studio").Select(s => new Studio(s)).ToList());
            this.Usertypes = root.Elements("usertype").Select(u => new Usertype(u)).ToList();

            // Attributes present in local.xml replace those taken from config.xml, and absent ones
            // leave them as they are, because both passes go through the same keep-if-missing
            // logic.
            this.ApplyUserValues(root);
            if (File.Exists(this.LocalFilename))
                this.ApplyUserValues(XDocument.Load(this.LocalFilename).Root);
        }
        #endregion // Constructor

        #region Public Methods
        public bool SaveLocal()
        {
            try
            {
                // Config.Attribute returns null for a null value, and LINQ to XML skips null
                // content, so an unset name or email is left out and reads back as keep-current;
                // usertype, versionControl and installTime are always written.
                XElement local = new XElement("local",
                    new XElement("user",
                        Attribute("name", this.Username),
                        Attribute("email", this.EmailAddress),
                        new XAttribute("usertype", this.Usertype),
                        new XAttribute("versionControl", this.VersionControlEnabled),
                        new XAttribute("installTime", this.InstallTime)),
                    this.VersionControlSettings.Select(v => new XElement("versionControlSettings",
                        Attribute("server", v.Server), Attribute("username", v.Username), Attribute("workspace", v.Workspace))),
                    this.m_Project.UserValues());
                // Replaces any earlier local.xml as a whole.
                local.Save(this.LocalFilename);
                return (true);
            }
            catch (Exception)
            {
                // Any failure, such as an unwritable folder, shows only as the false result;
                // nothing is rethrown.
                return (false);
            }
        }
        #endregion // Public Methods

        #region Private Methods
        /// <summary>
        /// Each ?? keeps the current value when an attribute is missing; for example, a user
        /// element with only an email attribute changes EmailAddress and leaves Username as
        /// config.xml set it.
        /// </summary>
        private void ApplyUserValues(XElement root)
        {
            XElement user = root.Element("user");
            if (null != user)
            {
                this.Username = (String)user.Attribute("name") ?? this.Username;
                this.EmailAddress = (String)user.Attribute("email") ?? this.EmailAddress;
                // The nullable conversions throw FormatException when the attribute text is not a
                // valid number, boolean or date, which aborts construction.
                this.Usertype = (uint?)user.Attribute("usertype") ?? this.Usertype;
                this.VersionControlEnabled = (bool?)user.Attribute("versionControl") ?? this.VersionControlEnabled;
                this.InstallTime = (DateTime?)user.Attribute("installTime") ?? this.InstallTime;
            }
            // The list is replaced, never merged: any versionControlSettings elements in a later
            // file discard every entry from an earlier one.
            if (root.Elements("versionControlSettings").Any())
            {
                this.VersionControlSettings = root.Elements("versionControlSettings").Select(v => new VersionControlSettings(
                    (String)v.Attribute("server"), (String)v.Attribute("username"), (String)v.Attribute("workspace"))).ToList();
            }
            XElement project = root.Element("project");
            if (null != project)
                this.m_Project.ApplyUserValues(project);
        }

        internal static XAttribute Attribute(String name, Object value)
        {
            // Lets optional values go straight into an XElement constructor, which ignores the
            // null.
            return (null == value ? null : new XAttribute(name, value));
        }
        #endregion // Private Methods
    }

    internal class Project : IWritableProject
    {
        public String Name { get; private set; }
        public String FriendlyName { get; private set; }
        public String Root { get; private set; }
        public IDictionary<String, IBranch> Branches { get; private set; }
        public IBranch DefaultBranch { get; set; }
        public String DefaultBranchName { get; set; }
        public IDictionary<Platform.Platform, bool> DefaultPlatforms { get; private set; }
        public IEnvironment Environment { get; private set; }

        public Project(Config config, XElement element)
        {
            this.Name = (String)element.Attribute("name");
            // Falls back to Name when friendlyName is absent.
            this.FriendlyName = (String)element.Attribute("friendlyName") ?? this.Name;
            this.Root = (String)element.Attribute("root");
            // Branch names must be unique within a project element, or ToDictionary throws.
            this.Branches = element.Elements("branch").Select(b => new Branch(b)).ToDictionary(b => b.Name, b => (IBranch)b);
            this.DefaultPlatforms = new Dictionary<Platform.Platform, bool>();
            // projroot is the root attribute exactly as written; it is not itself token-expanded.
            this.Environment = new ConfigEnvironment(config, this.Root);
        }

        /// <summary>
        /// Apply the default branch, target enabled flags and default platforms of a project
        /// element.
        /// </summary>
        public void ApplyUserValues(XElement element)
        {
            String defaultBranch = (String)element.Attribute("defaultBranch");
            if (null != defaultBranch)
            {
                IBranch branch;
                this.DefaultBranchName = defaultBranch;
                // A name that matches no branch is still kept in DefaultBranchName, while
                // DefaultBranch becomes null.
                this.DefaultBranch = this.Branches.TryGetValue(defaultBranch, out branch) ? branch : null;
            }
            foreach (XElement branchElement in element.Elements("branch"))
            {
                IBranch branch;
                // Branches and targets that config.xml does not define are skipped, so user values
                // can only toggle existing targets and never add new ones.
                if (!this.Branches.TryGetValue((String)branchElement.Attribute("name"), out branch))
                    continue;
                foreach (XElement targetElement in branchElement.Elements("target"))
                {
                    Platform.Platform platform;
                    bool? enabled = (bool?)targetElement.Attribute("enabled");
                    // All three must hold: enabled parses as a boolean, platform names a Platform
                    // member (the match is case-sensitive), and the branch already has that
                    // target.
                    if (enabled.HasValue && Enum.TryParse((String)targetElement.Attribute("platform"), out platform) &&
                        branch.Targets.ContainsKey(platform))
                        branch.Targets[platform].Enabled = enabled.Value;
                }
            }
            foreach (XElement platformElement in element.Elements("defaultPlatform"))
            {
                Platform.Platform platform;
                if (Enum.TryParse((String)platformElement.Attribute("platform"), out platform))
                    this.DefaultPlatforms[platform] = (bool)platformElement.Attribute("enabled");
            }
        }

        /// <summary>
        /// The project element that ApplyUserValues reads back.
        /// </summary>
        public XElement UserValues()
        {
            // Writes every target flag of every branch, not only the changed ones; defaultBranch
            // is written only when a name is set.
            return (new XElement("project",
                Config.Attribute("defaultBranch", this.DefaultBranchName),
                this.Branches.Values.Select(b => new XElement("branch", new XAttribute("name", b.Name),
                    b.Targets.Values.Select(t => new XElement("target",
                        new XAttribute("platform", t.Platform), new XAttribute("enabled", t.Enabled))))),
                this.DefaultPlatforms.Select(p => new XElement("defaultPlatform",
                    new XAttribute("platform", p.Key), new XAttribute("enabled", p.Value)))));
        }
    }

    internal class Branch : IBranch
    {
        public String Name { get; private set; }
        public String Build { get; private set; }
        public String Code { get; private set; }
        public String Script { get; private set; }
        public String RageCode { get; private set; }
        public IDictionary<Platform.Platform, ITarget> Targets { get; private set; }

        public Branch(XElement element)
        {
            this.Name = (String)element.Attribute("name");
            this.Build = (String)element.Attribute("build");
            this.Code = (String)element.Attribute("code");
            this.Script = (String)element.Attribute("script");
            this.RageCode = (String)element.Attribute("rageCode");
            // Each platform attribute must name a Platform member exactly, or Enum.Parse throws; a
            // repeated platform within a branch makes ToDictionary throw.
            this.Targets = element.Elements("target").Select(t => new Target(
                (Platform.Platform)Enum.Parse(typeof(Platform.Platform), (String)t.Attribute("platform")))).
                ToDictionary(t => t.Platform, t => (ITarget)t);
        }
    }

    internal class Target : ITarget
    {
        public Platform.Platform Platform { get; private set; }
        public bool Enabled { get; set; }

        public Target(Platform.Platform platform)
        {
            this.Platform = platform;
            // Targets start enabled; only a user value of enabled="false" turns one off.
            this.Enabled = true;
        }
    }

    internal class Studio : IStudio
    {
        public String FriendlyName { get; private set; }
        public String ActiveDirectoryDomain { get; private set; }
        public String DefaultPerforceServer { get; private set; }
        public IEnumerable<String> Subnets { get; private set; }

        public Studio(XElement element)
        {
            this.FriendlyName = (String)element.Attribute("friendlyName");
            this.ActiveDirectoryDomain = (String)element.Attribute("domain");
            this.DefaultPerforceServer = (String)element.Attribute("perforceServer");
            // The text is trimmed so whitespace around the element content does not reach the
            // parsing in FindThisStudio.
            this.Subnets = element.Elements("subnet").Select(s => s.Value.Trim()).ToList();
        }
    }

    internal class StudioCollection : IStudioCollection
    {
        private readonly IList<Studio> m_Studios;
        /// <summary>
        /// The network interfaces are queried only on the first read of ThisStudio, and that
        /// result, null included, is cached.
        /// </summary>
        private readonly Lazy<IStudio> m_ThisStudio;

        public IStudio ThisStudio { get { return (this.m_ThisStudio.Value); } }

        public StudioCollection(IList<Studio> studios)
        {
            this.m_Studios = studios;
            this.m_ThisStudio = new Lazy<IStudio>(this.FindThisStudio);
        }

        public IEnumerator<IStudio> GetEnumerator()
        {
            return (this.m_Studios.Cast<IStudio>().GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (this.GetEnumerator());
        }

        /// <summary>
        /// The first studio with a subnet ("address/prefix length") that holds one of this
        /// machine's IPv4 addresses.
        /// </summary>
        private IStudio FindThisStudio()
        {
            // Only IPv4 unicast addresses are kept, each packed into a uint so it can be masked.
            List<uint> addresses = NetworkInterface.GetAllNetworkInterfaces().
                SelectMany(n => n.GetIPProperties().UnicastAddresses).
                Where(a => AddressFamily.InterNetwork == a.Address.AddressFamily).
                Select(a => ToUInt32(a.Address)).ToList();
            // When several studios match, the first in config.xml order wins.
            return (this.m_Studios.FirstOrDefault(s => s.Subnets.Any(subnet =>
            {
                String[] parts = subnet.Split('/');
                // A subnet with no "/length" part is treated as a single host, with prefix 32.
                int prefixLength = (parts.Length > 1) ? int.Parse(parts[1]) : 32;
                uint mask = (0 == prefixLength) ? 0 : (uint.MaxValue << (32 - prefixLength));
                uint network = ToUInt32(IPAddress.Parse(parts[0])) & mask;
                return (addresses.Any(a => (a & mask) == network));
            })));
        }

        private static uint ToUInt32(IPAddress address)
        {
            byte[] bytes = address.GetAddressBytes();
            return ((uint)((bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3]));
        }
    }

    internal class Usertype : IUsertype
    {
        public String FriendlyName { get; private set; }
        public uint Flags { get; private set; }
        public bool Pseudo { get; private set; }

        public Usertype(XElement element)
        {
            this.FriendlyName = (String)element.Attribute("friendlyName");
            // The flags attribute is required; when it is missing, the explicit uint conversion of
            // a null XAttribute throws ArgumentNullException.
            this.Flags = (uint)element.Attribute("flags");
            // Pseudo defaults to false when the attribute is absent.
            this.Pseudo = (bool?)element.Attribute("pseudo") ?? false;
        }
    }

    internal class ConfigEnvironment : IEnvironment
    {
        /// <summary>
        /// Matches $(name), where name is one or more word characters; group 1 captures the name.
        /// </summary>
        private static readonly Regex TOKEN = new Regex(@"\$\((\w+)\)");
        private readonly Config m_Config;
        private readonly String m_ProjectRoot;

        public ConfigEnvironment(Config config, String projectRoot)
        {
            this.m_Config = config;
            this.m_ProjectRoot = projectRoot;
        }

        /// <summary>
        /// Replace the known tokens, ignoring case; other text is left as it is.
        /// </summary>
        public String Subst(String value)
        {
            // The table is built on each call, so token values follow the config's current
            // folders.
            IDictionary<String, String> tokens = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase)
            {
                { "toolsroot", this.m_Config.ToolsRoot },
                { "toolsbin", Path.Combine(this.m_Config.ToolsRoot, "bin") },
                { "toolsconfig", this.m_Config.ToolsConfig },
                { "projroot", this.m_ProjectRoot },
            };
            return (TOKEN.Replace(value, m =>
            {
                String replacement;
                // An unknown token keeps its full $(...) text; a known one is replaced regardless
                // of case, so "$(ToolsBin)\a.exe" becomes the tools root's bin folder followed by
                // \a.exe.
                return (tokens.TryGetValue(m.Groups[1].Value, out replacement) ? replacement : m.Value);
            }));
        }
    }

} // LORVIVIO.Base.Configuration namespace
