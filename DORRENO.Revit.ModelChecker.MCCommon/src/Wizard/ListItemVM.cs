using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;
using System.Collections.Generic;
using System.ComponentModel;

namespace DORRENO.Revit.ModelChecker.MCCommon.Wizard
{
    /// <summary>
    /// Processes and stores information about a valid selection available to the user for a <see cref="PageListSelect"/> selection page
    /// </summary>
    public class ListItemVM : NotifyBase
    {
        /// <summary>
        /// Starts empty rather than null, so Value stays non-null until something assigns null.
        /// </summary>
        string _value = string.Empty;
        object _id;
        bool _isChecked;
        bool _isSelected;
        bool _requires;

        /// <summary>
        /// The text displayed on the selection button
        /// </summary>
        public string Value
        {
            get => _value;
            set
            {
                // Each setter returns early on an unchanged value, so bindings see no redundant
                // PropertyChanged events.
                if (_value == value)
                {
                    return;
                }

                _value = value;
                OnPropertyChanged ();
            }
        }

        /// <summary>
        /// A object associated with the selection option used in the filter processing
        /// </summary>
        [Localizable (false)]
        public object Id
        {
            get => _id;
            set
            {
                // Both sides are object, so this compares references. An equal boxed value or a
                // separate string with the same text still counts as a change and notifies.
                if (_id == value)
                {
                    return;
                }

                _id = value;
                OnPropertyChanged ();
            }
        }

        /// <summary>
        /// If true then the button associated with the selection is enabled, otherwise it is disabled
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                {
                    return;
                }

                _isChecked = value;
                OnPropertyChanged ();
            }
        }

        /// <summary>
        /// If true then the button associated with the selection is visible, otherwise it is hidden
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                OnPropertyChanged ();
            }
        }
        /// <summary>
        /// If true then this selection needs additional information provided by the user
        /// </summary>
        public bool RequiresAdditionalData
        {
            get => _requires;
            set
            {
                if (_requires == value)
                {
                    return;
                }

                _requires = value;
                OnPropertyChanged ();
            }
        }
        /// <summary>
        /// Additional data used in the filter processing
        /// </summary>
        public List<object> FilterData { get; set; }
        /// <summary>
        /// Constructor
        /// </summary>
        public ListItemVM () : base()
        {
            // Starts as an empty list so callers can add to it without a null check. The public
            // setter can still replace it, including with null.
            FilterData = new List<object> ();
        }
    }
}
