/*
 * A bindable settings model for an export. Each setter ignores a value equal to the current one,
 * sets a private dirty flag, and raises change notifications for itself and for every property
 * computed from the same field. IsDirty combines that flag with the dirty state of the category
 * settings, the attributes and the four naming configurations, and Clean clears those same
 * sources. Clone gives a copy with its own attribute list, category collection and naming
 * configurations, while Map and other reference fields are shared. SaveSettingsToRevit only raises
 * SaveSettings, so the actual saving is done by whoever subscribes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace DORRENO.COBie.Core.Settings
{
    [DebuggerDisplay("Dirty={IsDirty}")]
    public class SettingManager : NotifyBase
    {
        /// <summary>
        /// Subscribers receive the manager whose values are to be saved.
        /// </summary>
        public delegate void SaveSettingsDelegate(SettingManager sender);
        public event SaveSettingsDelegate SaveSettings;

        /// <summary>
        /// Covers only the values held directly in this class. Nested categories, attributes and
        /// naming configurations keep their own dirty state, which IsDirty reads separately.
        /// </summary>
        private bool _dirty;
        private Enums.IDStyle _id = Enums.IDStyle.GlobalId;
        private bool _usTemp = true;
        private Enums.LinearUnit _lin;
        private Enums.AreaUnit _area;
        private Enums.VolumeUnit _vol;
        private Enums.MeasurementStandards _standard;
        private string _measureName = "";
        private NamingConfiguration _nameSpaces = new NamingConfiguration(Enums.NamingTypes.Spaces, true);
        private Enums.ListOptions _optZones = Enums.ListOptions.AsUniqueLines;
        /// <summary>
        /// Has no initializer. Each constructor creates it, with a different second argument.
        /// </summary>
        private NamingConfiguration _nameType;
        /// <summary>
        /// The starting priorities put OmniClass first and Keynote third. The second is the enum's
        /// default value.
        /// </summary>
        private Enums.PriorityOptions _p1 = Enums.PriorityOptions.OmniClass;
        private Enums.PriorityOptions _p2;
        private Enums.PriorityOptions _p3 = Enums.PriorityOptions.Keynote;
        private bool _typePropDesc;
        private NamingConfiguration _nameComponent = new NamingConfiguration(Enums.NamingTypes.Components, true);
        private NamingConfiguration _nameSystem = new NamingConfiguration(Enums.NamingTypes.Systems, true);
        private Enums.SystemCategoryOptions _systemCategory = Enums.SystemCategoryOptions.LeaveBlank;
        private Enums.ListOptions _optComponents = Enums.ListOptions.AsUniqueLines;
        private bool _compInSys;
        private bool _famBounding = true;
        private bool _floorBounding = true;
        private bool _roomBounding = true;
        private bool _spaceBounding = true;
        /// <summary>
        /// Every inclusion flag starts as true.
        /// </summary>
        private bool _fams = true, _doors = true, _windows = true, _types = true, _spaces = true, _rooms = true
                        , _systemsDuct = true, _systemsPipe = true, _systemsElectrical = true, _systemsSwitch = true
                        , _omni = true, _levels = true;
        private ParameterMap _map;

        /// <summary>
        /// Checks the sources in order and stops at the first dirty one. If none is dirty,
        /// NamingType's state decides the result.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                if (_dirty) return true;

                if (CategorySettings.FirstOrDefault(x => x.IsDirty) != null) return true;
                if (Attributes.FirstOrDefault(x => x.IsDirty) != null) return true;
                if (NamingComponent.IsDirty) return true;
                if (NamingSpaces.IsDirty) return true;
                if (NamingSystem.IsDirty) return true;

                return NamingType.IsDirty;
            }
        }

        /// <summary>
        /// One of three radio-style views over _id. Setting false is ignored, so only selecting a
        /// button changes the style. All three names are raised so the other two buttons clear.
        /// There is no equality check, so reselecting the current style still marks the settings
        /// dirty.
        /// </summary>
        public bool UseRevitID
        {
            get { return _id == Enums.IDStyle.RevitId; }
            set
            {
                if (!value) return;
                _id = Enums.IDStyle.RevitId;
                _dirty = true;
                OnPropertyChanged("UseRevitID");
                OnPropertyChanged("UseGUID");
                OnPropertyChanged("UseMappedID");
            }
        }

        public bool UseGUID
        {
            get { return _id == Enums.IDStyle.GlobalId; }
            set
            {
                if (!value) return;
                _id = Enums.IDStyle.GlobalId;
                _dirty = true;
                OnPropertyChanged("UseRevitID");
                OnPropertyChanged("UseGUID");
                OnPropertyChanged("UseMappedID");
            }
        }

        public bool UseMappedID
        {
            get { return _id == Enums.IDStyle.Mapped; }
            set
            {
                if (!value) return;
                _id = Enums.IDStyle.Mapped;
                _dirty = true;
                OnPropertyChanged("UseRevitID");
                OnPropertyChanged("UseGUID");
                OnPropertyChanged("UseMappedID");
            }
        }

        /// <summary>
        /// Unlike the three Use* setters, this one leaves _dirty untouched, so a change made here
        /// does not show in IsDirty. It raises the Use* names so those radio views refresh.
        /// </summary>
        public Enums.IDStyle IDType
        {
            get { return _id; }

            set
            {
                if (_id == value) return;
                _id = value;
                OnPropertyChanged("IDType");
                OnPropertyChanged("UseRevitID");
                OnPropertyChanged("UseGUID");
                OnPropertyChanged("UseMappedID");
            }
        }

        /// <summary>
        /// USTemplate and UKTemplate are two views over one bool, so each setter raises both names.
        /// </summary>
        public bool USTemplate { get { return _usTemp; }
            set { if (_usTemp == value) return;
                  _usTemp = value;
                  _dirty = true;
                  OnPropertyChanged("USTemplate");
                  OnPropertyChanged("UKTemplate");}}

        public bool UKTemplate {
            get { return !_usTemp; }
            // Returns when the UK state already matches. For example, with _usTemp true, setting
            // UKTemplate to false returns (true != false), while setting it to true gets past the
            // guard and clears _usTemp.
            set { if (_usTemp != value) return;
                  _usTemp = !value;
                  _dirty = true;
                  OnPropertyChanged("USTemplate");
                  OnPropertyChanged("UKTemplate"); } }

        public ObservableCollection<CategoryData> CategorySettings { get; protected set; }

        public Enums.LinearUnit Linear
        {
            get { return _lin; }
            set
            {
                if (_lin == value) return;
                _lin = value;
                _dirty = true;
                OnPropertyChanged("Linear");
            }
        }

        public Enums.AreaUnit Area
        {
            get { return _area; }
            set
            {
                if (_area == value) return;
                _area = value;
                _dirty = true;
                OnPropertyChanged("Area");
            }
        }

        public Enums.VolumeUnit Volume
        {
            get { return _vol; }
            set
            {
                if (_vol == value) return;
                _vol = value;
                _dirty = true;
                OnPropertyChanged("Volume");
            }
        }

        public List<string> LinearOptions
        {
            // Builds a new list on every read, holding display strings in the order Enum.GetValues
            // gives (ascending underlying value). Index positions therefore line up with that
            // order, not with the enum values themselves.
            get { return Enum.GetValues(typeof(Enums.LinearUnit)).Cast<Enums.LinearUnit>().Select(x => Enums.GetDisplayValue(x)).ToList(); }
        }

        public List<string> AreaOptions
        {
            get { return Enum.GetValues(typeof(Enums.AreaUnit)).Cast<Enums.AreaUnit>().Select(x => Enums.GetDisplayValue(x)).ToList(); }
        }

        public List<string> VolumeOptions
        {
            get { return Enum.GetValues(typeof(Enums.VolumeUnit)).Cast<Enums.VolumeUnit>().Select(x => Enums.GetDisplayValue(x)).ToList(); }
        }

        public Enums.MeasurementStandards MeasurementStandard
        {
            get { return _standard; }
            set
            {
                if (_standard == value) return;
                _standard = value;
                _dirty = true;
                OnPropertyChanged("MeasurementStandard");
                // AllowMeasurementOverride is computed from _standard, so it has to be
                // re-announced whenever the standard changes.
                OnPropertyChanged("AllowMeasurementOverride");
            }
        }

        public List<string> MeasurementOptions
        {
            get { return Enum.GetValues(typeof(Enums.MeasurementStandards)).Cast<Enums.MeasurementStandards>().Select(x => Enums.GetDisplayValue(x)).ToList(); }
        }

        public bool AllowMeasurementOverride
        {
            // Only the Other standard makes the free-text MeasurementOverride applicable.
            get { return _standard == Enums.MeasurementStandards.Other; }
        }

        public string MeasurementOverride
        {
            get { return _measureName; }
            set
            {
                if (_measureName == value) return;
                _measureName = value;
                _dirty = true;
                OnPropertyChanged("MeasurementOverride");
            }
        }

        public NamingConfiguration NamingSpaces
        {
            get { return _nameSpaces; }
            set
            {
                if (_nameSpaces == value) return;
                _nameSpaces = value;
                _dirty = true;
                OnPropertyChanged("NamingSpaces");
            }
        }

        /// <summary>
        /// The single source for the zone list format. ZonesAsDelimited and ZonesAsLines route
        /// through this setter, so the dirty flag and all three notifications are handled in one
        /// place.
        /// </summary>
        public Enums.ListOptions ListOptionZones
        {
            get { return _optZones; }
            set
            {
                if (_optZones == value) return;
                _optZones = value;
                OnPropertyChanged("ListOptionZones");
                OnPropertyChanged("ZonesAsDelimited");
                OnPropertyChanged("ZonesAsLines");
                _dirty = true;
            }
        }

        public bool ZonesAsDelimited
        {
            get { return _optZones == Enums.ListOptions.AsDelimitedList; }
            // Setting false is ignored; the format changes only when the other option is chosen.
            set { if (value)
                    ListOptionZones = Enums.ListOptions.AsDelimitedList; }
        }

        public bool ZonesAsLines
        {
            get { return _optZones == Enums.ListOptions.AsUniqueLines; }
            set { if (value)
                    ListOptionZones = Enums.ListOptions.AsUniqueLines; }
        }

        public NamingConfiguration NamingType
        {
            get { return _nameType; }
            set
            {
                if (_nameType == value) return;
                _nameType = value;
                _dirty = true;
                OnPropertyChanged("NamingType");
            }
        }

        /// <summary>
        /// Keeps the three priorities apart by swapping. If the new value is already held by second
        /// or third, that slot takes the old first value. For example, with first OmniClass and
        /// third Keynote, setting first to Keynote moves OmniClass into third. If second and third
        /// both held the new value, both receive the old first.
        /// </summary>
        public Enums.PriorityOptions FirstPriority
        {
            get { return _p1; }
            set
            {
                if (_p1 == value) return;
                var changeP3 = false;
                var changeP2 = false;
                if(_p2 == value)
                {
                    _p2 = _p1;
                    changeP2 = true;
                }
                if(_p3 == value)
                {
                    _p3 = _p1;
                    changeP3 = true;
                }
                _p1 = value;
                _dirty = true;
                OnPropertyChanged("FirstPriority");
                if (changeP2)
                    OnPropertyChanged("SecondPriority");
                if (changeP3)
                    OnPropertyChanged("ThirdPriority");
                // Both option lists filter on _p1, so they are re-announced on every change, even
                // when no swap happened.
                OnPropertyChanged("SecondPriorityOptions");
                OnPropertyChanged("ThirdPriorityOptions");
            }
        }

        public Enums.PriorityOptions SecondPriority
        {
            get { return _p2; }
            set
            {
                // When taking third's value, third receives the old second. This setter does not
                // compare against _p1; that exclusion comes from SecondPriorityOptions leaving out
                // the current first choice.
                if (_p2 == value) return;
                if (_p3 == value)
                {
                    _p3 = _p2;
                    OnPropertyChanged("ThirdPriority");
                }
                _p2 = value;
                _dirty = true;
                OnPropertyChanged("SecondPriority");
                OnPropertyChanged("ThirdPriorityOptions");
            }
        }

        public Enums.PriorityOptions ThirdPriority
        {
            get { return _p3; }
            set
            {
                // No swap here; the option list for third already leaves out the first and second
                // choices.
                if (_p3 == value) return;
                _p3 = value;
                _dirty = true;
                OnPropertyChanged("ThirdPriority");
            }
        }

        public Enums.PriorityOptions FourthPriority
        {
            // Always NA; no setter exists to change it.
            get { return Enums.PriorityOptions.NA; }
        }

        public List<string> FirstPriorityOptions
        {
            // Leaves out NA. Values whose name contains "ClassificationManager" are hidden unless
            // SharedData.IsCmEnabled is true.
            get { return Enum.GetValues(typeof(Enums.PriorityOptions)).Cast<Enums.PriorityOptions>().Where(x => (SharedData.IsCmEnabled || !x.ToString().Contains("ClassificationManager")) && x != Enums.PriorityOptions.NA)
                                                                                                   .Select(x => Enums.GetDisplayValue(x)).ToList(); }
        }

        public List<string> SecondPriorityOptions
        {
            // Leaves out the current first priority but always keeps NA, which is how a second
            // priority can be left unset.
            get { return Enum.GetValues(typeof(Enums.PriorityOptions)).Cast<Enums.PriorityOptions>().Where(x => (SharedData.IsCmEnabled || !x.ToString().Contains("ClassificationManager")) && (x != _p1 || x == Enums.PriorityOptions.NA))
                                                                                                    .Select(x => Enums.GetDisplayValue(x)).ToList(); }
        }

        public List<string> ThirdPriorityOptions
        {
            // Leaves out both the first and second choices, keeping NA. With first OmniClass and
            // second Keynote, neither of those appears here.
            get { return Enum.GetValues(typeof(Enums.PriorityOptions)).Cast<Enums.PriorityOptions>().Where(x => (SharedData.IsCmEnabled || !x.ToString().Contains("ClassificationManager")) && (x == Enums.PriorityOptions.NA || (x != _p1 && x != _p2)))
                                                                                                   .Select(x => Enums.GetDisplayValue(x)).ToList(); }
        }

        public bool UseDescFromTypeProps
        {
            get { return _typePropDesc; }
            set
            {
                if (_typePropDesc == value) return;
                _typePropDesc = value;
                _dirty = true;
                OnPropertyChanged("UseDescFromTypeProps");
                OnPropertyChanged("UseFamType");
            }
        }

        /// <summary>
        /// The inverse view of _typePropDesc. The guard returns when the view already reads as the
        /// requested value, and both names are raised so paired radio buttons stay in sync.
        /// </summary>
        public bool UseFamType
        {
            get { return !_typePropDesc; }
            set
            {
                if (_typePropDesc != value) return;
                _typePropDesc = !value;
                _dirty = true;
                OnPropertyChanged("UseDescFromTypeProps");
                OnPropertyChanged("UseFamType");
            }
        }

        public NamingConfiguration NamingComponent
        {
            get { return _nameComponent; }
            set
            {
                if (_nameComponent == value) return;
                _nameComponent = value;
                _dirty = true;
                OnPropertyChanged("NamingComponent");
            }
        }

        public NamingConfiguration NamingSystem
        {
            get { return _nameSystem; }
            set
            {
                if (_nameSystem == value) return;
                _nameSystem = value;
                _dirty = true;
                OnPropertyChanged("NamingSystem");
            }
        }

        public Enums.SystemCategoryOptions SystemCategoryOption
        {
            get { return _systemCategory; }
            set
            {
                if (_systemCategory == value) return;
                _systemCategory = value;
                _dirty = true;
                OnPropertyChanged("SystemCategoryOption");
            }
        }

        public List<string> SystemCategoryOptions
        {
            get { return Enum.GetValues(typeof(Enums.SystemCategoryOptions)).Cast<Enums.SystemCategoryOptions>()
                                                                             .Select(x => Enums.GetDisplayValue(x)).ToList(); }
        }

        public bool ComponentsAsDelimited
        {
            get { return _optComponents == Enums.ListOptions.AsDelimitedList; }
            set
            {
                // Parsed as (_optComponents == AsDelimitedList) == value, so it returns when the
                // current state already matches. Unlike ZonesAsDelimited, setting false here
                // actively switches to unique lines.
                if (_optComponents == Enums.ListOptions.AsDelimitedList == value) return;
                _optComponents = value ? Enums.ListOptions.AsDelimitedList : Enums.ListOptions.AsUniqueLines;
                OnPropertyChanged("ComponentsAsDelimited");
                OnPropertyChanged("ComponentsAsLines");
                OnPropertyChanged("ListOptionComponents");
                _dirty = true;
            }
        }

        public bool ComponentsAsLines
        {
            get { return _optComponents == Enums.ListOptions.AsUniqueLines; }
            set
            {
                // Same comparison pattern as ComponentsAsDelimited, with the roles of the two
                // formats swapped.
                if (_optComponents == Enums.ListOptions.AsUniqueLines == value) return;
                _optComponents = value ? Enums.ListOptions.AsUniqueLines : Enums.ListOptions.AsDelimitedList;
                OnPropertyChanged("ComponentsAsDelimited");
                OnPropertyChanged("ComponentsAsLines");
                OnPropertyChanged("ListOptionComponents");
                _dirty = true;
            }
        }

        public bool ComponentsInSystems
        {
            get { return _compInSys; }
            set
            {
                if (_compInSys == value) return;
                _compInSys = value;
                _dirty = true;
                OnPropertyChanged("ComponentsInSystems");
            }
        }

        /// <summary>
        /// Sets the same field as the two bool views and raises the same three names, so any of the
        /// three bindings can drive the component format.
        /// </summary>
        public Enums.ListOptions ListOptionComponents
        {
            get { return _optComponents; }
            set
            {
                if (_optComponents == value) return;
                _optComponents = value;
                OnPropertyChanged("ListOptionComponents");
                OnPropertyChanged("ComponentsAsDelimited");
                OnPropertyChanged("ComponentsAsLines");
                _dirty = true;
            }
        }

        /// <summary>
        /// A plain list with no change notification, but it is still scanned by IsDirty and Clean.
        /// </summary>
        public List<CategoryParameterData> Attributes { get; set; }

        public bool FamilyByBoundingBox
        {
            get { return _famBounding; }
            set
            {
                if (_famBounding == value) return;
                _famBounding = value;
                _dirty = true;
                OnPropertyChanged("FamilyByBoundingBox");
                // FamilyByLocationPoint has no setter and is computed as the inverse, so it is
                // announced alongside. The same pairing applies to floors, rooms and spaces below.
                OnPropertyChanged("FamilyByLocationPoint");
            }
        }

        public bool FamilyByLocationPoint
        {
            get { return !_famBounding; }
        }

        public bool FloorsByBoundingBox
        {
            get { return _floorBounding; }
            set
            {
                if (_floorBounding == value) return;
                _floorBounding = value;
                _dirty = true;
                OnPropertyChanged("FloorsByBoundingBox");
                OnPropertyChanged("FloorsByLocationPoint");
            }
        }

        public bool FloorsByLocationPoint
        {
            get { return !_floorBounding; }
        }

        public bool RoomsByBoundingBox
        {
            get { return _roomBounding; }
            set
            {
                if (_roomBounding == value) return;
                _roomBounding = value;
                _dirty = true;
                OnPropertyChanged("RoomsByBoundingBox");
                OnPropertyChanged("RoomsByLocationPoint");
            }
        }

        public bool RoomsByLocationPoint
        {
            get { return !_roomBounding; }
        }

        public bool SpacesByBoundingBox
        {
            get { return _spaceBounding; }
            set
            {
                if (_spaceBounding == value) return;
                _spaceBounding = value;
                _dirty = true;
                OnPropertyChanged("SpacesByBoundingBox");
                OnPropertyChanged("SpacesByLocationPoint");
            }
        }

        public bool SpacesByLocationPoint
        {
            get { return !_spaceBounding; }
        }
        /// <summary>
        /// Each inclusion flag below follows the same pattern: skip if unchanged, mark dirty, and
        /// raise its own name only.
        /// </summary>
        public bool Families
        {
            get { return _fams; }
            set
            {
                if (_fams == value) return;
                _fams = value;
                _dirty = true;
                OnPropertyChanged("Families");
            }
        }

        public bool Doors
        {
            get { return _doors; }
            set
            {
                if (_doors == value) return;
                _doors = value;
                _dirty = true;
                OnPropertyChanged("Doors");
            }
        }

        public bool Windows
        {
            get { return _windows; }
            set
            {
                if (_windows == value) return;
                _windows = value;
                _dirty = true;
                OnPropertyChanged("Windows");
            }
        }

        public bool Types
        {
            get { return _types; }
            set
            {
                if (_types == value) return;
                _types = value;
                _dirty = true;
                OnPropertyChanged("Types");
            }
        }

        public bool Levels
        {
            get { return _levels; }
            set
            {
                if (_levels == value) return;
                _levels = value;
                _dirty = true;
                OnPropertyChanged("Levels");
            }
        }

        public bool Spaces
        {
            get { return _spaces; }
            set
            {
                if (_spaces == value) return;
                _spaces = value;
                _dirty = true;
                OnPropertyChanged("Spaces");
            }
        }

        public bool Rooms
        {
            get { return _rooms; }
            set
            {
                if (_rooms == value) return;
                _rooms = value;
                _dirty = true;
                OnPropertyChanged("Rooms");
            }
        }

        public bool DuctSystems
        {
            get { return _systemsDuct; }
            set
            {
                if (_systemsDuct == value) return;
                _systemsDuct = value;
                _dirty = true;
                OnPropertyChanged("DuctSystems");
            }
        }

        public bool PipeSystems
        {
            get { return _systemsPipe; }
            set
            {
                if (_systemsPipe == value) return;
                _systemsPipe = value;
                _dirty = true;
                OnPropertyChanged("PipeSystems");
            }
        }

        public bool ElectricalCircuits
        {
            get { return _systemsElectrical; }
            set
            {
                if (_systemsElectrical == value) return;
                _systemsElectrical = value;
                _dirty = true;
                OnPropertyChanged("ElectricalCircuits");
            }
        }

        public bool SwitchSystems
        {
            get { return _systemsSwitch; }
            set
            {
                if (_systemsSwitch == value) return;
                _systemsSwitch = value;
                _dirty = true;
                OnPropertyChanged("SwitchSystems");
            }
        }

        public bool OmniClass
        {
            get { return _omni; }
            set
            {
                if (_omni == value) return;
                _omni = value;
                _dirty = true;
                OnPropertyChanged("OmniClass");
            }
        }

        public ParameterMap Map
        {
            get { return _map; }
            set
            {
                // Compares and stores only the reference. Clone keeps this reference, so a copy
                // and its source share one map.
                if (_map == value) return;
                _map = value;
                _dirty = true;
                OnPropertyChanged("Map");
            }
        }

        public SettingManager(ObservableCollection<CategoryData> categories)
        {
            // Stores the caller's collection itself rather than a copy, so items the caller adds
            // later are visible here and are counted by IsDirty.
            CategorySettings = categories;
            Attributes = new List<CategoryParameterData>();
            _nameType = new NamingConfiguration(Enums.NamingTypes.Types, true);
        }

        public SettingManager()
        {
            CategorySettings = new ObservableCollection<CategoryData>();
            Attributes = new List<CategoryParameterData>();
            // Starts with an empty category collection, and its type naming configuration is
            // created with false rather than true.
            _nameType = new NamingConfiguration(Enums.NamingTypes.Types, false);
        }

        /// <summary>
        /// Clears the same sources that IsDirty reads, so afterwards IsDirty is false as far as
        /// each nested IsDirty reflects its cleared flag.
        /// </summary>
        public void Clean()
        {
            _dirty = false;
            foreach (CategoryData cData in CategorySettings)
            {
                cData.IsDirty = false;
            }
            foreach (CategoryParameterData attr in Attributes)
            {
                attr.IsDirty = false;
            }
            NamingComponent.Clean();
            NamingSpaces.Clean();
            NamingSystem.Clean();
            NamingType.Clean();
        }

        public SettingManager Clone()
        {
            // MemberwiseClone copies every field as it stands: value settings, the _dirty flag,
            // Map, and the SaveSettings subscriber list. The lines below then replace the
            // collections and naming configurations with clones.
            var temp = (SettingManager)this.MemberwiseClone();
            temp.Attributes = new List<CategoryParameterData>();
            temp.Attributes.AddRange(Attributes.Select(x => x.Clone()));
            temp.CategorySettings = new ObservableCollection<CategoryData>();
            foreach (var cData in CategorySettings)
            {
                temp.CategorySettings.Add(cData.Clone());
            }
            // Assigning through the property setters runs their logic on the copy, so the copy's
            // _dirty flag and notifications follow those setters' rules.
            temp.NamingComponent = NamingComponent.Clone();
            temp.NamingSpaces = NamingSpaces.Clone();
            temp.NamingSystem = NamingSystem.Clone();
            temp.NamingType = NamingType.Clone();
            return temp;
        }

        public void SaveSettingsToRevit()
        {
            // Does nothing when there are no subscribers; otherwise each subscriber receives this
            // instance.
            SaveSettings?.Invoke(this);
        }
    }
}
