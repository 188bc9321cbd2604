/*
 * Holds the enums used by the COBie tooling and the conversions between those enums and text.
 * GetDisplayValue is an extension on object that checks the runtime type of the value and hands it
 * to a private mapper for that enum, and each mapper returns a CobieResources string. Types with
 * no mapper go to SharedData.ExpandByCapitals of their name. GetSpreadsheetHeader and
 * GetColumnType convert in both directions between ColumnTypes and workbook header text, using the
 * member name unless a switch case overrides it. GetSpreadsheetTabName does the same for sheets.
 * Everything is static and keeps no state, so calls can be made in any order.
 */
namespace DORRENO.COBie.Core
{
    using System;
    using System.ComponentModel;
    using JetBrains.Annotations;
    using Localization;

    /// <summary>
    /// All enums for the COBieTools
    /// </summary>
    public static class Enums
    {
        /// <summary>
        /// Get a display name for an enum from this collection
        /// </summary>
        public static string GetDisplayValue(this object convEnum)
        {
            // Each check tests the boxed runtime type. A value matches only its own enum, so a
            // boxed int, or a member of another enum with the same number, skips these branches.
            // An out-of-range value such as (LinearUnit)9 still matches and is handled by the
            // default branch of that enum's mapper.
            if (convEnum is LinearUnit un)
            {
                return GetDisplayLinear(un);
            }

            if (convEnum is AreaUnit aUn)
            {
                return GetDisplayArea(aUn);
            }

            if (convEnum is VolumeUnit vUn)
            {
                return GetDisplayVolume(vUn);
            }

            if (convEnum is CurrencyUnit cUn)
            {
                return GetDisplayCurrency(cUn);
            }

            if (convEnum is MeasurementStandards ms)
            {
                return GetDisplayMeasurement(ms);
            }

            if (convEnum is PriorityOptions p)
            {
                return GetDisplayPriority(p);
            }

            if (convEnum is NameFields fld)
            {
                return GetDisplayNameField(fld);
            }

            if (convEnum is ImportMode md)
            {
                return GetDisplayImportMode(md);
            }

            if (convEnum is SystemCategoryOptions scEnum)
            {
                return GetDisplaySystemCategory(scEnum);
            }

            if (convEnum is CobieSheets sheet)
            {
                return GetDisplaySheet(sheet);
            }

            if (convEnum is ColumnTypes column)
            {
                return GetDisplayColumn(column);
            }

            if (convEnum is DataTypes dt)
            {
                return GetDisplayDataType(dt);
            }

            // Reached by every enum without a branch above, such as IDStyle, RoomOption or
            // UnitTypes. Their text is built from the member name, not from a resource. When the
            // extension is called on a null reference, convEnum.ToString() throws
            // NullReferenceException here.
            return SharedData.ExpandByCapitals(convEnum.ToString());
        }

        /// <summary>
        /// Corresponds to the Units tab of the Advanced options
        /// </summary>
        public enum LinearUnit
        {
            /// <summary>
            /// Default is 0 and so equals default(LinearUnit). An unset field of this type
            /// therefore displays the shared Label_Unit_Default text.
            /// </summary>
            Default,
            Inch,
            Foot,
            /// <summary>
            /// The lowercase member names mm and meter are kept exactly as written. Enum.Parse
            /// without ignoreCase only accepts this casing.
            /// </summary>
            mm,
            meter
        }

        /// <summary>
        // Corresponds to the Units tab of the Advanced options
        /// </summary>
        public enum AreaUnit
        {
            /// <summary>
            /// Default is 0 here as well, and GetDisplayArea maps it to the same Label_Unit_Default
            /// text that the other unit enums use.
            /// </summary>
            Default,
            SqFt,
            SqMi,
            SqMeter,
            SqKM
        }

        /// <summary>
        // Corresponds to the Units tab of the Advanced options
        /// </summary>
        public enum VolumeUnit
        {
            /// <summary>
            /// Default is 0, and GetDisplayVolume sends it to the shared default-unit label.
            /// </summary>
            Default,
            CubicFeet,
            CubicMeter
        }

        /// <summary>
        // Corresponds to the Units tab of the Advanced options
        /// </summary>
        public enum CurrencyUnit
        {
            /// <summary>
            /// Default is 0. The three currencies each map to their own label in
            /// GetDisplayCurrency.
            /// </summary>
            Default,
            Dollar,
            Euro,
            Pound
        }

