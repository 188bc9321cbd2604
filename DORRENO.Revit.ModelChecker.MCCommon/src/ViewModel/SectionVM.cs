/*
 * Represents one section of a checkset tree under a heading, holding sub-sections and checks that
 * may nest to any depth. Its result counts are sums over its sub-items. Its branch-enabled state
 * walks up through the parent sections to the heading's check state. A change to its own check
 * state calls SendBranchEnabledChange on each sub-section and check so their bindings refresh.
 * Edits to its text fields, check states and collections set IsDirty, which Clean resets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DORRENO.Revit.ModelChecker.MCCommon.ViewModel
{
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class SectionVM : StructureItemBase
    {
        #region fields
        private string _name;
        private string _title;
        private string _desc;
        private HeadingVM _heading;
        #endregion fields

        #region properties
        public string Name { get => _name; set { if (_name == value) { return; } _name = value; OnPropertyChanged("Name"); OnPropertyChanged("HeaderValue"); IsDirty = true; } }
        public string Title { get => _title; set { if (_title == value) { return; } _title = value; OnPropertyChanged("Title"); OnPropertyChanged("HeaderValue"); IsDirty = true; } }
        /// <summary>
        /// For example, Name "A1" with Title "Walls" gives "A1 - Walls", while an empty Title gives
        /// just "A1". This is why the Name and Title setters also raise HeaderValue.
        /// </summary>
        public override string HeaderValue { get => string.IsNullOrEmpty(Title) ? Name : Name + " - " + Title; }
        public override string Description { get => _desc; set { if (_desc == value) { return; } _desc = value; OnPropertyChanged("Description"); OnPropertyChanged("HasDescription"); IsDirty = true; } }
        /// <summary>
        /// Raising the children's branch change here lets each sub-section and check refresh its
        /// IsBranchEnabled. IsCheckedDefault does the same for the default state.
        /// </summary>
        public override bool IsChecked { get => _isChecked; set { if (_isChecked == value) { return; } _isChecked = value; OnPropertyChanged("IsChecked"); SendChildrenBranchEnabledChange(false); IsDirty = true; } }
        public override bool IsCheckedDefault { get => _isCheckedDefault; set { if (_isCheckedDefault == value) { return; } _isCheckedDefault = value; OnPropertyChanged("IsCheckedDefault"); SendChildrenBranchEnabledChange(true); IsDirty = true; } }
        /// <summary>
        /// The counts add up recursively over SubItems, so a section with no sub-sections or checks
        /// reports 0.
        /// </summary>
        public override int TotalChecks { get => SubItems.Sum(x => x.TotalChecks); }
        public override int PassChecks { get => SubItems.Sum(x => x.PassChecks); }
        public override int FailChecks { get => SubItems.Sum(x => x.FailChecks); }
        public override int CountChecks { get => SubItems.Sum(x => x.CountChecks); }
        public override int SkippedChecks { get => SubItems.Sum(x => x.SkippedChecks); }
        public override int ErrorChecks { get => SubItems.Sum(x => x.ErrorChecks); }
        public bool HasDescription { get => !string.IsNullOrEmpty(Description); }

        /// <summary>The heading this section belongs to (also for sub-sections)</summary>
        public HeadingVM Heading { get => _heading; set { _heading = value; foreach (var s in SubSections) { s.Heading = value; } OnPropertyChanged("Heading"); } }
        /// <summary>The parent section; null for a section directly under its heading</summary>
        public SectionVM Parent { get; set; }
        public ObservableCollection<SectionVM> SubSections { get; }
        public ObservableCollection<CheckVM> Checks { get; }
        /// <summary>The sub-sections followed by the checks, in order</summary>
        public IEnumerable<StructureItemBase> SubItems { get => SubSections.Cast<StructureItemBase>().Concat(Checks).ToList(); }
        public IEnumerable<StructureItemBase> Children { get => SubItems; }

        /// <summary>
        /// A nested section is enabled only if each section above it and its heading are checked.
        /// For example, a checked heading with an unchecked parent gives false. A top section
        /// without a heading also gives false.
        /// </summary>
        public bool IsBranchEnabled { get => Parent != null ? Parent.IsChecked && Parent.IsBranchEnabled : Heading != null && Heading.IsChecked; }
        public bool IsBranchEnabledDefault { get => Parent != null ? Parent.IsCheckedDefault && Parent.IsBranchEnabledDefault : Heading != null && Heading.IsCheckedDefault; }
        #endregion properties

        #region constructor
        public SectionVM(HeadingVM heading, string idOverride = "")
        {
            SubSections = new ObservableCollection<SectionVM>();
            Checks = new ObservableCollection<CheckVM>();
            SubSections.CollectionChanged += Items_CollectionChanged;
            Checks.CollectionChanged += Items_CollectionChanged;
            _heading = heading;
            _config = heading?.Config;
            // A non-empty idOverride must parse as a Guid, or new Guid throws FormatException.
            Id = string.IsNullOrEmpty(idOverride) ? Guid.NewGuid() : new Guid(idOverride);
            IsDirty = false;
        }
        #endregion constructor

        #region methods
        public void AddCheck(CheckVM check)
        {
            Checks.Add(check);
            check.ParentSection = this;
        }
        public void AddSection(SectionVM sect)
        {
            SubSections.Add(sect);
            sect.Parent = this;
            // Setting Heading passes it on to all of sect's sub-sections, so the whole added
            // branch takes this section's heading.
            sect.Heading = Heading;
        }
        public void Clean()
        {
            IsDirty = false;
        }
        public SectionVM Clone(HeadingVM heading, ConfigurationVM config)
        {
            // The copy gets a new Id. Its setters and the adds below run their change logic, so
            // the copy ends up dirty whenever any copied value or item differs from the defaults.
            SectionVM newSection = new SectionVM(heading)
            {
                Name = Name,
                Title = Title,
                Description = Description,
                IsChecked = IsChecked,
                IsCheckedDefault = IsCheckedDefault,
                IsExpanded = IsExpanded,
            };
            // The constructor takes _config from heading, so it is overwritten here so that the
            // copy points to config.
            newSection._config = config;
            foreach (var sect in SubSections)
            {
                // Sub-sections are cloned with the same heading and config, so the whole branch
                // moves to the target configuration.
                newSection.AddSection(sect.Clone(heading, config));
            }
            foreach (var check in Checks)
            {
                newSection.AddCheck(check.Clone(config));
            }
            return newSection;
        }
        /// <summary>True if the section is one of this section's parents</summary>
        public bool IsChildOf(SectionVM section)
        {
            // The walk starts at Parent, so a section is not a child of itself, and a top section
            // returns false for any argument.
            for (var p = Parent; p != null; p = p.Parent)
            {
                if (p == section) { return true; }
            }
            return false;
        }
        public void SendBranchEnabledChange(bool isDefault)
        {
            OnPropertyChanged(isDefault ? "IsBranchEnabledDefault" : "IsBranchEnabled");
            SendChildrenBranchEnabledChange(isDefault);
        }
        /// <summary>
        /// setDefault chooses whether IsCheckedDefault or IsChecked is set on this section, on each
        /// nested section and on each check below them.
        /// </summary>
        public void SetBranchCheckState(bool check, bool setDefault)
        {
            if (setDefault) { IsCheckedDefault = check; }
            else { IsChecked = check; }
            foreach (SectionVM sect in SubSections)
            {
                sect.SetBranchCheckState(check, setDefault);
            }
            foreach (CheckVM ck in Checks)
            {
                if (setDefault) { ck.IsCheckedDefault = check; }
                else { ck.IsChecked = check; }
            }
        }
        /// <summary>
        /// Checks below the section are not touched.
        /// </summary>
        public void SetBranchExpandState(bool expand)
        {
            IsExpanded = expand;
            foreach (SectionVM sect in SubSections)
            {
                sect.SetBranchExpandState(expand);
            }
        }
        private void SendChildrenBranchEnabledChange(bool isDefault)
        {
            foreach (var s in SubSections) { s.SendBranchEnabledChange(isDefault); }
            foreach (var c in Checks) { c.SendBranchEnabledChange(isDefault); }
        }
        #endregion methods

        #region collection change methods
        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove or move marks the section dirty and refreshes SubItems and Children,
            // which are rebuilt on each read.
            IsDirty = true;
            OnPropertyChanged("SubItems");
            OnPropertyChanged("Children");
        }
        #endregion collection change methods
    }
}
