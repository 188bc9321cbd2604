/*
 * Drives ConfiguratorVM the way the configurator's controls call it, without opening a window. The
 * tests create a checkset, add prebuilt and custom checks through the edit panels, move checks
 * between sections, edit a check on a copy and replace an unsaved checkset. New checks land in the
 * configuration's UnusedSection until they are moved into a section, and deleting a section sends
 * its checks back there. The last test swaps AutodeskMessagebox.Presenter to answer the save
 * prompt, and the "MessageBox" collection keeps it from overlapping the add-in tests, which swap
 * the same delegate.
 */
using System;
using System.IO;
using System.Linq;
using BIT.GraphicElements;
using DORRENO.Revit.ModelChecker.MCCommon;
using DORRENO.Revit.ModelChecker.MCCommon.PrebuiltConfig;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;
using DORRENO.Revit.ModelChecker.MCConfigurator;
using Xunit;
using static BIT.GraphicElements.AutodeskMessagebox;

namespace DORRENO.Tests.ModelCheckerConfigurator
{
    /// <summary>The configurator's jobs through ConfiguratorVM, as its controls call it (no window).</summary>
    [Collection("MessageBox")]
    public class ConfiguratorTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temporary directory, removed with its files in Dispose.
        /// </summary>
        readonly string _dir = Directory.CreateTempSubdirectory("mcc").FullName;

        public ConfiguratorTests() => SharedData.InitializeLogging(false);

        public void Dispose() => Directory.Delete(_dir, true);

        // UC_Structure.exec_AddHeading / exec_AddSection
        static SectionVM AddHeadingAndSection(ConfigurationVM cfg)
        {
            var heading = new HeadingVM("Model", cfg);
            cfg.AddHeading(heading);
            var section = new SectionVM(heading) { Name = "1" };
            heading.AddSection(section);
            return section;
        }

        [Fact]
        public void NewChecksetWithPrebuiltAndAdvancedChecks_IsSavedAsChecksetXml()
        {
            var vm = new ConfiguratorVM();
            // Starts from a new checkset, read as ActiveConfiguration after the call.
            vm.New();
            var cfg = vm.ActiveConfiguration;
            var section = AddHeadingAndSection(cfg);

            // Opens the prebuilt editor on the Worksets entry of the prebuilt list.
            vm.NewPrebuilt(vm.PrebuiltChecks.Single(x => x.CheckType == CheckVM.CheckTypes.Worksets));
            Assert.True(vm.ShowPrebuiltEdit);
            ((OptionsWorksets)vm.PrebuiltCheck.PrebuiltOptions).ShowCounts = false;
            // AddPrebuilt returns true once the check is added, here with ShowCounts turned off.
            Assert.True(vm.AddPrebuilt());

            vm.NewAdvanced();
            vm.AdvancedCheck.Name = "Walls without mark";
            vm.AdvancedCheck.Filters.Add(new FilterVM(vm.AdvancedCheck, "") { Category = FilterVM.Categories.Category, Property = "Walls", Condition = FilterVM.Conditions.Included });
            vm.AdvancedCheck.Filters.Add(new FilterVM(vm.AdvancedCheck, "") { Category = FilterVM.Categories.Parameter, Property = "Mark", Condition = FilterVM.Conditions.HasNoValue });
            Assert.True(vm.AddAdvanced());
            // Renaming the editor's check after AddAdvanced leaves the added check alone, as the
            // next line shows.
            vm.AdvancedCheck.Name = "Still editing";
            // Added checks go to the unused section in the order they were added.
            Assert.Equal(new[] { "Worksets", "Walls without mark" }, cfg.UnusedSection.Checks.Select(x => x.Name));

            // dragged from the unused checks into the section (UC_Structure.TVI_Drop)
            foreach (var check in cfg.UnusedSection.Checks.ToList())
            {
                // The check leaves its old parent before AddCheck puts it into the section.
                check.ParentSection.Checks.Remove(check);
                section.AddCheck(check);
            }
            cfg.FilePath = Path.Combine(_dir, "new.xml");
            // Save writes to cfg.FilePath, which is set just before.
            Assert.True(vm.Save());

            var back = new ConfigurationVM(cfg.FilePath);
            Assert.True(back.HasRead, back.ReadException?.ToString());
            var checks = back.GetHeading("Model").Sections.Single(x => x.Name == "1").Checks;
            Assert.Equal(CheckVM.CheckTypes.Worksets, checks[0].CheckType);
            // The prebuilt option changed in the editor reaches the file.
            Assert.False(((OptionsWorksets)checks[0].PrebuiltOptions).ShowCounts);
            Assert.Equal(CheckVM.CheckTypes.Custom, checks[1].CheckType);
            Assert.Equal(new[] { ("Walls", FilterVM.Conditions.Included), ("Mark", FilterVM.Conditions.HasNoValue) }, checks[1].Filters.Select(x => (x.Property, x.Condition)));
            // Nothing is left in the unused section after the move.
            Assert.Empty(back.UnusedSection.Checks);
        }