        /// <summary>
        // Corresponds to the Shared Data tab of the Advanced options
        /// </summary>
        public enum MeasurementStandards
        {
            /// <summary>
            /// RevitDefault is 0, so an unset MeasurementStandards value shows the Revit default
            /// label.
            /// </summary>
            RevitDefault,
            ASTM,
            BOMAGross,
            BOMAIndustrial,
            BOMAMixed,
            BOMAmuResidential,
            BOMAOffice,
            BOMARetail,
            GWCAR,
            IFMA,
            /// <summary>
            /// Other has no case of its own in GetDisplayMeasurement. It reaches the default branch
            /// and shows Label_Other, the same text that undefined numeric values get.
            /// </summary>
            Other
        }

        /// <summary>
        // Corresponds to the Advanced Settings tab of the Advanced options.
        /// </summary>
        public enum PriorityOptions
        {
            /// <summary>
            /// Values are implicit and follow position, from AssemblyCode_Uniformat = 0 to NA = 10.
            /// Inserting a member shifts the number of every member after it.
            /// </summary>
            AssemblyCode_Uniformat,
            ClassificationManagerUniformat,
            ClassificationManagerOC21,
            ClassificationManagerMasterformat,
            ClassificationManagerOC22,
            OmniClass,
            ClassificationManagerOC23,
            UniclassPr,
            UniclassEf,
            Keynote,
            NA
        }

        /// <summary>
        // Corresponds to the Name Fields tab of the Advanced options
        /// </summary>
        public enum NameFields
        {
            // display list
            Number = 101,
            /// <summary>
            /// The display-list values are explicit and grouped by hundreds: 101 to 103, then 201
            /// to 204, 301 to 303 and 401. Reordering members therefore leaves their numbers
            /// unchanged.
            /// </summary>
            Name = 102,
            Level = 103,
            Family = 201,
            Type = 202,
            TypeMark = 203,
            TypeDescription = 204,
            SystemName = 301,
            SystemClassification = 302,
            SystemType = 303,
            Mark = 401,

            // hidden list values
            NA = 0,
            /// <summary>
            /// The hidden values 0 to 5 are all below the display list's numbers. NA = 0 makes NA
            /// the value of default(NameFields).
            /// </summary>
            ElementId = 1,
            GUID = 2,
            RevitCategory = 3,
            Manual = 4,
            Custom = 5
        }

        /// <summary>
        // Corresponds to the Advanced Settings tab of the Advanced options
        /// </summary>
        public enum ImportMode
        {
            /// <summary>
            /// Replace is 0 and so is the default ImportMode. GetDisplayImportMode maps AddIgnore
            /// and AddOverwrite to the merge labels.
            /// </summary>
            Replace,
            AddIgnore,
            AddOverwrite
        }

        /// <summary>
        // Corresponds to the System Categories tab of the Advanced options
        /// </summary>
        public enum SystemCategoryOptions
        {
            /// <summary>
            /// CMOmniClass21 and CMUniFormat reuse the PriorityOptions labels Label_Priority_CmOc21
            /// and Label_Priority_CmUniformat. Changing those resources changes both lists.
            /// </summary>
            CMOmniClass21,
            CMUniFormat,
            CMUniclassSs,
            LeaveBlank
        }

        /// <summary>
        /// These are enumerated as in the apperance of the COBie.xml which is also the order in the COBie.io.
        /// Changing the order here will cause conflicts
        /// </summary>
        public enum CobieSheets
        {
            /// <summary>
            /// Implicit values: Unset = 0, None = 1, All = 2, then the ten sheets from Attribute =
            /// 3 to Zone = 12. GetSpreadsheetTabName rejects the first three.
            /// </summary>
            Unset,
            None,
            All,
            Attribute,
            Contact,
            Coordinate,
            Facility,
            Floor,
            Type,
            Component,
            Space,
            System,
            Zone
        }

