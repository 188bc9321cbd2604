/*
 * Lets the user tick Revit categories from a fixed table and narrow the visible list by
 * discipline. The constructor turns each table row into a ListItemVM and subscribes to every
 * item's PropertyChanged, so ticking or unticking a box raises CanContinue. SelectedFilter only
 * changes which of those items ListItems returns. The item objects themselves stay the same, so a
 * tick survives switching to another discipline and back. Reset unticks every item, whether or not
 * the current filter shows it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DORRENO.Revit.ModelChecker.MCCommon.Wizard
{
    /// <summary>
    /// The Revit categories a check looks at, offered per discipline (Id = the BuiltInCategory name).
    /// </summary>
    public class PageListSelect : PageDataEntry
    {
        /// <summary>
        /// The disciplines a category can belong to. All is attached to no table row; it only makes
        /// ListItems return every row.
        /// </summary>
        public enum CategoryFilters
        {
            All,
            Architectural,
            Structural,
            MEP,
            Annotative,
            Datum,
            View
        }

        // The categories offered, without the Revit API: BuiltInCategory name, display name, disciplines
        [Localizable(false)]
        private static readonly (string Id, string Name, CategoryFilters[] Filters)[] _categories =
        {
            ("OST_Walls", "Walls", new[] { CategoryFilters.Architectural, CategoryFilters.Structural }),
            ("OST_Doors", "Doors", new[] { CategoryFilters.Architectural }),
            ("OST_Windows", "Windows", new[] { CategoryFilters.Architectural }),
            ("OST_Floors", "Floors", new[] { CategoryFilters.Architectural, CategoryFilters.Structural }),
            ("OST_Roofs", "Roofs", new[] { CategoryFilters.Architectural }),
            ("OST_Ceilings", "Ceilings", new[] { CategoryFilters.Architectural }),
            ("OST_Stairs", "Stairs", new[] { CategoryFilters.Architectural }),
            ("OST_StairsRailing", "Railings", new[] { CategoryFilters.Architectural }),
            ("OST_Ramps", "Ramps", new[] { CategoryFilters.Architectural }),
            ("OST_Columns", "Columns", new[] { CategoryFilters.Architectural }),
            ("OST_CurtainWallPanels", "Curtain Panels", new[] { CategoryFilters.Architectural }),
            ("OST_CurtainWallMullions", "Curtain Wall Mullions", new[] { CategoryFilters.Architectural }),
            ("OST_Furniture", "Furniture", new[] { CategoryFilters.Architectural }),
            ("OST_FurnitureSystems", "Furniture Systems", new[] { CategoryFilters.Architectural }),
            ("OST_Casework", "Casework", new[] { CategoryFilters.Architectural }),
            ("OST_SpecialityEquipment", "Specialty Equipment", new[] { CategoryFilters.Architectural }),
            ("OST_GenericModel", "Generic Models", new[] { CategoryFilters.Architectural, CategoryFilters.Structural, CategoryFilters.MEP }),
            ("OST_Mass", "Mass", new[] { CategoryFilters.Architectural }),
            ("OST_Rooms", "Rooms", new[] { CategoryFilters.Architectural }),
            ("OST_Areas", "Areas", new[] { CategoryFilters.Architectural }),
            ("OST_Planting", "Planting", new[] { CategoryFilters.Architectural }),
            ("OST_Entourage", "Entourage", new[] { CategoryFilters.Architectural }),
            ("OST_Site", "Site", new[] { CategoryFilters.Architectural }),
            ("OST_Parking", "Parking", new[] { CategoryFilters.Architectural }),
            ("OST_StructuralColumns", "Structural Columns", new[] { CategoryFilters.Structural }),
            ("OST_StructuralFraming", "Structural Framing", new[] { CategoryFilters.Structural }),
            ("OST_StructuralFoundation", "Structural Foundations", new[] { CategoryFilters.Structural }),
            ("OST_StructuralTruss", "Structural Trusses", new[] { CategoryFilters.Structural }),
            ("OST_StructConnections", "Structural Connections", new[] { CategoryFilters.Structural }),
            ("OST_Rebar", "Structural Rebar", new[] { CategoryFilters.Structural }),
            ("OST_AreaRein", "Structural Area Reinforcement", new[] { CategoryFilters.Structural }),
            ("OST_PathRein", "Structural Path Reinforcement", new[] { CategoryFilters.Structural }),
            ("OST_FabricAreas", "Structural Fabric Areas", new[] { CategoryFilters.Structural }),
            ("OST_DuctCurves", "Ducts", new[] { CategoryFilters.MEP }),
            ("OST_DuctFitting", "Duct Fittings", new[] { CategoryFilters.MEP }),
            ("OST_DuctAccessory", "Duct Accessories", new[] { CategoryFilters.MEP }),
            ("OST_DuctTerminal", "Air Terminals", new[] { CategoryFilters.MEP }),
            ("OST_FlexDuctCurves", "Flex Ducts", new[] { CategoryFilters.MEP }),
            ("OST_PipeCurves", "Pipes", new[] { CategoryFilters.MEP }),
            ("OST_PipeFitting", "Pipe Fittings", new[] { CategoryFilters.MEP }),
            ("OST_PipeAccessory", "Pipe Accessories", new[] { CategoryFilters.MEP }),
            ("OST_FlexPipeCurves", "Flex Pipes", new[] { CategoryFilters.MEP }),
            ("OST_PlumbingFixtures", "Plumbing Fixtures", new[] { CategoryFilters.Architectural, CategoryFilters.MEP }),
            ("OST_Sprinklers", "Sprinklers", new[] { CategoryFilters.MEP }),
            ("OST_MechanicalEquipment", "Mechanical Equipment", new[] { CategoryFilters.MEP }),
            ("OST_ElectricalEquipment", "Electrical Equipment", new[] { CategoryFilters.MEP }),
            ("OST_ElectricalFixtures", "Electrical Fixtures", new[] { CategoryFilters.MEP }),
            ("OST_LightingFixtures", "Lighting Fixtures", new[] { CategoryFilters.Architectural, CategoryFilters.MEP }),
            ("OST_LightingDevices", "Lighting Devices", new[] { CategoryFilters.MEP }),
            ("OST_CableTray", "Cable Trays", new[] { CategoryFilters.MEP }),
            ("OST_CableTrayFitting", "Cable Tray Fittings", new[] { CategoryFilters.MEP }),
            ("OST_Conduit", "Conduits", new[] { CategoryFilters.MEP }),
            ("OST_ConduitFitting", "Conduit Fittings", new[] { CategoryFilters.MEP }),
            ("OST_CommunicationDevices", "Communication Devices", new[] { CategoryFilters.MEP }),
            ("OST_DataDevices", "Data Devices", new[] { CategoryFilters.MEP }),
            ("OST_FireAlarmDevices", "Fire Alarm Devices", new[] { CategoryFilters.MEP }),
            ("OST_SecurityDevices", "Security Devices", new[] { CategoryFilters.MEP }),
            ("OST_MEPSpaces", "Spaces", new[] { CategoryFilters.MEP }),
            ("OST_TextNotes", "Text Notes", new[] { CategoryFilters.Annotative }),
            ("OST_Dimensions", "Dimensions", new[] { CategoryFilters.Annotative }),
            ("OST_GenericAnnotation", "Generic Annotations", new[] { CategoryFilters.Annotative }),
            ("OST_DoorTags", "Door Tags", new[] { CategoryFilters.Annotative }),
            ("OST_WindowTags", "Window Tags", new[] { CategoryFilters.Annotative }),
            ("OST_RoomTags", "Room Tags", new[] { CategoryFilters.Annotative }),
            ("OST_AreaTags", "Area Tags", new[] { CategoryFilters.Annotative }),
            ("OST_WallTags", "Wall Tags", new[] { CategoryFilters.Annotative }),
            ("OST_KeynoteTags", "Keynote Tags", new[] { CategoryFilters.Annotative }),
            ("OST_MultiCategoryTags", "Multi-Category Tags", new[] { CategoryFilters.Annotative }),
            ("OST_SpotElevations", "Spot Elevations", new[] { CategoryFilters.Annotative }),
            ("OST_RevisionClouds", "Revision Clouds", new[] { CategoryFilters.Annotative }),
            ("OST_DetailComponents", "Detail Items", new[] { CategoryFilters.Annotative }),
            ("OST_Levels", "Levels", new[] { CategoryFilters.Datum }),
            ("OST_Grids", "Grids", new[] { CategoryFilters.Datum }),
            ("OST_CLines", "Reference Planes", new[] { CategoryFilters.Datum }),
            ("OST_VolumeOfInterest", "Scope Boxes", new[] { CategoryFilters.Datum }),
            ("OST_Views", "Views", new[] { CategoryFilters.View }),
            ("OST_Sheets", "Sheets", new[] { CategoryFilters.View }),
            ("OST_Schedules", "Schedules", new[] { CategoryFilters.View })
        };

        /// <summary>
        /// Built once in the constructor, with one item per table row in table order. ListItems
        /// filters this list but never copies its items, so the checked state of every category
        /// lives here.
        /// </summary>
        private readonly List<ListItemVM> _allItems;
        /// <summary>
        /// Starts at All, so the first list shows every category.
        /// </summary>
        private CategoryFilters _selectedFilter = CategoryFilters.All;

        public PageListSelect()
        {
            // Id is the category name, Value the display name, and FilterData the disciplines
            // boxed as objects. ListItems matches SelectedFilter against FilterData with Contains,
            // which compares boxed enums by value. For example, Walls, tagged Architectural and
            // Structural, is listed under both of those and under All.
            _allItems = _categories.Select(x => new ListItemVM { Id = x.Id, Value = x.Name, FilterData = x.Filters.Cast<object>().ToList() }).ToList();
            // The items never change after construction, so these handlers are wired once. They
            // are the only path by which a tick reaches CanContinue.
            foreach (var item in _allItems)
                item.PropertyChanged += Item_PropertyChanged;
        }

        /// <summary>The discipline whose categories are listed</summary>
        public CategoryFilters SelectedFilter
        {
            get { return _selectedFilter; }
            set
            {
                // Returning early on the same value avoids raising ListItems, which would make the
                // view rebuild its list for nothing.
                if (_selectedFilter == value)
                    return;

                _selectedFilter = value;
                OnPropertyChanged("SelectedFilter");
                // ListItems is computed on every read, so this notification is what makes the view
                // fetch the rows of the new discipline.
                OnPropertyChanged("ListItems");
            }
        }

        /// <summary>The disciplines to choose from</summary>
        public IEnumerable<CategoryFilters> Filters => (CategoryFilters[])System.Enum.GetValues(typeof(CategoryFilters));

        /// <summary>The categories of the selected discipline</summary>
        public List<ListItemVM> ListItems => _allItems
            .Where(x => SelectedFilter == CategoryFilters.All || x.FilterData.Contains(SelectedFilter))
            .ToList();

        /// <summary>
        /// Evaluated over ListItems, so only rows of the selected discipline count. With only Doors
        /// ticked and SelectedFilter set to MEP, Doors is not in the list and the result is false.
        /// </summary>
        public override bool CanContinue => ListItems.Any(x => x.IsChecked);

        public override void Reset()
        {
            // Clears every item, including those hidden by the current filter. SelectedFilter is
            // left as it is.
            _allItems.ForEach(x => x.IsChecked = false);
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsChecked changes affect CanContinue; changes to any other item property are
            // ignored.
            if (e.PropertyName == "IsChecked")
                OnPropertyChanged("CanContinue");
        }
    }
}
