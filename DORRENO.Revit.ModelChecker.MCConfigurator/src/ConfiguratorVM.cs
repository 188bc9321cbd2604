/*
 * Holds the configurator's editing state: the open checkset and the editors that build checks for
 * it. The prebuilt and advanced (custom) editors each hold a working check. New* fills it with a
 * fresh check, EditCheck with a clone of an existing check whose original is remembered in a
 * source field, Add* puts a further clone into the checkset's unused section, Save* swaps the
 * working copy into the original's place, and Reset* rebuilds it. The wizard is created on first
 * access and dropped when it finishes or is cancelled. Open and New first offer to save unsaved
 * changes through CheckSaved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BIT.GraphicElements;
using DORRENO.Revit.ModelChecker.MCCommon;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommon.PrebuiltConfig;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;
using DORRENO.Revit.ModelChecker.MCCommon.Wizard;
using Microsoft.Win32;

namespace DORRENO.Revit.ModelChecker.MCConfigurator
{
    /// <summary>
    /// The configurator's state: the checkset being edited and the prebuilt, advanced and wizard checks built for it.
    /// New checks go to the checkset's unused section; an edited check is a copy that Save puts in the place of the original.
    /// </summary>
    public class ConfiguratorVM : NotifyBase
    {
        private ConfigurationVM _config;
        private CheckVM _prebuiltCheck;
        private CheckVM _advancedCheck;
        /// <summary>
        /// The checkset's check that the prebuilt editor's copy was cloned from; null when that
        /// editor holds a new check.
        /// </summary>
        private CheckVM _prebuiltSource;
        /// <summary>
        /// The same for the advanced editor.
        /// </summary>
        private CheckVM _advancedSource;
        private bool _showPrebuiltEdit;
        private bool _isEditingPrebuilt;
        private bool _isEditingAdvanced;
        private WizardVM _wizard;

        public ConfiguratorVM()
        {
            // Goes through the setter, so the editors start closed and a blank custom check is
            // ready in the advanced editor.
            ActiveConfiguration = new ConfigurationVM();
        }

        /// <summary>The checkset being edited</summary>
        public ConfigurationVM ActiveConfiguration
        {
            get => _config;
            set
            {
                // Every assignment resets the editors, even when the same checkset is assigned
                // again. The prebuilt editor is closed and cleared, and the advanced editor gets a
                // new blank custom check through NewAdvanced.
                _config = value;
                OnPropertyChanged();
                ShowPrebuiltEdit = false;
                IsEditingPrebuilt = false;
                PrebuiltCheck = null;
                NewAdvanced();
            }
        }

        /// <summary>One entry per prebuilt check type</summary>
        public List<PrebuiltCheckVM> PrebuiltChecks { get; } = Enum.GetValues(typeof(CheckVM.CheckTypes)).Cast<CheckVM.CheckTypes>()
            .Where(x => x != CheckVM.CheckTypes.Custom).Select(x => new PrebuiltCheckVM(x)).ToList();

        /// <summary>The prebuilt check whose options are shown</summary>
        public CheckVM PrebuiltCheck { get => _prebuiltCheck; set { _prebuiltCheck = value; OnPropertyChanged(); } }

        /// <summary>The custom check whose filters are shown</summary>
        public CheckVM AdvancedCheck { get => _advancedCheck; set { _advancedCheck = value; OnPropertyChanged(); } }

        /// <summary>Show the options of PrebuiltCheck instead of the list of prebuilt checks</summary>
        public bool ShowPrebuiltEdit { get => _showPrebuiltEdit; set { if (_showPrebuiltEdit == value) return; _showPrebuiltEdit = value; OnPropertyChanged(); } }

        /// <summary>PrebuiltCheck is a copy of a check of the checkset</summary>
        public bool IsEditingPrebuilt { get => _isEditingPrebuilt; set { if (_isEditingPrebuilt == value) return; _isEditingPrebuilt = value; OnPropertyChanged(); } }

        /// <summary>AdvancedCheck is a copy of a check of the checkset</summary>
        public bool IsEditingAdvanced { get => _isEditingAdvanced; set { if (_isEditingAdvanced == value) return; _isEditingAdvanced = value; OnPropertyChanged(); } }

        /// <summary>The wizard that builds a custom check step by step; made when the window first shows it</summary>
        public WizardVM Wizard
        {
            get
            {
                // Created only when first read, with both handlers attached. Wizard_Cancel sets
                // the field back to null, so the next read builds a new wizard.
                if (_wizard == null)
                {
                    _wizard = new WizardVM();
                    _wizard.WizardComplete += Wizard_WizardComplete;
                    _wizard.Cancel += Wizard_Cancel;
                }
                return _wizard;
            }
        }

        #region Checkset
        public void Open()
        {
            // If the user cancels the save prompt or the save fails, nothing is opened.
            if (!CheckSaved()) return;

            var openWindow = new Wnd_Open();
            if (openWindow.ShowDialog() != true) return;

            // The checkset picked in the open window may not have been read yet. It is then loaded
            // from its path; if that read fails too, the user sees the exception message, if there
            // is one, and the current checkset is kept.
            var config = ((OpenVM)openWindow.DataContext).SelectedDb;
            if (!config.HasRead)
                config = new ConfigurationVM(config.FilePath);

            if (!config.HasRead)
            {
                AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_ConfigNotLoaded,
                    config.ReadException != null ? MCResources.Label_Error + ": " + config.ReadException.Message : string.Empty,
                    AutodeskMessagebox.AutodeskMessageboxImages.FatalData);
                return;
            }
            ActiveConfiguration = config;
        }

        public void New()
        {
            if (!CheckSaved()) return;

            ActiveConfiguration = new ConfigurationVM();
        }

        /// <summary>Writes the checkset to its file, asking for one if it has none, it is on the web or saveAs is set</summary>
        /// <returns>false if the user cancelled or the file could not be written</returns>
        public bool Save(bool saveAs = false)
        {
            string path = ActiveConfiguration.FilePath;
            // A missing path, or one starting with "http" in any letter case, is treated as having
            // no local file, so the user is asked where to save, just as with saveAs.
            if (saveAs || string.IsNullOrEmpty(path) || path.ToLower().StartsWith("http"))
            {
                path = AskSavePath();
                // null means the user closed the dialog without choosing a file.
                if (path == null) return false;
            }

            // On failure Save returns the exception through exc, and its message is shown to the
            // user.
            if (ActiveConfiguration.Save(out Exception exc, path)) return true;

            AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_FailedTitle, exc.Message, AutodeskMessagebox.AutodeskMessageboxImages.Error);
            return false;
        }

        /// <summary>Offers to save unsaved changes; false if the user cancels</summary>
        public bool CheckSaved() => ActiveConfiguration.CheckDirty(out bool needsSave) && (!needsSave || Save());

        private string AskSavePath()
        {
            var saveDialog = new SaveFileDialog
            {
                DefaultExt = ".xml",
                Filter = string.Format(MCResources.DefaultText_XmlFilter, "(*.xml)|*.xml"),
                FileName = ActiveConfiguration.Title,
                InitialDirectory = SharedData.SetupInfo.TemplateFolder
            };
            // Suggests the checkset's title as the file name, in the setup's template folder.
            return saveDialog.ShowDialog() == true ? saveDialog.FileName : null;
        }
        #endregion

        #region Checks
        /// <summary>Shows a copy of the check in the advanced (custom checks) or the prebuilt options editor</summary>
        public void EditCheck(CheckVM check)
        {
            // Custom checks open in the advanced editor; every other type opens in the prebuilt
            // editor.
            if (check.CheckType == CheckVM.CheckTypes.Custom)
            {
                _advancedSource = check;
                IsEditingAdvanced = true;
                // The editor works on a clone, so changes reach the checkset only through
                // SaveAdvanced.
                AdvancedCheck = check.Clone(ActiveConfiguration, false);
            }
            else
            {
                _prebuiltSource = check;
                IsEditingPrebuilt = true;
                PrebuiltCheck = check.Clone(ActiveConfiguration, false);
                ShowPrebuiltEdit = true;
            }
        }

        public void NewPrebuilt(PrebuiltCheckVM prebuilt)
        {
            // Clearing the source and the editing flag turns SavePrebuilt into a no-op, so a new
            // check can enter the checkset only through AddPrebuilt.
            _prebuiltSource = null;
            IsEditingPrebuilt = false;
            PrebuiltCheck = CreateCheck(prebuilt.CheckType);
            ShowPrebuiltEdit = true;
        }

        /// <summary>
        /// Adds a clone, so the editor keeps its own check. Adding twice puts two independent
        /// checks into the unused section.
        /// </summary>
        public bool AddPrebuilt() => AddToUnused(PrebuiltCheck);

        /// <summary>
        /// With a source, this gives a fresh clone of the original; otherwise a new default check
        /// of the current type.
        /// </summary>
        public void ResetPrebuilt() => PrebuiltCheck = _prebuiltSource?.Clone(ActiveConfiguration, false) ?? CreateCheck(PrebuiltCheck.CheckType);

        public void SavePrebuilt()
        {
            // Only an edited copy of an existing check can be saved back.
            if (!IsEditingPrebuilt) return;

            // The edited object itself is now part of the checkset and becomes the new source. The
            // editor then gets a new clone of it, so any further change again needs a save to
            // reach the checkset.
            _prebuiltSource = ReplaceCheck(_prebuiltSource, PrebuiltCheck);
            PrebuiltCheck = _prebuiltSource.Clone(ActiveConfiguration, false);
        }

        public void NewAdvanced()
        {
            _advancedSource = null;
            IsEditingAdvanced = false;
            AdvancedCheck = CreateCheck(CheckVM.CheckTypes.Custom);
        }

        public bool AddAdvanced() => AddToUnused(AdvancedCheck);

        /// <summary>
        /// Same rule as ResetPrebuilt, always falling back to a blank custom check.
        /// </summary>
        public void ResetAdvanced() => AdvancedCheck = _advancedSource?.Clone(ActiveConfiguration, false) ?? CreateCheck(CheckVM.CheckTypes.Custom);

        public void SaveAdvanced()
        {
            if (!IsEditingAdvanced) return;

            _advancedSource = ReplaceCheck(_advancedSource, AdvancedCheck);
            AdvancedCheck = _advancedSource.Clone(ActiveConfiguration, false);
        }

        public void MoveHeadingChecksToUnused(HeadingVM heading)
        {
            // Each section is handled recursively, so checks at every depth below the heading end
            // up in the unused section.
            foreach (var section in heading.Sections)
                MoveSectionChecksToUnused(section);
        }

        public void MoveSectionChecksToUnused(SectionVM section)
        {
            // Subsections are emptied before the section's own checks are moved.
            foreach (var subSection in section.SubSections)
                MoveSectionChecksToUnused(subSection);

            // Iterates over a copy, because the loop removes items from section.Checks.
            foreach (var check in section.Checks.ToList())
            {
                section.Checks.Remove(check);
                ActiveConfiguration.AddCheckToUnused(check);
            }
        }

        private CheckVM CreateCheck(CheckVM.CheckTypes checkType)
        {
            // Name and description come from the prebuilt check's default title and description
            // for the type.
            var check = new CheckVM(ActiveConfiguration)
            {
                CheckType = checkType,
                Name = PrebuiltCheckVM.GetTitle(checkType),
                Description = PrebuiltCheckVM.GetDescription(checkType)
            };

            // Only these four types get options assigned here; for every other type
            // PrebuiltOptions is not set by this method.
            switch (checkType)
            {
                case CheckVM.CheckTypes.Worksets:
                    check.PrebuiltOptions = new OptionsWorksets { ShowCounts = true };
                    break;
                case CheckVM.CheckTypes.DesignOptions:
                    check.PrebuiltOptions = new OptionsDesignOptions { ShowCounts = true };
                    break;
                case CheckVM.CheckTypes.WarningCount:
                    check.PrebuiltOptions = new OptionsWarnings();
                    break;
                case CheckVM.CheckTypes.FileName:
                    check.PrebuiltOptions = new OptionsFileName { FileNamePattern = string.Empty };
                    break;
            }
            return check;
        }

        /// <summary>Adds a copy of the check to the checkset's unused section</summary>
        private bool AddToUnused(CheckVM check)
        {
            // A null check adds nothing and returns false.
            if (check == null) return false;

            ActiveConfiguration.AddCheckToUnused(check.Clone(ActiveConfiguration));
            return true;
        }

        /// <summary>Puts the edited copy in the place of the checkset's check</summary>
        private static CheckVM ReplaceCheck(CheckVM source, CheckVM edited)
        {
            // source must be in the Checks list of its ParentSection. The edited copy takes its
            // index, so the check keeps its position, and it inherits the parent link and
            // IsCheckedDefault from the original.
            var section = source.ParentSection;
            section.Checks[section.Checks.IndexOf(source)] = edited;
            edited.ParentSection = section;
            edited.IsCheckedDefault = source.IsCheckedDefault;
            return edited;
        }
        #endregion

        #region Wizard
        private void Wizard_WizardComplete(WizardVM sender, CheckVM constructedCheck)
        {
            // The built check goes into the unused section as a clone. After the message,
            // Wizard_Cancel discards this wizard.
            AddToUnused(constructedCheck);
            AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Label_CheckAddedTitle, MCResources.Label_CheckAddedText);
            Wizard_Cancel(sender);
        }

        /// <summary>Starts a new wizard</summary>
        private void Wizard_Cancel(WizardVM sender)
        {
            // Raising Wizard makes the view read the property again, which builds a fresh wizard
            // with its own handlers.
            _wizard = null;
            OnPropertyChanged(nameof(Wizard));
        }
        #endregion
    }
}
