/*
 * Holds one category's id and name together with a check flag that raises a change notification
 * only when its value actually changes.
 */
namespace DORRENO.COBie.Core.Settings
{
    public class CategoryCheckData : NotifyBase
    {
        bool _checked;

        public string CategoryName { get; }
        public int CategoryId { get; }

        public bool IsChecked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                    return;

                _checked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }
        public CategoryCheckData(int categoryId, string name, bool isChecked = false)
        {
            CategoryName = name;
            CategoryId = categoryId;
            // Set through the field, so building the object raises no notification.
            _checked = isChecked;
        }
    }
}