        [Fact]
        public void DeletingASection_MovesItsChecksAndItsSubSectionsChecksToUnused()
        {
            var vm = new ConfiguratorVM();
            var cfg = vm.ActiveConfiguration;
            var section = AddHeadingAndSection(cfg);
            var subSection = new SectionVM(section.Heading) { Name = "1.1" };
            section.AddSection(subSection);
            section.AddCheck(new CheckVM(cfg) { Name = "A" });
            subSection.AddCheck(new CheckVM(cfg) { Name = "B" });

            // UC_Structure.BtnRemove_Click
            vm.MoveSectionChecksToUnused(section);
            // The checks are moved out first, while the section and its sub-section are still in
            // the tree; only then is the section removed.
            section.Heading.Sections.Remove(section);

            // Sorted, because the order of the moved checks is not asserted.
            Assert.Equal(new[] { "A", "B" }, cfg.UnusedSection.Checks.Select(x => x.Name).OrderBy(x => x));
            // Each moved check now points at the unused section as its parent.
            Assert.All(cfg.UnusedSection.Checks, x => Assert.Same(cfg.UnusedSection, x.ParentSection));
            Assert.Empty(section.Checks);
            Assert.Empty(subSection.Checks);
        }

        [Fact]
        public void EditCheck_EditsACopy_ResetRestoresIt_SavePutsItInThePlaceOfTheCheck()
        {
            var vm = new ConfiguratorVM();
            var section = AddHeadingAndSection(vm.ActiveConfiguration);
            var custom = new CheckVM(vm.ActiveConfiguration) { Name = "A", IsCheckedDefault = false };
            var worksets = new CheckVM(vm.ActiveConfiguration) { Name = "W", CheckType = CheckVM.CheckTypes.Worksets };
            section.AddCheck(custom);
            section.AddCheck(worksets);

            // EditCheck opens the advanced editor on a copy of the check.
            vm.EditCheck(custom);
            Assert.True(vm.IsEditingAdvanced);
            vm.AdvancedCheck.Name = "B";
            // The original keeps its name while the copy is edited.
            Assert.Equal("A", custom.Name);
            // ResetAdvanced brings the copy back to the state of the check being edited.
            vm.ResetAdvanced();
            Assert.Equal("A", vm.AdvancedCheck.Name);
            vm.AdvancedCheck.Name = "C";
            // SaveAdvanced puts the edited copy in place of the check in its section.
            vm.SaveAdvanced();

            var saved = section.Checks[0];
            // The saved check takes the new name and keeps the original's Id and its
            // IsCheckedDefault of false.
            Assert.Equal(("C", custom.Id, false), (saved.Name, saved.Id, saved.IsCheckedDefault));
            Assert.Same(section, saved.ParentSection);
            // The section holds a different object from the one left in the editor, so later edits
            // in the editor do not reach it unsaved.
            Assert.NotSame(saved, vm.AdvancedCheck);

            // A prebuilt check opens the prebuilt editor instead, on a check with the same Id.
            vm.EditCheck(worksets);
            Assert.True(vm.ShowPrebuiltEdit && vm.IsEditingPrebuilt);
            Assert.Equal(worksets.Id, vm.PrebuiltCheck.Id);
        }

        [Fact]
        public void New_WithUnsavedChanges_CancelKeepsTheChecksetAndYesSavesIt()
        {
            var vm = new ConfiguratorVM();
            var cfg = vm.ActiveConfiguration;
            cfg.FilePath = Path.Combine(_dir, "changed.xml");
            // The changed title gives New an unsaved change to ask about.
            cfg.Title = "Changed";
            var answer = AutodeskMessageboxResults.Cancel;
            var saved = Presenter;
            // Every message box answers with the current value of answer, read when the box is
            // shown.
            Presenter = (title, main, content, image, buttons, def, cancel) => answer;
            try
            {
                // Answered Cancel, New keeps the current checkset.
                vm.New();
                Assert.Same(cfg, vm.ActiveConfiguration);
                answer = AutodeskMessageboxResults.Yes;
                // Answered Yes, New saves the checkset to its FilePath before replacing it.
                vm.New();
            }
            finally { Presenter = saved; }

            Assert.NotSame(cfg, vm.ActiveConfiguration);
            // Reading the file back shows that the Yes answer saved the changed title.
            Assert.Equal("Changed", new ConfigurationVM(cfg.FilePath).Title);
        }
    }
}
