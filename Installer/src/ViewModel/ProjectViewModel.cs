using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using LORVIVIO.Base.Configuration;
using LORVIVIO.Platform;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Editor;
using P4API;
using LORVIVIO.Base.Logging;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Base.IO;

namespace Installer.ViewModel
{
    /// <summary>
    /// Presents one project: a branch row per branch and a target header column per distinct target
    /// name, with enabled flags that SetupConfig writes back.
    /// </summary>
    internal class ProjectViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Private field for the <see cref="FriendlyName"/> property.
        /// </summary>
        private string m_sFriendlyName;

        /// <summary>
        /// Private field for the <see cref="Key"/> property.
        /// </summary>
        private string m_sKey;

        /// <summary>
        /// Private field for the <see cref="Branches"/> property.
        /// </summary>
        private ObservableCollection<BranchViewModel> m_Branches;

        private ObservableCollection<TargetHeaderViewModel> m_TargetHeaders;

        /// <summary>
        /// Private field for the <see cref="CoreProject"/> property.
        /// </summary>
        private IProject m_CoreProject;

        /// <summary>
        /// Private field for the <see cref="DefaultBranch"/> property.
        /// </summary>
        private BranchViewModel m_DefaultBranch;

        #endregion Fields

        #region Properties

        public String FriendlyName
        {
            get { return this.m_sFriendlyName; }
            private set
            {
                if (this.m_sFriendlyName != value)
                {
                    this.m_sFriendlyName = value;
                    NotifyPropertyChanged("FriendlyName");
                }
            }
        }

        public String Key
        {
            get { return this.m_sKey; }
            private set
            {
                if (this.m_sKey != value)
                {
                    this.m_sKey = value;
                    NotifyPropertyChanged("Key");
                }
            }
        }

        public ObservableCollection<BranchViewModel> Branches
        {
            get { return this.m_Branches; }
            private set
            {
                // Reference comparison means replacing the collection raises a change
                // notification, but adding or removing items relies on the collection's own
                // notifications.
                if (!ReferenceEquals(this.m_Branches, value))
                {
                    this.m_Branches = value;
                    NotifyPropertyChanged("Branches");
                }
            }
        }

        public ObservableCollection<TargetHeaderViewModel> TargetHeaders
        {
            get { return this.m_TargetHeaders; }
            private set
            {
                if (!ReferenceEquals(this.m_TargetHeaders, value))
                {
                    this.m_TargetHeaders = value;
                    NotifyPropertyChanged("TargetHeaders");
                }
            }
        }

        public IProject CoreProject
        {
            get { return this.m_CoreProject; }
            internal set
            {
                if (!ReferenceEquals(this.m_CoreProject, value))
                {
                    this.m_CoreProject = value;
                    NotifyPropertyChanged("CoreProject");
                }
            }
        }

        /// <summary>
        /// Gets or sets the default branch for this project.
        /// </summary>
        public BranchViewModel DefaultBranch
        {
            get { return this.m_DefaultBranch; }
            set
            {
                if (!ReferenceEquals(this.m_DefaultBranch, value))
                {
                    this.m_DefaultBranch = value;
                    NotifyPropertyChanged("DefaultBranch");
                }
            }
        }

        #endregion Properties

        #region Constructors

