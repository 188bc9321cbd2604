/*
 * Keeps one level's rooms and spaces in an observable collection and exposes a sorted, filtered
 * view of it for the zone manager. The filter reads two flags: "unassigned only" and the room
 * option. Each flag's setter refreshes the view. The unassigned test looks through the zones
 * collection passed in, so zones added or changed later count once the view is next refreshed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace DORRENO.COBie.Core.Zone_Manager
{
    /// <summary>
    /// The rooms and spaces of one level, filtered like the zone manager's space list.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{LevelName} : {LevelID}")]
    public class LevelGrouping
    {
        /// <summary>
        /// Both fields are read inside the filter lambda each time the view refreshes, not copied
        /// when the view is built.
        /// </summary>
        bool _unassigned;
        Enums.RoomOption _opt;

        readonly CollectionViewSource _spaceSource;
        readonly ObservableCollection<ZoneData> _zones;

        public int LevelID { get; }
        public string LevelName { get; }
        public ObservableCollection<SpaceData> Spaces { get; }
        public ICollectionView SpaceView => _spaceSource.View;

        public bool UnassignedOnly
        {
            get => _unassigned;
            set
            {
                // An unchanged value returns early, so the view is not filtered again for nothing.
                if (_unassigned == value) return;
                _unassigned = value;
                SpaceView.Refresh();
            }
        }

        public Enums.RoomOption RoomOptionValue
        {
            get => _opt;
            set
            {
                if (_opt == value) return;
                _opt = value;
                SpaceView.Refresh();
            }
        }

        public LevelGrouping(int levelId, string levelName, ObservableCollection<ZoneData> zones, IEnumerable<SpaceData> spaces = null)
        {
            LevelID = levelId;
            LevelName = levelName;
            _zones = zones;
            // The given spaces are copied into a new collection; null gives an empty one.
            Spaces = new ObservableCollection<SpaceData>(spaces ?? Enumerable.Empty<SpaceData>());

            _spaceSource = new CollectionViewSource { Source = Spaces };
            // Rooms have IsSpace false, so they sort before spaces; within each group, numbers
            // sort as text.
            _spaceSource.SortDescriptions.Add(new SortDescription(nameof(SpaceData.IsSpace), ListSortDirection.Ascending));
            _spaceSource.SortDescriptions.Add(new SortDescription(nameof(SpaceData.Number), ListSortDirection.Ascending));
            _spaceSource.Filter += (sender, args) =>
            {
                // For example, with _opt Rooms and _unassigned true, a room is shown only if no
                // zone's Spaces contains it, and spaces are hidden.
                args.Accepted = args.Item is SpaceData sd && (!_unassigned || _zones.All(x => !x.Spaces.Contains(sd))) &&
                    (_opt == Enums.RoomOption.All || _opt == Enums.RoomOption.Rooms && sd.IsRoom || _opt == Enums.RoomOption.Spaces && sd.IsSpace);
            };
        }
    }
}
