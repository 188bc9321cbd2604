/*
 * Holds the classification systems of one function as a tab of the manager, with its selected
 * system and enabled state raising change notifications; the title and the sort order both come
 * from the function.
 */
using System.Collections.ObjectModel;
using DORRENO.Revit.ClassificationManager.Common.Enums;

namespace DORRENO.Revit.ClassificationManager.Common
{
    /// <summary>
    ///     The classification systems of one function: a tab of the manager.
    /// </summary>
    public class SystemGroup : NotifyBase
    {
        public SystemGroup(SystemFunctions function)
        {
            Function = function;
        }

        public SystemFunctions Function { get; }

        /// <summary>
        /// Aliases share a title: a group made with Zones is titled "Space".
        /// </summary>
        public string Title => DisplayNames.GetDisplayFunction(Function);

        /// <summary>
        ///     The tabs are ordered by function.
        /// </summary>
        public int SortOrder => (int)Function;

        public ObservableCollection<ClassificationSystem> ClassificationSystems { get; } = new ObservableCollection<ClassificationSystem>();

        private ClassificationSystem _selectedSystem;
        public ClassificationSystem SelectedSystem
        {
            get { return _selectedSystem; }
            set
            {
                // Setting the same system again raises no notification.
                if (_selectedSystem == value) { return; }
                _selectedSystem = value;
                OnPropertyChanged(nameof(SelectedSystem));
            }
        }

        /// <summary>
        /// Groups start enabled until a caller turns them off.
        /// </summary>
        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                // Setting the same state again raises no notification.
                if (_isEnabled == value) { return; }
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }
    }
}
