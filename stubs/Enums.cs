// Stand-in for the Revit host (not Autodesk's code): the enumerations the add-ins name or read from their data.
// The numbers are the stand-in's own (the categories' numbers are their Category.Id values).
namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Revit's BuiltInCategory, BuiltInParameter and ParameterType have many more members than
    /// these, so code that names one not listed here does not compile against this stub.
    /// </summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -3000000, OST_Doors, OST_Windows, OST_Floors, OST_Roofs, OST_Ceilings, OST_Furniture, OST_FurnitureSystems, OST_Casework,
        OST_MechanicalEquipment, OST_ElectricalEquipment, OST_ElectricalFixtures, OST_PlumbingFixtures, OST_LightingFixtures, OST_LightingDevices,
        OST_SpecialityEquipment, OST_GenericModel, OST_Rooms, OST_Areas, OST_MEPSpaces, OST_HVAC_Zones, OST_Levels, OST_Grids, OST_Stairs,
        OST_StairsRuns, OST_StairsLandings, OST_StairsSupports, OST_StairsRailing, OST_RailingHandRail, OST_RailingTopRail, OST_RailingSupport,
        OST_RailingTermination, OST_Ramps, OST_Columns, OST_StructuralColumns, OST_StructuralFraming, OST_StructuralFoundation, OST_StructuralTruss,
        OST_StructuralStiffener, OST_StructConnections, OST_CurtainWallPanels, OST_CurtainWallMullions, OST_CurtaSystem, OST_Parking, OST_Site,
        OST_SiteProperty, OST_Planting, OST_Entourage, OST_Roads, OST_BuildingPad, OST_Toposolid, OST_Topography, OST_Mass, OST_MassExteriorWall,
        OST_MassInteriorWall, OST_MassFloor, OST_MassRoof, OST_MassGlazing, OST_MassShade, OST_RoofSoffit, OST_Fascia, OST_Gutter, OST_Sprinklers,
        OST_CommunicationDevices, OST_DataDevices, OST_FireAlarmDevices, OST_SecurityDevices, OST_NurseCallDevices, OST_TelephoneDevices,
        OST_DuctTerminal, OST_DuctCurves, OST_DuctFitting, OST_DuctAccessory, OST_DuctInsulations, OST_DuctLinings, OST_FlexDuctCurves,
        OST_PlaceHolderDucts, OST_PipeCurves, OST_PipeFitting, OST_PipeAccessory, OST_PipeInsulations, OST_FlexPipeCurves, OST_PlaceHolderPipes,
        OST_CableTray, OST_CableTrayFitting, OST_CableTrayRun, OST_Conduit, OST_ConduitFitting, OST_ConduitRun, OST_Wire, OST_DuctSystem,
        OST_PipingSystem, OST_ElectricalCircuit, OST_FabricationParts, OST_FabricationContainment, OST_FabricationDuctwork,
        OST_FabricationDuctworkInsulation, OST_FabricationHangers, OST_FabricationPipework, OST_Rebar, OST_AreaRein, OST_PathRein,
        OST_FabricAreas, OST_FabricReinforcement, OST_VerticalCirculation, OST_Assemblies, OST_Parts, OST_RasterImages, OST_ProjectInformation,
        OST_Materials, OST_Phases, OST_Views, OST_Sheets, OST_Schedules, OST_IOSModelGroups, OST_RvtLinks, OST_Lines, OST_TextNotes,
        OST_Dimensions, OST_DetailComponents, OST_GenericAnnotation, OST_AudioVisualDevices, OST_FoodServiceEquipment, OST_MedicalEquipment,
        OST_Signage, OST_FireProtection, OST_ShaftOpening,
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_COST = -4000000, ALL_MODEL_DESCRIPTION, ALL_MODEL_MANUFACTURER, ALL_MODEL_MARK, ALL_MODEL_MODEL, ALL_MODEL_TYPE_MARK,
        ALL_MODEL_INSTANCE_COMMENTS, ALL_MODEL_TYPE_COMMENTS, ALL_MODEL_TYPE_NAME, ALL_MODEL_URL, ALL_MODEL_IMAGE, ELEM_FAMILY_AND_TYPE_PARAM,
        ELEM_FAMILY_PARAM, ELEM_TYPE_PARAM, ELEM_CATEGORY_PARAM, SYMBOL_NAME_PARAM, FAMILY_LEVEL_PARAM, FLOOR_HEIGHTABOVELEVEL_PARAM,
        FLOOR_PARAM_IS_STRUCTURAL, INSTANCE_REFERENCE_LEVEL_PARAM, INSTANCE_SCHEDULE_ONLY_LEVEL_PARAM, KEYNOTE_PARAM, OMNICLASS_CODE,
        OMNICLASS_DESCRIPTION, UNIFORMAT_CODE, UNIFORMAT_DESCRIPTION, RBS_START_LEVEL_PARAM, RBS_SYSTEM_CLASSIFICATION_PARAM, RBS_SYSTEM_NAME_PARAM,
        ROOF_BASE_LEVEL_PARAM, ROOM_HEIGHT, ROOM_NAME, ROOM_NUMBER, ROOM_AREA, ROOM_LEVEL_ID, SCHEDULE_LEVEL_PARAM, LEVEL_PARAM, LEVEL_ELEV,
        WALL_BASE_CONSTRAINT, PHASE_CREATED, PHASE_DEMOLISHED, DESIGN_OPTION_ID, HOST_AREA_COMPUTED, HOST_VOLUME_COMPUTED, CURVE_ELEM_LENGTH,
        VIEW_NAME, VIEW_PHASE, SHEET_NUMBER, SHEET_NAME, DOOR_NUMBER,
    }

    public enum BuiltInParameterGroup { INVALID = -1, PG_DATA, PG_TEXT, PG_IDENTITY_DATA, PG_GENERAL, PG_CONSTRAINTS }

    public enum ParameterType
    {
        Invalid, Text, Integer, Number, Length, Area, Volume, Angle, URL, Material, YesNo, MultilineText, Currency, FamilyType, Image,
    }

    public enum StorageType { None, Integer, Double, String, ElementId }

    public enum ViewType
    {
        Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, Schedule, DrawingSheet, Report, DraftingView, Legend, EngineeringPlan, AreaPlan,
        Section, Detail, Rendering, Walkthrough, SystemBrowser, ProjectBrowser, Internal,
    }

    public enum ViewFamily
    {
        Invalid, ThreeDimensional, Walkthrough, ImageView, Schedule, CostReport, LoadsReport, PressureLossReport, PanelSchedule, GraphicalColumnSchedule,
        StructuralPlan, Sheet, Legend, Drafting, Detail, Section, Elevation, FloorPlan, CeilingPlan, AreaPlan, Rendering,
    }

    public enum DisplayStyle { Undefined, Wireframe, HLR, Shading, ShadingWithEdges, Rendering, Realistic, FlatColors }

    public enum ViewDetailLevel { Undefined, Coarse, Medium, Fine }

    public enum WallKind { Unknown = -1, Basic, Curtain, Stacked }

    public enum ElementOnPhaseStatus { None, Past, Existing, Demolished, New, Future, Temporary }

    public enum AttachmentType { Overlay, Attachment }

    /// <summary>
    /// Revit's SetComparisonResult also has Subset, Superset, LeftEmpty, RightEmpty and BothEmpty,
    /// while this stub has only these three.
    /// </summary>
    public enum SetComparisonResult { Overlap, Disjoint, Equal }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming }
}