        /// <summary>
        /// Member names double as spreadsheet header text. GetSpreadsheetHeader falls back to
        /// ToString(), and GetColumnType first tries Enum.IsDefined on the header. Renaming a
        /// member therefore changes the header that is written and accepted.
        /// </summary>
        public enum ColumnTypes
        {
            /// <summary>
            /// Unset is 0, the default. Unset and None have no header and produce the error text in
            /// GetSpreadsheetHeader. In the display, None shows "-" and Unset shows its raw name.
            /// </summary>
            Unset,
            None,
            CreatedBy,
            CreatedOn,
            Email,
            Company,
            Department,
            Phone,
            Street,
            Town,
            Country,
            ExternalId,
            Name,
            ProjectName,
            Elevation,
            GrossArea,
            NetArea,
            Category,
            Description,
            Manufacturer,
            ModelNumber,
            ReplacementCost,
            Floor,
            Space,
            FirstName,
            LastName,
            OrganizationCode,
            PoBox,
            State,
            Zip,
            Area,
            AssetIdentifier,
            BarCode,
            InstallationDate,
            Length,
            SerialNumber,
            TagNumber,
            WarrantyStartDate,
            AreaMeasurement,
            AreaUnits,
            CurrencyUnit,
            LinearUnits,
            Phase,
            ProjectDescription,
            SiteDescription,
            SiteName,
            VolumeUnits,
            Height,
            RoomTag,
            UsableHeight,
            AccessibilityPerformance,
            AssetType,
            CodePerformance,
            Color,
            Constituents,
            DurationUnit,
            ExpectedLife,
            Features,
            Finish,
            Grade,
            Material,
            ModelReference,
            NominalHeight,
            NominalLength,
            NominalWidth,
            Shape,
            Size,
            SustainabilityPerformance,
            WarrantyDescription,
            WarrantyDurationLabor,
            WarrantyDurationParts,
            WarrantyDurationUnit,
            WarrantyGuarantorLabor,
            WarrantyGuarantorParts,
            SheetName,
            RowName,
            /// <summary>
            /// ExtSystem is the one column whose header depends on the sheet. GetSpreadsheetHeader
            /// writes "ExternalSystem" only for the facility sheet.
            /// </summary>
            ExtSystem,
            ExtObject,
            ElevationalRotation,
            YawRotation,
            CoordinateXAxis,
            CoordinateYAxis,
            CoordinateZAxis,
            ClockwiseRotation,
            Value,
            Unit,
            AllowedValues,
            ExternalProjectObject,
            ExternalProjectIdentifier,
            ExternalSiteObject,
            ExternalSiteIdentifier,
            ExternalFacilityObject,
            ExternalFacilityIdentifier,
            FloorName,
            ComponentNames,
            TypeName,
            SpaceNames
        }

        /// <summary>
        /// Retrieves the column header name for a given column type. These are the same as GetDisplayColumn
        /// but type safe and not translated. Lots of upgrade code depends on this not being translated.
        /// </summary>
        /// <param name="column">relevant column enum</param>
        /// <param name="isFacilitySheet">indicates facility sheet. Certain column headers change based on sheet they are used in</param>
        /// <returns></returns>
        [Localizable(false)]
        public static string GetSpreadsheetHeader(ColumnTypes column, bool isFacilitySheet = false)
        {
            // Only the members listed below get a header that differs from their enum name. Every
            // other member falls through to the name after the switch.
            switch (column)
            {
                case ColumnTypes.Unset:
                case ColumnTypes.None:
                    // Unset and None return the CobieResources error text, not a literal header.
                    return CobieResources.DefaultText_Error;
                case ColumnTypes.ExternalId:
                    return "ExtIdentifier";
                case ColumnTypes.Floor:
                    return "FloorName";
                case ColumnTypes.FirstName:
                    return "GivenName";
                case ColumnTypes.LastName:
                    return "FamilyName";
                case ColumnTypes.PoBox:
                    return "PostalBox";
                case ColumnTypes.State:
                    return "StateRegion";
                case ColumnTypes.Zip:
                    return "PostalCode";
                case ColumnTypes.ExtSystem:
                    // Example: GetSpreadsheetHeader(ColumnTypes.ExtSystem, true) returns
                    // "ExternalSystem". With the default false it leaves the switch and returns
                    // "ExtSystem".
                    if (isFacilitySheet)
                    {
                        return "ExternalSystem";
                    }
                    // break, not return, so a non-facility ExtSystem continues to the ToString
                    // fallback below.
                    break;
            }

            // Example: ColumnTypes.SerialNumber gives "SerialNumber". The text is exactly the
            // member name, with no spacing and no resource lookup.
            return column.ToString();
        }

        /// <summary>
        /// Given a header for a column in the spreadsheet, this translates it into a ColumnType.
        /// </summary>
        /// <param name="header">Spreadsheet header</param>
        /// <returns>relevant column enum</returns>
        [CanBeNull]
        public static ColumnTypes? GetColumnType([CanBeNull] string header)
        {
            // A null or empty header gives null, not an exception. A whitespace-only header such
            // as " " is not caught here and ends up returning null further down.
            if (string.IsNullOrEmpty(header))
            {
                return null;
            }

            // When given a string, Enum.IsDefined compares against member names, case-sensitively.
            // "Name" matches ColumnTypes.Name, while "name" fails this test and also fails the
            // switch below. A numeric string such as "12" is not a member name and does not match
            // here.
            if (Enum.IsDefined(typeof(ColumnTypes), header))
            {
                // Parse cannot fail here because IsDefined has just confirmed an exact member
                // name.
                return (ColumnTypes)Enum.Parse(typeof(ColumnTypes), header);
            }

            // Handles the headers that are not member names, mapping each back to its member. For
            // example, "GivenName" gives FirstName and "ExternalSystem" gives ExtSystem, reversing
            // the renames in GetSpreadsheetHeader.
            switch (header)
            {
                case "ExtIdentifier":
                    return ColumnTypes.ExternalId;
                case "ExternalSystem":
                    return ColumnTypes.ExtSystem;
                case "FloorName":
                    return ColumnTypes.Floor;
                case "GivenName":
                    return ColumnTypes.FirstName;
                case "FamilyName":
                    return ColumnTypes.LastName;
                case "PostalBox":
                    return ColumnTypes.PoBox;
                case "StateRegion":
                    return ColumnTypes.State;
                case "PostalCode":
                    return ColumnTypes.Zip;
            }
            // Any unrecognised header returns null, so callers have to handle a missing column
            // type.
            return null;
        }

