/*
 * Holds display data for one Revit element in result lists: identifying names plus a count, a
 * value and a show flag that raise change notifications for bound views.
 */
namespace DORRENO.Revit.ModelChecker.MCCommon
{
    [System.Diagnostics.DebuggerDisplay("{CategoryName} : {Name}")]
    public class ElementData : ViewModel.NotifyBase
    {
        public ElementData()
        {
            // A new entry counts as one element, overriding the field default of 0.
            this.ItemsCount = 1;
        }

        private bool _showable = false;
        private int _count = 0;
        private string _value = string.Empty;

        /// <summary>
        /// Element's unique ID in the current Revit session
        /// </summary>
        public int ID { get; set; }

        public string FamilyName { get; set; }

        public string TypeName { get; set; }

        public string CategoryName { get; set; }

        public string Name { get; set; }

        public int ItemsCount
        {
            get { return _count; }
            set
            {
                _count = value;
                OnPropertyChanged("ItemsCount");
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        public bool AllowShow
        {
            get { return _showable; }
            set
            {
                _showable = value;
                OnPropertyChanged("AllowShow");
            }
        }

        /// <summary>
        /// The Has* flags are recomputed on each read from whether the string is null or empty, and
        /// they raise no change notification.
        /// </summary>
        public bool HasCategory { get { return !string.IsNullOrEmpty(this.CategoryName); } }

        public bool HasFamily { get { return !string.IsNullOrEmpty(this.FamilyName); } }

        public bool HasType { get { return !string.IsNullOrEmpty(this.TypeName); } }

        public bool HasName { get { return !string.IsNullOrEmpty(this.Name); } }

        public ElementData Clone()
        {
            // MemberwiseClone gives a shallow copy, with every field, including the backing
            // fields, copied as-is.
            return this.MemberwiseClone() as ElementData;
        }
    }
}
