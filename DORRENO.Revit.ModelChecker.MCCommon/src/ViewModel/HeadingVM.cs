/*
 * HeadingVM is a top-level node of a checker configuration tree that owns an observable list of
 * SectionVM children. Its check counts are summed from those sections on each read, and it pushes
 * check and expand state down to them. Editing the text, description or check flags, or changing
 * the section list, sets IsDirty, and Clean() resets it. Clone copies the whole branch under a new
 * id for another configuration.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;

namespace DORRENO.Revit.ModelChecker.MCCommon.ViewModel
{
    [System.Diagnostics.DebuggerDisplay("{HeaderValue}")]
    public class HeadingVM : StructureItemBase
    {
        #region fields
        private string _txt;
        private string _desc;
        #endregion fields

        #region properties
        public override string HeaderValue { get => _txt; set { if (_txt == value) { return; } _txt = value; OnPropertyChanged("HeaderValue"); IsDirty = true; } }
        public override string Description { get => _desc; set { if(_desc == value) { return; } _desc = value; OnPropertyChanged("Description"); OnPropertyChanged("HasDescription"); IsDirty = true; } }
        /// <summary>
        /// When the value changes, each section gets SendBranchEnabledChange(false), so the
        /// children hear about the new state.
        /// </summary>
        public override bool IsChecked { get => _isChecked; set { if (_isChecked == value) { return; } _isChecked = value; OnPropertyChanged("IsChecked"); foreach (var s in Sections) { s.SendBranchEnabledChange(false); } IsDirty = true; } }
        /// <summary>
        /// This also raises a change for "IsChecked", not "IsCheckedDefault", and tells each
        /// section with true.
        /// </summary>
        public override bool IsCheckedDefault { get => _isCheckedDefault; set { if (_isCheckedDefault == value) { return; } _isCheckedDefault = value; OnPropertyChanged("IsChecked"); foreach (var s in Sections) { s.SendBranchEnabledChange(true); } IsDirty = true; } }
        /// <summary>
        /// Each total is summed fresh from the sections on every read, so a heading with no
        /// sections reports 0. Nothing here raises a change notice when a child count moves.
        /// </summary>
        public override int TotalChecks { get => Sections.Sum(x => x.TotalChecks); }
        public override int PassChecks { get => Sections.Sum(x => x.PassChecks); }
        public override int FailChecks { get => Sections.Sum(x => x.FailChecks); }
        public override int CountChecks { get => Sections.Sum(x => x.CountChecks); }
        public override int SkippedChecks { get => Sections.Sum(x => x.SkippedChecks); }
        public override int ErrorChecks { get => Sections.Sum(x => x.ErrorChecks); }
        public ObservableCollection<SectionVM> Sections { get; }
        public bool HasDescription { get => !string.IsNullOrEmpty(Description); }
        #endregion properties

        #region constructor
        /// <summary>
        /// The backing fields are set directly, so the setters' dirty marking is skipped, and
        /// IsDirty is cleared last. A non-empty idOverride must parse as a Guid, or the Guid
        /// constructor throws.
        /// </summary>
        public HeadingVM(string txt, ConfigurationVM vm, string description = "", string idOverride = "")
        {
            Sections = new ObservableCollection<SectionVM>();
            Sections.CollectionChanged += Sections_CollectionChanged;
            _txt = txt;
            _config = vm;
            _desc = description;
            _isExpanded = true;
            Id = string.IsNullOrEmpty(idOverride) ? Guid.NewGuid() : new Guid(idOverride);
            IsDirty = false;
        }
        #endregion constructor

        #region methods
        /// <summary>
        /// The add raises CollectionChanged, which marks this heading dirty. Clearing Parent marks
        /// the section as sitting directly under the heading.
        /// </summary>
        public void AddSection(SectionVM sect)
        {
            Sections.Add(sect);
            sect.Heading = this;
            sect.Parent = null;
            OnPropertyChanged("Sections");
        }
        /// <summary>
        /// The heading's own flag is set first, then each section applies the same call to its own
        /// branch.
        /// </summary>
        public void SetBranchCheckState(bool check, bool setDefault)
        {
            if (setDefault) { IsCheckedDefault = check; }
            else { IsChecked = check; }
            foreach (SectionVM sect in Sections)
            {
                sect.SetBranchCheckState(check, setDefault);
            }
        }
        public void SetBranchExpandState(bool expand)
        {
            IsExpanded = expand;
            foreach (SectionVM sect in Sections)
            {
                sect.SetBranchExpandState(expand);
            }
        }
        /// <summary>
        /// This clears only this heading's flag. The sections keep their own state.
        /// </summary>
        public void Clean()
        {
            IsDirty = false;
        }
        /// <summary>
        /// No idOverride is passed, so the copy gets a new Guid. Each section is cloned against the
        /// new heading, then attached with AddSection. With one or more sections, those adds leave
        /// the copy dirty.
        /// </summary>
        public HeadingVM Clone(ConfigurationVM config)
        {
            HeadingVM newHeading = new HeadingVM(HeaderValue, config, Description)
            {
                IsChecked = IsChecked,
                IsCheckedDefault = IsCheckedDefault,
                IsExpanded = IsExpanded,
            };
            foreach (var sect in Sections)
            {
                var newSect = sect.Clone(newHeading, config);
                newHeading.AddSection(newSect);
            }
            return newHeading;
        }
        #endregion methods

        #region collection change methods
        /// <summary>
        /// Any add, remove, replace, move or reset of the list marks the heading dirty.
        /// </summary>
        private void Sections_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            IsDirty = true;
        }
        #endregion collection change methods
    }
}