        /// <summary>
        /// IDStyle has no branch in GetDisplayValue, so it is displayed through the
        /// ExpandByCapitals fallback.
        /// </summary>
        public enum IDStyle
        {
            RevitId,
            GlobalId,
            Mapped
        }

        /// <summary>
        /// These are the workbook tab names and are not translated
        /// </summary>
        public static string GetSpreadsheetTabName(CobieSheets sheetType)
        {
            // Only the ten real sheets are accepted. Tab names are the plain member names, with no
            // resource lookup.
            switch (sheetType)
            {
                case CobieSheets.Attribute:
                case CobieSheets.Contact:
                case CobieSheets.Coordinate:
                case CobieSheets.Facility:
                case CobieSheets.Floor:
                case CobieSheets.Type:
                case CobieSheets.Component:
                case CobieSheets.Space:
                case CobieSheets.System:
                case CobieSheets.Zone:
                    // Example: CobieSheets.Space gives the tab name "Space".
                    return sheetType.ToString();
                default:
                    // Unset, None, All and any undefined numeric value throw
                    // ArgumentOutOfRangeException. Callers must not ask for a tab name for these.
                    throw new ArgumentOutOfRangeException(nameof(sheetType), sheetType, null);
            }
        }

        /// <summary>
        /// Maps each of the five LinearUnit members to its unit label. Default uses the label
        /// shared by all the unit enums.
        /// </summary>
        private static string GetDisplayLinear(LinearUnit un)
        {
            switch (un)
            {
                case LinearUnit.Default:
                    return CobieResources.Label_Unit_Default;
                case LinearUnit.Foot:
                    return CobieResources.Label_Unit_Linear_Foot;
                case LinearUnit.Inch:
                    return CobieResources.Label_Unit_Linear_Inch;
                case LinearUnit.meter:
                    return CobieResources.Label_Unit_Linear_Meter;
                case LinearUnit.mm:
                    return CobieResources.Label_Unit_Linear_Millimeter;
                default:
                    // Reached only by values outside the five members, such as (LinearUnit)5,
                    // which get the error text.
                    return CobieResources.DefaultText_Error;
            }
        }

        /// <summary>
        /// Maps each AreaUnit member to its label. The case order differs from the declaration
        /// order, which has no effect on a switch.
        /// </summary>
        private static string GetDisplayArea(AreaUnit un)
        {
            switch (un)
            {
                case AreaUnit.Default:
                    return CobieResources.Label_Unit_Default;
                case AreaUnit.SqFt:
                    return CobieResources.Label_Unit_Area_SqFt;
                case AreaUnit.SqKM:
                    return CobieResources.Label_Unit_Area_SqKm;
                case AreaUnit.SqMeter:
                    return CobieResources.Label_Unit_Area_SqM;
                case AreaUnit.SqMi:
                    return CobieResources.Label_Unit_Area_SqMile;
                default:
                    // Only undefined numbers such as (AreaUnit)5 reach this branch.
                    return CobieResources.DefaultText_Error;
            }
        }

        /// <summary>
        /// Covers all three VolumeUnit members. Default shares Label_Unit_Default with the other
        /// unit enums.
        /// </summary>
        private static string GetDisplayVolume(VolumeUnit un)
        {
            switch (un)
            {
                case VolumeUnit.CubicFeet:
                    return CobieResources.Label_Unit_Volume_CuFt;
                case VolumeUnit.CubicMeter:
                    return CobieResources.Label_Unit_Volume_CuMeter;
                case VolumeUnit.Default:
                    return CobieResources.Label_Unit_Default;
                default:
                    return CobieResources.DefaultText_Error;
            }
        }

        /// <summary>
        /// Covers the four CurrencyUnit members. Out-of-range values get the error text.
        /// </summary>
        private static string GetDisplayCurrency(CurrencyUnit un)
        {
            switch (un)
            {
                case CurrencyUnit.Default:
                    return CobieResources.Label_Unit_Default;
                case CurrencyUnit.Dollar:
                    return CobieResources.Label_Unit_Currency_Dollar;
                case CurrencyUnit.Euro:
                    return CobieResources.Label_Unit_Currency_Euro;
                case CurrencyUnit.Pound:
                    return CobieResources.Label_Unit_Currency_Pound;
                default:
                    return CobieResources.DefaultText_Error;
            }
        }

