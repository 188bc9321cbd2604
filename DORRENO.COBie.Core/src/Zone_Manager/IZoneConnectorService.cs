using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace DORRENO.COBie.Core.Zone_Manager
{
    /// <summary>
    /// What the zone manager needs from the model: its rooms and spaces, the stored zones and the 3D preview.
    /// </summary>
    public interface IZoneConnectorService
    {
        IEnumerable<SpaceData> GetSpaces();

        /// <summary>
        /// The zones collection is passed in so each grouping can filter out spaces that are
        /// already assigned.
        /// </summary>
        IEnumerable<LevelGrouping> GetLevelGroupings(IEnumerable<SpaceData> spaces, ObservableCollection<ZoneData> zones);

        IEnumerable<ZoneData> GetZones(IEnumerable<SpaceData> spaces);

        /// <summary>
        /// The flag switches highlighting on or off for everything in the three selections.
        /// </summary>
        void HighlightChange(bool highlight, IEnumerable<ZoneData> selectedZones, IEnumerable<SpaceData> selectedSpaces, IEnumerable<LevelGrouping> selectedLevels);

        /// <summary>
        /// The flag switches isolation on or off for the same selections.
        /// </summary>
        void IsolateChange(bool isolate, IEnumerable<ZoneData> selectedZones, IEnumerable<SpaceData> selectedSpaces, IEnumerable<LevelGrouping> selectedLevels);

        FrameworkElement GetModelPreview(IEnumerable<SpaceData> spaces);
    }
}
