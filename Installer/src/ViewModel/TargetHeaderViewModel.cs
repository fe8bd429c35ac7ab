/*
 * Drives a three-state check box for one platform across all branches of a project. The state
 * summarises IsEnabled of every editable target whose Name matches: all true gives true, all false
 * gives false, and a mix or no matching targets gives null. Checking or unchecking pushes the
 * value into the first matching editable target of each branch and records the platform in the
 * core project's DefaultPlatforms. TargetViewModel.IsEnabled calls UpdateCheckedValue on every
 * header, and _updatingCheckedValue stops that recalculation from being pushed back into the
 * targets.
 */
using LORVIVIO.Platform;
using LORVIVIO.Base.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Installer.ViewModel
{
    internal class TargetHeaderViewModel : ViewModelBase
    {
        #region Fields
        IEnumerable<BranchViewModel> _branches;
        bool? _isChecked;
        string _name;
        bool _updatingCheckedValue = false;
        ProjectViewModel _project;
        Platform _platform;
        #endregion // Fields
        #region Properties

        public string Name
        {
            get { return _name; }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                // The work below happens only when SetProperty reports a change.
                if (SetProperty(ref _isChecked, value))
                {
                    // Both true and null count as enabled for the defaults, since only false makes
                    // value != false false.
                    _project.CoreProject.DefaultPlatforms[_platform] = (value != false);
                    // A null value (mixed) and a recalculation started by UpdateCheckedValue both
                    // stop here, so targets are changed only by a direct check or uncheck.
                    if (!value.HasValue || _updatingCheckedValue)
                    {
                        return;
                    }

                    foreach (BranchViewModel branch in _branches)
                    {
                        foreach (TargetViewModel target in branch.Targets)
                        {
                            // Targets are matched by friendly name, and only the first editable
                            // match in each branch is changed; read-only placeholders stay disabled.
                            if (String.Equals(target.Name, _name) && !target.IsReadOnly)
                            {
                                // Setting IsEnabled makes the target call UpdateCheckedValue on
                                // every header, which recalculates the state without pushing it
                                // back because of the flag.
                                target.IsEnabled = value.Value;
                                break;
                            }
                        }
                    }
                }
            }
        }
        #endregion // Properties

        #region Constructor
        public TargetHeaderViewModel(String name, IEnumerable<BranchViewModel> branches, Platform platform, ProjectViewModel project)
        {
            _name = name;
            _branches = branches;
            _project = project;
            _platform = platform;

            // Uses the same aggregation as UpdateCheckedValue but writes the fields directly, so
            // construction raises no change notifications.
            List<bool> properties = new List<bool>();
            foreach (BranchViewModel branch in branches)
            {
                foreach (TargetViewModel target in branch.Targets)
                {
                    if (String.Equals(target.Name, name) && !target.IsReadOnly)
                    {
                        properties.Add(target.IsEnabled);
                    }
                }
            }

            if (this.AllEqual(properties, true))
            {
                _isChecked = true;
                _project.CoreProject.DefaultPlatforms[_platform] = true;
            }
            else if (this.AllEqual(properties, false))
            {
                _isChecked = false;
                _project.CoreProject.DefaultPlatforms[_platform] = false;
            }
            else
            {
                // Mixed targets, and also a column with no editable targets at all, end up here:
                // the state becomes null and the platform is still recorded as a default.
                _isChecked = null;
                _project.CoreProject.DefaultPlatforms[_platform] = true;
            }

        }
        #endregion // Constructor

        #region Methods
        /// <summary>
        /// Called by TargetViewModel.IsEnabled. The flag lets the IsChecked setter update
        /// DefaultPlatforms while skipping the push into targets.
        /// </summary>
        public void UpdateCheckedValue()
        {
            _updatingCheckedValue = true;

            List<bool> properties = new List<bool>();
            foreach (BranchViewModel branch in _branches)
            {
                foreach (TargetViewModel target in branch.Targets)
                {
                    if (String.Equals(target.Name, _name) && !target.IsReadOnly)
                    {
                        properties.Add(target.IsEnabled);
                    }
                }
            }

            if (this.AllEqual(properties, true))
            {
                IsChecked = true;
            }
            else if (this.AllEqual(properties, false))
            {
                IsChecked = false;
            }
            else
            {
                IsChecked = null;
            }

            _updatingCheckedValue = false;
        }

        /// <summary>
        /// An empty list returns false for both values, which sends the caller to the null case.
        /// For example, [true, true] with value true returns true, and [true, false] returns false.
        /// </summary>
        private bool AllEqual(List<bool> items, bool value)
        {
            if (!items.Any())
            {
                return false;
            }

		    bool firstProp = items.First();
		    if (firstProp != value)
            {
			    return false;
            }

		    return !items.Any(x => x != firstProp);
        }
        #endregion // Methods
    } // TargetHeaderViewModel
}
