/*
 * Tests the installer view models built over the config from a TestToolsRoot. Branches are sorted
 * by name, and every branch lists every platform in friendly-name order, with read-only
 * placeholders where a branch lacks one. Each target header's tri-state check follows the editable
 * targets in all branches; setting a header changes those targets and the project's
 * DefaultPlatforms. A last test covers the error and warning bookkeeping in ViewModelBase and the
 * ErrorsChanged events it raises.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Installer.ViewModel;
using LORVIVIO.Base.Configuration;
using Xunit;
using Platforms = LORVIVIO.Platform.Platform;

namespace LORVIVIO.Tests
{
    public class InstallerViewModelTests
    {
        /// <summary>
        /// The three platforms from the fixture, in friendly-name order. Each branch view model
        /// shows all three even where its config lists fewer.
        /// </summary>
        private static readonly String[] FRIENDLY_ORDER = new[] { "PlayStation 4", "Windows 64-bit", "Xbox One" };

        [Fact]
        public void ProjectHasSortedBranchesWithTargetsInFriendlyNameOrder()
        {
            using (new TestToolsRoot())
            {
                ProjectViewModel project = new ProjectViewModel(ConfigFactory.CreateWritableConfig().CoreProject);
                // Sorting by name puts dev first, so Branches[0] is dev and Branches[1] is main in
                // the rest of this class.
                Assert.Equal(new[] { "dev", "main" }, project.Branches.Select(b => b.Key));
                Assert.All(project.Branches, b => Assert.Equal(FRIENDLY_ORDER, b.Targets.Select(t => t.Name)));
                Assert.Equal(FRIENDLY_ORDER, project.TargetHeaders.Select(h => h.Name));
                Assert.Equal("main", project.DefaultBranch.Key);

                // main does not list PS4, so its PS4 entry is a read-only, disabled placeholder.
                // Targets[1] is Win64, disabled by enabled='false', and Targets[2] is Xbox One.
                TargetViewModel placeholder = project.Branches[1].Targets[0];
                Assert.Equal(Platforms.PS4, placeholder.Platform);
                Assert.True(placeholder.IsReadOnly);
                Assert.False(placeholder.IsEnabled);
                Assert.False(project.Branches[1].Targets[1].IsEnabled);
                Assert.True(project.Branches[1].Targets[2].IsEnabled);
            }
        }

        [Fact]
        public void ProjectWithoutDefaultBranchTakesTheFirst()
        {
            using (new TestToolsRoot())
            {
                IProject coreProject = ConfigFactory.CreateWritableConfig().CoreProject;
                ((IWritableProject)coreProject).DefaultBranch = null;
                // With no default branch set, the view model takes the first branch in sorted
                // order, which is dev.
                Assert.Equal("dev", new ProjectViewModel(coreProject).DefaultBranch.Key);
            }
        }

        [Fact]
        public void HeaderStateFollowsTheEditableTargetsAndPushesAChoiceToEveryBranch()
        {
            using (new TestToolsRoot())
            {
                IProject coreProject = ConfigFactory.CreateWritableConfig().CoreProject;
                ProjectViewModel project = new ProjectViewModel(coreProject);
                TargetHeaderViewModel win64 = project.TargetHeaders.Single(h => h.Name == "Windows 64-bit");
                // Win64 is enabled in dev but disabled in main, so the header shows null for a
                // mixed state.
                Assert.Null(win64.IsChecked);
                Assert.True(coreProject.DefaultPlatforms[Platforms.Win64]);
                // The Xbox One header is true even though dev has only a placeholder there, so
                // read-only placeholders are left out of the header state.
                Assert.True(project.TargetHeaders.Single(h => h.Name == "Xbox One").IsChecked);

                // Unchecking the header disables Win64 in every branch and also writes false into
                // the project's DefaultPlatforms.
                win64.IsChecked = false;
                Assert.All(project.Branches, b => Assert.False(b.Targets.Single(t => t.Platform == Platforms.Win64).IsEnabled));
                Assert.False(coreProject.DefaultPlatforms[Platforms.Win64]);

                // With one of the two branches enabled the header turns mixed (null). With both
                // enabled it turns true, and DefaultPlatforms becomes true again.
                project.Branches[0].Targets.Single(t => t.Platform == Platforms.Win64).IsEnabled = true;
                Assert.Null(win64.IsChecked);
                project.Branches[1].Targets.Single(t => t.Platform == Platforms.Win64).IsEnabled = true;
                Assert.True(win64.IsChecked);
                Assert.True(coreProject.DefaultPlatforms[Platforms.Win64]);

                TargetHeaderViewModel ps4 = project.TargetHeaders.Single(h => h.Name == "PlayStation 4");
                ps4.IsChecked = false;
                // Checking PS4 enables only dev's editable target; main's read-only placeholder
                // stays disabled.
                ps4.IsChecked = true;
                Assert.True(project.Branches[0].Targets.Single(t => t.Platform == Platforms.PS4).IsEnabled);
                Assert.False(project.Branches[1].Targets.Single(t => t.Platform == Platforms.PS4).IsEnabled);
            }
        }

        /// <summary>
        /// Makes ViewModelBase's protected error methods callable from the test.
        /// </summary>
        private class ErrorsViewModel : ViewModelBase
        {
            public void Add(String property, String message, bool isWarning) { this.AddError(property, message, isWarning); }
            public void Remove(String property, String message) { this.RemoveError(property, message); }
            public void Clear(String property) { this.ClearAllErrors(property); }
        }

        [Fact]
        public void ErrorsComeBeforeWarningsAndEmptiedFieldsAreDropped()
        {
            ErrorsViewModel viewModel = new ErrorsViewModel();
            List<String> changed = new List<String>();
            viewModel.ErrorsChanged += (sender, e) => changed.Add(e.PropertyName);

            viewModel.Add("Server", "warning", true);
            viewModel.Add("Server", "first error", false);
            viewModel.Add("Server", "second error", false);
            viewModel.Add("Server", "first error", false);
            // Errors are listed before warnings, with the newest error first. Adding a message
            // that is already there neither duplicates it nor raises ErrorsChanged, so four adds
            // give three events.
            Assert.Equal(new[] { "second error", "first error", "warning" }, viewModel.GetErrors("Server").Cast<String>());
            Assert.Equal(3, changed.Count);
            Assert.True(viewModel.HasErrors);
            // A null property and a property with no messages both return null, not an empty list.
            Assert.Null(viewModel.GetErrors(null));
            Assert.Null(viewModel.GetErrors("Workspace"));

            // Removing a message that is not there raises no event; the three real removals bring
            // the count from 3 to 6. Once the last message is gone, the property is dropped,
            // GetErrors returns null and HasErrors is false.
            viewModel.Remove("Server", "missing");
            viewModel.Remove("Server", "warning");
            viewModel.Remove("Server", "first error");
            viewModel.Remove("Server", "second error");
            Assert.False(viewModel.HasErrors);
            Assert.Null(viewModel.GetErrors("Server"));
            Assert.Equal(6, changed.Count);

            viewModel.Add("Workspace", "error", false);
            // The add raises one event and the first clear another. Clearing the already empty
            // property raises none, which gives 8.
            viewModel.Clear("Workspace");
            viewModel.Clear("Workspace");
            Assert.False(viewModel.HasErrors);
            Assert.Equal(8, changed.Count);
        }
    }
}