        /// <summary>
        /// Every member except Other has its own case. ASTM and IFMA map to labels whose resource
        /// names carry an E1836 suffix.
        /// </summary>
        private static string GetDisplayMeasurement(MeasurementStandards ms)
        {
            switch (ms)
            {
                case MeasurementStandards.RevitDefault:
                    return CobieResources.Label_Unit_MeasurementStandard_RevitDefault;
                case MeasurementStandards.ASTM:
                    return CobieResources.Label_Unit_MeasurementStandard_AstmE1836;
                case MeasurementStandards.BOMAGross:
                    return CobieResources.Label_Unit_MeasurementStandard_BomaGross;
                case MeasurementStandards.BOMAIndustrial:
                    return CobieResources.Label_Unit_MeasurementStandard_BomaIndistrial;
                case MeasurementStandards.BOMAMixed:
                    return CobieResources.Label_Unit_MeasurementStandard_BomaMixedUse;
                case MeasurementStandards.BOMAmuResidential:
                    return CobieResources.Label_Unit_MeasurementStandard_BomaMultiUnitResidential;
                case MeasurementStandards.BOMAOffice:
                    return CobieResources.Label_Unit_MeasurementStandard_BomaOffice;
                case MeasurementStandards.BOMARetail:
                    return CobieResources.Label_Unit_MeasurementStandard_BomaRetail;
                case MeasurementStandards.GWCAR:
                    return CobieResources.Label_Unit_MeasurementStandard_Gwcar;
                case MeasurementStandards.IFMA:
                    return CobieResources.Label_Unit_MeasurementStandard_IfmaE1836;
                default:
                    // Serves both MeasurementStandards.Other and any undefined number, so these
                    // two display the same text.
                    return CobieResources.Label_Other;
            }
        }

        /// <summary>
        /// All eleven members have a case. The default branch runs only for undefined numbers,
        /// whose ToString() is the bare number, and that number is passed through ExpandByCapitals.
        /// </summary>
        private static string GetDisplayPriority(PriorityOptions p)
        {
            switch (p)
            {
                case PriorityOptions.AssemblyCode_Uniformat:
                    return CobieResources.Label_Priority_Uniformat;
                case PriorityOptions.ClassificationManagerMasterformat:
                    return CobieResources.Label_Priority_CmMasterformat;
                case PriorityOptions.ClassificationManagerOC21:
                    return CobieResources.Label_Priority_CmOc21;
                case PriorityOptions.ClassificationManagerOC22:
                    return CobieResources.Label_Priority_CmOc22;
                case PriorityOptions.ClassificationManagerOC23:
                    return CobieResources.Label_Priority_CmOc23;
                case PriorityOptions.ClassificationManagerUniformat:
                    return CobieResources.Label_Priority_CmUniformat;
                case PriorityOptions.Keynote:
                    return CobieResources.Label_Priority_Keynote;
                case PriorityOptions.OmniClass:
                    return CobieResources.Label_Priority_RevitOc;
                case PriorityOptions.NA:
                    // NA uses the general DefaultText_NA resource, not a priority-specific label.
                    return CobieResources.DefaultText_NA;
                case PriorityOptions.UniclassPr:
                    return CobieResources.Label_Priority_CmUniclassPr;
                case PriorityOptions.UniclassEf:
                    return CobieResources.Label_Priority_CmUniclassEf;
                default:
                    return SharedData.ExpandByCapitals(p.ToString());
            }
        }

        /// <summary>
        /// LeaveBlank maps to its own label. The two CM classification options reuse the priority
        /// labels.
        /// </summary>
        private static string GetDisplaySystemCategory(SystemCategoryOptions sc)
        {
            switch (sc)
            {
                case SystemCategoryOptions.CMOmniClass21:
                    return CobieResources.Label_Priority_CmOc21;
                case SystemCategoryOptions.CMUniclassSs:
                    return CobieResources.Label_SystemCategory_CmUniclassSs;
                case SystemCategoryOptions.CMUniFormat:
                    return CobieResources.Label_Priority_CmUniformat;
                case SystemCategoryOptions.LeaveBlank:
                    return CobieResources.Label_SystemCategory_Blank;
                default:
                    return CobieResources.DefaultText_Error;
            }
        }

