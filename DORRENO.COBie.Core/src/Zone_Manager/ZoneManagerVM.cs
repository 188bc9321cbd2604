/*
 * View model for the zone manager. At construction it pulls spaces, level groupings and zones from
 * the zone connector and exposes them through sorted and filtered collection views. The filter
 * options (unassigned only, room/space choice, grouping) are pushed into each LevelGrouping and
 * followed by view refreshes. SelectedItems mixes zones, spaces and levels; every selection change
 * sends highlight and isolate requests back to the connector. Dirty combines a local flag, set
 * when the Zones collection changes, with each zone's own flag. GetXml serializes the zones, and
 * SaveTempData stores that snapshot and clears every dirty flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using DORRENO.COBie.Core.Localization;
using System.Xml;
using System.ComponentModel;
using System.Collections.Specialized;

namespace DORRENO.COBie.Core.Zone_Manager
{
    public class ZoneManagerVM : NotifyBase
    {
        /// <summary>
        /// When true, the space filter hides every space that belongs to any zone.
        /// </summary>
        bool _unasigned;
        bool _level;
        Enums.RoomOption _opt;
        bool _dirty;
        bool _highlight = true;
        bool _isolate;
        bool _showPreview = true;
        /// <summary>
        /// Stays null until SaveTempData runs.
        /// </summary>
        XmlDocument _tempSave;
        bool _showEditControl;

        readonly CollectionViewSource _zoneSource;
        readonly CollectionViewSource _spaceSource;
        readonly CollectionViewSource _levelGroupSource;
        readonly ObservableCollection<LevelGrouping> _levelGroups;

        readonly IZoneConnectorService _zoneConnector;

        public ObservableCollection<ZoneData> Zones { get; }
        public ICollectionView ZoneView => _zoneSource.View;

        public ObservableCollection<SpaceData> AllSpaces { get; }
        /// <summary>
        /// Holds zones, spaces and level groupings together; the three typed lists below filter it
        /// by runtime type and are rebuilt on every read.
        /// </summary>
        public ObservableCollection<object> SelectedItems { get; }

        public List<SpaceData> SelectedSpaces => SelectedItems.Where(x => x is SpaceData).Cast<SpaceData>().ToList();
        public List<ZoneData> SelectedZones => SelectedItems.Where(x => x is ZoneData).Cast<ZoneData>().ToList();
        public List<LevelGrouping> SelectedLevels => SelectedItems.Where(x => x is LevelGrouping).Cast<LevelGrouping>().ToList();

        public ICollectionView SpacesView => _spaceSource.View;
        public ICollectionView GroupingView => _levelGroupSource.View;

        public bool UnassignedOnly
        {
            get => _unasigned;
            set
            {
                if (_unasigned == value)
                    return;

                // The field is set before the refreshes because the space filter reads it
                // directly.
                _unasigned = value;

                OnPropertyChanged(nameof(UnassignedOnly));
                OnPropertyChanged(nameof(AssignedAndUnassigned));

                _levelGroupSource.View.Refresh();
                _spaceSource.View.Refresh();

                foreach (LevelGrouping item in _levelGroups)
                {
                    item.UnassignedOnly = value;
                }
            }
        }

        public bool AssignedAndUnassigned
        {
            get => !_unasigned;
            set
            {
                // Routes through UnassignedOnly, so both properties are notified from one place.
                UnassignedOnly = !value;
            }
        }

        public bool GroupByLevel
        {
            get => _level;
            set
            {
                if (_level == value) return;
                _level = value;

                // Only the per-level views are refreshed here; the top-level views are left alone.
                foreach (LevelGrouping item in _levelGroups)
                {
                    item.SpaceView.Refresh();
                }

                OnPropertyChanged(nameof(GroupByLevel));
                OnPropertyChanged(nameof(Ungrouped));
            }
        }

        public bool Ungrouped
        {
            get => !GroupByLevel;
            set
            {
                GroupByLevel = !value;
            }
        }


        public Enums.RoomOption RoomOptionValue
        {
            get => _opt;
            set
            {
                if (_opt == value) return;
                _opt = value;

                // Each grouping gets the new option before any view refreshes. The selection is
                // then re-sent to the connector.
                foreach (LevelGrouping item in _levelGroups)
                {
                    item.RoomOptionValue = value;
                }

                OnPropertyChanged(nameof(RoomOptionValue));
                OnPropertyChanged(nameof(ShowingAll));
                OnPropertyChanged(nameof(ShowingRooms));
                OnPropertyChanged(nameof(ShowingSpaces));

                _levelGroupSource.View.Refresh();
                _spaceSource.View.Refresh();

                HighlightChange();
                IsolateChange();
            }
        }

        public bool ShowPreview
        {
            get => _showPreview;
            set
            {
                if (_showPreview == value) return;

                _showPreview = value;

                OnPropertyChanged(nameof(ShowPreview));
            }
        }

        public bool Dirty
        {
            // True if the Zones collection itself changed or any zone is dirty. For example,
            // renaming one zone after loading makes this true even with no zones added. It raises
            // no notification.
            get => !_dirty && Zones.FirstOrDefault(x => x.Dirty) == null ? false : true;
        }

        public bool HighlightInPreview
        {
            get => _highlight;
            set
            {
                if (_highlight == value) return;
                _highlight = value;
                OnPropertyChanged(nameof(HighlightInPreview));

                HighlightChange();
            }
        }

        public bool IsolateInPreview
        {
            get => _isolate;
            set
            {
                if (_isolate == value) return;
                _isolate = value;
                OnPropertyChanged(nameof(IsolateInPreview));

                IsolateChange();
            }
        }

        public XmlDocument TempSaveData => _tempSave;

        public ZoneData SelectedZone => SelectedZones.FirstOrDefault();
        public bool HasSelectedZone => SelectedZones.Count > 0;


        public bool ShowingAll
        {
            // The three Showing properties act like radio buttons: setting true selects that
            // option and setting false is ignored.
            get => RoomOptionValue == Enums.RoomOption.All;
            set
            {
                if (value)
                {
                    RoomOptionValue = Enums.RoomOption.All;
                }
            }
        }

        public bool ShowingRooms
        {
            get => RoomOptionValue == Enums.RoomOption.Rooms;
            set
            {
                if (value)
                {
                    RoomOptionValue = Enums.RoomOption.Rooms;
                }
            }
        }

        public bool ShowingSpaces
        {
            get => RoomOptionValue == Enums.RoomOption.Spaces;
            set
            {
                if (value)
                {
                    RoomOptionValue = Enums.RoomOption.Spaces;
                }
            }
        }
        /// <summary>
        /// Fixed at construction.
        /// </summary>
        public bool ShowExternalID { get; }

        public bool ShowEditControl
        {
            get => _showEditControl;
            set
            {
                if (_showEditControl == value) return;
                _showEditControl = value;
                OnPropertyChanged(nameof(ShowEditControl));
                OnPropertyChanged(nameof(HideEditControl));
            }
        }

        public bool HideEditControl => !ShowEditControl;

        public IZoneConnectorService ZoneConnector => _zoneConnector;

        public ZoneManagerVM(IZoneConnectorService zoneConnector, bool showExternalId)
        {
            ShowExternalID = showExternalId;

            _zoneConnector = zoneConnector;

            // The collections and views must exist before Initialize, because the connector's
            // results are added straight into them.
            Zones = new ObservableCollection<ZoneData>();
            AllSpaces = new ObservableCollection<SpaceData>();
            SelectedItems = new ObservableCollection<object>();

            _zoneSource = new CollectionViewSource { Source = Zones };
            _zoneSource.SortDescriptions.Add(new SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));

            _spaceSource = new CollectionViewSource { Source = AllSpaces };
            // Sorting on IsSpace first lists rooms (false) before spaces, then by Number within
            // each kind.
            _spaceSource.SortDescriptions.Add(new SortDescription("IsSpace", System.ComponentModel.ListSortDirection.Ascending));
            _spaceSource.SortDescriptions.Add(new SortDescription("Number", System.ComponentModel.ListSortDirection.Ascending));

            _spaceSource.Filter += (sender, args) =>
            {
                // && binds tighter than ||. A space passes when unassigned-only mode is off or no
                // zone contains it, and when it matches the room option. For example, with Rooms
                // selected, a space whose IsRoom is false is rejected.
                if (args.Item is SpaceData sd && (!_unasigned || Zones.All(x => !x.Spaces.Contains(sd))) &&
                    (_opt == Enums.RoomOption.All || _opt == Enums.RoomOption.Rooms && sd.IsRoom || _opt == Enums.RoomOption.Spaces && sd.IsSpace))
                {
                    args.Accepted = true;
                }
                else
                {
                    args.Accepted = false;
                }
            };

            _levelGroups = new ObservableCollection<LevelGrouping>();
            _levelGroupSource = new CollectionViewSource { Source = _levelGroups };
            _levelGroupSource.SortDescriptions.Add(new SortDescription("LevelName", System.ComponentModel.ListSortDirection.Ascending));

            SelectedItems.CollectionChanged += SelectedItems_CollectionChanged;

            // Runs before ZonesChanged is hooked, so loading zones does not set the local dirty
            // flag.
            Initialize();

            Zones.CollectionChanged += ZonesChanged;
            // Clears the dirty flags the zones picked up while loading, for example from their
            // Name setters.
            Clean(true);
        }

        /// <summary>
        /// Passing false clears only the collection-level flag and keeps each zone's own flag.
        /// </summary>
        public void Clean(bool cleanAllZones)
        {
            _dirty = false;
            if (!cleanAllZones) return;
            foreach (ZoneData item in Zones)
                item.Dirty = false;
        }

        public void SaveTempData()
        {
            _tempSave = GetXml();
            Clean(true);
        }

        /// <summary>
        /// Writes a ZoneList root holding one Zone element per zone, in Zones order rather than
        /// view order, with the zone's details as attributes and one Space child per assigned space
        /// carrying that space's ID.
        /// </summary>
        public XmlDocument GetXml()
        {
            XmlDocument doc = new XmlDocument();

            // Header
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            doc.AppendChild(xmldecl);

            // Root
            XmlElement root = doc.CreateElement("ZoneList");

            // Each Zone
            foreach (ZoneData zd in Zones)
            {
                XmlElement node = doc.CreateElement("Zone");
                {
                    // Zone Attributes

                    XmlAttribute att = doc.CreateAttribute("ID");
                    att.Value = zd.ID.ToString();
                    node.Attributes.Append(att);
                    att = doc.CreateAttribute("ExternalID");
                    att.Value = zd.ExternalID;
                    node.Attributes.Append(att);
                    att = doc.CreateAttribute("Name");
                    att.Value = zd.Name;
                    node.Attributes.Append(att);
                    att = doc.CreateAttribute("Description");
                    att.Value = zd.Description;
                    node.Attributes.Append(att);
                    att = doc.CreateAttribute("CreatedBy");
                    att.Value = zd.CreatedBy;
                    node.Attributes.Append(att);
                    att = doc.CreateAttribute("CreatedOn");
                    att.Value = zd.CreatedOn;
                    node.Attributes.Append(att);
                    att = doc.CreateAttribute("Category");
                    att.Value = zd.Category;
                    node.Attributes.Append(att);

                    // Each Space
                    foreach (SpaceData sd in zd.Spaces)
                    {
                        XmlElement snode = doc.CreateElement("Space");
                        att = doc.CreateAttribute("ID");
                        att.Value = sd.ID;
                        snode.Attributes.Append(att);

                        node.AppendChild(snode);
                    }
                }
                root.AppendChild(node);
            }
            doc.AppendChild(root);

            return doc;
        }

        public void ZoneSpacesChanged()
        {
            // Membership changes can alter visibility only when the unassigned-only filter is on,
            // so otherwise no refresh is done.
            if (AssignedAndUnassigned) return;

            _spaceSource.View.Refresh();

            foreach (LevelGrouping item in _levelGroups)
            {
                item.SpaceView.Refresh();
            }

            _levelGroupSource.View.Refresh();
        }

        void Initialize()
        {
            // Spaces load first because both later calls take AllSpaces. Zones is still empty when
            // passed to GetLevelGroupings and is filled on the next line.
            _zoneConnector.GetSpaces().ToList().ForEach(x => AllSpaces.Add(x));
            _zoneConnector.GetLevelGroupings(AllSpaces, Zones).ToList().ForEach(x => _levelGroups.Add(x));
            _zoneConnector.GetZones(AllSpaces).ToList().ForEach(x => Zones.Add(x));
        }

        void ZonesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove, move or replace counts as a change.
            _dirty = true;
        }

        void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The connector is updated before bindings hear about the new selection.
            HighlightChange();
            IsolateChange();
            OnPropertyChanged(nameof(SelectedZone));
            OnPropertyChanged(nameof(HasSelectedZone));
            OnPropertyChanged(nameof(SelectedSpaces));
        }

        void HighlightChange()
        {
            // The current flag is always passed, so the connector also learns when highlighting is
            // off.
            _zoneConnector.HighlightChange(HighlightInPreview, SelectedZones, SelectedSpaces, SelectedLevels);
        }

        void IsolateChange()
        {
            _zoneConnector.IsolateChange(IsolateInPreview, SelectedZones, SelectedSpaces, SelectedLevels);
        }
    }
}
