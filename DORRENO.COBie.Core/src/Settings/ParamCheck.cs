/*
 * Selectable named entry for the parameter selection dialog, whose OK command requires at least
 * one IsSelected entry.
 */
namespace DORRENO.COBie.Core.Settings
{
    public class ParamCheck : NotifyBase
    {
        /// <summary>
        /// Plain property with no change notification.
        /// </summary>
        public string Name { get; set; }

        private bool _isSelected = false;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
    }
}