        /// <summary>
        /// All seventeen members, display and hidden, have a case. The default branch therefore
        /// handles only undefined numbers.
        /// </summary>
        private static string GetDisplayNameField(NameFields fld)
        {
            switch (fld)
            {
                case NameFields.Number:
                    return CobieResources.Label_Number;
                case NameFields.Name:
                    return CobieResources.Label_Name;
                case NameFields.Level:
                    return CobieResources.Label_Level;
                case NameFields.Family:
                    return CobieResources.Label_Family;
                case NameFields.Type:
                    // Type reuses the Type sheet name resource, not a separate field label.
                    return CobieResources.SheetName_Type;
                case NameFields.TypeMark:
                    return CobieResources.Label_TypeMark;
                case NameFields.TypeDescription:
                    return CobieResources.Label_TypeDescription;
                case NameFields.SystemName:
                    return CobieResources.Label_SystemName;
                case NameFields.SystemClassification:
                    return CobieResources.Label_SystemClassification;
                case NameFields.SystemType:
                    return CobieResources.Label_SystemType;
                case NameFields.Mark:
                    return CobieResources.Label_Mark;
                case NameFields.GUID:
                    // GUID returns its member name "GUID" without a resource lookup.
                    return fld.ToString();
                case NameFields.NA:
                    // NA displays the not-used text rather than the NA text that
                    // PriorityOptions.NA uses.
                    return CobieResources.DefaultText_NotUsed;
                case NameFields.ElementId:
                    return CobieResources.Label_ElementId;
                case NameFields.RevitCategory:
                    return CobieResources.Label_RevitCategory;
                case NameFields.Manual:
                    return CobieResources.Label_Manual;
                case NameFields.Custom:
                    return CobieResources.Label_Custom;
                default:
                    return SharedData.ExpandByCapitals(fld.ToString());
            }
        }

        /// <summary>
        /// Replace keeps its own label. AddIgnore and AddOverwrite map to the merge labels.
        /// </summary>
        private static string GetDisplayImportMode(ImportMode md)
        {
            switch (md)
            {
                case ImportMode.AddIgnore:
                    return CobieResources.Label_ImportModes_MergeIgnore;
                case ImportMode.AddOverwrite:
                    return CobieResources.Label_ImportModes_MergeOverwrite;
                case ImportMode.Replace:
                    return CobieResources.Label_ImportModes_Replace;
                default:
                    // Runs only for undefined ImportMode numbers.
                    return SharedData.ExpandByCapitals(md.ToString());
            }
        }

        /// <summary>
        /// Unset has no case and falls to the default branch. It therefore displays its raw name
        /// "Unset", while None shows "-".
        /// </summary>
        private static string GetDisplaySheet(CobieSheets sheet)
        {
            switch (sheet)
            {
                case CobieSheets.None:
                    // None is shown as a bare dash literal, not as a resource string.
                    return "-";
                case CobieSheets.All:
                    return CobieResources.Label_All;
                case CobieSheets.Attribute:
                    return CobieResources.SheetName_Attribute;
                case CobieSheets.Contact:
                    return CobieResources.SheetName_Contact;
                case CobieSheets.Coordinate:
                    return CobieResources.SheetName_Coordinate;
                case CobieSheets.Facility:
                    return CobieResources.SheetName_Facility;
                case CobieSheets.Floor:
                    return CobieResources.SheetName_Floor;
                case CobieSheets.Type:
                    return CobieResources.SheetName_Type;
                case CobieSheets.Component:
                    return CobieResources.SheetName_Component;
                case CobieSheets.Space:
                    return CobieResources.SheetName_Space;
                case CobieSheets.System:
                    return CobieResources.SheetName_System;
                case CobieSheets.Zone:
                    return CobieResources.SheetName_Zone;
                default:
                    // Handles Unset and undefined numbers, returning the name or number as it
                    // stands, with no ExpandByCapitals.
                    return sheet.ToString();
            }
        }

