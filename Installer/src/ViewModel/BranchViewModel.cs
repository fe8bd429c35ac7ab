/*
 * Represents one branch of a project as a row of platform targets. For each platform in
 * allProjectPlatforms, in that order, the constructor adds either an editable TargetViewModel
 * built from the branch's own target or a read-only, disabled placeholder when the branch has no
 * target for that platform. Because of this, every branch of a project exposes the same sequence
 * of targets, so they line up across branches.
 */
using LORVIVIO.Base.Configuration;
using LORVIVIO.Platform;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Installer.ViewModel
{
    internal class BranchViewModel : ViewModelBase
    {
        #region Fields
        private String m_sKey;
        private ObservableCollection<TargetViewModel> m_Targets;
        private ProjectViewModel m_Parent;
        #endregion // Fields

        #region Properties
        public String Key
        {
            get { return m_sKey; }
            private set
            {
                if (m_sKey != value)
                {
                    m_sKey = value;
                    this.NotifyPropertyChanged("Key");
                }
            }
        }

        public ObservableCollection<TargetViewModel> Targets
        {
            get { return m_Targets; }
            private set
            {
                if (m_Targets != value)
                {
                    m_Targets = value;
                    this.NotifyPropertyChanged("Targets");
                }
            }
        }

        public ProjectViewModel ProjectViewModel
        {
            get { return m_Parent; }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Throws ArgumentException if the parent's core project has no branch under branchName;
        /// the check runs before any field is set.
        /// </summary>
        public BranchViewModel(ProjectViewModel parent, String branchName, IEnumerable<Platform> allProjectPlatforms)
        {
            if (!parent.CoreProject.Branches.ContainsKey(branchName))
            {
                throw new ArgumentException(String.Format("Invalid branch name key '{0}' for project {1}.", branchName, parent.CoreProject.Name), "branchName");
            }
            m_Parent = parent;
            this.Key = branchName;

            IBranch branch = m_Parent.CoreProject.Branches[branchName];
            this.Targets = new ObservableCollection<TargetViewModel>();
            // For example, with project platforms [A, B] and a branch that defines only A, Targets
            // becomes [editable A taken from the branch, read-only placeholder B].
            foreach (Platform platform in allProjectPlatforms)
            {
                if (branch.Targets.ContainsKey(platform))
                {
                    ITarget target = branch.Targets[platform];
                    this.Targets.Add(new TargetViewModel(this, target));
                }
                else
                {
                    this.Targets.Add(new TargetViewModel(this, platform));
                }
            }
        }
        #endregion // Constructor(s)

        #region Overrides
        /// <summary>
        /// Displays that fall back on ToString show the branch key.
        /// </summary>
        public override string ToString()
        {
            return this.Key;
        }
        #endregion // Overrides
    } // BranchViewModel
}