        /// <param name="coreProject"></param>
        public ProjectViewModel(IProject coreProject)
        {
            CoreProject = coreProject;
            FriendlyName = coreProject.FriendlyName;
            Key = coreProject.Name;

            // Build up the list of platforms for this project
            IEnumerable<LORVIVIO.Platform.Platform> allProjectPlatforms =
                coreProject.Branches.SelectMany(b => b.Value.Targets).Select(t => t.Value.Platform);
            // Two branches that share a platform would otherwise contribute it twice. Distinct
            // removes the repeat before the list is built.
            allProjectPlatforms = allProjectPlatforms.Distinct();

            List<LORVIVIO.Platform.Platform> projPlatformsList = allProjectPlatforms.ToList();
            // Sorts by friendly name so display order is stable and readable.
            projPlatformsList.Sort((x, y) => PlatformUtils.PlatformToFriendlyName(x).CompareTo(PlatformUtils.PlatformToFriendlyName(y)));

            List<String> sortedBranches = coreProject.Branches.Select(b => b.Key).ToList();
            sortedBranches.Sort((x, y) => x.CompareTo(y));
            Branches = new ObservableCollection<BranchViewModel>();
            // Each branch view model is built from the distinct platforms across every branch, not
            // just its own, so every branch row covers the same platform set, in the friendly-name
            // order built above.
            Branches.AddRange(sortedBranches.Select(b => new BranchViewModel(this, b, projPlatformsList)));

            if (coreProject.DefaultBranch != null)
            {
                // Matches by branch name. If the configured default branch has no view model,
                // FirstOrDefault leaves DefaultBranch null rather than falling back to the first
                // branch.
                DefaultBranch = Branches.Where(b => b.Key.Equals(coreProject.DefaultBranch.Name)).FirstOrDefault();
            }
            else
            {
                // With no configured default, the alphabetically first branch is used. With no
                // branches at all, DefaultBranch stays null.
                DefaultBranch = Branches.FirstOrDefault();
            }

            // Get a distinct list of target names across all branches
            List<TargetHeaderViewModel> allTargetHeaders = new List<TargetHeaderViewModel>();
            List<TargetViewModel> allTargets = new List<TargetViewModel>();
            // Collects one representative target per name, keeping the first seen in sorted branch
            // order. That target's platform becomes the header's platform, so branches that map
            // the same name to different platforms are represented only by the first.
            foreach (BranchViewModel branchVM in Branches)
            {
                foreach (TargetViewModel targetVM in branchVM.Targets)
                {
                    bool duplicate = false;
                    foreach (TargetViewModel distinctTargetVM in allTargets)
                    {
                        if (distinctTargetVM.Name == targetVM.Name)
                        {
                            duplicate = true;
                            break;
                        }
                    }

                    if (!duplicate)
                    {
                        allTargets.Add(targetVM);
                    }
                }
            }

            // For each distinct target name, we need to create a target header that will 
            // encompass all the target values
            foreach (TargetViewModel targetVM in allTargets)
            {
                // Each header receives the whole branch collection so a single column can address
                // the matching target in every branch.
                allTargetHeaders.Add(new TargetHeaderViewModel(targetVM.Name, Branches, targetVM.Platform, this));
            }

            TargetHeaders = new ObservableCollection<TargetHeaderViewModel>(allTargetHeaders);
        }

        #endregion Constructors

        public override string ToString()
        {
            return FriendlyName;
        }

        /// <summary>
        /// Updates the passed in install config with the state in the view model.
        /// </summary>
        /// <param name="config"></param>
        public void SetupConfig(IConfig config)
        {
            foreach (BranchViewModel branchVM in Branches)
            {
                // A branch present in the view model but missing from the supplied config is
                // logged and skipped. The remaining branches are still applied.
                if (!config.CoreProject.Branches.ContainsKey(branchVM.Key))
                {
                    InstallerViewModel.Log.ToolError("Core project does not contain branch: '{0}'.", branchVM.Key);
                    continue;
                }

                IBranch coreBranch = config.CoreProject.Branches[branchVM.Key];
                foreach (TargetViewModel targetVM in branchVM.Targets)
                {
                    // Targets are matched by platform, not by name. A platform the config branch
                    // lacks is skipped silently, and the config target keeps its current Enabled
                    // value.
                    if (!coreBranch.Targets.ContainsKey(targetVM.Platform))
                    {
                        // Not logged, as it could be desired to not have the platform
                        continue;
                    }

                    // Only the Enabled flag is written back. Every other target setting in the
                    // config is left as it was.
                    coreBranch.Targets[targetVM.Platform].Enabled = targetVM.IsEnabled;
                }
            }
        }
    } // ProjectViewModel
} // Installer.ViewModel