        /// <summary>
        /// Many members have no case and fall to the raw-name default. These include SheetName,
        /// RowName, ExtSystem, ExtObject, the coordinate and rotation columns, Value, Unit,
        /// AllowedValues, the External* columns, FloorName, ComponentNames, TypeName and
        /// SpaceNames. For example, YawRotation displays as "YawRotation".
        /// </summary>
        private static string GetDisplayColumn(ColumnTypes column)
        {
            switch (column)
            {
                case ColumnTypes.None:
                    // None displays as "-" just as in GetDisplaySheet, so an empty choice looks
                    // the same in both lists.
                    return "-";
                case ColumnTypes.CreatedBy:
                    return CobieResources.ColumnName_CratedBy;
                case ColumnTypes.CreatedOn:
                    return CobieResources.ColumnName_CreatedOn;
                case ColumnTypes.ExternalId:
                    return CobieResources.ColumnName_ExternalId;
                case ColumnTypes.Name:
                    return CobieResources.ColumnName_Name;
                case ColumnTypes.ProjectName:
                    return CobieResources.ColumnName_ProjectName;
                case ColumnTypes.Elevation:
                    return CobieResources.ColumnName_Elevation;
                case ColumnTypes.GrossArea:
                    return CobieResources.ColumnName_GrossArea;
                case ColumnTypes.NetArea:
                    return CobieResources.ColumnName_NetArea;
                case ColumnTypes.Category:
                    return CobieResources.ColumnName_Category;
                case ColumnTypes.Description:
                    return CobieResources.ColumnName_Description;
                case ColumnTypes.Manufacturer:
                    return CobieResources.ColumnName_Manufacturer;
                case ColumnTypes.ModelNumber:
                    return CobieResources.ColumnName_ModelNumber;
                case ColumnTypes.ReplacementCost:
                    return CobieResources.ColumnName_ReplacementCost;
                case ColumnTypes.Floor:
                    return CobieResources.ColumnName_Floor;
                case ColumnTypes.FirstName:
                    return CobieResources.ColumnName_FirstName;
                case ColumnTypes.LastName:
                    return CobieResources.ColumnName_LastName;
                case ColumnTypes.OrganizationCode:
                    return CobieResources.ColumnName_OrganizationCode;
                case ColumnTypes.PoBox:
                    return CobieResources.ColumnName_PoBox;
                case ColumnTypes.State:
                    return CobieResources.ColumnName_State;
                case ColumnTypes.Zip:
                    return CobieResources.ColumnName_Zip;
                case ColumnTypes.Space:
                    return CobieResources.ColumnName_Space;
                case ColumnTypes.Email:
                    return CobieResources.ColumnName_Email;
                case ColumnTypes.Company:
                    return CobieResources.ColumnName_Company;
                case ColumnTypes.Department:
                    return CobieResources.ColumnName_Department;
                case ColumnTypes.Phone:
                    return CobieResources.ColumnName_Phone;
                case ColumnTypes.Street:
                    return CobieResources.ColumnName_Street;
                case ColumnTypes.Town:
                    return CobieResources.ColumnName_Town;
                case ColumnTypes.Country:
                    return CobieResources.ColumnName_Country;
                case ColumnTypes.Area:
                    return CobieResources.ColumnName_Area;
                case ColumnTypes.AssetIdentifier:
                    return CobieResources.ColumnName_AssetIdentifier;
                case ColumnTypes.BarCode:
                    return CobieResources.ColumnName_BarCode;
                case ColumnTypes.InstallationDate:
                    return CobieResources.ColumnName_InstallationDate;
                case ColumnTypes.Length:
                    return CobieResources.ColumnName_Length;
                case ColumnTypes.SerialNumber:
                    return CobieResources.ColumnName_SerialNumber;
                case ColumnTypes.TagNumber:
                    return CobieResources.ColumnName_TagNumber;
                case ColumnTypes.WarrantyStartDate:
                    return CobieResources.ColumnName_WarrantyStartDate;
                case ColumnTypes.AreaMeasurement:
                    return CobieResources.ColumnName_AreaMeasurement;
                case ColumnTypes.AreaUnits:
                    return CobieResources.ColumnName_AreaUnits;
                case ColumnTypes.CurrencyUnit:
                    return CobieResources.ColumnName_CurrencyUnit;
                case ColumnTypes.LinearUnits:
                    return CobieResources.ColumnName_LinearUnits;
                case ColumnTypes.Phase:
                    return CobieResources.ColumnName_Phase;
                case ColumnTypes.ProjectDescription:
                    return CobieResources.ColumnName_ProjectDescription;
                case ColumnTypes.SiteDescription:
                    return CobieResources.ColumnName_SiteDescription;
                case ColumnTypes.SiteName:
                    return CobieResources.ColumnName_SiteName;
                case ColumnTypes.VolumeUnits:
                    return CobieResources.ColumnName_VolumeUnits;
                case ColumnTypes.Height:
                    return CobieResources.ColumnName_Height;
                case ColumnTypes.RoomTag:
                    return CobieResources.ColumnName_RoomTag;
                case ColumnTypes.UsableHeight:
                    return CobieResources.ColumnName_UsableHeight;
                case ColumnTypes.AccessibilityPerformance:
                    return CobieResources.ColumnName_AccessibilityPerformance;
                case ColumnTypes.AssetType:
                    return CobieResources.ColumnName_AssetType;
                case ColumnTypes.CodePerformance:
                    return CobieResources.ColumnName_CodePerformance;
                case ColumnTypes.Color:
                    return CobieResources.ColumnName_Color;
                case ColumnTypes.Constituents:
                    return CobieResources.ColumnName_Consituents;
                case ColumnTypes.DurationUnit:
                    return CobieResources.ColumnName_DurationUnit;
                case ColumnTypes.ExpectedLife:
                    return CobieResources.ColumnName_ExpectedLife;
                case ColumnTypes.Features:
                    return CobieResources.ColumnName_Features;
                case ColumnTypes.Finish:
                    return CobieResources.ColumnName_Finish;
                case ColumnTypes.Grade:
                    return CobieResources.ColumnName_Grade;
                case ColumnTypes.Material:
                    return CobieResources.ColumnName_Material;
                case ColumnTypes.ModelReference:
                    return CobieResources.ColumnName_ModelReference;
                case ColumnTypes.NominalHeight:
                    return CobieResources.ColumnName_NominalHeight;
                case ColumnTypes.NominalLength:
                    return CobieResources.ColumnName_NominalLength;
                case ColumnTypes.NominalWidth:
                    return CobieResources.ColumnName_NominalWidth;
                case ColumnTypes.Shape:
                    return CobieResources.ColumnName_Shape;
                case ColumnTypes.Size:
                    return CobieResources.ColumnName_Size;
                case ColumnTypes.SustainabilityPerformance:
                    return CobieResources.ColumnName_SustainabilityPerformance;
                case ColumnTypes.WarrantyDescription:
                    return CobieResources.ColumnName_WarrantyDescription;
                case ColumnTypes.WarrantyDurationLabor:
                    return CobieResources.ColumnName_WarrantyDurationLabor;
                case ColumnTypes.WarrantyDurationParts:
                    return CobieResources.ColumnName_WarrantyDurationParts;
                case ColumnTypes.WarrantyDurationUnit:
                    return CobieResources.ColumnName_WarrantyDurationUnit;
                case ColumnTypes.WarrantyGuarantorLabor:
                    return CobieResources.ColumnName_WarrantyGuarantorLabor;
                case ColumnTypes.WarrantyGuarantorParts:
                    return CobieResources.ColumnName_WarrantyGuarantorParts;
                default:
                    // Returns the enum name unchanged, such as "ClockwiseRotation", with no
                    // resource lookup and no expansion by capitals.
                    return column.ToString();
            }
        }

