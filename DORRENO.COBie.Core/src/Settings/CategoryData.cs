/*
 * Holds one category's choice of treating its elements as rooms or as spaces. A single flag drives
 * three linked views of that choice: AsRoom, AsSpace and RoomOption. Changing the choice through
 * either boolean marks the object dirty. Clone gives an independent shallow copy.
 */
using DORRENO.COBie.Core.Localization;

namespace DORRENO.COBie.Core.Settings
{
    [System.Diagnostics.DebuggerDisplay("{Name} : {RoomOption}")]
    public class CategoryData : NotifyBase
    {
        string _name = string.Empty;
        bool _room;

        /// <summary>
        /// Derived from the single flag. For example, AsRoom true gives Room, and AsRoom false
        /// gives Space.
        /// </summary>
        public Enums.RoomOptionTypes RoomOption => _room ? Enums.RoomOptionTypes.Room : Enums.RoomOptionTypes.Space;
        public Enums.RoomOptionTypes DefaultOption { get; }
        public Enums.RoomOptionTypes AllMepOption { get; }
        public Enums.RoomOptionTypes MepRunOption { get; }

        /// <summary>
        /// Setting this or AsSpace changes the same flag and raises notifications for all four
        /// dependent properties, so bound controls stay in step.
        /// </summary>
        public bool AsRoom
        {
            get => _room;
            set
            {
                if (_room == value) return;
                _room = value;
                IsDirty = true;

                OnPropertyChanged(nameof(IsDirty));
                OnPropertyChanged(nameof(AsRoom));
                OnPropertyChanged(nameof(AsSpace));
                OnPropertyChanged(nameof(RoomOption));
            }
        }

        public bool AsSpace
        {
            get => !_room;
            set
            {
                // AsSpace already equals value exactly when the flag differs from value, so that
                // case returns without marking dirty.
                if (_room != value) return;
                _room = !value;
                IsDirty = true;

                OnPropertyChanged(nameof(IsDirty));
                OnPropertyChanged(nameof(AsRoom));
                OnPropertyChanged(nameof(AsSpace));            
                OnPropertyChanged(nameof(RoomOption));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (_name == value) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string BicName { get; }

        public int BicId { get; }

        /// <summary>
        /// Raises no notification of its own; the option setters raise it by hand after setting it.
        /// </summary>
        public bool IsDirty { get; set; }

        public CategoryData(string typeName, int bicId, string bicName, Enums.RoomOptionTypes defaultOption, Enums.RoomOptionTypes allMep, Enums.RoomOptionTypes mepRun)
        {
            Name = typeName;
            BicId = bicId;
            BicName = bicName;

            DefaultOption = defaultOption;
            // Only Room starts the flag as true; any other default starts it as space.
            _room = DefaultOption == Enums.RoomOptionTypes.Room ;
            AllMepOption = allMep;
            MepRunOption = mepRun;

            IsDirty = false;
        }

        public CategoryData Clone()
        {
            // Field-by-field copy; the strings are shared, and the enums and flags are copied by
            // value.
            return this.MemberwiseClone() as CategoryData;
        }
    }
}
