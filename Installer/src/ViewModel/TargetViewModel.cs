/*
 * Represents one platform cell of a branch. One constructor builds it from an ITarget, making it
 * editable and copying the target's enabled state; the other builds it from a bare platform as a
 * read-only, disabled placeholder. Name is the platform's friendly name, which
 * TargetHeaderViewModel uses to match cells to its column. Every real change of IsEnabled makes
 * all of the project's headers recalculate their state.
 */
using LORVIVIO.Platform;
using LORVIVIO.Base.Configuration;
using System;

namespace Installer.ViewModel
{
    internal class TargetViewModel : ViewModelBase
    {
        #region Fields
        private Platform m_ePlatform;
        private String m_sName;
        private bool m_bIsEnabled;
        private bool m_bIsReadOnly;
        private BranchViewModel m_Parent;
        #endregion // Fields

        #region Properties
        public Platform Platform
        {
            get { return m_ePlatform; }
            private set
            {
                if (m_ePlatform != value)
                {
                    m_ePlatform = value;
                    this.NotifyPropertyChanged("Platform");
                }
            }
        }

        public String Name
        {
            get { return m_sName; }
            private set
            {
                if (m_sName != value)
                {
                    m_sName = value;
                    this.NotifyPropertyChanged("Name");
                }
            }
        }

        public bool IsEnabled
        {
            get { return m_bIsEnabled; }
            set
            {
                // Only a real change refreshes the headers. Each header then scans every target in
                // every branch, so one toggle costs a full pass for each header.
                if (this.SetProperty(ref m_bIsEnabled, value))
                {
                    foreach (TargetHeaderViewModel header in this.BranchViewModel.ProjectViewModel.TargetHeaders)
                    {
                        header.UpdateCheckedValue();
                    }
                }
            }
        }

        public bool IsReadOnly
        {
            get { return m_bIsReadOnly; }
            internal set
            {
                if (m_bIsReadOnly != value)
                {
                    m_bIsReadOnly = value;
                    this.NotifyPropertyChanged("IsReadOnly");
                }
            }
        }

        /// <summary>
        /// The inverse of IsReadOnly, exposed for bindings that need the positive sense.
        /// </summary>
        public bool NotReadOnly
        {
            get { return !this.IsReadOnly; }
            set 
            { 
                // The IsReadOnly setter raises its own notification, and NotReadOnly is announced
                // separately, even when the value did not change.
                this.IsReadOnly = !value;
                this.NotifyPropertyChanged("NotReadOnly");
            }
        }

        public BranchViewModel BranchViewModel
        {
            get { return m_Parent; }
        }
        #endregion // Properties

        #region Constructor(s)
        public TargetViewModel(BranchViewModel branch, Platform platform)
        {
            m_Parent = branch;
            m_ePlatform = platform;
            // Headers match targets by this friendly name, not by the platform value.
            m_sName = PlatformUtils.PlatformToFriendlyName(platform);
            m_bIsEnabled = false;
            m_bIsReadOnly = true;
        }

        /// <summary>
        /// Fields are assigned directly, so construction raises no notifications and triggers no
        /// header refresh.
        /// </summary>
        public TargetViewModel(BranchViewModel branch, ITarget target)
        {
            m_Parent = branch;
            m_ePlatform = target.Platform;
            m_sName = PlatformUtils.PlatformToFriendlyName(target.Platform);
            m_bIsEnabled = target.Enabled;
            m_bIsReadOnly = false;
        }
        #endregion // Constructor(s)
    }
} // Installer.ViewModel namespace
