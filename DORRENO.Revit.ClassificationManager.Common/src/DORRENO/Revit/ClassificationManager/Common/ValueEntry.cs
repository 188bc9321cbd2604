using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DORRENO.Revit.ClassificationManager.Common
{
    /// <summary>
    ///     An entry of a classification system (a node of its tree): key, description, sub-entries and the values
    ///     it maps to in the other systems.
    /// </summary>
    public class ValueEntry : NotifyBase
    {
        /// <summary>
        /// The owner must not be null, because IsSelected updates it.
        /// </summary>
        public ValueEntry(ClassificationSystem owner, string key)
        {
            _owner = owner;
            Key = key;
        }

        private readonly ClassificationSystem _owner;

        #region Properties

        public string Key { get; }

        public string Description { get; set; }

        /// <summary>
        ///     The name of the Revit category the entry is meant for, or null.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Sub-entries are kept in the order they are added.
        /// </summary>
        public ObservableCollection<ValueEntry> Children { get; } = new ObservableCollection<ValueEntry>();

        public List<ValueMapping> MappedValues { get; } = new List<ValueMapping>();

        /// <summary>
        ///     The systems the last Apply also wrote, and the ones it could not.
        /// </summary>
        public ObservableCollection<string> AppliedValues { get; } = new ObservableCollection<string>();
        public ObservableCollection<string> UnappliedValues { get; } = new ObservableCollection<string>();

        private bool _showApplied;
        public bool ShowApplied
        {
            get { return _showApplied; }
            set
            {
                if (_showApplied == value) { return; }
                _showApplied = value;
                OnPropertyChanged(nameof(ShowApplied));
            }
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value) { return; }
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        private bool _isSelected;
        /// <summary>
        ///     Selecting an entry makes it the owner's selected value.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value) { return; }
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                // Deselecting clears the owner's choice only if this entry is still the one
                // selected. That way, deselecting an older entry after another was picked keeps
                // the new one.
                if (value) { _owner.SelectedValue = this; }
                else if (_owner.SelectedValue == this) { _owner.SelectedValue = null; }
            }
        }

        private bool _isVisible = true;
        /// <summary>
        ///     False when the owner's category filter hides the entry.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value) { return; }
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        #endregion

        public override string ToString()
        {
            // For example, "A1 : Walls". A null description gives "A1 : ".
            return Key + " : " + Description;
        }
    }
}