        /// <summary>
        /// Unknown is 0, so default(DataTypes) displays as the unsupported-type label.
        /// </summary>
        public enum DataTypes
        {
            Unknown,
            YesNo,
            Text
        }

        /// <summary>
        /// Covers all three members. The default branch runs only for undefined numbers.
        /// </summary>
        private static string GetDisplayDataType(DataTypes dt)
        {
            switch (dt)
            {
                case DataTypes.Unknown:
                    // Unknown is shown with the unsupported-type text, not a label named Unknown.
                    return CobieResources.Label_DataType_Unsupported;
                case DataTypes.YesNo:
                    return CobieResources.Label_DataType_YesNo;
                case DataTypes.Text:
                    return CobieResources.Label_DataType_Text;
                default:
                    return dt.ToString();
            }
        }

        /// <summary>
        /// FieldSettings has no mapper, so GetDisplayValue shows it through ExpandByCapitals of its
        /// member name.
        /// </summary>
        public enum FieldSettings
        {
            Blank,
            All,
            None
        }

        /// <summary>
        /// ListOptions also lacks a mapper, so its display text comes from the ExpandByCapitals
        /// fallback applied to names such as AsDelimitedList.
        /// </summary>
        public enum ListOptions
        {
            AsDelimitedList,
            AsUniqueLines
        }

        /// <summary>
        /// NamingTypes has no branch in GetDisplayValue, so its display text is derived from the
        /// member name.
        /// </summary>
        public enum NamingTypes
        {
            Spaces,
            Types,
            Systems,
            Components
        }

        /// <summary>
        /// ParameterSystems values reach the ExpandByCapitals fallback when displayed, CobNone
        /// included.
        /// </summary>
        public enum ParameterSystems
        {
            Extension,
            Toolkit,
            Custom,
            FM,
            CobNone
        }

        /// <summary>
        /// ParameterTypes has no dedicated display mapper, so Type and Instance are displayed
        /// through the fallback.
        /// </summary>
        public enum ParameterTypes
        {
            Type,
            Instance
        }

        /// <summary>
        /// RoomOption members are displayed through the name-based fallback in GetDisplayValue.
        /// </summary>
        public enum RoomOption
        {
            All,
            Rooms,
            Spaces
        }

        /// <summary>
        /// RoomOptionTypes has no resource mapping, so Room and Space display through
        /// ExpandByCapitals.
        /// </summary>
        public enum RoomOptionTypes
        {
            Room,
            Space
        }

        /// <summary>
        /// UnitTypes has no display branch of its own, so its four members use the name-based
        /// fallback.
        /// </summary>
        public enum UnitTypes
        {
            Linear,
            Area,
            Volume,
            Currency
        }
    }
}
