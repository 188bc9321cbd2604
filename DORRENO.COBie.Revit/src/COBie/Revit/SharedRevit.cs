/*
 * Static helpers for exporting Revit elements to COBie and for saving and loading the add-in's
 * configuration. The element methods decide whether an element exports from an integer flag
 * parameter equal to 1. They build names from naming configurations, pick classification text,
 * convert units, choose identifiers, find the hosting room or space, and compose mapped values by
 * searching the instance and then its type. The save and load methods write contacts, settings and
 * the parameter map into one COBieData XML document, stored through MyXS.XSMgr under the field
 * name COBieDataStore. The readers parse that XML back, including a grouped settings layout that
 * has no SettingsVersion attribute and a flat mapping layout. SaveData, SaveContacts and
 * GetIdentifyVM use the shared MyXS and ParamMap, so both must be assigned before those calls;
 * SetXsDocument assigns MyXS.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using BIT.GraphicElements;
using JetBrains.Annotations;
using Lumberjack;
using DORRENO.COBie.Core;
using DORRENO.COBie.Core.Contacts;
using static DORRENO.COBie.Core.Enums;
using DORRENO.COBie.Core.Localization;
using DORRENO.COBie.Core.Modify;
using DORRENO.COBie.Core.Settings;

namespace DORRENO.COBie.Revit
{
    /// <summary>
    /// Every member is static, so MyXS and ParamMap are one shared state for the whole add-in
    /// process, not per document. The overloads that take docXs and docParameterMap explicitly do
    /// not touch that shared state.
    /// </summary>
    internal class SharedRevit
    {
        #region Properties

        /// <summary>
        /// Storage wrapper for the current document. SetXsDocument creates it or replaces it when
        /// the document path or title changes. SaveData, SaveContacts and the parameterless
        /// GetSaveData dereference it directly, so it must be set before they run.
        /// </summary>
        public static COBieXS MyXS { get; set; }



        /// <summary>
        /// Parameter map read by GetIdentifyVM and by the parameterless GetSaveData. No method in
        /// this class assigns it, so callers must set it before those methods run.
        /// </summary>
        public static ParameterMap ParamMap { get; set; }

        #endregion





        /// <summary>
        /// Builds a "Family : Type" style label. Type elements are labelled from themselves,
        /// instances through their type, and elements without a type fall back to their own name.
        /// The order of the checks matters: FamilySymbol and WallType are both ElementType
        /// subclasses, so they are tested before the general ElementType branch would catch them.
        /// </summary>
        [Localizable(false)]
        public static string GetElementDisplayName(Element e, Document d)
        {
            // Loadable family type: family "Desk" with type "1200x600" gives "Desk : 1200x600".
            if (e is FamilySymbol fs)
            {
                if (fs.Family != null)
                {
                    return fs.Family.Name + " : " + fs.Name;
                }
                else
                {
                    // A symbol whose Family is null is labelled by its type name alone.
                    return fs.Name;
                }
            }

            // Wall types have no family name of their own here, so the WallKind value (such as
            // Basic, Curtain or Stacked) stands in for it.
            if (e is WallType wt)
            {
                return $"{wt.Kind.ToString()} : {e.Name}";
            }

            // Other system types use FamilyName, the system family name Revit reports for the
            // type, for example a duct type.
            if (e is ElementType et)
            {
                return et.FamilyName + " : " + e.Name;
            }

            // An element whose type id is invalid has no type to describe, so its own name is the
            // whole label. The ids are compared by integer value.
            if (e.GetTypeId().IntegerValue == ElementId.InvalidElementId.IntegerValue)
            {
                return e.Name;
            }

            // From here on the element is an instance, and the label is taken from its type
            // element.
            var typ = d.GetElement(e.GetTypeId());
            if (typ is FamilySymbol fs2)
            {
                // An instance of a loadable family shows its family and type only; the instance's
                // own name is not part of the label.
                return fs2.Family.Name + " : " + fs2.Name;
            }

            // Fabrication parts have a FabricationPartType whose FamilyName and Name form the
            // label.
            if (typ is FabricationPartType fpt)
            {
                return $"{fpt.FamilyName} : {fpt.Name}";
            }

            // Any other instance pairs its type name with its own name. For example, a system type
            // "Supply Air" and an element named "Supply Air 1" give "Supply Air : Supply Air 1".
            return typ.Name + " : " + e.Name;
        }

        /// <summary>
        /// Export rule: project information always exports. Every other element exports when its
        /// flag parameter reads 1. The flag name comes from the parameter map's "COBie" entry, with
        /// "COBie.Type" as the fallback. An MEP system also needs at least one qualifying member
        /// unless ignoreSystemComponentState is true. A missing flag, or any integer other than 1,
        /// means the element is left out.
        /// </summary>
        public static bool ShouldElementExport(Element e, COBieXS docXs, ParameterMap docParameterMap, bool ignoreSystemComponentState = false)
        {
            if (e is ProjectInfo)
            {
                return true;
            }

            // The flag's parameter name is resolved through the document's parameter map rather
            // than used as a literal, so a remapped name is honoured.
            Parameter p = e.LookupParameter(docParameterMap.GetSingleParamName("COBie"));
            if (p == null)
            {
                // With no instance flag, the type-level flag is tried on the same element, which
                // is how type elements are judged. If neither parameter exists, the result is
                // false.
                p = e.LookupParameter(docParameterMap.GetSingleParamName("COBie.Type"));
                return p != null && p.AsInteger() == 1;
            }

            // Non-system elements, and systems when the caller asks to skip the member test, are
            // decided by the flag value alone.
            if (!(e is MEPSystem) || ignoreSystemComponentState)
            {
                return p.AsInteger() == 1;
            }

            // Members of the system are collected here and tested below; the source differs by
            // system class.
            IEnumerable<Element> lst;
            switch (e)
            {
                case MechanicalSystem mBase:
                    // Mechanical systems take their members from DuctNetwork.
                    lst = mBase.DuctNetwork.Cast<Element>();
                    break;

                case PipingSystem ppBase:
                    // Piping systems take their members from PipingNetwork.
                    lst = ppBase.PipingNetwork.Cast<Element>();
                    break;

                default:
                    // Any other MEPSystem, for example an electrical system, uses its Elements
                    // set.
                    lst = ((MEPSystem)e).Elements.Cast<Element>();
                    break;
            }

            // The system must be flagged 1 and must have a member whose category is not a
            // placeholder. That member must also export by this same rule, unless
            // ComponentsInSystems is on, in which case any non-placeholder member counts. The
            // placeholder test compares lowercase category names with the localized placeholder
            // label. Example: a system flagged 1 whose only members are a placeholder duct and an
            // air terminal flagged 0, with ComponentsInSystems off, returns false.
            return p.AsInteger() == 1 &&
                   lst.FirstOrDefault(
                       x => x.Category != null && !x.Category.Name.ToLower().Contains(CobieResources.Label_Placeholder.ToLower()) &&
                            (docXs.GetSettingVM(docParameterMap).ComponentsInSystems || ShouldElementExport(x, docXs, docParameterMap))) !=
                   null;
        }

        /// <summary>
        /// Converts a value from Revit internal units into the unit the settings choose for that
        /// quantity kind, then rounds it to four decimals. "Default" means the document's own
        /// display unit for that spec. Currency is not converted. A unit kind or setting value that
        /// no branch handles leaves the value as passed, though it is still rounded.
        /// </summary>
        public static double GetConvertedUnit(UnitTypes uType, double val, Document revDoc, SettingManager settings)
        {
            // Starting value for any case not handled below, so an unmatched unit kind or setting
            // returns the input unchanged, apart from the rounding at the end.
            double retVal = val;
            switch (uType)
            {
                case UnitTypes.Area:
                    switch (settings.Area)
                    {
                        case AreaUnit.Default:
                            // Default area unit: the unit the project's format options use for
                            // area, so the export matches what the model displays.
                            retVal = UnitUtils.ConvertFromInternalUnits(val, revDoc.GetUnits().GetFormatOptions(SpecTypeId.Area).GetUnitTypeId());
                            break;

                        case AreaUnit.SqFt:
                            retVal = UnitUtils.ConvertFromInternalUnits(val, UnitTypeId.SquareFeet);
                            break;

                        case AreaUnit.SqKM:
                            // Square kilometres are square metres divided by 1,000,000. Example:
                            // about 1,076,391 internal square feet is 100,000 m², which gives 0.1.
                            retVal = UnitUtils.ConvertFromInternalUnits(val, UnitTypeId.SquareMeters) / 1000000;
                            break;

                        case AreaUnit.SqMeter:
                            retVal = UnitUtils.ConvertFromInternalUnits(val, UnitTypeId.SquareMeters);
                            break;

                        case AreaUnit.SqMi:
                            // Square miles are square feet divided by 27,878,400 (5280 squared).
                            // Example: 55,756,800 square feet gives 2.
                            retVal = UnitUtils.ConvertFromInternalUnits(val, UnitTypeId.SquareFeet) / 27878400;
                            break;
                    }

                    break;

                case UnitTypes.Currency:
                    // Currency values carry no unit conversion and only pass through the final
                    // rounding.
                    retVal = val;
                    break;

                case UnitTypes.Linear:
                    switch (settings.Linear)
                    {
                        case LinearUnit.Default:
                            // Default length unit: the project's display unit for length. Example:
                            // 10 internal feet shown in millimetres gives 3048.
                            retVal = UnitUtils.ConvertFromInternalUnits(val, revDoc.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId());
                            break;

                        case LinearUnit.Foot:
                            retVal = UnitUtils.ConvertFromInternalUnits(val, UnitTypeId.Feet);
                            break;

                        case LinearUnit.Inch:
                            retVal = UnitUtils.ConvertFromInternalUnits(val, UnitTypeId.Inches);
                            break;

                        case LinearUnit.meter:
                            retVal = UnitUtils.ConvertFromInternalUnits(val, UnitTypeId.Meters);
                            break;

                        case LinearUnit.mm:
                            retVal = UnitUtils.ConvertFromInternalUnits(val, UnitTypeId.Millimeters);
                            break;
                    }

                    break;

                case UnitTypes.Volume:
                    switch (settings.Volume)
                    {
                        case VolumeUnit.CubicFeet:
                            // Internal volume is already in cubic feet, so this branch only
                            // applies the rounding below.
                            retVal = UnitUtils.ConvertFromInternalUnits(val, UnitTypeId.CubicFeet);
                            break;

                        case VolumeUnit.CubicMeter:
                            retVal = UnitUtils.ConvertFromInternalUnits(val, UnitTypeId.CubicMeters);
                            break;

                        case VolumeUnit.Default:
                            // Default volume unit: the project's display unit for volume.
                            retVal = UnitUtils.ConvertFromInternalUnits(val, revDoc.GetUnits().GetFormatOptions(SpecTypeId.Volume).GetUnitTypeId());
                            break;
                    }

                    break;
            }

            // Four decimals keep exported numbers short. For example, 0.304800001 becomes 0.3048.
            // Math.Round with a digit count rounds exact midpoints to the even digit.
            return Math.Round(retVal, 4);
        }

        /// <summary>
        /// Picks one of four naming configurations by element kind and hands it to ConstructName.
        /// The kinds are tested in order: rooms and spaces, then types, then MEP systems. Anything
        /// else, such as a family instance or a wall, uses the component naming.
        /// </summary>
        public static string GetExportName(Element e, SettingManager stgs)
        {
            if (e is Room || e is Space)
            {
                return ConstructName(e, stgs.NamingSpaces, stgs);
            }

            if (e is FamilySymbol || e is ElementType)
            {
                return ConstructName(e, stgs.NamingType, stgs);
            }

            if (e is MEPSystem)
            {
                return ConstructName(e, stgs.NamingSystem, stgs);
            }

            return ConstructName(e, stgs.NamingComponent, stgs);
        }

        /// <summary>
        /// Builds "number : description" text from classification parameters chosen by
        /// SystemCategoryOption. LeaveBlank and any option without a branch give an empty string.
        /// The Classification.* names are matched exactly through LookupParameter, which returns
        /// the first parameter with that name.
        /// </summary>
        public static string GetExportSystemCategory(Element e, SettingManager stgs)
        {
            Parameter pCategory = null;
            Parameter pCategoryName = null;
            SystemCategoryOptions option = stgs.SystemCategoryOption;
            // Options whose enum names start with "CM" read classification values from the type.
            // An instance is therefore swapped for its type element, and an instance without a
            // type returns empty. The test relies on the enum member names, so renaming those
            // members changes this behaviour.
            if (option.ToString().StartsWith("CM") && !(e is ElementType))
            {
                Element type = e.Document.GetElement(e.GetTypeId());
                if (type == null)
                {
                    return string.Empty;
                }

                e = type;
            }

            option=stgs.SystemCategoryOption;
            switch (option)
            {
                case SystemCategoryOptions.LeaveBlank:
                    return string.Empty;

                case SystemCategoryOptions.CMUniFormat:
                    // UniFormat classification: the number and description come from a pair of
                    // named parameters.
                    pCategory = e.LookupParameter("Classification.UniFormat.II.Number");
                    pCategoryName = e.LookupParameter("Classification.UniFormat.II.Description");
                    break;

                case SystemCategoryOptions.CMUniclassSs:
                    pCategory = e.LookupParameter("Classification.Uniclass.Ss.Number");
                    pCategoryName = e.LookupParameter("Classification.Uniclass.Ss.Description");
                    break;

                case SystemCategoryOptions.CMOmniClass21:
                    pCategory = e.LookupParameter("Classification.OmniClass.21.Number");
                    pCategoryName = e.LookupParameter("Classification.OmniClass.21.Description");
                    break;
            }

            // Both the number and the description parameters must exist. If only one of them
            // exists, the result is empty.
            if (pCategory != null && pCategoryName != null)
            {
                try
                {
                    string system = pCategory.AsString();
                    string name = pCategoryName.AsString();
                    // Empty only when both values are blank. One blank side keeps the separator
                    // after trimming: number "D3040" with an empty description gives "D3040 :",
                    // and an empty number with "Fans" gives ": Fans".
                    if (string.IsNullOrEmpty(system) && string.IsNullOrEmpty(name))
                    {
                        return string.Empty;
                    }

                    // AsString can return null for an unset value; concatenation treats null as
                    // empty, so no null check is needed before joining.
                    return (system + " : " + name).Trim();
                }
                catch
                {
                    // Purposeful continue
                }
            }

            return string.Empty;
        }

        public static string GetExportCategory(Element e, SettingManager stgs)
        {
            // Tries up to four classification sources in the configured priority order and stops
            // at the first non-empty value. Example: with OmniClass first and Keynote second, an
            // element with no OmniClass number but a keynote returns the keynote text. An NA
            // priority returns the localized n/a text, which is non-empty and so ends the chain.
            // If every source is blank, the result is empty or null.
            string szReturn = GetSettingValue(e, stgs.FirstPriority);
            if (string.IsNullOrEmpty(szReturn))
            {
                szReturn = GetSettingValue(e, stgs.SecondPriority);
            }

            if (string.IsNullOrEmpty(szReturn))
            {
                szReturn = GetSettingValue(e, stgs.ThirdPriority);
            }

            if (string.IsNullOrEmpty(szReturn))
            {
                szReturn = GetSettingValue(e, stgs.FourthPriority);
            }

            return szReturn;
        }

        public static string GetExportCategory(FamilyType e, SettingManager stgs, Document famDoc)
        {
            // Family-editor counterpart of the chain above. It reads the values of one FamilyType
            // through the family document's FamilyManager instead of from a placed element.
            string szReturn = GetSettingValue(e, stgs.FirstPriority, famDoc);
            if (string.IsNullOrEmpty(szReturn))
            {
                szReturn = GetSettingValue(e, stgs.SecondPriority, famDoc);
            }

            if (string.IsNullOrEmpty(szReturn))
            {
                szReturn = GetSettingValue(e, stgs.ThirdPriority, famDoc);
            }

            if (string.IsNullOrEmpty(szReturn))
            {
                szReturn = GetSettingValue(e, stgs.FourthPriority, famDoc);
            }

            return szReturn;
        }

        public static string GetExportID(Element e, ref List<string> errorParams, ParameterMap docParameterMap, COBieXS docXs)
        {
            // Chooses the identifier according to the IDType setting. GlobalId gives the element's
            // UniqueId, RevitId gives its integer id, and Mapped composes a value from the
            // identifier mapping. Any other IDType gives an empty string.
            switch (docXs.GetSettingVM(docParameterMap).IDType)
            {
                case IDStyle.GlobalId:
                    return e.UniqueId;

                case IDStyle.RevitId:
                    return e.Id.IntegerValue.ToString();

                case IDStyle.Mapped:
                    // Types use the "COBie.Type.ExternalIdentifier" mapping and instances use
                    // "COBie.ExternalIdentifier". Parameters the mapping names but the element
                    // lacks are added to errorParams, and a missing mapping throws.
                    return GetExportParameterValue(e, e is ElementType ? "COBie.Type.ExternalIdentifier" : "COBie.ExternalIdentifier", docParameterMap, docXs, ref errorParams);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the description for an element. By default it is "Family_Type" or
        /// "Category_Name" text. When UseDescFromTypeProps is on, it is the Description parameter
        /// of the type. Instances that are not family instances have no type lookup, so with that
        /// setting on they return empty.
        /// </summary>
        public static string GetExportDescription(Element e, SettingManager stgs)
        {
            FamilySymbol fs;
            switch (e)
            {
                case FamilyInstance fi:
                    // A family instance's type is a FamilySymbol, so the instance resolves to its
                    // symbol and shares the symbol's path below.
                    fs = (FamilySymbol)e.Document.GetElement(fi.GetTypeId());
                    break;

                case FamilySymbol fs1:
                    fs = fs1;
                    break;

                // This case is reached only by types that are not FamilySymbol, because
                // FamilySymbol is matched first. Examples are wall, floor or duct types.
                case ElementType _:
                    if (stgs.UseDescFromTypeProps)
                    {
                        // Uses the built-in Description parameter of the type. AsString may return
                        // null when the description is unset.
                        return e.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).AsString();
                    }

                    // Example: a wall type "Generic 200" in category "Walls" gives "Walls_Generic
                    // 200".
                    return e.Category.Name + @"_" + e.Name;

                default:
                    // Other elements, for example rooms or systems, are described by category and
                    // name only when the type-property option is off.
                    if (!stgs.UseDescFromTypeProps)
                    {
                        return e.Category.Name + @"_" + e.Name;
                    }

                    return string.Empty;
            }

            // Example: family "Chair" with type "Stacking" gives "Chair_Stacking".
            if (!stgs.UseDescFromTypeProps)
            {
                return fs.Family.Name + @"_" + fs.Name;
            }

            // With the option on, the symbol's Description parameter is used as stored, which may
            // be null or empty.
            return fs.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).AsString();
        }

        /// <summary>
        /// Finds the room or MEP space that holds a family instance. The per-category AsRoom
        /// setting picks rooms or spaces. Null input, elements that are not family instances, and
        /// categories missing from CategorySettings return null. Lookups use the instance's
        /// creation phase when that phase element exists. If the phased lookup throws or finds
        /// nothing, the instance's point is tested against every room or space.
        /// </summary>
        [CanBeNull]
        [ItemCanBeNull]
        public static List<SpatialElement> GetRoomOrSpace(Element el, SettingManager stgs)
        {
            if (el == null || !(el is FamilyInstance fi))
            {
                return null;
            }

            // Category settings are matched by integer BuiltInCategory id.
            CategoryData rgSet = stgs.CategorySettings.FirstOrDefault(x => x.BicId == fi.Category.Id.IntegerValue);
            if (rgSet == null)
            {
                return null;
            }

            // The creation phase decides which phased room or space to ask for. When the phase
            // element is not found, the unphased properties are used instead.
            Phase phaseCreate = (Phase)fi.Document.GetElement(fi.CreatedPhaseId);
            if (rgSet.AsRoom)
            {
                // Doors and windows sit between two rooms, so both sides are returned rather than
                // one host room.
                if (fi.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors ||
                    fi.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
                {
                    Room rmTo = null;
                    try
                    {
                        // Any exception from the room lookup leaves that side null; the other side
                        // is still tried.
                        rmTo = phaseCreate == null ? fi.ToRoom : fi.get_ToRoom(phaseCreate);
                    }
                    catch { }

                    Room rmFr = null;
                    try
                    {
                        rmFr = phaseCreate == null ? fi.FromRoom : fi.get_FromRoom(phaseCreate);
                    }
                    catch { }

                    // The list holds the to-room then the from-room, and either entry may be null,
                    // which the ItemCanBeNull attribute declares.
                    return new List<SpatialElement> { rmTo, rmFr };
                }

                Room r = null;
                try
                {
                    // Host room by phase; an exception leaves r null, so the point test below
                    // runs.
                    r = phaseCreate == null ? fi.Room : fi.get_Room(phaseCreate);
                }
                catch
                {
                }

                // When no room was reported, the spatial calculation point is preferred over the
                // location point, and the rooms are scanned for one that contains it.
                if (r == null)
                {
                    // Test the room by the point.
                    if (fi.Location is LocationPoint || fi.HasSpatialElementCalculationPoint)
                    {
                        XYZ pnt = fi.HasSpatialElementCalculationPoint
                            ? fi.GetSpatialElementCalculationPoint()
                            : ((LocationPoint)fi.Location).Point;
                        // The list has one entry, which is null when no room contains the point.
                        return new List<SpatialElement> { (SpatialElement)GetRoomFromPoint(pnt, fi.Document, true) };
                    }
                }

                // Reached with the reported room, or with null when the instance has neither a
                // location point nor a calculation point. In that case the list holds a single
                // null.
                return new List<SpatialElement> { r };
            }

            Space rm = null;
            try
            {
                // Space branch, used when the category's AsRoom setting is off; it mirrors the
                // room lookup.
                rm = phaseCreate == null ? fi.Space : fi.get_Space(phaseCreate);
            }
            catch
            {
            }

            // With no reported space, the same point test runs against spaces instead of rooms.
            if (rm == null)
            {
                if (fi.Location is LocationPoint || fi.HasSpatialElementCalculationPoint)
                {
                    Element rmNew = GetRoomFromPoint(
                        fi.HasSpatialElementCalculationPoint ? fi.GetSpatialElementCalculationPoint() : ((LocationPoint)fi.Location).Point, fi.Document, false);
                    if (rmNew != null)
                    {
                        return new List<SpatialElement> { (SpatialElement)rmNew };
                    }

                    // Unlike the room branch, a failed space point test returns null rather than a
                    // list holding null.
                    return null;
                }
            }

            // A space reported by Revit is wrapped in a list. If there is no space and no usable
            // point, the result is null.
            return rm != null ? new List<SpatialElement> { rm } : null;
        }

        /// <summary>
        /// Returns the stored value unformatted. FindBestParameter uses it only to test whether a
        /// parameter holds a value. Doubles stay in internal units with invariant formatting, so
        /// 3.5 feet gives "3.5". Integers give their digits, and StorageType.None gives an empty
        /// string.
        /// </summary>
        public static string GetParameterRawValue(Parameter p)
        {
            switch (p.StorageType)
            {
                case StorageType.String:
                    return p.AsString();

                case StorageType.Double:
                    return p.AsDouble().ToString(CultureInfo.InvariantCulture);

                case StorageType.ElementId:
                    ElementId eId = p.AsElementId();
                    // An element id reference gives its integer, while an invalid id gives null
                    // and so counts as having no value.
                    if (eId != ElementId.InvalidElementId)
                    {
                        return eId.IntegerValue.ToString();
                    }

                    return null;

                case StorageType.Integer:
                    return p.AsInteger().ToString();
            }

            return string.Empty;
        }

        public static string GetParameterRawValue(FamilyParameter p, FamilyType typ)
        {
            switch (p.StorageType)
            {
                // StorageType.None is read as a string here instead of being rejected.
                case StorageType.None:
                    return typ.AsString(p);

                case StorageType.Integer:
                    return typ.AsInteger(p).ToString();

                case StorageType.Double:
                    // This overload formats doubles with the current culture, while the Parameter
                    // overload uses the invariant culture, so the decimal mark can differ between
                    // the two.
                    return typ.AsDouble(p).ToString();

                case StorageType.String:
                    return typ.AsString(p);

                case StorageType.ElementId:
                    ElementId eId = typ.AsElementId(p);
                    if (eId != ElementId.InvalidElementId)
                    {
                        return eId.IntegerValue.ToString();
                    }

                    return null;

                default:
                    // Any storage type not listed throws ArgumentOutOfRangeException, which
                    // callers do not catch here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Formats a parameter value for export. Strings pass through unchanged. Doubles are
        /// converted according to their spec. Element ids become the name of the referenced
        /// element. Integers are written as digits. For numbers, overrideValue replaces zero when
        /// overrideZero is set and negatives when overrideNegative is set. Any other storage type
        /// adds the parameter name once to errorParams and returns empty.
        /// </summary>
        public static string GetParamValue(SettingManager settings, Parameter p, bool overrideZero, bool overrideNegative, string overrideValue, ref List<string> errorParams)
        {
            switch (p.StorageType)
            {
                case StorageType.String:
                    return p.AsString();

                case StorageType.Double:
                    double retVal;
                    // Specs are recognised by their TypeId strings. Area, volume and length go
                    // through GetConvertedUnit, so the user's unit choices apply.
                    if (p.Definition.GetSpecTypeId().TypeId == SpecTypeId.Area.TypeId)
                    {
                        retVal = GetConvertedUnit(UnitTypes.Area, p.AsDouble(), p.Element.Document, settings);
                    }
                    else if (p.Definition.GetSpecTypeId().TypeId == SpecTypeId.Volume.TypeId)
                    {
                        retVal = GetConvertedUnit(UnitTypes.Volume, p.AsDouble(), p.Element.Document, settings);
                    }
                    else if (p.Definition.GetSpecTypeId().TypeId == SpecTypeId.Length.TypeId)
                    {
                        retVal = GetConvertedUnit(UnitTypes.Linear, p.AsDouble(), p.Element.Document, settings);
                    }
                    else if (p.Definition.GetSpecTypeId().TypeId == SpecTypeId.Currency.TypeId)
                    {
                        // Currency goes through GetConvertedUnit, which leaves it unconverted
                        // apart from rounding to four decimals.
                        retVal = GetConvertedUnit(UnitTypes.Currency, p.AsDouble(), p.Element.Document, settings);
                    }
                    else
                    {
                        try
                        {
                            // Any other spec, for example an angle or an air flow, is converted to
                            // the project's display unit for that spec. GetFormatOptions throws
                            // for specs that are not measurable, which leads to the fallback.
                            retVal = UnitUtils.ConvertFromInternalUnits(p.AsDouble(), p.Element.Document.GetUnits().GetFormatOptions(p.Definition.GetSpecTypeId()).GetUnitTypeId());
                        }
                        catch
                        {
                            double d1 = p.AsDouble();
                            // The fallback returns the raw internal value, unrounded, and skips
                            // the zero and negative overrides.
                            return d1.ToString(CultureInfo.InvariantCulture);
                        }
                    }

                    // Example: with overrideZero set, an area of 0 returns overrideValue instead
                    // of "0". With overrideNegative set, -2.5 does the same.
                    if ((overrideNegative && retVal < 0) || (overrideZero && retVal == 0))
                    {
                        return overrideValue;
                    }

                    // Invariant culture writes "12.5" rather than "12,5" on machines with a
                    // decimal comma.
                    return retVal.ToString(CultureInfo.InvariantCulture);

                case StorageType.ElementId:
                    // The referenced element's name is exported, not its id. A reference that
                    // resolves to no element gives an empty string.
                    Element e = p.Element.Document.GetElement(p.AsElementId());
                    if (e != null)
                    {
                        return e.Name;
                    }

                    return string.Empty;

                case StorageType.Integer:
                    // Yes/No parameters are stored as integers 0 and 1, so with overrideZero set a
                    // "No" value becomes overrideValue.
                    int intData = p.AsInteger();
                    if ((overrideNegative && intData < 0) || (overrideZero && intData == 0))
                    {
                        return overrideValue;
                    }

                    return intData.ToString();
                default:
                    // Each unsupported parameter name is recorded once, so the caller can report
                    // it after the export.
                    if (!errorParams.Contains(p.Definition.Name))
                    {
                        errorParams.Add(p.Definition.Name);
                    }

                    return string.Empty;
            }
        }

        /// <summary>
        /// Looks up the parameter by name on the element only, not on its type. A missing parameter
        /// returns overrideValue. A found one is formatted with the settings of the passed document
        /// storage and map.
        /// </summary>
        public static string GetParamValue(
            COBieXS docXs, ParameterMap docParameterMap, Element e, string paramName, bool overrideZero, bool overrideNegative, string overrideValue, ref List<string> errorParams)
        {
            Parameter pCurrent = e.LookupParameter(paramName);
            if (pCurrent == null)
            {
                return overrideValue;
            }

            return GetParamValue(docXs.GetSettingVM(docParameterMap), pCurrent, overrideZero, overrideNegative, overrideValue, ref errorParams);
        }

        /// <summary>
        /// Composes an export value from the mapping whose root name equals rootParameterName.
        /// Plain-text fields are appended as written. Parameter fields are resolved by
        /// FindBestParameter and formatted by GetParamValue. Example: the fields parameter "Mark",
        /// text "-", parameter "Level", with Mark "D12" and Level "L1", give "D12-L1". A missing
        /// parameter is added once to errorParams and contributes nothing.
        /// </summary>
        public static string GetExportParameterValue(
            Element e, [Localizable(false)] string rootParameterName, ParameterMap docParameterMap, COBieXS docXS, ref List<string> errorParams, string defaultOverride = "", bool overrideZero = true, bool overrideNegative = false)
        {
            // A null element yields the default so callers can pass optional lookups straight
            // through.
            if (e == null)
            {
                return defaultOverride;
            }

            // The first mapping with a matching root name wins; a missing one throws with the
            // localized warning, naming the root.
            ParameterMapping pm = docParameterMap.Mappings.FirstOrDefault(x => x.RootParameterName == rootParameterName);
            if (pm == null)
            {
                throw new Exception(string.Format(CobieResources.Warning_NoParameterMappingFound, rootParameterName));
            }

            string szReturn = string.Empty;
            foreach (ParameterMappingField pmf in pm.Fields)
            {
                // Plain-text fields act as literal separators or prefixes between parameter
                // values.
                if (pmf.IsPlainText)
                {
                    szReturn += pmf.Text;
                }
                else
                {
                    // The parameter is searched on the instance first and then up its type chain,
                    // returning the first one with a value.
                    Parameter pCurrent = FindBestParameter(e, pmf.Text);
                    if (pCurrent == null)
                    {
                        if (!errorParams.Contains(pmf.Text))
                        {
                            errorParams.Add(pmf.Text);
                        }
                    }
                    else
                    {
                        // defaultOverride is passed as overrideValue, so zeros (with overrideZero,
                        // on by default) and negatives (when requested) already come back replaced
                        // here.
                        string value = GetParamValue(docXS.GetSettingVM(docParameterMap), pCurrent, overrideZero, overrideNegative, defaultOverride, ref errorParams);
                        // With a non-empty default, an empty result or a literal "0" is replaced
                        // as well. This catches text parameters holding "0", and zeros when
                        // overrideZero is false.
                        if (!string.IsNullOrEmpty(defaultOverride)
                            && (string.IsNullOrEmpty(value) || value == "0"))
                        {
                            value = defaultOverride;
                        }

                        szReturn += value;
                    }
                }
            }

            return szReturn;
        }

        public static bool ValidateDocument(Document doc)
        {
            // A document that has ProjectInformation can be exported. Otherwise the user is warned
            // and the method returns false.
            if (doc.ProjectInformation != null)
            {
                return true;
            }

            // Warning dialog whose only result is Cancel; nothing is changed in the document.
            AutodeskMessagebox.Show(
                CobieResources.Application_Title_Short, CobieResources.Warning_DocumentInvalid, CobieResources.Warning_DocumentInvalid_Description, AutodeskMessagebox.AutodeskMessageboxImages.Warning, null,
                AutodeskMessagebox.AutodeskMessageboxResults.Cancel, AutodeskMessagebox.AutodeskMessageboxResults.Cancel);
            return false;
        }

        /// <summary>
        /// Builds the complete saved XML. It has a UTF-8 standalone declaration and a COBieData
        /// root whose attributes hold the assembly's major.minor version, title, author,
        /// description, image path and date. ContactList, COBieSettings and ParameterMap children
        /// are added in that order, each only when its argument is not null. The readers use
        /// GetElementsByTagName, so the order of these children does not affect them.
        /// </summary>
        public static XmlDocument GetSaveData(ContactDialogVM contacts, SettingManager settings, ParameterMap paramMap, string title, string author, string description, string imagePath, DateTime date)
        {
            XmlDocument xDoc = new XmlDocument();
            XmlDeclaration xDec = xDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            xDoc.AppendChild(xDec);
            XmlNode ndRoot = xDoc.CreateElement("COBieData");
            XmlAttribute attName = xDoc.CreateAttribute("Version");
            // Only the major and minor parts of the version are kept; build and revision are
            // dropped.
            attName.Value = typeof(SharedData).Assembly.GetName().Version.Major + @"." + typeof(SharedData).Assembly.GetName().Version.Minor;
            ndRoot.Attributes.Append(attName);
            XmlAttribute attSiteName = xDoc.CreateAttribute("Title");
            attSiteName.Value = title;
            ndRoot.Attributes.Append(attSiteName);
            XmlAttribute xaTitle = xDoc.CreateAttribute("Author");
            xaTitle.Value = author;
            ndRoot.Attributes.Append(xaTitle);
            XmlAttribute xaDesc = xDoc.CreateAttribute("Description");
            xaDesc.Value = description;
            ndRoot.Attributes.Append(xaDesc);
            XmlAttribute xaImg = xDoc.CreateAttribute("Image");
            xaImg.Value = imagePath;
            ndRoot.Attributes.Append(xaImg);
            XmlAttribute xaDate = xDoc.CreateAttribute("Date");
            // en-US with user overrides disabled fixes a month/day/year short pattern, whatever
            // the machine's culture.
            DateTimeFormatInfo dtfi = new CultureInfo("en-US", false).DateTimeFormat;
            xaDate.Value = date.ToString(dtfi.ShortDatePattern);
            ndRoot.Attributes.Append(xaDate);

            // Each section is optional, so a caller can save a document that carries, for example,
            // only the mapping.
            if (contacts != null)
            {
                ndRoot.AppendChild(GetXmlForContacts(contacts, xDoc));
            }

            if (settings != null)
            {
                ndRoot.AppendChild(GetXmlForSettings(settings, xDoc));
            }

            if (paramMap != null)
            {
                ndRoot.AppendChild(GetXmlForMapping(paramMap, xDoc));
            }

            // The root is attached only after all children are built, and the declaration stays
            // the first node.
            xDoc.AppendChild(ndRoot);
            return xDoc;
        }

        public static void SaveData()
        {
            try
            {
                // Parameterless overload: it gathers the current contacts, settings and ParamMap
                // from the shared state.
                XmlDocument xDoc = GetSaveData();
                // The whole XML is written as one string into the COBieDataStore field, replacing
                // whatever was stored before. GetParameterMap later reads the same field.
                MyXS.XSMgr.SetFieldData(@"COBieDataStore", xDoc.OuterXml, CobieResources.TransactionName_StoreSettings, "Set Extensible Storage");
            }
            catch (Exception e)
            {
                // Failures are logged with the full exception and shown to the user. The method
                // returns normally either way, so callers get no failure signal.
                SharedData.Log.AddLine("Exception in save data:\r\n" + e, "SD", true);
                AutodeskMessagebox.Show(CobieResources.Application_Title_Short, CobieResources.Warning_FailedTitle, CobieResources.Warning_SaveSettingsFailed + ":\r\n\r\n" + e.Message + "\r\n\r\n",
                    AutodeskMessagebox.AutodeskMessageboxImages.Error, null, AutodeskMessagebox.AutodeskMessageboxResults.Cancel, AutodeskMessagebox.AutodeskMessageboxResults.Cancel);
            }
        }

        public static InstanceData GetInstance(Element eInst)
        {
            // Each row starts checked and is labelled with the display name and integer id. The
            // room and mark fields are filled by element kind below.
            InstanceData retVal = new InstanceData { ElemName = GetElementDisplayName(eInst, eInst.Document), ElemID = eInst.Id.IntegerValue, IsChecked = true };
            // The mark parameter is read before the switch but applied after it, so it has the
            // last word.
            Parameter mark = eInst.get_Parameter(BuiltInParameter.ALL_MODEL_MARK);
            switch (eInst)
            {
                // Doors and windows show the rooms on both sides, read for their creation phase.
                case FamilyInstance _ when ((FamilyInstance)eInst).Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors ||
                                           ((FamilyInstance)eInst).Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows:
                {
                    // Both sides default to the localized n/a text, which stays when a side has no
                    // room or the lookup throws.
                    string sFrom = CobieResources.DefaultText_NA;
                    string sTo = CobieResources.DefaultText_NA;
                    try
                    {
                        // The creation phase is looked up again for each side; "as Phase" gives
                        // null when it is not a phase.
                        Room rmTo = ((FamilyInstance)eInst).get_ToRoom(((FamilyInstance)eInst).Document.GetElement(((FamilyInstance)eInst).CreatedPhaseId) as Phase);
                        Room rmFr = ((FamilyInstance)eInst).get_FromRoom(((FamilyInstance)eInst).Document.GetElement(((FamilyInstance)eInst).CreatedPhaseId) as Phase);
                        if (rmTo != null)
                        {
                            sFrom = GetRoomDisplay(rmTo);
                        }

                        if (rmFr != null)
                        {
                            sTo = GetRoomDisplay(rmFr);
                        }
                    }
                    catch
                    {
                        // Ignored
                    }

                    // The text holding the to-room comes first, for example "(101) Office, n/a"
                    // when only the to-room exists.
                    retVal.RoomName = $"{sFrom}, {sTo}";
                    break;
                }
                case FamilyInstance _:
                {
                    try
                    {
                        if (((FamilyInstance)eInst).Room != null)
                        {
                            // Revit room names include the number, so it is removed. For example,
                            // name "Office 101" with number "101" gives "Office".
                            retVal.RoomName = ((FamilyInstance)eInst).Room.Name.Replace(((FamilyInstance)eInst).Room.Number, string.Empty).Trim();
                            retVal.RoomNumber = ((FamilyInstance)eInst).Room.Number;
                        }
                    }
                    catch
                    {
                        // If reading the room throws, both fields show the localized n/a text.
                        retVal.RoomName = CobieResources.DefaultText_NA;
                        retVal.RoomNumber = CobieResources.DefaultText_NA;
                    }

                    break;
                }
                case SpatialElement sEl:
                {
                    string el = string.Empty;
                    if (!string.IsNullOrEmpty(sEl.Name))
                    {
                        // Rooms and spaces have the number removed from their name, and an empty
                        // name leaves the label empty. Replace removes every occurrence of the
                        // number, not only a trailing one.
                        el = string.IsNullOrEmpty(sEl.Number) ? sEl.Name : sEl.Name.Replace(sEl.Number, string.Empty).Trim();
                    }

                    retVal.ElemName = el;
                    // The room or space number is used as the mark unless a Mark parameter
                    // replaces it below.
                    retVal.Mark = sEl.Number;
                    break;
                }
            }

            // Runs after the switch, so an element's Mark parameter overwrites the number set for
            // a room or space. An unset mark can give null.
            if (mark != null)
            {
                retVal.Mark = mark.AsString();
            }

            return retVal;
        }

        /// <summary>
        /// Selects the elements with the given integer ids in the UI and zooms to them. A type id
        /// is replaced by every instance of that type in the type's category, so choosing a type
        /// row shows its placements. Any failure is logged and shown as a warning.
        /// </summary>
        public static void ShowElements(Document revitDoc, IEnumerable<int> ids)
        {
            try
            {
                List<ElementId> showIds = new List<ElementId>();
                foreach (int id in ids)
                {
                    Element el = revitDoc.GetElement(new ElementId(id));
                    // A type cannot be selected in a view, so its instances are selected instead.
                    if (el is ElementType)
                    {
                        // Collects the non-type elements in the type's category whose type id
                        // equals the chosen id.
                        showIds.AddRange(new FilteredElementCollector(revitDoc).OfCategoryId(el.Category.Id).WhereElementIsNotElementType().Where(x => x.GetTypeId().IntegerValue == id).Select(x => x.Id));
                    }
                    else
                    {
                        showIds.Add(new ElementId(id));
                    }
                }

                // A UIDocument wrapper over the given document provides the selection and
                // ShowElements calls.
                UIDocument uiDoc = new UIDocument(revitDoc);
                uiDoc.Selection.SetElementIds(showIds);
                uiDoc.ShowElements(showIds);
            }
            catch (Exception e)
            {
                SharedData.Log.AddLine("Exception showing element from show elements:\r\n" + e, "Exp", true);
                AutodeskMessagebox.Show(
                    CobieResources.Application_Title_Short, CobieResources.Warning_ShowFailed_MainText, CobieResources.Warning_ShowFailed_Description + "\r\n\r\n" + e.Message, AutodeskMessagebox.AutodeskMessageboxImages.Warning,
                    null, AutodeskMessagebox.AutodeskMessageboxResults.Cancel, AutodeskMessagebox.AutodeskMessageboxResults.Cancel);
            }
        }

        public static void SetXsDocument(Document doc)
        {
            // MyXS is rebuilt when it is unset or was made for a different document, compared by
            // path and title. Unsaved documents have an empty path, so only their title tells them
            // apart.
            if (MyXS == null || MyXS.DocumentPath != doc.PathName || MyXS.DocumentTitle != doc.Title)
            {
                MyXS = new COBieXS(doc);
            }
        }


        /// <summary>
        /// Builds the type tree of one category for the UI. It lists each type with its instances,
        /// a group for instances without a type, and, for cable tray and conduit runs, one extra
        /// group with all instances. Instance rows come from GetInstanceData, so their check marks
        /// show the COBie flag.
        /// </summary>
        public static CategoryDataModify GetCategoryData(BuiltInCategory cat, Document doc, ParameterMap docParameterMap)
        {
            Category catRevit = doc.Settings.Categories[cat];
            // Subcategories are labelled "Parent » Child" so they can be told apart from their
            // parent in the list.
            CategoryDataModify retVal = new CategoryDataModify((int)cat, cat.ToString(), catRevit.Parent == null ? catRevit.Name : catRevit.Parent.Name + @" » " + catRevit.Name);
            FilteredElementCollector instances = new FilteredElementCollector(doc);
            // Instances are grouped by type id once up front, so each type below finds its
            // instances without a new collector pass.
            List<IGrouping<ElementId, Element>> eGroups = instances.OfCategory(cat).WhereElementIsNotElementType().ToElements().GroupBy(x => x.GetTypeId()).ToList();
            // Family symbols with no Family are left out of the type list.
            foreach (Element e in new FilteredElementCollector(doc).OfCategory(cat).WhereElementIsElementType().Where(x => !(x is FamilySymbol) || ((FamilySymbol)x).Family != null))
            {
                TypeData td = new TypeData(GetElementDisplayName(e, doc), e.Id.IntegerValue);
                // Type groups are matched by integer id; a type with no placed instances is still
                // listed, with no rows.
                IGrouping<ElementId, Element> elemIds = eGroups.FirstOrDefault(x => x.Key.IntegerValue == td.ElemID);
                if (elemIds != null)
                {
                    foreach (Element eInst in elemIds)
                    {
                        td.AddInstance(GetInstanceData(eInst, docParameterMap));
                    }
                }

                retVal.Types.Add(td);
            }

            // Find system families
            IGrouping<ElementId, Element> families = eGroups.FirstOrDefault(x => x.Key.IntegerValue == ElementId.InvalidElementId.IntegerValue);
            if (families != null)
            {
                // Instances with no type are gathered under the localized "no type" label, using
                // InvalidElementId as the group id.
                TypeData otherData = new TypeData(CobieResources.DefaultText_NoType, ElementId.InvalidElementId.IntegerValue);
                foreach (Element eInst in families)
                {
                    otherData.AddInstance(GetInstanceData(eInst, docParameterMap));
                }

                retVal.Types.Add(otherData);
            }

            // Find cable tray and conduit runs
            if ((int)cat == (int)BuiltInCategory.OST_CableTrayRun ||
                (int)cat == (int)BuiltInCategory.OST_ConduitRun)
            {
                // Run categories get one group holding every instance from all the groups above,
                // including those already listed under a type or the no-type group.
                TypeData runGroup = new TypeData((int)cat == (int)BuiltInCategory.OST_CableTrayRun ? CobieResources.Info_CableTrayTypes : CobieResources.Info_ConduitTypes, ElementId.InvalidElementId.IntegerValue);
                foreach (Element e in eGroups.SelectMany(x => x))
                {
                    runGroup.AddInstance(GetInstanceData(e, docParameterMap));
                }

                retVal.Types.Add(runGroup);
            }

            return retVal;
        }

        public static ContactDialogVM GetContactDialogVMFromXml(string contactsXml)
        {
            ContactDialogVM retVal = new ContactDialogVM();
            // Empty or null input gives an empty model with no LoadError set.
            if (string.IsNullOrEmpty(contactsXml))
            {
                return retVal;
            }

            System.Xml.XmlDocument xDoc = new XmlDocument();
            try
            {
                xDoc.LoadXml(contactsXml);
                // Every Contact element anywhere in the XML is read, at whatever depth it sits,
                // for example under COBieData/ContactList.
                System.Xml.XmlNodeList contactNodes = xDoc.GetElementsByTagName("Contact");
                foreach (XmlNode xn in contactNodes)
                {
                    retVal.Contacts.Add(GetContactFromXml(xn));
                }
            }
            catch (Exception e)
            {
                // A parse error is kept in LoadError instead of thrown. Contacts already added
                // before the error stay in the list.
                retVal.LoadError = e;
            }

            return retVal;
        }

        public static void GetContactClassification(Contact contact, UIApplication app)
        {
            if (contact == null)
            {
                return;
            }

            // The classification comes from CMBridge. An empty result leaves the contact's
            // existing classification unchanged.
            string pClass = CMBridge.GetContactClassification(app);
            if (!string.IsNullOrEmpty(pClass))
            {
                contact.Classification.Value = pClass;
            }
        }

        public static void SaveContacts(ContactDialogVM sender)
        {
            // A clone is stored, so later edits in the dialog do not change the saved state until
            // the next save.
            MyXS.SetContactVM(sender.Clone());
            // The whole COBieData XML is rewritten, so the current settings and ParamMap are saved
            // again along with the contacts.
            SaveData();
        }

        public static ObservableCollection<CategoryData> GetSettingsCategories(Document doc)
        {
            // Default category list. The three options passed for each category are, in order, the
            // default, the all-MEP and the MEP-run room option. Duct, pipe, conduit and tray
            // categories use Space throughout, architectural and structural categories use Room,
            // and devices mix them; for example, lighting fixtures are Space, Space, Room.
            return new ObservableCollection<CategoryData>
            {
                GetCategoryData(doc, BuiltInCategory.OST_DuctTerminal, RoomOptionTypes.Space, RoomOptionTypes.Space, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_Assemblies, RoomOptionTypes.Room, RoomOptionTypes.Space, RoomOptionTypes.Space),
                GetCategoryData(doc, BuiltInCategory.OST_CableTrayFitting, RoomOptionTypes.Space, RoomOptionTypes.Space, RoomOptionTypes.Space),
                GetCategoryData(doc, BuiltInCategory.OST_CableTray, RoomOptionTypes.Space, RoomOptionTypes.Space, RoomOptionTypes.Space),
                GetCategoryData(doc, BuiltInCategory.OST_Casework, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_Ceilings, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_Columns, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_CommunicationDevices, RoomOptionTypes.Room, RoomOptionTypes.Space, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_ConduitFitting, RoomOptionTypes.Space, RoomOptionTypes.Space, RoomOptionTypes.Space),
                GetCategoryData(doc, BuiltInCategory.OST_Conduit, RoomOptionTypes.Space, RoomOptionTypes.Space, RoomOptionTypes.Space),
                GetCategoryData(doc, BuiltInCategory.OST_CurtainWallPanels, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_CurtainWallMullions, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_DataDevices, RoomOptionTypes.Room, RoomOptionTypes.Space, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_Doors, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_DuctAccessory, RoomOptionTypes.Space, RoomOptionTypes.Space, RoomOptionTypes.Space),
                GetCategoryData(doc, BuiltInCategory.OST_DuctFitting, RoomOptionTypes.Space, RoomOptionTypes.Space, RoomOptionTypes.Space),
                GetCategoryData(doc, BuiltInCategory.OST_DuctInsulations, RoomOptionTypes.Space, RoomOptionTypes.Space, RoomOptionTypes.Space),
                GetCategoryData(doc, BuiltInCategory.OST_DuctLinings, RoomOptionTypes.Space, RoomOptionTypes.Space, RoomOptionTypes.Space),
                GetCategoryData(doc, BuiltInCategory.OST_PlaceHolderDucts, RoomOptionTypes.Space, RoomOptionTypes.Space, RoomOptionTypes.Space),
                GetCategoryData(doc, BuiltInCategory.OST_DuctCurves, RoomOptionTypes.Space, RoomOptionTypes.Space, RoomOptionTypes.Space),
                GetCategoryData(doc, BuiltInCategory.OST_ElectricalEquipment, RoomOptionTypes.Space, RoomOptionTypes.Space, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_ElectricalFixtures, RoomOptionTypes.Room, RoomOptionTypes.Space, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_Entourage, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_FabricationContainment, RoomOptionTypes.Room, RoomOptionTypes.Space, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_FabricationDuctwork, RoomOptionTypes.Room, RoomOptionTypes.Space, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_FabricationHangers, RoomOptionTypes.Room, RoomOptionTypes.Space, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_FabricationPipework, RoomOptionTypes.Room, RoomOptionTypes.Space, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_FabricationDuctworkInsulation, RoomOptionTypes.Room, RoomOptionTypes.Space, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_FireAlarmDevices, RoomOptionTypes.Room, RoomOptionTypes.Space, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_FlexDuctCurves, RoomOptionTypes.Space, RoomOptionTypes.Space, RoomOptionTypes.Space),
                GetCategoryData(doc, BuiltInCategory.OST_FlexPipeCurves, RoomOptionTypes.Space, RoomOptionTypes.Space, RoomOptionTypes.Space),
                GetCategoryData(doc, BuiltInCategory.OST_Floors, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_Furniture, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_FurnitureSystems, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_GenericModel, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_LightingDevices, RoomOptionTypes.Room, RoomOptionTypes.Space, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_LightingFixtures, RoomOptionTypes.Space, RoomOptionTypes.Space, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_Mass, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_MassExteriorWall, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_MassFloor, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_MassGlazing, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_MassInteriorWall, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_MassRoof, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_MassShade, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_MechanicalEquipment, RoomOptionTypes.Space, RoomOptionTypes.Space, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_NurseCallDevices, RoomOptionTypes.Room, RoomOptionTypes.Space, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_Parking, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_PipeAccessory, RoomOptionTypes.Space, RoomOptionTypes.Space, RoomOptionTypes.Space),
                GetCategoryData(doc, BuiltInCategory.OST_PipeFitting, RoomOptionTypes.Space, RoomOptionTypes.Space, RoomOptionTypes.Space),
                GetCategoryData(doc, BuiltInCategory.OST_PipeCurves, RoomOptionTypes.Space, RoomOptionTypes.Space, RoomOptionTypes.Space),
                GetCategoryData(doc, BuiltInCategory.OST_Planting, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_PlumbingFixtures, RoomOptionTypes.Room, RoomOptionTypes.Space, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_RailingHandRail, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_RailingSupport, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_RailingTermination, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_RailingTopRail, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_StairsRailing, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_Ramps, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_Roads, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_Fascia, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_Gutter, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_RoofSoffit, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_Roofs, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_SecurityDevices, RoomOptionTypes.Room, RoomOptionTypes.Space, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_Site, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_SiteProperty, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_SpecialityEquipment, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_Sprinklers, RoomOptionTypes.Space, RoomOptionTypes.Space, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_StairsLandings, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_StairsRuns, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_StairsSupports, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_Stairs, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_AreaRein, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_StructuralColumns, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_StructConnections, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_FabricAreas, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_FabricReinforcement, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_StructuralFoundation, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_StructuralFraming, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_PathRein, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_Rebar, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_StructuralStiffener, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_StructuralTruss, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_TelephoneDevices, RoomOptionTypes.Room, RoomOptionTypes.Space, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_VerticalCirculation, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_Walls, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_Windows, RoomOptionTypes.Room, RoomOptionTypes.Room, RoomOptionTypes.Room),
                GetCategoryData(doc, BuiltInCategory.OST_Wire, RoomOptionTypes.Space, RoomOptionTypes.Space, RoomOptionTypes.Space)
            };
        }

        /// <summary>
        /// The parameters of the elements and types of each category the parameter map uses (attributes and mapping browse).
        /// </summary>
        public static List<CategoryParameterData> GetParamsByCategory(ParameterMap map, Document doc, COBieXS docXs)
        {
            List<CategoryParameterData> retVal = new List<CategoryParameterData>();
            // Only categories that at least one mapping covers are listed.
            foreach (CategoryCheckData cat in docXs.GetCategoryValues().Where(x => map.Mappings.Any(y => y.BICategories.Contains(x.CategoryId))))
            {
                CategoryParameterData catData = new CategoryParameterData(cat.CategoryId, ((BuiltInCategory)cat.CategoryId).ToString())
                {
                    CatName = cat.CategoryName
                };
                // The collector returns both types and instances of the category, so every
                // parameter of every element is passed on.
                foreach (Element e in new FilteredElementCollector(doc).OfCategory((BuiltInCategory)cat.CategoryId))
                {
                    foreach (Parameter p in e.Parameters)
                    {
                        // A parameter counts as an instance parameter when its owner is not an
                        // ElementType. Definitions that are not InternalDefinition record
                        // BuiltInParameter.INVALID. Both enum values are stored as integers.
                        catData.AddParameter(p.Definition.Name, !(e is ElementType), (int)p.Definition.ParameterType,
                            (int)((p.Definition as InternalDefinition)?.BuiltInParameter ?? BuiltInParameter.INVALID));
                    }
                }

                retVal.Add(catData);
            }

            return retVal;
        }

        public static void UpdateSettingCategoryNames(SettingManager stgs, Document doc)
        {
            foreach (CategoryData x in stgs.CategorySettings)
            {
                try
                {
                    // Each stored name is refreshed to the name the document reports for that
                    // category. A BicName that does not parse throws, and that entry keeps its old
                    // name.
                    Category c = doc.Settings.Categories[(BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), x.BicName)];
                    if (c != null)
                    {
                        x.Name = c.Name;
                    }
                }
                catch
                {
                    // Ignored
                }
            }
        }

        public static ParameterMap GetParameterMap(Document doc, COBieXS docXs)
        {
            // Reads the saved COBieData text. The string overload below finds the ParameterMap
            // element inside it.
            var xml = docXs.XSMgr.GetFieldData(@"COBieDataStore", true, CobieResources.TransactionName_SetExtensible);
            ParameterSystems sType;
            if (string.IsNullOrEmpty(xml))
            {
                // With nothing saved, a built-in map is chosen: the toolkit map when the project
                // has any of four toolkit project-information parameters, otherwise the standard
                // map.
                bool isToolkit = ProjectUsesToolkit(doc);
                sType = isToolkit ? ParameterSystems.Toolkit : ParameterSystems.Extension;
                xml = SharedData.GetXmlFromEmbeddedFile(isToolkit
                        ? typeof(SharedData).Namespace + @".Resources.ToolkitParameterMap.xml"
                        : typeof(SharedData).Namespace + @".Resources.COBieParameterMap.xml");
            }
            else
            {
                // Any saved XML marks the map as Custom, even if it was first created from a
                // built-in map.
                sType = ParameterSystems.Custom;
            }

            // System is set after parsing, replacing the Custom value the parser assigns by
            // default.
            ParameterMap retVal = GetParameterMap(xml, docXs.GetCategoryValues());
            retVal.System = sType;
            return retVal;
        }

        public static ParameterMap GetParameterMap(string mapXml, IEnumerable<CategoryCheckData> categoryMap)
        {
            // Custom is the default; GetParameterMap(Document, …) overrides it for built-in maps.
            ParameterMap retVal = new ParameterMap
            {
                System = ParameterSystems.Custom
            };
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(mapXml);
                // The search covers the whole tree, so the ParameterMap element may be the root or
                // sit under COBieData.
                XmlNode ndRoot = xDoc.GetElementsByTagName("ParameterMap")[0];
                if (ndRoot == null)
                {
                    // Saved data without a ParameterMap element, for example only contacts and
                    // settings, falls back to the embedded standard map.
                    xDoc.LoadXml(SharedData.GetXmlFromEmbeddedFile(typeof(SharedData).Namespace + @".Resources.COBieParameterMap.xml"));
                    ndRoot = xDoc.GetElementsByTagName("ParameterMap")[0];
                }

                LoadMappingData(retVal, ndRoot, categoryMap);
            }
            catch (Exception e)
            {
                // An XML parse error leaves an empty Custom map and shows the user a warning;
                // mapping errors are handled inside LoadMappingData.
                SharedData.Log.AddLine("Exception in parameter map load:\r\n" + e, "PM", true);
                AutodeskMessagebox.Show(CobieResources.Application_Title_Short, CobieResources.Warning_ParameterMapLoadFailedInMapTitle, string.Format(CobieResources.Warning_ParameterMapLoadFailedInMap, e.Message),
                    AutodeskMessagebox.AutodeskMessageboxImages.Warning, null, AutodeskMessagebox.AutodeskMessageboxResults.Cancel, AutodeskMessagebox.AutodeskMessageboxResults.Cancel);
            }

            return retVal;
        }

        /// <summary>
        /// Applies saved settings to an existing SettingManager. Values for nodes that are not
        /// present are kept, and node names that are not recognised are ignored. Empty input or a
        /// missing COBieSettings element changes nothing. The first parse error stops processing
        /// and is shown with its stack trace, and the nodes already applied stay applied.
        /// </summary>
        public static void SetSettingsFromXml(Document doc, SettingManager settings, string xmlString)
        {
            if (string.IsNullOrEmpty(xmlString))
            {
                return;
            }

            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(xmlString);

                XmlNode ndRoot = xDoc.GetElementsByTagName("COBieSettings")[0];
                if (ndRoot == null)
                {
                    return;
                }

                // A COBieSettings element without SettingsVersion uses the grouped layout read by
                // LoadVersion1Format.
                if (ndRoot.Attributes?["SettingsVersion"] == null)
                {
                    LoadVersion1Format(doc, settings, xDoc);
                    return;
                }

                foreach (XmlNode nd in ndRoot.ChildNodes)
                {
                    switch (nd.Name)
                    {
                        case ("FirstPriority"):
                            // An unknown priority name falls back per slot: OmniClass first,
                            // UniFormat assembly code second and Keynote third. FourthPriority is
                            // not read or written in this XML, so it keeps its current value.
                            settings.FirstPriority = Enum.IsDefined(typeof(PriorityOptions), nd.InnerText)
                                ? (PriorityOptions)Enum.Parse(typeof(PriorityOptions), nd.InnerText)
                                : PriorityOptions.OmniClass;
                            break;

                        case ("SecondPriority"):
                            settings.SecondPriority = Enum.IsDefined(typeof(PriorityOptions), nd.InnerText)
                                ? (PriorityOptions)Enum.Parse(typeof(PriorityOptions), nd.InnerText)
                                : PriorityOptions.AssemblyCode_Uniformat;
                            break;

                        case ("ThirdPriority"):
                            settings.ThirdPriority = Enum.IsDefined(typeof(PriorityOptions), nd.InnerText)
                                ? (PriorityOptions)Enum.Parse(typeof(PriorityOptions), nd.InnerText)
                                : PriorityOptions.Keynote;
                            break;

                        case ("UseRevitID"):
                            // GetXmlForSettings does not write UseRevitID; this case applies only
                            // to XML that contains the node.
                            settings.UseRevitID = bool.Parse(nd.InnerText);
                            break;

                        case ("IDType"):
                            // Enum.Parse throws on an unknown ID style, which aborts every node
                            // after this one.
                            settings.IDType = (IDStyle)Enum.Parse(typeof(IDStyle), nd.InnerText);
                            break;

                        case ("DescFromTypeProps"):
                            settings.UseDescFromTypeProps = bool.Parse(nd.InnerText);
                            break;

                        case "USTemplate":
                            settings.USTemplate = bool.Parse(nd.InnerText);
                            break;

                        case "Families":
                            settings.Families = bool.Parse(nd.InnerText);
                            break;

                        case "Doors":
                            settings.Doors = bool.Parse(nd.InnerText);
                            break;

                        case "Windows":
                            settings.Windows = bool.Parse(nd.InnerText);
                            break;

                        case "Types":
                            settings.Types = bool.Parse(nd.InnerText);
                            break;

                        case "Spaces":
                            settings.Spaces = bool.Parse(nd.InnerText);
                            break;

                        case "Rooms":
                            settings.Rooms = bool.Parse(nd.InnerText);
                            break;

                        case "DuctSystems":
                            settings.DuctSystems = bool.Parse(nd.InnerText);
                            break;

                        case "PipeSystems":
                            settings.PipeSystems = bool.Parse(nd.InnerText);
                            break;

                        case "Circuits":
                            settings.ElectricalCircuits = bool.Parse(nd.InnerText);
                            break;

                        case "SwitchSystems":
                            settings.SwitchSystems = bool.Parse(nd.InnerText);
                            break;

                        case "Levels":
                            settings.Levels = bool.Parse(nd.InnerText);
                            break;

                        case "OmniClass":
                            settings.OmniClass = bool.Parse(nd.InnerText);
                            break;

                        case "FamiliesByBoundingBox":
                            settings.FamilyByBoundingBox = bool.Parse(nd.InnerText);
                            break;

                        case "FloorsByBoundingBox":
                            settings.FloorsByBoundingBox = bool.Parse(nd.InnerText);
                            break;

                        case "RoomsByBoundingBox":
                            settings.RoomsByBoundingBox = bool.Parse(nd.InnerText);
                            break;

                        case "SpacesByBoundingBox":
                            settings.SpacesByBoundingBox = bool.Parse(nd.InnerText);
                            break;

                        case "Linear":
                            settings.Linear = (LinearUnit)Enum.Parse(typeof(LinearUnit), nd.InnerText);
                            break;

                        case "Area":
                            settings.Area = (AreaUnit)Enum.Parse(typeof(AreaUnit), nd.InnerText);
                            break;

                        case "Volume":
                            settings.Volume = (VolumeUnit)Enum.Parse(typeof(VolumeUnit), nd.InnerText);
                            break;

                        case "MeasureStandard":
                            settings.MeasurementStandard = (MeasurementStandards)Enum.Parse(typeof(MeasurementStandards), nd.InnerText);
                            break;

                        case "MeasureOverride":
                            settings.MeasurementOverride = nd.InnerText;
                            break;

                        case "CategoryParameterData":
                            // Restores the checked attribute parameters. "OST_FabricationParts"
                            // stands for the five fabrication categories. Categories not in
                            // settings.Attributes are skipped. Parameters are only set to checked,
                            // never cleared, so checks that are already on stay on.
                            foreach (XmlNode ndCat in nd.ChildNodes)
                            {
                                List<BuiltInCategory> bics = new List<BuiltInCategory>();
                                if (ndCat.Attributes["BIC"].Value == "OST_FabricationParts")
                                {
                                    bics = new List<BuiltInCategory>
                                    {
                                        BuiltInCategory.OST_FabricationContainment,
                                        BuiltInCategory.OST_FabricationDuctwork,
                                        BuiltInCategory.OST_FabricationHangers,
                                        BuiltInCategory.OST_FabricationPipework,
                                        BuiltInCategory.OST_FabricationDuctworkInsulation
                                    };
                                }
                                else
                                {
                                    BuiltInCategory bic = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), ndCat.Attributes["BIC"].Value);
                                    bics.Add(bic);
                                }

                                foreach (BuiltInCategory bic2 in bics)
                                {
                                    CategoryParameterData catPar = settings.Attributes.FirstOrDefault(x => x.BicId == (int)bic2);
                                    if (catPar == null)
                                    {
                                        continue;
                                    }

                                    foreach (XmlElement y in ndCat.ChildNodes)
                                    {
                                        string pName = y.Attributes["Name"].Value;
                                        // IsInstance picks the instance or the type list, and the
                                        // parameter is then matched by exact name; a missing list
                                        // or name is skipped.
                                        ParameterData par =
                                            (bool.Parse(y.Attributes["IsInstance"].Value)
                                                ? catPar.ParamLists.FirstOrDefault(x => x.ParamType == ParameterTypes.Instance)
                                                : catPar.ParamLists.FirstOrDefault(x => x.ParamType == ParameterTypes.Type))
                                            ?.Params.FirstOrDefault(x => x.ParamName == pName);
                                        if (par != null)
                                        {
                                            par.IsChecked = true;
                                        }
                                    }
                                }
                            }

                            break;

                        // Only the Value attribute decides AsRoom. Default, AllMEP and MEPRun are
                        // used only when a category entry has to be created.
                        case "CategorySettings":

                            foreach (XmlNode ndSetting in nd.ChildNodes)
                            {
                                // All four attributes are parsed before the BIC check, so a
                                // missing or invalid one throws even for name-matched entries.
                                RoomOptionTypes val = (RoomOptionTypes)Enum.Parse(typeof(RoomOptionTypes), ndSetting.Attributes["Value"].Value);
                                RoomOptionTypes def = (RoomOptionTypes)Enum.Parse(typeof(RoomOptionTypes), ndSetting.Attributes["Default"].Value);
                                RoomOptionTypes allMep = (RoomOptionTypes)Enum.Parse(typeof(RoomOptionTypes), ndSetting.Attributes["AllMEP"].Value);
                                RoomOptionTypes mepRun = (RoomOptionTypes)Enum.Parse(typeof(RoomOptionTypes), ndSetting.Attributes["MEPRun"].Value);
                                if (ndSetting.Attributes["BIC"] == null)
                                {
                                    // previous folly
                                    string nm = ndSetting.Attributes["Name"].Value;
                                    // Entries without BIC are matched by display name, and only
                                    // existing categories are updated.
                                    CategoryData data = settings.CategorySettings.FirstOrDefault(x => x.Name == nm);
                                    if (data != null)
                                    {
                                        data.AsRoom = val == RoomOptionTypes.Room;
                                    }

                                    continue;
                                }

                                List<BuiltInCategory> bics = new List<BuiltInCategory>();
                                if (ndSetting.Attributes["BIC"].Value == "OST_FabricationParts")
                                {
                                    bics = new List<BuiltInCategory>
                                    {
                                        BuiltInCategory.OST_FabricationContainment,
                                        BuiltInCategory.OST_FabricationDuctwork,
                                        BuiltInCategory.OST_FabricationHangers,
                                        BuiltInCategory.OST_FabricationPipework,
                                        BuiltInCategory.OST_FabricationDuctworkInsulation
                                    };
                                }
                                else
                                {
                                    BuiltInCategory bic = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), ndSetting.Attributes["BIC"].Value);
                                    bics.Add(bic);
                                }

                                foreach (BuiltInCategory bic2 in bics)
                                {
                                    // Categories are matched by enum name; one missing from the
                                    // settings is created with the document's category name and
                                    // added.
                                    CategoryData data = settings.CategorySettings.FirstOrDefault(x => x.BicName == bic2.ToString());
                                    if (data == null)
                                    {
                                        data = GetCategoryData(doc, bic2, def, allMep, mepRun);
                                        settings.CategorySettings.Add(data);
                                    }

                                    // Room means AsRoom true; any other stored value, such as
                                    // Space, means false.
                                    data.AsRoom = val == RoomOptionTypes.Room;
                                }
                            }

                            break;

                        case "NamingSpace":
                            // Each naming block is rebuilt in full by ReadNaming and replaces the
                            // previous configuration.
                            settings.NamingSpaces = ReadNaming(nd, NamingTypes.Spaces);
                            break;

                        case "NamingSystem":
                            settings.NamingSystem = ReadNaming(nd, NamingTypes.Systems);
                            break;

                        case "NamingType":
                            settings.NamingType = ReadNaming(nd, NamingTypes.Types);
                            break;

                        case "NamingComponent":
                            settings.NamingComponent = ReadNaming(nd, NamingTypes.Components);
                            break;

                        case "ZoneLists":
                            settings.ListOptionZones = (ListOptions)Enum.Parse(typeof(ListOptions), nd.InnerText);
                            break;

                        case "ComponentLists":
                            settings.ListOptionComponents = (ListOptions)Enum.Parse(typeof(ListOptions), nd.InnerText);
                            break;

                        case "ComponentsInSystems":
                            settings.ComponentsInSystems = bool.Parse(nd.InnerText);
                            break;

                        case "SystemCategory":
                            // An unknown system category option falls back to LeaveBlank rather
                            // than throwing.
                            settings.SystemCategoryOption = Enum.IsDefined(typeof(SystemCategoryOptions), nd.InnerText)
                                ? (SystemCategoryOptions)Enum.Parse(typeof(SystemCategoryOptions), nd.InnerText)
                                : SystemCategoryOptions.LeaveBlank;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                SharedData.Log.AddLine("Exception in setting manager:\r\n" + e, "SM", true);
                AutodeskMessagebox.Show(
                    CobieResources.Application_Title_Short, CobieResources.Warning_FailedTitle, CobieResources.Warning_XmlImportFailed + ":\r\n\r\n" + e.Message + "\r\n\r\n" + e.StackTrace,
                    AutodeskMessagebox.AutodeskMessageboxImages.Warning, null, AutodeskMessagebox.AutodeskMessageboxResults.Cancel, AutodeskMessagebox.AutodeskMessageboxResults.Cancel);
            }
        }

        public static IdentifyVM GetIdentifyVM(Document doc, List<string> paramNames)
        {
            IdentifyVM retVal = new IdentifyVM();

            // Collects the distinct categories of every mapping whose root name is in paramNames.
            // This uses the shared ParamMap, which must already be set.
            IEnumerable<BuiltInCategory> bics =
                ParamMap.Mappings.Where(x => paramNames.Contains(x.RootParameterName)).SelectMany(x => x.BICategories).Distinct()
                    .Select(x => (BuiltInCategory)x);
            // HVAC zones are always left out of the identify view.
            List<BuiltInCategory> remBics = new List<BuiltInCategory> { BuiltInCategory.OST_HVAC_Zones };
            foreach (BuiltInCategory bic in bics.Except(remBics).ToList())
            {
                // Each category is built once by the type-tree overload, with the shared ParamMap
                // deciding the check marks.
                retVal.Categories.Add(GetCategoryData(bic, doc, ParamMap));
            }

            return retVal;
        }

        #region Helper Methods      
        /// <summary>
        /// Searches the element, then its type, then that type's type, and returns the first
        /// parameter with a non-empty raw value. If none has a value, the last parameter found on
        /// the chain is returned, even though it is empty; null means the name exists nowhere.
        /// Example: an empty instance "Model" with a type "Model" of "X200" returns the type's
        /// parameter.
        /// </summary>
        private static Parameter FindBestParameter(Element e, string parameterName)
        {
            Element eCurrent = e;
            Parameter pMulti = null;
            Parameter pReturn;
            do
            {
                pReturn = eCurrent.LookupParameter(parameterName);
                if (pReturn != null)
                {
                    // The last parameter found is remembered, so an empty type value is preferred
                    // over having nothing.
                    pMulti = pReturn;
                }

                // Stops at the first parameter with a value. A referenced element id counts as a
                // value, but an invalid one does not.
                if (pReturn != null && !string.IsNullOrEmpty(GetParameterRawValue(pReturn)))
                {
                    break;
                }

                // Moves one step up the type chain. When the current element has no type,
                // GetElement finds nothing and the search ends.
                Element eType = e.Document.GetElement(eCurrent.GetTypeId());
                if (eType == null)
                {
                    // No parameter on the chain had a value; the last one found, or null, is
                    // returned.
                    return pMulti;
                }

                eCurrent = eType;
            }
            while (true);

            return pReturn;
        }

        /// <summary>
        /// Joins the non-empty field values of a naming configuration. When UseSeparator is on, a
        /// separator follows each value, and one trailing separator is removed at the end. Example:
        /// fields Category, Mark, ElementId with separator "_" and an empty mark give
        /// "Doors_12345". The empty mark is skipped, so no doubled separator appears.
        /// </summary>
        public static string ConstructName(Element e, NamingConfiguration cfg, SettingManager settings)
        {
            string szComposedName = string.Empty;
            foreach (NamingFieldData c in cfg.Fields)
            {
                string szValue = GetFieldValue(c, e, settings);
                if (string.IsNullOrEmpty(szValue))
                {
                    continue;
                }

                // Empty values were skipped above, so separators only appear between values that
                // are present.
                szComposedName += cfg.UseSeparator ? szValue + cfg.Separator : szValue;
            }

            // Exactly one trailing separator is removed. With UseSeparator off, or an empty
            // separator, the text is returned as built.
            if (cfg.UseSeparator && !string.IsNullOrEmpty(cfg.Separator) && szComposedName.EndsWith(cfg.Separator))
            {
                szComposedName = szComposedName.Substring(0, szComposedName.Length - cfg.Separator.Length);
            }

            return szComposedName;
        }

        /// <summary>
        /// Family-editor counterpart: the same joining rules, with values taken from a FamilyType
        /// through the family document.
        /// </summary>
        public static string ConstructName(FamilyType e, NamingConfiguration cfg, SettingManager settings, Document famDoc)
        {
            string szComposedName = string.Empty;
            foreach (NamingFieldData c in cfg.Fields)
            {
                string szValue = GetFieldValue(c, e, famDoc);
                if (string.IsNullOrEmpty(szValue))
                {
                    continue;
                }

                szComposedName += cfg.UseSeparator ? szValue + cfg.Separator : szValue;
            }

            if (cfg.UseSeparator && !string.IsNullOrEmpty(cfg.Separator) && szComposedName.EndsWith(cfg.Separator))
            {
                szComposedName = szComposedName.Substring(0, szComposedName.Length - cfg.Separator.Length);
            }

            return szComposedName;
        }

        /// <summary>
        /// Resolves one naming field for an element. Fields that apply only to some kinds return
        /// empty for the others, for example Name and Number for rooms and spaces, or the system
        /// fields for MEP systems, so ConstructName leaves them out. Type-level fields on instances
        /// are read from the instance's type.
        /// </summary>
        private static string GetFieldValue(NamingFieldData field, Element e, SettingManager settings)
        {
            switch (field.FieldValue)
            {
                case NameFields.ElementId:
                    return e.Id.IntegerValue.ToString();

                // The family name is resolved by element kind. FamilySymbol is tested before
                // ElementType, because the general branch would use FamilyName instead.
                case NameFields.Family:
                    switch (e)
                    {
                        case FamilySymbol fs:
                            return fs.Family.Name;

                        case FamilyInstance fi:
                            // A family instance goes through its symbol to the family.
                            return fi.Symbol.Family.Name;

                        case Family _:
                            return e.Name;

                        case ElementType et:
                        {
                            if (!string.IsNullOrEmpty(et.FamilyName))
                            {
                                return et.FamilyName;
                            }

                            // A system type with an empty FamilyName falls back to its category
                            // name. A null category gives null, which ConstructName skips.
                            return et.Category?.Name;
                        }

                        default:
                        {
                            // Other instances use their type. For example, a wall gives its wall
                            // type's FamilyName, such as "Basic Wall".
                            ElementType typ = e.Document.GetElement(e.GetTypeId()) as ElementType;
                            if (typ == null)
                            {
                                return string.Empty;
                            }

                            if (!string.IsNullOrEmpty(typ.FamilyName))
                            {
                                return typ.FamilyName;
                            }

                            return typ.Category?.Name;
                        }
                    }

                case NameFields.GUID:
                    return e.UniqueId;

                case NameFields.Level:
                    // The level comes from the fixed search order in GetLevel; no level gives an
                    // empty value.
                    Level lvl = GetLevel(e);
                    if (lvl == null)
                    {
                        return string.Empty;
                    }

                    return lvl.Name;

                case NameFields.Manual:
                    // Manual fields insert their FieldText as typed, for example a fixed prefix.
                    return field.FieldText;

                case NameFields.Mark:
                    // Read from the element itself; elements without a Mark parameter give empty,
                    // and an unset mark may give null.
                    Parameter pMark = e.get_Parameter(BuiltInParameter.ALL_MODEL_MARK);
                    if (pMark == null)
                    {
                        return string.Empty;
                    }

                    return pMark.AsString();

                case NameFields.Name:
                    // Name applies only to rooms and spaces. The number is removed, so "Lobby 100"
                    // with number "100" gives "Lobby".
                    if (!(e is Room || e is Space))
                    {
                        return string.Empty;
                    }

                    SpatialElement rSpace = (SpatialElement)e;
                    if (!string.IsNullOrEmpty(rSpace.Name))
                    {
                        if (!string.IsNullOrEmpty(rSpace.Number))
                        {
                            return rSpace.Name.Replace(rSpace.Number, string.Empty).Trim();
                        }

                        return rSpace.Name;
                    }

                    return string.Empty;

                case NameFields.Number:
                    if (!(e is Room || e is Space))
                    {
                        return string.Empty;
                    }

                    // Number applies only to rooms and spaces; the number is returned as stored.
                    return ((SpatialElement)e).Number;

                case NameFields.RevitCategory:
                    if (e.Category != null)
                    {
                        return e.Category.Name;
                    }

                    return string.Empty;

                case NameFields.SystemClassification:
                    if (!(e is MEPSystem))
                    {
                        return string.Empty;
                    }

                    // The system classification is read from the system's built-in classification
                    // parameter.
                    return e.get_Parameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM).AsString();

                case NameFields.SystemName:
                    if (!(e is MEPSystem))
                    {
                        return string.Empty;
                    }

                    return e.Name;

                case NameFields.SystemType:
                    if (!(e is MEPSystem sys))
                    {
                        return string.Empty;
                    }

                    // The system type is the element of the system's type id; a missing or
                    // non-MEPSystemType element gives empty.
                    MEPSystemType sysType = e.Document.GetElement(sys.GetTypeId()) as MEPSystemType;
                    if (sysType == null)
                    {
                        return string.Empty;
                    }

                    return sysType.Name;

                // The type name: a type gives its own name, a family instance its symbol's name,
                // and other elements the element of their type id.
                case NameFields.Type:
                    switch (e)
                    {
                        case FamilySymbol _:
                        case ElementType _:
                            return e.Name;

                        case FamilyInstance fi:
                            return fi.Symbol.Name;

                        default:
                            Element eType = e.Document.GetElement(e.GetTypeId());
                            if (eType == null)
                            {
                                return string.Empty;
                            }

                            return eType.Name;
                    }

                case NameFields.TypeDescription:
                    // Read from the element itself without a type fallback, so an instance without
                    // ALL_MODEL_DESCRIPTION gives empty.
                    Parameter pDesc = e.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION);
                    if (pDesc == null)
                    {
                        return string.Empty;
                    }

                    return pDesc.AsString();

                case NameFields.TypeMark:
                    switch (e)
                    {
                        case FamilySymbol _:
                        case ElementType _:
                            // Types read their own Type Mark parameter.
                            Parameter p1 = e.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK);
                            if (p1 == null)
                            {
                                return string.Empty;
                            }

                            return p1.AsString();

                        case FamilyInstance fi:
                            // Family instances read the type mark from their symbol.
                            return fi.Symbol.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK).AsString();

                        default:
                            // Other instances read the type mark from the element of their type
                            // id; no type or no parameter gives empty.
                            Parameter p3 = e.Document.GetElement(e.GetTypeId())?.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK);
                            if (p3 != null)
                            {
                                return p3.AsString();
                            }

                            return string.Empty;
                    }

                case NameFields.Custom:
                    // The instance parameter comes first, then the type's parameter of the same
                    // name.
                    Parameter p = e.LookupParameter(field.FieldText) ?? e.Document.GetElement(e.GetTypeId())?.LookupParameter(field.FieldText);
                    if (p == null)
                    {
                        return string.Empty;
                    }

                    List<string> errorParams = new List<string>();
                    // Formatted like an export value with no overrides. Any unsupported-type names
                    // go to a throwaway list.
                    return GetParamValue(settings, p, false, false, string.Empty, ref errorParams);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Family-editor counterpart of the field resolver. Family is the family file name without
        /// extension, or the localized unsaved text for an unsaved family. Other values are read
        /// through FamilyManager for the given FamilyType. Fields tied to placed elements, such as
        /// Level, ElementId, GUID, Name, Number and the system fields, return empty.
        /// </summary>
        private static string GetFieldValue(NamingFieldData field, FamilyType e, Document famDoc)
        {
            switch (field.FieldValue)
            {
                case NameFields.Family:
                    if (!string.IsNullOrEmpty(famDoc.PathName))
                    {
                        return Path.GetFileNameWithoutExtension(famDoc.PathName);
                    }

                    return CobieResources.DefaultText_UnsavedFile;

                case NameFields.Manual:
                    return field.FieldText;

                case NameFields.Mark:
                    // FamilyManager returns null when the family has no such parameter, which
                    // gives empty.
                    FamilyParameter fpMark = famDoc.FamilyManager.get_Parameter(BuiltInParameter.ALL_MODEL_MARK);
                    if (fpMark == null)
                    {
                        return string.Empty;
                    }

                    return e.AsString(fpMark);

                case NameFields.RevitCategory:
                    // The family's category name; a missing owner family or category gives empty.
                    if (famDoc.OwnerFamily?.Category != null)
                    {
                        return famDoc.OwnerFamily.Category.Name;
                    }

                    return string.Empty;

                case NameFields.Type:
                    return e.Name;

                case NameFields.TypeMark:
                    FamilyParameter fpType = famDoc.FamilyManager.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK);
                    if (fpType == null)
                    {
                        return string.Empty;
                    }

                    return e.AsString(fpType);

                case NameFields.TypeDescription:
                    FamilyParameter fpDes = famDoc.FamilyManager.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION);
                    if (fpDes == null)
                    {
                        return string.Empty;
                    }

                    return e.AsString(fpDes);

                case NameFields.Custom:
                    FamilyParameter p = famDoc.FamilyManager.get_Parameter(field.FieldText);
                    if (p != null)
                    {
                        // Custom parameters use the raw value, not the unit-converted export
                        // format.
                        return GetParameterRawValue(p, e);
                    }

                    return string.Empty;

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns the first level found in a fixed order. The order is the element's LevelId, the
        /// schedule level text, and then the family, instance reference, MEP start, roof base and
        /// schedule-only level parameters. The result is null when none applies.
        /// </summary>
        private static Level GetLevel(Element e)
        {
            // Try the reference level
            if (e.LevelId != ElementId.InvalidElementId)
            {
                // A set LevelId ends the search at once; the result is null if that element is not
                // a Level.
                return e.Document.GetElement(e.LevelId) as Level;
            }

            // The schedule level parameter holds text, not an id, so it is matched by name below.
            Parameter pUnknown = e.get_Parameter(BuiltInParameter.SCHEDULE_LEVEL_PARAM);
            // Try the schedule level
            if (!string.IsNullOrEmpty(pUnknown?.AsString()))
            {
                // The localized level label followed by " : " is removed, and what remains is
                // compared with level names exactly.
                string lvlName = pUnknown.AsString().Replace(CobieResources.Label_Level + @" : ", string.Empty).Trim();
                // Scans every level in the document; the first one with an equal name wins, and no
                // match falls through to the parameter checks.
                Level scheduleBased = new FilteredElementCollector(e.Document).OfClass(typeof(Level)).Cast<Level>()
                    .FirstOrDefault(x => x != null && x.Name == lvlName);

                if (scheduleBased != null)
                {
                    return scheduleBased;
                }
            }

            // The remaining parameters hold element ids. Each is used only when it is present and
            // valid, in the order written.
            pUnknown = e.get_Parameter(BuiltInParameter.FAMILY_LEVEL_PARAM);
            if (pUnknown != null && pUnknown.AsElementId() != ElementId.InvalidElementId)
            {
                return e.Document.GetElement(pUnknown.AsElementId()) as Level;
            }

            pUnknown = e.get_Parameter(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM);
            if (pUnknown != null && pUnknown.AsElementId() != ElementId.InvalidElementId)
            {
                return e.Document.GetElement(pUnknown.AsElementId()) as Level;
            }

            pUnknown = e.get_Parameter(BuiltInParameter.RBS_START_LEVEL_PARAM);
            if (pUnknown != null && pUnknown.AsElementId() != ElementId.InvalidElementId)
            {
                return e.Document.GetElement(pUnknown.AsElementId()) as Level;
            }

            pUnknown = e.get_Parameter(BuiltInParameter.ROOF_BASE_LEVEL_PARAM);
            if (pUnknown != null && pUnknown.AsElementId() != ElementId.InvalidElementId)
            {
                return e.Document.GetElement(pUnknown.AsElementId()) as Level;
            }

            pUnknown = e.get_Parameter(BuiltInParameter.INSTANCE_SCHEDULE_ONLY_LEVEL_PARAM);
            if (pUnknown != null && pUnknown.AsElementId() != ElementId.InvalidElementId)
            {
                return e.Document.GetElement(pUnknown.AsElementId()) as Level;
            }

            return null;
        }

        private static Element GetRoomFromPoint(XYZ pnt, Document doc, bool lookInRooms)
        {
            if (lookInRooms)
            {
                // Linear scan of every room in the document; the first one whose volume contains
                // the point is returned, or null. The type test excludes Area and Space elements,
                // which share the SpatialElement class.
                return new FilteredElementCollector(doc).OfClass(typeof(SpatialElement)).Where(
                    x => x is Room).ToList().Cast<Room>().FirstOrDefault(x => x.IsPointInRoom(pnt));
            }

            // The same scan over spaces, used when the category is set to spaces.
            return new FilteredElementCollector(doc).OfClass(typeof(SpatialElement)).Where(
                x => x is Space).ToList().Cast<Space>().FirstOrDefault(x => x.IsPointInSpace(pnt));
        }

        /// <summary>
        /// Reads one classification source for GetExportCategory. The UniFormat assembly code and
        /// Keynote come from built-in parameters as stored. Classification-manager options read
        /// paired parameters through GetCmValue. NA returns the localized n/a text. OmniClass is
        /// reformatted, and an unknown option throws ArgumentOutOfRangeException.
        /// </summary>
        private static string GetSettingValue(Element e, PriorityOptions opt)
        {
            Parameter pOption = null;
            switch (opt)
            {
                case PriorityOptions.AssemblyCode_Uniformat:
                    pOption = e.get_Parameter(BuiltInParameter.UNIFORMAT_CODE);
                    break;

                case PriorityOptions.ClassificationManagerMasterformat:
                    return GetCmValue(e, "Classification.MasterFormat.Number", "Classification.MasterFormat.Description");

                case PriorityOptions.ClassificationManagerOC21:
                    return GetCmValue(e, "Classification.OmniClass.21.Number", "Classification.OmniClass.21.Description");

                case PriorityOptions.ClassificationManagerOC22:
                    return GetCmValue(e, "Classification.OmniClass.22.Number", "Classification.OmniClass.22.Description");

                case PriorityOptions.ClassificationManagerOC23:
                    return GetCmValue(e, "Classification.OmniClass.23.Number", "Classification.OmniClass.23.Description");

                case PriorityOptions.ClassificationManagerUniformat:
                    return GetCmValue(e, "Classification.UniFormat.II.Number", "Classification.UniFormat.II.Description");

                case PriorityOptions.Keynote:
                    pOption = e.get_Parameter(BuiltInParameter.KEYNOTE_PARAM);
                    break;

                case PriorityOptions.NA:
                    return CobieResources.DefaultText_NA;

                case PriorityOptions.OmniClass:
                    Parameter p1 = e.get_Parameter(BuiltInParameter.OMNICLASS_CODE);
                    Parameter p2 = e.get_Parameter(BuiltInParameter.OMNICLASS_DESCRIPTION);
                    if (p1 != null && p2 != null)
                    {
                        try
                        {
                            string szOmniclass = p1.AsString();
                            string szOmniDesc = p2.AsString();
                            if (string.IsNullOrEmpty(szOmniclass))
                            {
                                return string.Empty;
                            }

                            string[] szList = szOmniclass.Split('.');
                            string szClass = string.Empty;
                            for (int i = 0; i < szList.Length; i++)
                            {
                                szClass += szList[i] + (i == 0 ? "-" : " ");
                            }

                            szClass = szClass.Trim();
                            return szClass + " : " + szOmniDesc;
                        }
                        catch
                        {
                            // Ignored
                        }
                    }

                    // Reached when either OmniClass parameter is missing or AsString throws.
                    // pOption is still null, so the result is empty.
                    break;

                case PriorityOptions.UniclassPr:
                    return GetCmValue(e, "Classification.Uniclass.Pr.Number", "Classification.Uniclass.Pr.Description");

                case PriorityOptions.UniclassEf:
                    return GetCmValue(e, "Classification.Uniclass.EF.Number", "Classification.Uniclass.EF.Description");

                default:
                    throw new ArgumentOutOfRangeException(nameof(opt), opt, null);
            }

            // Built-in values are returned as stored. A missing parameter gives empty, and an
            // unset value may give null.
            return pOption != null ? pOption.AsString() : string.Empty;
        }

        /// <summary>
        /// FamilyType counterpart: the same option handling, with parameters looked up by
        /// FamilyManager and values read from the given type.
        /// </summary>
        private static string GetSettingValue(FamilyType e, PriorityOptions opt, Document famDoc)
        {
            FamilyParameter fpOption = null;

            switch (opt)
            {
                case PriorityOptions.AssemblyCode_Uniformat:
                    fpOption = famDoc.FamilyManager.get_Parameter(BuiltInParameter.UNIFORMAT_CODE);
                    break;

                case PriorityOptions.ClassificationManagerMasterformat:
                    return GetCmValue(e, "Classification.MasterFormat.Number", "Classification.MasterFormat.Description", famDoc);

                case PriorityOptions.ClassificationManagerOC21:
                    return GetCmValue(e, "Classification.OmniClass.21.Number", "Classification.OmniClass.21.Description", famDoc);

                case PriorityOptions.ClassificationManagerOC22:
                    return GetCmValue(e, "Classification.OmniClass.22.Number", "Classification.OmniClass.22.Description", famDoc);

                case PriorityOptions.ClassificationManagerOC23:
                    return GetCmValue(e, "Classification.OmniClass.23.Number", "Classification.OmniClass.23.Description", famDoc);

                case PriorityOptions.ClassificationManagerUniformat:
                    return GetCmValue(e, "Classification.UniFormat.II.Number", "Classification.UniFormat.II.Description", famDoc);

                case PriorityOptions.Keynote:
                    fpOption = famDoc.FamilyManager.get_Parameter(BuiltInParameter.KEYNOTE_PARAM);
                    break;

                case PriorityOptions.NA:
                    return CobieResources.DefaultText_NA;

                case PriorityOptions.OmniClass:
                    FamilyParameter fp1 = famDoc.FamilyManager.get_Parameter(BuiltInParameter.OMNICLASS_CODE);
                    FamilyParameter fp2 = famDoc.FamilyManager.get_Parameter(BuiltInParameter.OMNICLASS_DESCRIPTION);
                    if (fp1 != null && fp2 != null)
                    {
                        try
                        {
                            string szOmniclass = e.AsString(fp1);
                            string szOmniDesc = e.AsString(fp2);
                            if (string.IsNullOrEmpty(szOmniclass))
                            {
                                return string.Empty;
                            }

                            string[] szList = szOmniclass.Split('.');
                            string szClass = string.Empty;
                            for (int i = 0; i < szList.Length; i++)
                            {
                                szClass += szList[i] + (i == 0 ? "-" : " ");
                            }

                            szClass = szClass.Trim();
                            return szClass + " : " + szOmniDesc;
                        }
                        catch
                        {
                            // Ignored
                        }
                    }

                    break;

                case PriorityOptions.UniclassPr:
                    return GetCmValue(e, "Classification.Uniclass.Pr.Number", "Classification.Uniclass.Pr.Description", famDoc);

                case PriorityOptions.UniclassEf:
                    return GetCmValue(e, "Classification.Uniclass.EF.Number", "Classification.Uniclass.EF.Description", famDoc);

                default:
                    throw new ArgumentOutOfRangeException(nameof(opt), opt, null);
            }

            // Unset values may come back as null from FamilyType.AsString.
            return fpOption != null ? e.AsString(fpOption) : string.Empty;
        }

        /// <summary>
        /// Reads a number and description parameter pair. Both parameters must exist. Both values
        /// blank gives empty; otherwise the trimmed "number : description" is returned. Example:
        /// "Pr_40_30" and "Chairs" give "Pr_40_30 : Chairs". Exceptions from reading fall through
        /// to empty.
        /// </summary>
        private static string GetCmValue(Element e, string numberParam, string descriptionParam)
        {
            Parameter pCmSystem = e.LookupParameter(numberParam);
            Parameter pCmName = e.LookupParameter(descriptionParam);
            if (pCmSystem == null || pCmName == null)
            {
                return string.Empty;
            }

            try
            {
                string system = pCmSystem.AsString();
                string name = pCmName.AsString();
                if (string.IsNullOrEmpty(system) && string.IsNullOrEmpty(name))
                {
                    return string.Empty;
                }

                return (system + " : " + name).Trim();
            }
            catch
            {
                // Purposeful Continue
            }

            return string.Empty;
        }

        /// <summary>
        /// FamilyType counterpart: both family parameters must exist, and the same blank and join
        /// rules apply.
        /// </summary>
        private static string GetCmValue(FamilyType e, string numberParam, string descriptionParam, Document famDoc)
        {
            FamilyParameter pCmSystem = famDoc.FamilyManager.get_Parameter(numberParam);
            FamilyParameter pCmName = famDoc.FamilyManager.get_Parameter(descriptionParam);
            if (pCmSystem == null || pCmName == null)
            {
                return string.Empty;
            }

            try
            {
                string system = e.AsString(pCmSystem);
                string name = e.AsString(pCmName);
                if (string.IsNullOrEmpty(system) && string.IsNullOrEmpty(name))
                {
                    return string.Empty;
                }

                return (system + " : " + name).Trim();
            }
            catch
            {
                // Purposeful Continue
            }

            return string.Empty;
        }

        private static string GetRoomDisplay(Room rm)
        {
            // Example: name "Office 101" with number "101" gives "(101) Office". Every occurrence
            // of the number is removed from the name.
            string tName = rm.Name.Replace(rm.Number, string.Empty).Trim();
            string tNumber = rm.Number;
            return "(" + tNumber + ") " + tName;
        }

        private static InstanceData GetInstanceData(Element eInst, ParameterMap docParameterMap)
        {
            // The row starts checked; the flag below can clear it.
            InstanceData retVal = GetInstance(eInst);
            Parameter pPar = eInst.LookupParameter(docParameterMap.GetSingleParamName("COBie"));
            // Only an integer flag parameter decides the check mark. A missing or non-integer
            // parameter leaves the row checked.
            if (pPar != null && pPar.StorageType == StorageType.Integer)
            {
                retVal.IsChecked = pPar.AsInteger() == 1;
            }

            return retVal;
        }

        /// <summary>
        /// Builds a Contact from a saved Contact element. Placeholder constructor values are
        /// cleared and replaced by one field per child element. Reference is ignored, four names
        /// are remapped, and every other element name must equal a ColumnTypes member. A missing
        /// ExternalId gets the contact's Guid text, and a missing creation time gets the current
        /// time.
        /// </summary>
        private static Contact GetContactFromXml(XmlNode contactNode)
        {
            // An element with no attributes gets a new Guid. An element that has attributes but no
            // ID attribute, or an ID that is not a Guid, throws.
            Guid id = contactNode.Attributes.Count == 0 ? Guid.NewGuid() : new Guid(contactNode.Attributes["ID"].Value);
            Contact retVal = new Contact("temp", "temp", "temp", "temp", DateTime.MinValue, string.Empty, string.Empty, string.Empty,
                string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, id.ToString(), string.Empty);
            // The constructor's placeholder fields are dropped, so only fields present in the XML
            // remain, plus the two defaults added below.
            retVal.AllFields.Clear();
            foreach (XmlNode xn in contactNode.ChildNodes)
            {
                switch (xn.Name)
                {
                    case "Reference":
                        continue;
                    case "Creator":
                        retVal.AllFields.Add(new ContactField(ColumnTypes.CreatedBy, xn.InnerText));
                        continue;
                    case "POBox":
                        retVal.AllFields.Add(new ContactField(ColumnTypes.PoBox, xn.InnerText));
                        continue;
                    case "ExternalID":
                        retVal.AllFields.Add(new ContactField(ColumnTypes.ExternalId, xn.InnerText));
                        continue;
                    case "Classification":
                        retVal.AllFields.Add(new ContactField(ColumnTypes.Category, xn.InnerText));
                        continue;
                }

                // Enum.Parse throws on an unknown element name. That stops the whole list load,
                // and the exception ends up in LoadError.
                retVal.AllFields.Add(new ContactField((ColumnTypes)Enum.Parse(typeof(ColumnTypes), xn.Name), xn.InnerText));
            }

            // The contact's Guid serves as the external id when the XML carries none.
            if (retVal.AllFields.FirstOrDefault(x => x.DataType == ColumnTypes.ExternalId) == null)
            {
                retVal.AllFields.Add(new ContactField(ColumnTypes.ExternalId, id.ToString()));
            }

            if (retVal.CreationTime == null)
            {
                // Invariant culture writes the time as month/day/year with a 24-hour clock,
                // independent of the machine culture.
                retVal.AllFields.Add(new ContactField(ColumnTypes.CreatedOn, DateTime.Now.ToString(CultureInfo.InvariantCulture)));
            }

            return retVal;
        }

        /// <summary>
        /// Writes one Contact element per contact, with its ID attribute and one child per field
        /// named after its ColumnTypes value; GetContactFromXml reads this shape back.
        /// </summary>
        private static XmlNode GetXmlForContacts(ContactDialogVM vm, XmlDocument xDoc)
        {
            XmlElement ndRoot = xDoc.CreateElement("ContactList");
            foreach (Contact c in vm.Contacts)
            {
                XmlElement ndContact = xDoc.CreateElement("Contact");
                XmlAttribute xaEKey = xDoc.CreateAttribute("ID");
                xaEKey.Value = c.ID.ToString();
                ndContact.Attributes.Append(xaEKey);
                foreach (ContactField cf in c.AllFields)
                {
                    SharedData.AddXmlChild(ndContact, cf.DataType.ToString(), cf.Value);
                }

                ndRoot.AppendChild(ndContact);
            }

            return ndRoot;
        }

        /// <summary>
        /// Writes settings in the SettingsVersion 2.0 layout that SetSettingsFromXml reads. Element
        /// names must match the reader's cases. For example, ElectricalCircuits is written as
        /// "Circuits" and NamingSpaces as "NamingSpace". Only checked attribute parameters are
        /// written, which fits a reader that only turns checks on.
        /// </summary>
        [Localizable(false)]
        private static XmlNode GetXmlForSettings(SettingManager vm, XmlDocument xDoc)
        {
            XmlElement ndRoot = xDoc.CreateElement("COBieSettings");
            XmlAttribute attVersion = xDoc.CreateAttribute("SettingsVersion");
            // This attribute makes the reader use the version-2 path instead of
            // LoadVersion1Format.
            attVersion.Value = "2.0";
            ndRoot.Attributes.Append(attVersion);
            SharedData.AddXmlChild(ndRoot, "USTemplate", vm.USTemplate.ToString());
            SharedData.AddXmlChild(ndRoot, "IDType", vm.IDType.ToString());
            SharedData.AddXmlChild(ndRoot, "Linear", vm.Linear.ToString());
            SharedData.AddXmlChild(ndRoot, "Area", vm.Area.ToString());
            SharedData.AddXmlChild(ndRoot, "Volume", vm.Volume.ToString());
            SharedData.AddXmlChild(ndRoot, "MeasureStandard", vm.MeasurementStandard.ToString());
            SharedData.AddXmlChild(ndRoot, "MeasureOverride", vm.MeasurementOverride);
            AddNamingNode(ndRoot, "NamingComponent", vm.NamingComponent);
            AddNamingNode(ndRoot, "NamingSystem", vm.NamingSystem);
            SharedData.AddXmlChild(ndRoot, "SystemCategory", vm.SystemCategoryOption.ToString());
            SharedData.AddXmlChild(ndRoot, "ComponentLists", vm.ListOptionComponents.ToString());
            SharedData.AddXmlChild(ndRoot, "ComponentsInSystems", vm.ComponentsInSystems.ToString());
            AddNamingNode(ndRoot, "NamingType", vm.NamingType);
            SharedData.AddXmlChild(ndRoot, "FirstPriority", vm.FirstPriority.ToString());
            SharedData.AddXmlChild(ndRoot, "SecondPriority", vm.SecondPriority.ToString());
            SharedData.AddXmlChild(ndRoot, "ThirdPriority", vm.ThirdPriority.ToString());
            SharedData.AddXmlChild(ndRoot, "DescFromTypeProps", vm.UseDescFromTypeProps.ToString());
            // One CategorySetting element per category. All four option attributes are written
            // because the reader parses every one of them.
            XmlElement ndCat = xDoc.CreateElement("CategorySettings");
            foreach (CategoryData cd in vm.CategorySettings)
            {
                XmlElement ndSetting = xDoc.CreateElement("CategorySetting");
                SharedData.AddXmlAttribute(ndSetting, "BIC", cd.BicName);
                // The current room option is written to Value. On reading, Room becomes AsRoom
                // true and any other value false.
                SharedData.AddXmlAttribute(ndSetting, "Value", cd.RoomOption.ToString());
                SharedData.AddXmlAttribute(ndSetting, "Default", cd.DefaultOption.ToString());
                SharedData.AddXmlAttribute(ndSetting, "AllMEP", cd.AllMepOption.ToString());
                SharedData.AddXmlAttribute(ndSetting, "MEPRun", cd.MepRunOption.ToString());
                ndCat.AppendChild(ndSetting);
            }

            ndRoot.AppendChild(ndCat);
            AddNamingNode(ndRoot, "NamingSpace", vm.NamingSpaces);
            SharedData.AddXmlChild(ndRoot, "ZoneLists", vm.ListOptionZones.ToString());
            SharedData.AddXmlChild(ndRoot, "FamiliesByBoundingBox", vm.FamilyByBoundingBox.ToString());
            SharedData.AddXmlChild(ndRoot, "FloorsByBoundingBox", vm.FloorsByBoundingBox.ToString());
            SharedData.AddXmlChild(ndRoot, "RoomsByBoundingBox", vm.RoomsByBoundingBox.ToString());
            SharedData.AddXmlChild(ndRoot, "SpacesByBoundingBox", vm.SpacesByBoundingBox.ToString());
            XmlElement ndCatA = xDoc.CreateElement("CategoryParameterData");
            // The category name and BIC value are written for each entry. The reader expands a BIC
            // of "OST_FabricationParts" into the five fabrication categories.
            foreach (CategoryParameterData cd in vm.Attributes)
            {
                XmlElement ndSetting = xDoc.CreateElement("CategoryParameterSetting");
                SharedData.AddXmlAttribute(ndSetting, "Name", cd.CatName);
                SharedData.AddXmlAttribute(ndSetting, "BIC", cd.BicValue);
                foreach (ParamList pl in cd.ParamLists)
                {
                    // Unchecked parameters are omitted, so reading this XML back can only set
                    // checks.
                    foreach (ParameterData par in pl.Params.Where(x => x.IsChecked))
                    {
                        XmlElement ndParameter = xDoc.CreateElement("Parameter");
                        SharedData.AddXmlAttribute(ndParameter, "Name", par.ParamName);
                        SharedData.AddXmlAttribute(ndParameter, "IsInstance", par.IsInstance.ToString());
                        ndSetting.AppendChild(ndParameter);
                    }
                }

                ndCatA.AppendChild(ndSetting);
            }

            ndRoot.AppendChild(ndCatA);
            SharedData.AddXmlChild(ndRoot, "Families", vm.Families.ToString());
            SharedData.AddXmlChild(ndRoot, "Doors", vm.Doors.ToString());
            SharedData.AddXmlChild(ndRoot, "Windows", vm.Windows.ToString());
            SharedData.AddXmlChild(ndRoot, "Types", vm.Types.ToString());
            SharedData.AddXmlChild(ndRoot, "Spaces", vm.Spaces.ToString());
            SharedData.AddXmlChild(ndRoot, "Rooms", vm.Rooms.ToString());
            SharedData.AddXmlChild(ndRoot, "DuctSystems", vm.DuctSystems.ToString());
            SharedData.AddXmlChild(ndRoot, "PipeSystems", vm.PipeSystems.ToString());
            SharedData.AddXmlChild(ndRoot, "Circuits", vm.ElectricalCircuits.ToString());
            SharedData.AddXmlChild(ndRoot, "SwitchSystems", vm.SwitchSystems.ToString());
            SharedData.AddXmlChild(ndRoot, "Levels", vm.Levels.ToString());
            SharedData.AddXmlChild(ndRoot, "OmniClass", vm.OmniClass.ToString());
            return ndRoot;
        }

        private static XmlNode GetXmlForMapping(ParameterMap vm, XmlDocument xDoc)
        {
            XmlNode ndRoot = xDoc.CreateElement("ParameterMap");
            // Mappings that cover the same category set share one MappingGroup. The key orders the
            // categories by enum name and joins their integer values without a separator, so the
            // same set in a different order gives one group.
            foreach (IGrouping<string, ParameterMapping> mapGroup in vm.Mappings.GroupBy(x => string.Join(@"", x.BICategories.OrderBy(y => ((BuiltInCategory)y).ToString()).Select(y => y.ToString()))))
            {
                XmlNode ndMapGroup = xDoc.CreateElement("MappingGroup");
                XmlNode ndMappings = xDoc.CreateElement("Mappings");
                foreach (ParameterMapping pm in mapGroup)
                {
                    XmlNode ndCurrent = xDoc.CreateElement("Mapping");
                    // Attribute names here match those LoadMappingData reads: RootParameter,
                    // DataType, IsInstance, COBieSheet and COBieColumn.
                    SharedData.AddXmlAttribute(ndCurrent, "RootParameter", pm.RootParameterName);
                    SharedData.AddXmlAttribute(ndCurrent, "DataType", pm.DataType.ToString());
                    SharedData.AddXmlAttribute(ndCurrent, "IsInstance", pm.IsInstance.ToString());
                    SharedData.AddXmlAttribute(ndCurrent, "COBieSheet", pm.SheetType.ToString());
                    SharedData.AddXmlAttribute(ndCurrent, "COBieColumn", pm.ColumnType.ToString());
                    foreach (ParameterMappingField pmf in pm.Fields)
                    {
                        XmlNode ndField = xDoc.CreateElement("Field");
                        // The reader stores the opposite of IsParameter as IsPlainText.
                        SharedData.AddXmlAttribute(ndField, "IsParameter", pmf.IsParameter.ToString());
                        SharedData.AddXmlAttribute(ndField, "Text", pmf.Text);
                        ndCurrent.AppendChild(ndField);
                    }

                    ndMappings.AppendChild(ndCurrent);
                }

                // Mappings must be the first child and Categories the last, because
                // LoadMappingData reads FirstChild and LastChild.
                ndMapGroup.AppendChild(ndMappings);
                XmlNode ndCats = xDoc.CreateElement("Categories");
                // All mappings in a group share the category set, so the first one's categories
                // represent the group.
                mapGroup.First().BICategories.ForEach(x => SharedData.AddXmlChild(ndCats, "Category", "BICValue", ((BuiltInCategory)x).ToString()));
                ndMapGroup.AppendChild(ndCats);
                ndRoot.AppendChild(ndMapGroup);
            }

            return ndRoot;
        }

        /// <summary>
        /// Writes a naming configuration as UseSeparator, SeparatorString and a Fields list with
        /// one Value/Text attribute pair per field, the shape ReadNaming reads.
        /// </summary>
        [Localizable(false)]
        private static void AddNamingNode(XmlNode ndRoot, string parentName, NamingConfiguration config)
        {
            XmlElement ndName = ndRoot.OwnerDocument.CreateElement(parentName);
            SharedData.AddXmlChild(ndName, "UseSeparator", config.UseSeparator.ToString());
            SharedData.AddXmlChild(ndName, "SeparatorString", config.Separator);
            XmlElement ndFields = ndRoot.OwnerDocument.CreateElement("Fields");
            foreach (NamingFieldData f in config.Fields)
            {
                XmlElement ndField = ndRoot.OwnerDocument.CreateElement("Field");
                SharedData.AddXmlAttribute(ndField, "Value", f.FieldValue.ToString());
                SharedData.AddXmlAttribute(ndField, "Text", f.FieldText);
                ndFields.AppendChild(ndField);
            }

            ndName.AppendChild(ndFields);
            ndRoot.AppendChild(ndName);
        }

        /// <summary>
        /// Fills map.Mappings from a ParameterMap element. A flat layout is converted first. Sheet
        /// and column names are parsed, and identifier columns are forced onto all sheets. Each
        /// mapping gets a check entry for every known category. Missing identifier mappings are
        /// then created. Any error is logged and shown, and the mappings added before it stay in
        /// the map.
        /// </summary>
        private static void LoadMappingData(ParameterMap map, XmlNode ndRoot, IEnumerable<CategoryCheckData> categoryMap)
        {
            try
            {
                // A first child named "Mapping" marks the flat layout, where each mapping carries
                // its own Category children; it is regrouped first.
                if (ndRoot.FirstChild.Name == "Mapping")
                {
                    ndRoot = TranslateTempFormat(ndRoot);
                }

                // The category sequence is materialised once, because it is enumerated again for
                // every mapping.
                IEnumerable<CategoryCheckData> checkData = categoryMap as CategoryCheckData[] ?? categoryMap.ToArray();
                foreach (XmlNode ndMapGroup in ndRoot.ChildNodes)
                {
                    if (ndMapGroup.Name != "MappingGroup")
                    {
                        continue;
                    }

                    List<BuiltInCategory> catIds = new List<BuiltInCategory>();
                    // Categories are read from the group's last child, the Categories element.
                    foreach (XmlNode ndCat in ndMapGroup.LastChild.ChildNodes)
                    {
                        // "OST_FabricationParts" is dropped here rather than expanded into the
                        // fabrication categories.
                        if (ndCat.Attributes["BICValue"].Value == "OST_FabricationParts")
                        {
                            continue;
                        }

                        BuiltInCategory cat = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), ndCat.Attributes["BICValue"].Value);
                        // HVAC zones are never added to a mapping's categories.
                        if (cat != BuiltInCategory.OST_HVAC_Zones)
                        {
                            catIds.Add(cat);
                        }
                    }

                    // A group whose first mapping is the base flag, created-by, created-on, or a
                    // type or component parameter also covers assemblies.
                    if (CheckNewCategories(ndMapGroup.FirstChild) && !catIds.Contains(BuiltInCategory.OST_Assemblies))
                    {
                        catIds.Add(BuiltInCategory.OST_Assemblies);
                    }

                    // The mappings come from the group's first child, the Mappings element.
                    foreach (XmlNode ndMap in ndMapGroup.FirstChild.ChildNodes)
                    {
                        string parName = ndMap.Attributes["RootParameter"].Value;
                        List<ParameterMappingField> fields = new List<ParameterMappingField>();
                        // A MappedParameter attribute gives a single parameter field. Otherwise
                        // each child Field element becomes one field, and a Field without Text
                        // throws.
                        if (ndMap.Attributes["MappedParameter"] != null)
                        {
                            fields.Add(new ParameterMappingField { Text = ndMap.Attributes["MappedParameter"].Value });
                        }
                        else
                        {
                            foreach (XmlNode ndField in ndMap.ChildNodes)
                            {
                                fields.Add(new ParameterMappingField
                                {
                                    Text = ndField.Attributes?["Text"] != null
                                            ? ndField.Attributes["Text"].Value
                                            : throw new Exception(CobieResources.Warning_TextAttributeMissing),
                                    IsPlainText = !bool.Parse(ndField.Attributes["IsParameter"].Value)
                                });
                            }
                        }

                        // IsInstance and COBieSheet are required; a missing attribute throws and
                        // ends the load.
                        bool isInstance = bool.Parse(ndMap.Attributes["IsInstance"].Value);

                        string valSheet = ndMap.Attributes["COBieSheet"].Value;
                        CobieSheets sheetType;
                        // A valid enum name is used directly; the aliases "-" and "{All}" map to
                        // None and All, and any other value becomes Unset.
                        if (Enum.IsDefined(typeof(CobieSheets), valSheet))
                        {
                            sheetType = (CobieSheets)Enum.Parse(typeof(CobieSheets), valSheet);
                        }
                        else
                        {
                            switch (valSheet)
                            {
                                case "-":
                                    sheetType = CobieSheets.None;

                                    break;
                                case "{All}":
                                    sheetType = CobieSheets.All;

                                    break;

                                default:
                                    sheetType = CobieSheets.Unset;

                                    break;
                            }
                        }

                        string valColumn = ndMap.Attributes["COBieColumn"].Value;
                        ColumnTypes columnType;
                        if (Enum.IsDefined(typeof(ColumnTypes), valColumn))
                        {
                            columnType = (ColumnTypes)Enum.Parse(typeof(ColumnTypes), valColumn);
                        }
                        else
                        {
                            // Column aliases: "-" is None, "ExtIdentifier" is ExternalId and
                            // "Consituents" is Constituents, with that exact spelling; anything
                            // else is Unset.
                            switch (valColumn)
                            {
                                case "-":
                                    columnType = ColumnTypes.None;

                                    break;
                                case "ExtIdentifier":
                                    columnType = ColumnTypes.ExternalId;

                                    break;
                                case "Consituents":
                                    columnType = ColumnTypes.Constituents;

                                    break;
                                default:
                                    columnType = ColumnTypes.Unset;

                                    break;
                            }
                        }

                        // An unresolved column is inferred from known identifier or constituent
                        // root names.
                        if (columnType == ColumnTypes.Unset && parName != null)
                        {
                            switch (parName)
                            {
                                case "COBie.Type.Constituents":
                                    columnType = ColumnTypes.Constituents;

                                    break;
                                case "COBie.ExternalIdentifier":
                                case "COBie.Type.ExternalIdentifier":
                                    columnType = ColumnTypes.ExternalId;

                                    break;
                            }
                        }

                        // External identifiers apply to every sheet, whatever sheet was stored.
                        if (columnType == ColumnTypes.ExternalId && sheetType != CobieSheets.All)
                        {
                            sheetType = CobieSheets.All;
                        }

                        // A mapping that targets a sheet but has no column throws, which ends the
                        // load for all later mappings.
                        if (columnType == ColumnTypes.Unset && sheetType != CobieSheets.None)
                        {
                            throw new InvalidOperationException("Column type was not properly created");
                        }

                        XmlAttribute xaDataType = ndMap.Attributes["DataType"];
                        DataTypes dataType = DataTypes.Unknown;
                        // DataType is optional. An unknown or missing value becomes Unknown,
                        // except the text "Yes/No", which maps to YesNo.
                        if (xaDataType != null
                            && Enum.IsDefined(typeof(DataTypes), xaDataType.Value))
                        {
                            dataType = (DataTypes)Enum.Parse(typeof(DataTypes), xaDataType.Value);
                        }
                        else
                        {
                            switch (xaDataType?.Value)
                            {
                                case "Yes/No":
                                    dataType = DataTypes.YesNo;

                                    break;
                            }
                        }

                        ParameterMapping pm = new ParameterMapping(parName, isInstance, sheetType, columnType, dataType);
                        fields.ForEach(x => pm.Fields.Add(x));
                        // Every known category gets a check entry, checked when the group lists
                        // it, so the UI can show all categories for each mapping.
                        foreach (CategoryCheckData chk in checkData)
                        {
                            pm.CategoryChecks.Add(new CategoryCheckData(chk.CategoryId, chk.CategoryName, false)
                            {
                                IsChecked = catIds.Any(x => (int)x == chk.CategoryId)
                            });
                        }

                        // Checks are sorted by category name for display.
                        pm.CategoryChecks = pm.CategoryChecks.OrderBy(x => x.CategoryName).ToList();
                        map.Mappings.Add(pm);
                    }
                }

                // Create the external identifier mappings when the map lacks them
                if (map.Mappings.FirstOrDefault(x => x.RootParameterName == "COBie.ExternalIdentifier") == null)
                {
                    // An instance identifier mapping, covering all sheets, is created when
                    // missing.
                    ParameterMapping pm = new ParameterMapping("COBie.ExternalIdentifier", true, CobieSheets.All, ColumnTypes.ExternalId, DataTypes.Text);
                    pm.Fields.Add(new ParameterMappingField { Text = pm.RootParameterName });
                    // The new mapping copies the category checks of the base "COBie" mapping.
                    // Without that mapping, none is added.
                    ParameterMapping baseMap = map.Mappings.FirstOrDefault(x => x.RootParameterName == "COBie");
                    if (baseMap != null)
                    {
                        foreach (CategoryCheckData chk in baseMap.CategoryChecks)
                        {
                            pm.CategoryChecks.Add(new CategoryCheckData(chk.CategoryId, chk.CategoryName, chk.IsChecked));
                        }

                        map.Mappings.Add(pm);
                    }
                }

                if (map.Mappings.FirstOrDefault(x => x.RootParameterName == "COBie.Type.ExternalIdentifier") == null)
                {
                    // The type identifier mapping is created the same way, as a type-level
                    // mapping, again only when "COBie" exists.
                    ParameterMapping pm = new ParameterMapping("COBie.Type.ExternalIdentifier", false, CobieSheets.All, ColumnTypes.ExternalId, DataTypes.Text);
                    pm.Fields.Add(new ParameterMappingField { Text = pm.RootParameterName });
                    ParameterMapping baseMap = map.Mappings.FirstOrDefault(x => x.RootParameterName == "COBie");
                    if (baseMap != null)
                    {
                        foreach (CategoryCheckData chk in baseMap.CategoryChecks)
                        {
                            pm.CategoryChecks.Add(new CategoryCheckData(chk.CategoryId, chk.CategoryName, chk.IsChecked));
                        }

                        map.Mappings.Add(pm);
                    }
                }
            }
            catch (Exception e)
            {
                SharedData.Log.AddLine("Exception in parameter map load:\r\n" + e, "PM", true);
                AutodeskMessagebox.Show(CobieResources.Application_Title_Short, CobieResources.Warning_ParameterMapLoadFailedInMapTitle, string.Format(CobieResources.Warning_ParameterMapLoadFailedInMap, e.Message),
                    AutodeskMessagebox.AutodeskMessageboxImages.Warning, null, AutodeskMessagebox.AutodeskMessageboxResults.Cancel, AutodeskMessagebox.AutodeskMessageboxResults.Cancel);
            }
        }

        /// <summary>
        /// Buffer used by TranslateTempFormat: one category set together with the attribute sets of
        /// every flat mapping that shares it.
        /// </summary>
        private class NodeData
        {
            public List<string> CategoryList { get; set; }

            public List<Dictionary<string, string>> InternalNodes { get; }

            public NodeData()
            {
                CategoryList = new List<string>();
                InternalNodes = new List<Dictionary<string, string>>();
            }

            public bool DoesCategoryListMatch(List<string> cats)
            {
                // Set equality that ignores order and duplicates. For example, [Doors, Walls]
                // matches [Walls, Doors] and also [Walls, Doors, Doors].
                return CategoryList.FirstOrDefault(x => !cats.Contains(x)) == null && cats.FirstOrDefault(x => !CategoryList.Contains(x)) == null;
            }
        }

        /// <summary>
        /// Converts the flat layout into MappingGroup elements by grouping mappings that have equal
        /// category sets. Every child of a flat Mapping is read as a category. Only the Mapping
        /// attributes are copied, so a mapping keeps its value through a MappedParameter attribute.
        /// The new nodes belong to the same owner document but are not attached to its tree.
        /// </summary>
        private static XmlNode TranslateTempFormat(XmlNode prevNode)
        {
            List<NodeData> nodeDatas = new List<NodeData>();
            foreach (XmlNode xn in prevNode.ChildNodes)
            {
                List<string> cats = new List<string>();
                // Each child must carry a BICValue attribute; a child without one throws.
                foreach (XmlNode xCat in xn.ChildNodes)
                {
                    cats.Add(xCat.Attributes["BICValue"].Value);
                }

                // The first existing group with the same category set receives the mapping;
                // otherwise a new group starts.
                NodeData nd = nodeDatas.FirstOrDefault(x => x.DoesCategoryListMatch(cats));
                if (nd == null)
                {
                    nd = new NodeData { CategoryList = cats };
                    nodeDatas.Add(nd);
                }

                Dictionary<string, string> node = new Dictionary<string, string>();
                // The attributes are copied into a dictionary in document order and written back
                // in that order below.
                foreach (XmlAttribute xa in xn.Attributes)
                {
                    node.Add(xa.Name, xa.Value);
                }

                nd.InternalNodes.Add(node);
            }

            // The returned node stands alone and replaces the flat root for the rest of the load.
            XmlNode retVal = prevNode.OwnerDocument.CreateElement("ParameterMap");
            foreach (NodeData nd in nodeDatas)
            {
                XmlNode retDataSet = prevNode.OwnerDocument.CreateElement("MappingGroup");
                retVal.AppendChild(retDataSet);
                XmlNode retMaps = prevNode.OwnerDocument.CreateElement("Mappings");
                foreach (Dictionary<string, string> iNode in nd.InternalNodes)
                {
                    XmlNode curMap = prevNode.OwnerDocument.CreateElement("Mapping");
                    foreach (KeyValuePair<string, string> x in iNode)
                    {
                        XmlAttribute att = prevNode.OwnerDocument.CreateAttribute(x.Key);
                        att.Value = x.Value;
                        curMap.Attributes.Append(att);
                    }

                    retMaps.AppendChild(curMap);
                }

                retDataSet.AppendChild(retMaps);
                XmlNode ndCats = prevNode.OwnerDocument.CreateElement("Categories");
                foreach (string bicCat in nd.CategoryList)
                {
                    XmlNode ndCat = prevNode.OwnerDocument.CreateElement("Category");
                    XmlAttribute attCat = prevNode.OwnerDocument.CreateAttribute("BICValue");
                    attCat.Value = bicCat;
                    ndCat.Attributes.Append(attCat);
                    ndCats.AppendChild(ndCat);
                }

                retDataSet.AppendChild(ndCats);
                retVal.AppendChild(retDataSet);
            }

            return retVal;
        }

        private static bool CheckNewCategories(XmlNode mappingsNode)
        {
            // Only the first mapping of a group is examined. Its root name decides whether
            // assemblies are added.
            string p = mappingsNode.FirstChild.Attributes["RootParameter"].Value;
            // Example: "COBie.Type.Manufacturer" qualifies through the "COBie.Type" prefix, while
            // "COBie.Space.Name" does not.
            return p == "COBie" || p == "COBie.CreatedBy" || p == "COBie.CreatedOn" || p.StartsWith("COBie.Type") || p.StartsWith("COBie.Component");
        }

        private static bool ProjectUsesToolkit(Document doc)
        {
            Element proj = doc.ProjectInformation;
            if (proj == null) return false; // a family document has no project information, nor the toolkit's parameters

            Parameter pSn = proj.LookupParameter("COBieSiteName");
            Parameter pFa = proj.LookupParameter("COBieFacilityAreaMeasurement");
            Parameter pPd = proj.LookupParameter("COBieProjectDescription");
            Parameter pSd = proj.LookupParameter("COBieSiteDescription");
            // Any one of the four parameters is enough to treat the project as using the toolkit
            // parameters.
            bool containsToolkit = pSn != null || pFa != null || pPd != null || pSd != null;
            return containsToolkit;
        }

        private static XmlDocument GetSaveData()
        {
            // Uses the shared MyXS and ParamMap, empty title, author, description and image, and
            // the current time.
            return GetSaveData(MyXS.GetContactVM(ParamMap), MyXS.GetSettingVM(ParamMap), ParamMap, string.Empty, string.Empty, string.Empty, string.Empty, DateTime.Now);
        }

        /// <summary>
        /// Reads the grouped settings layout, where values sit under General, Units, Names, Spaces,
        /// Attributes, Coords and Schedules. Unknown groups and names are ignored. An error shows a
        /// message and stops the rest, but unlike the version-2 reader it is not logged.
        /// </summary>
        private static void LoadVersion1Format(Document doc, SettingManager settings, XmlDocument xDoc)
        {
            try
            {
                XmlNodeList ndRoots = xDoc.GetElementsByTagName("COBieSettings");
                XmlNode ndRoot = ndRoots[0];
                foreach (XmlNode nd in ndRoot.ChildNodes)
                {
                    string szSetName = nd.Name;
                    switch (szSetName)
                    {
                        // General holds the priorities as display text, translated by
                        // TranslateV1Priority, and the boolean flags.
                        case "General":
                            foreach (XmlNode gn in nd.ChildNodes)
                            {
                                switch (gn.Name)
                                {
                                    case ("FirstPriority"):
                                        settings.FirstPriority = TranslateV1Priority(gn.InnerText);
                                        break;

                                    case ("SecondPriority"):
                                        settings.SecondPriority = TranslateV1Priority(gn.InnerText);
                                        break;

                                    case ("ThirdPriority"):
                                        settings.ThirdPriority = TranslateV1Priority(gn.InnerText);
                                        break;

                                    case ("UseRevitID"):
                                        settings.UseRevitID = bool.Parse(gn.InnerText);
                                        break;

                                    case ("DescFromTypeProps"):
                                        settings.UseDescFromTypeProps = bool.Parse(gn.InnerText);
                                        break;

                                    case "USTemplate":
                                        settings.USTemplate = bool.Parse(gn.InnerText);
                                        break;
                                }
                            }

                            break;

                        // Unit names must parse as the current enums; an unknown one throws and
                        // stops the load.
                        case "Units":
                            foreach (XmlNode un in nd.ChildNodes)
                            {
                                switch (un.Name)
                                {
                                    case "Linear":
                                        settings.Linear = (LinearUnit)Enum.Parse(typeof(LinearUnit), un.InnerText);
                                        break;

                                    case "Area":
                                        settings.Area = (AreaUnit)Enum.Parse(typeof(AreaUnit), un.InnerText);
                                        break;

                                    case "Volume":
                                        settings.Volume = (VolumeUnit)Enum.Parse(typeof(VolumeUnit), un.InnerText);
                                        break;

                                    case "MeasureStandard":
                                        settings.MeasurementStandard = (MeasurementStandards)Enum.Parse(typeof(MeasurementStandards), un.InnerText);
                                        break;

                                    case "MeasureOverride":
                                        settings.MeasurementOverride = un.InnerText;
                                        break;
                                }
                            }

                            break;

                        case "Names":
                            foreach (XmlNode nn in nd.ChildNodes)
                            {
                                switch (nn.Name)
                                {
                                    case "Space":
                                        // Naming presets are rebuilt from fixed names onto the
                                        // default field slots. Indexes 0 to 2 are written
                                        // directly, so the default configuration must provide
                                        // them, and only extra fields are appended. Example:
                                        // "Number_Name" with AppendType gives Number, Name,
                                        // RevitCategory.
                                        NamingConfiguration ns = new NamingConfiguration(NamingTypes.Spaces);
                                        bool appendType = bool.Parse(nn.Attributes["AppendType"].Value);
                                        string nameSpaces = nn.InnerText;
                                        switch (nameSpaces)
                                        {
                                            case "Number":
                                                ns.Fields[0].FieldValue = NameFields.Number;
                                                if (appendType)
                                                {
                                                    ns.Fields[1].FieldValue = NameFields.RevitCategory;
                                                }

                                                break;

                                            case "Name":
                                                ns.Fields[0].FieldValue = NameFields.Name;
                                                if (appendType)
                                                {
                                                    ns.Fields[1].FieldValue = NameFields.RevitCategory;
                                                }

                                                break;

                                            case "Number_Name":
                                                ns.Fields[0].FieldValue = NameFields.Number;
                                                ns.Fields[1].FieldValue = NameFields.Name;
                                                if (appendType)
                                                {
                                                    ns.Fields.Add(new NamingFieldData
                                                    {
                                                        FieldValue = NameFields.RevitCategory
                                                    });
                                                }

                                                break;
                                        }

                                        settings.NamingSpaces = ns;
                                        break;

                                    case "Type":
                                        // Type presets: "Family_Type Mark" and "Family_Type_Type
                                        // Mark", with the element id optionally added.
                                        NamingConfiguration ntt = new NamingConfiguration(NamingTypes.Types);
                                        bool appendID = bool.Parse(nn.Attributes["AppendID"].Value);
                                        string szName = nn.InnerText;
                                        switch (szName)
                                        {
                                            case "Family_Type Mark":
                                                ntt.Fields[0].FieldValue = NameFields.Family;
                                                ntt.Fields[1].FieldValue = NameFields.TypeMark;
                                                if (appendID)
                                                {
                                                    ntt.Fields[2].FieldValue = NameFields.ElementId;
                                                }

                                                break;

                                            case "Family_Type_Type Mark":
                                                ntt.Fields[0].FieldValue = NameFields.Family;
                                                ntt.Fields[1].FieldValue = NameFields.Type;
                                                ntt.Fields[2].FieldValue = NameFields.TypeMark;
                                                if (appendID)
                                                {
                                                    ntt.Fields.Add(new NamingFieldData
                                                    {
                                                        FieldValue = NameFields.ElementId
                                                    });
                                                }

                                                break;
                                        }

                                        settings.NamingType = ntt;
                                        break;

                                    case "System":
                                        // System presets: the system name, optionally followed by
                                        // the classification and then the element id.
                                        NamingConfiguration nst = new NamingConfiguration(NamingTypes.Systems);
                                        bool appendID2 = bool.Parse(nn.Attributes["AppendID"].Value);
                                        switch (nn.InnerText)
                                        {
                                            case "System Name":
                                                nst.Fields[0].FieldValue = NameFields.SystemName;
                                                if (appendID2)
                                                {
                                                    nst.Fields[1].FieldValue = NameFields.ElementId;
                                                }

                                                break;

                                            case "System Name_System Classification":
                                                nst.Fields[0].FieldValue = NameFields.SystemName;
                                                nst.Fields[1].FieldValue = NameFields.SystemClassification;
                                                if (appendID2)
                                                {
                                                    nst.Fields.Add(new NamingFieldData
                                                    {
                                                        FieldValue = NameFields.ElementId
                                                    });
                                                }

                                                break;
                                        }

                                        settings.NamingSystem = nst;
                                        break;

                                    case "Families":
                                        // Component names always start with the category, followed
                                        // by the mark, the element id or both.
                                        NamingConfiguration nsp = new NamingConfiguration(NamingTypes.Components);
                                        nsp.Fields[0].FieldValue = NameFields.RevitCategory;
                                        switch (nn.InnerText)
                                        {
                                            case "Mark":
                                                nsp.Fields[1].FieldValue = NameFields.Mark;
                                                break;

                                            case "ElementID":
                                                nsp.Fields[1].FieldValue = NameFields.ElementId;
                                                break;

                                            case "Mark_ElementID":
                                                nsp.Fields[1].FieldValue = NameFields.Mark;
                                                nsp.Fields.Add(new NamingFieldData
                                                {
                                                    FieldValue = NameFields.ElementId
                                                });
                                                break;
                                        }

                                        settings.NamingComponent = nsp;
                                        break;

                                    case "ZoneLists":
                                        settings.ListOptionZones = (ListOptions)Enum.Parse(typeof(ListOptions), nn.InnerText);
                                        break;

                                    case "ComponentLists":
                                        settings.ListOptionComponents = (ListOptions)Enum.Parse(typeof(ListOptions), nn.InnerText);
                                        break;

                                    case "ComponentsInSystems":
                                        settings.ComponentsInSystems = bool.Parse(nn.InnerText);
                                        break;
                                }
                            }

                            break;

                        // Spaces holds the per-category room options, with the same attributes as
                        // the version-2 CategorySettings.
                        case "Spaces":
                            foreach (XmlNode sp in nd.ChildNodes)
                            {
                                RoomOptionTypes val = (RoomOptionTypes)Enum.Parse(typeof(RoomOptionTypes), sp.Attributes["Value"].Value);
                                RoomOptionTypes def = (RoomOptionTypes)Enum.Parse(typeof(RoomOptionTypes), sp.Attributes["Default"].Value);
                                RoomOptionTypes allMep = (RoomOptionTypes)Enum.Parse(typeof(RoomOptionTypes), sp.Attributes["AllMEP"].Value);
                                RoomOptionTypes mepRun = (RoomOptionTypes)Enum.Parse(typeof(RoomOptionTypes), sp.Attributes["MEPRun"].Value);
                                if (sp.Attributes["BIC"] == null)
                                {
                                    string nm = sp.Attributes["Name"].Value;
                                    CategoryData data = settings.CategorySettings.FirstOrDefault(x => x.Name == nm);
                                    if (data == null)
                                    {
                                        // An entry without BIC that matches no name is added as
                                        // BuiltInCategory.INVALID, unlike the version-2 reader,
                                        // which skips it.
                                        data = GetCategoryData(doc, BuiltInCategory.INVALID, def, allMep, mepRun);
                                        settings.CategorySettings.Add(data);
                                    }

                                    data.AsRoom = val == RoomOptionTypes.Room;
                                    continue;
                                }

                                BuiltInCategory bic = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), sp.Attributes["BIC"].Value);
                                CategoryData dataA = settings.CategorySettings.FirstOrDefault(x => x.BicName == bic.ToString());
                                if (dataA == null)
                                {
                                    dataA = GetCategoryData(doc, bic, def, allMep, mepRun);
                                    settings.CategorySettings.Add(dataA);
                                }

                                dataA.AsRoom = val == RoomOptionTypes.Room;
                            }

                            break;

                        case "Attributes":
                            foreach (XmlNode at in nd.ChildNodes)
                            {
                                // Attributes marks parameters checked by category, instance or
                                // type list and name, like the version-2 reader but without the
                                // fabrication expansion.
                                BuiltInCategory bic = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), at.Attributes["BIC"].Value);
                                CategoryParameterData catPar = settings.Attributes.FirstOrDefault(x => x.BicId == (int)bic);
                                if (catPar != null)
                                {
                                    foreach (XmlElement par in at.ChildNodes)
                                    {
                                        string pName = par.Attributes["Name"].Value;
                                        ParameterData param = ((bool.Parse(par.Attributes["IsInstance"].Value)
                                                ? catPar.ParamLists.FirstOrDefault(x => x.ParamType == ParameterTypes.Instance)
                                                : catPar.ParamLists.FirstOrDefault(x => x.ParamType == ParameterTypes.Type))
                                            ?.Params.FirstOrDefault(x => x.ParamName == pName));
                                        if (param != null)
                                        {
                                            param.IsChecked = true;
                                        }
                                    }
                                }
                            }

                            break;

                        // Coords holds the four bounding-box flags.
                        case "Coords":
                            foreach (XmlNode yn in nd.ChildNodes)
                            {
                                switch (yn.Name)
                                {
                                    case "FamiliesByBoundingBox":
                                        settings.FamilyByBoundingBox = bool.Parse(yn.InnerText);
                                        break;

                                    case "FloorsByBoundingBox":
                                        settings.FloorsByBoundingBox = bool.Parse(yn.InnerText);
                                        break;

                                    case "RoomsByBoundingBox":
                                        settings.RoomsByBoundingBox = bool.Parse(yn.InnerText);
                                        break;

                                    case "SpacesByBoundingBox":
                                        settings.SpacesByBoundingBox = bool.Parse(yn.InnerText);
                                        break;
                                }
                            }

                            break;

                        // Schedules holds the flags for which sheets and element kinds are
                        // included.
                        case "Schedules":
                            foreach (XmlNode sn in nd.ChildNodes)
                            {
                                switch (sn.Name)
                                {
                                    case "Families":
                                        settings.Families = bool.Parse(sn.InnerText);
                                        break;

                                    case "Doors":
                                        settings.Doors = bool.Parse(sn.InnerText);
                                        break;

                                    case "Windows":
                                        settings.Windows = bool.Parse(sn.InnerText);
                                        break;

                                    case "Types":
                                        settings.Types = bool.Parse(sn.InnerText);
                                        break;

                                    case "Spaces":
                                        settings.Spaces = bool.Parse(sn.InnerText);
                                        break;

                                    case "Rooms":
                                        settings.Rooms = bool.Parse(sn.InnerText);
                                        break;

                                    case "DuctSystems":
                                        settings.DuctSystems = bool.Parse(sn.InnerText);
                                        break;

                                    case "PipeSystems":
                                        settings.PipeSystems = bool.Parse(sn.InnerText);
                                        break;

                                    case "Circuits":
                                        settings.ElectricalCircuits = bool.Parse(sn.InnerText);
                                        break;

                                    case "SwitchSystems":
                                        settings.SwitchSystems = bool.Parse(sn.InnerText);
                                        break;

                                    case "Levels":
                                        settings.Levels = bool.Parse(sn.InnerText);
                                        break;

                                    case "OmniClass":
                                        settings.OmniClass = bool.Parse(sn.InnerText);
                                        break;
                                }
                            }

                            break;
                    }
                }
            }
            catch (Exception e)
            {
                AutodeskMessagebox.Show(
                    CobieResources.Application_Title_Short, CobieResources.Warning_FailedTitle, CobieResources.Warning_XmlImportFailed + ":\r\n\r\n" + e.Message + "\r\n\r\n" + e.StackTrace,
                    AutodeskMessagebox.AutodeskMessageboxImages.Warning, null, AutodeskMessagebox.AutodeskMessageboxResults.Cancel, AutodeskMessagebox.AutodeskMessageboxResults.Cancel);
            }
        }

        /// <summary>
        /// Maps the display texts of the grouped layout to priority values; any unknown text
        /// becomes NA.
        /// </summary>
        private static PriorityOptions TranslateV1Priority(string value)
        {
            switch (value)
            {
                case "Assembly Code (UniFormat)":
                    return PriorityOptions.AssemblyCode_Uniformat;

                case "OmniClass":
                    return PriorityOptions.OmniClass;

                case "n/a":
                    return PriorityOptions.NA;

                case "Keynote":
                    return PriorityOptions.Keynote;

                default:
                    return PriorityOptions.NA;
            }
        }

        /// <summary>
        /// Rebuilds a naming configuration from UseSeparator, SeparatorString and Fields. The
        /// default fields are cleared first, so the saved list alone defines the fields and their
        /// order.
        /// </summary>
        private static NamingConfiguration ReadNaming(XmlNode nd, NamingTypes namingType)
        {
            NamingConfiguration retVal = new NamingConfiguration(namingType);
            retVal.Fields.Clear();
            foreach (XmlNode x in nd.ChildNodes)
            {
                switch (x.Name)
                {
                    case "UseSeparator":
                        retVal.UseSeparator = bool.Parse(x.InnerText);
                        break;

                    case "SeparatorString":
                        retVal.Separator = x.InnerText;
                        break;

                    case "Fields":
                        int i = 0;
                        foreach (XmlNode field in x.ChildNodes)
                        {
                            // Value must be a NameFields name; an unknown one throws, and the
                            // caller's handler stops the settings load.
                            NameFields val = (NameFields)Enum.Parse(typeof(NameFields), field.Attributes["Value"].Value);
                            string szTxt = field.Attributes["Text"].Value;
                            if (retVal.Fields.Count > i)
                            {
                                retVal.Fields[i].FieldValue = val;
                                retVal.Fields[i].FieldText = szTxt;
                            }
                            else
                            {
                                retVal.Fields.Add(new NamingFieldData
                                {
                                    FieldValue = val,
                                    FieldText = szTxt
                                });
                            }

                            i++;
                        }

                        break;
                }
            }

            return retVal;
        }

        private static CategoryData GetCategoryData(Document doc, BuiltInCategory bic, RoomOptionTypes defaultOption, RoomOptionTypes allMep, RoomOptionTypes mepRun)
        {
            Category cat = null;
            try
            {
                cat = doc.Settings.Categories[bic];
            }
            catch
            {
                // Ignored
            }

            // Uses the document's category name. When the category lookup throws or returns
            // nothing, the enum name without "OST_" is used; for example, INVALID gives "INVALID".
            return new CategoryData(cat?.Name ?? bic.ToString().Replace(@"OST_", string.Empty), (int)bic, bic.ToString(), defaultOption, allMep, mepRun);
        }

        #endregion
    }
}
