/*
 * Bridges the zone manager UI and the Revit model: it reads rooms and spaces into SpaceData,
 * groups them by level, and rebuilds zones from the XML that MyXS.XSMgrZones stores for the
 * document. GetModelPreview builds a styled isometric 3D view and puts a green, translucent
 * temporary floor over each placed space, sized to the space's height. It records each space's
 * unique id and its floor in _roomRoofMap. HighlightChange and IsolateChange use only that map to
 * select, hide or show those floors, so they have an effect only after GetModelPreview has run on
 * the same instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using JetBrains.Annotations;
using DORRENO.COBie.Core;
using DORRENO.COBie.Core.Zone_Manager;
using DORRENO.COBie.Core.Localization;
using static DORRENO.COBie.Revit.SharedRevit;
using Color = Autodesk.Revit.DB.Color;
using Document = Autodesk.Revit.DB.Document;
using Floor = Autodesk.Revit.DB.Floor;
using Room = Autodesk.Revit.DB.Architecture.Room;
using Space = Autodesk.Revit.DB.Mechanical.Space;
using View = Autodesk.Revit.DB.View;
using ViewFamilyType = Autodesk.Revit.DB.ViewFamilyType;

namespace DORRENO.COBie.Revit.Zone_Manager
{
    class ZoneConnector : IZoneConnectorService
    {
        private readonly Document _doc;
        /// <summary>
        /// Maps a space's UniqueId to the id of the temporary floor built over it; filled only in
        /// GetModelPreview.
        /// </summary>
        private readonly Dictionary<string, ElementId> _roomRoofMap;

        /// <summary>
        /// The 3D view that isolate and unhide calls act on; GetModelPreview replaces it with the
        /// view it creates.
        /// </summary>
        public View3D PreviewView { get; set; }

        public ZoneConnector(Document doc, View3D preview = null)
        {
            _doc = doc;
            PreviewView = preview;

            _roomRoofMap = new Dictionary<string, ElementId>();
        }

        /// <summary>
        /// Collects every Room and Space in the document, both kinds being SpatialElement
        /// subclasses, and returns one SpaceData for each, in collector order.
        /// </summary>
        public IEnumerable<SpaceData> GetSpaces()
        {
            var returnArr = new List<SpaceData>();

            var spaces = new FilteredElementCollector(_doc).OfClass(typeof(SpatialElement))
                .Where(x => x is Room || x is Space)
                .Cast<SpatialElement>();

            foreach (var sp in spaces)
            {
                var name = string.Empty;
                // The number is stripped from the name: Name "101 Office" with Number "101" gives
                // "Office". An empty Name leaves the name empty.
                if (!string.IsNullOrEmpty(sp.Name))
                {
                    name = string.IsNullOrEmpty(sp.Number)
                        ? sp.Name
                        : sp.Name.Replace(sp.Number, string.Empty).Trim();
                }

                // ID holds the UniqueId string, which the later lookups and _roomRoofMap keys rely
                // on. A zero area marks a space with no outline to draw, such as an unplaced or
                // unenclosed one.
                var space = new SpaceData(name, sp.Number)
                {
                    ID = sp.UniqueId,
                    IsRoom = sp is Room,
                    LevelID = sp.LevelId.IntegerValue,
                    HasValidOutline = sp.Area > 0,
                };

                returnArr.Add(space);
            }

            return returnArr;
        }

        /// <summary>
        /// Returns one LevelGrouping per distinct LevelID. Spaces with the invalid level id are
        /// labelled with the unplaced text; all others are labelled with the name of their level
        /// element. Every grouping is given the same zones collection.
        /// </summary>
        public IEnumerable<LevelGrouping> GetLevelGroupings(IEnumerable<SpaceData> spaces, System.Collections.ObjectModel.ObservableCollection<ZoneData> zones)
        {
            var returnArr = new List<LevelGrouping>();

            foreach (var levelGrouping in spaces.GroupBy(x => x.LevelID))
            {
                var grouping = new LevelGrouping(levelGrouping.Key,
                    levelGrouping.Key == ElementId.InvalidElementId.IntegerValue
                        ? CobieResources.DefaultText_Unplaced
                        : _doc.GetElement(new ElementId(levelGrouping.Key)).Name, zones, levelGrouping);

                returnArr.Add(grouping);
            }

            return returnArr;
        }

        [NotNull]
        [ItemNotNull]
        public IEnumerable<ZoneData> GetZones([NotNull] IEnumerable<SpaceData> spaces)
        {
            if (MyXS.XSMgrZones == null || MyXS.XSMgrZones.StartupError)
            {
                throw new Exception(CobieResources.Warning_ExtensibleStartFailed_Zones);
            }

            // The manager is rebound to this document when it points elsewhere, and the startup
            // state is checked again because rebinding can fail.
            if (!Equals(MyXS.XSMgrZones.RevitDoc, _doc))
            {
                MyXS.XSMgrZones.RevitDoc = _doc;

                if (MyXS.XSMgrZones.StartupError)
                {
                    throw new Exception(CobieResources.Warning_ExtensibleStartFailed_Zones);
                }
            }

            string ret = MyXS.XSMgrZones.GetFieldData(@"Zones", !_doc.IsLinked,
                CobieResources.TransactionName_SetExtensible);

            if (string.IsNullOrEmpty(ret))
            {
                return new List<ZoneData>();
            }

            var doc = new XmlDocument();
            doc.LoadXml(ret);

            var zoneArray = new List<ZoneData>();
            // The spaces are materialized once, so each child-node lookup below does not enumerate
            // the source again.
            var restSpaces = spaces as SpaceData[] ?? spaces.ToArray();

            foreach (XmlNode ndZone in doc.GetElementsByTagName("Zone"))
            {
                // A Zone element with no ID attribute gets an empty id. Category, Description,
                // CreatedBy and CreatedOn are read straight from their attributes.
                var zone = new ZoneData(ndZone.Attributes?["Name"].Value,
                    ndZone.Attributes?["ID"] == null ? string.Empty : ndZone.Attributes["ID"].Value);

                if (ndZone.Attributes?["ExternalID"] != null)
                {
                    zone.ExternalID = ndZone.Attributes["ExternalID"].Value;
                }

                zone.Category = ndZone.Attributes?["Category"].Value;
                zone.Description = ndZone.Attributes?["Description"].Value;
                zone.CreatedBy = ndZone.Attributes?["CreatedBy"].Value;
                zone.CreatedOn = ndZone.Attributes?["CreatedOn"].Value;

                // Each child node names a space by its UniqueId. Ids that match none of the given
                // spaces are skipped, so the zone keeps only spaces that still exist.
                foreach (XmlNode ndSpace in ndZone.ChildNodes)
                {
                    var space = restSpaces.FirstOrDefault(x => x.ID == ndSpace.Attributes?["ID"].Value);
                    if (space != null)
                    {
                        zone.Spaces.Add(space);
                    }
                }
                zoneArray.Add(zone);
            }
            return zoneArray;
        }

        /// <summary>
        /// Clears the current selection, then selects the temporary floors of every space from the
        /// chosen zones, spaces and levels. Spaces with no entry in _roomRoofMap add nothing. When
        /// highlight is false, or nothing is chosen, the result is just an empty selection.
        /// </summary>
        public void HighlightChange([NotNull] bool highlight,
            [NotNull] [ItemNotNull] IEnumerable<ZoneData> selectedZones,
            [NotNull] [ItemNotNull] IEnumerable<SpaceData> selectedSpaces,
            [NotNull] [ItemNotNull] IEnumerable<LevelGrouping> selectedLevels)
        {
            using (var trans = new Transaction(_doc, @"Highlight Change"))
            {
                trans.Start();
                var uiDoc = new UIDocument(_doc);
                uiDoc.Selection.SetElementIds(new List<ElementId>());
                var selsaves = selectedSpaces.ToList();
                var alls = selectedZones.SelectMany(x => x.Spaces).Concat(selsaves)
                  .Concat(selectedLevels.SelectMany(x => x.Spaces)).ToList();
                if (highlight && alls.Any())
                {
                    var ids = new List<ElementId>();
                    foreach (var space in alls)
                    {
                        // space.ID is a UniqueId, so this uses the string overload of GetElement.
                        // A deleted space gives null and is skipped.
                        var doc = _doc.GetElement(space.ID);
                        if (doc != null && _roomRoofMap.ContainsKey(doc.UniqueId))
                        {
                            var roof = _doc.GetElement(_roomRoofMap[doc.UniqueId]);
                            if (roof != null)
                            {
                                ids.Add(roof.Id);
                            }
                        }
                    }

                    uiDoc.Selection.SetElementIds(ids);
                }

                trans.Commit();
            }
        }

        /// <summary>
        /// With isolate on and something chosen, it hides the temporary floors of all unchosen
        /// spaces and unhides those of chosen ones in PreviewView. With isolate off, it unhides
        /// every temporary floor. With isolate on and nothing chosen, it does nothing.
        /// </summary>
        public void IsolateChange([NotNull] bool isolate, [NotNull] [ItemNotNull] IEnumerable<ZoneData> selectedZones,
            [NotNull] [ItemNotNull] IEnumerable<SpaceData> selectedSpaces,
            [NotNull] [ItemNotNull] IEnumerable<LevelGrouping> selectedLevels)
        {
            var select = selectedZones.SelectMany(x => x.Spaces).Concat(selectedSpaces)
                .Concat(selectedLevels.SelectMany(x => x.Spaces)).Select(x => x.ID)
                .ToList();

            if (isolate && select.Any())
            {
                var noHide = _roomRoofMap.Keys.Where(x => select.Contains(x)).Select(x => _roomRoofMap[x])
                    .Distinct().ToList();

                var hide = _roomRoofMap.Keys.Where(x => !select.Contains(x)).Select(x => _roomRoofMap[x]).Distinct()
                    .ToList();

                using (var trans = new Transaction(_doc, @"Isolate Change"))
                {
                    trans.Start();

                    if (hide.Count > 0)
                    {
                        // When no preview view is set, the null-conditional calls do nothing, and
                        // the transaction commits without changes.
                        PreviewView?.HideElements(hide);
                    }

                    if (noHide.Count > 0)
                    {
                        PreviewView?.UnhideElements(noHide);
                    }

                    trans.Commit();
                }
            }
            else if (!isolate)
            {
                var showIds = _roomRoofMap.Keys.Select(x => _roomRoofMap[x]).Distinct().ToList();
                if (showIds.Count <= 0)
                {
                    return;
                }

                using (var trans = new Transaction(_doc, @"Isolate Change"))
                {
                    trans.Start();
                    PreviewView?.UnhideElements(showIds);
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Runs two transactions. The first builds a new isometric view and prepares one floor type
        /// plus a green material. The second creates a floor over each space and returns a
        /// PreviewControl bound to that view. The chosen floor type and the material are changed in
        /// the model itself and committed.
        /// </summary>
        public FrameworkElement GetModelPreview(IEnumerable<SpaceData> spaces)
        {
            // Categories kept visible but drawn with the faded override; floors get their own
            // handling, and every other category is hidden.
            var exceptions = new List<BuiltInCategory>()
            {
                BuiltInCategory.OST_Walls, BuiltInCategory.OST_Roofs, BuiltInCategory.OST_Doors,
                BuiltInCategory.OST_Windows
            };

            FloorType fl;
            // Maps a floor thickness, rounded to one decimal in internal units, to a floor type of
            // that thickness, so spaces of equal height share one type.
            var floorTypeDic = new Dictionary<double, FloorType>();

            using (var trans = new Transaction(_doc, @"Temp Mods"))
            {
                trans.Start();

                // The view uses the first ViewFamilyType of the three-dimensional family; First
                // throws if the document has none.
                var view = View3D.CreateIsometric(_doc, new FilteredElementCollector(_doc)
                    .OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().First(x => x.ViewFamily == ViewFamily.ThreeDimensional)
                    .Id);

                if (view.IsLocked)
                {
                    view.Unlock();
                }

                // The template is removed so the category visibility and override settings made
                // below are applied to the view itself.
                if (view.ViewTemplateId != ElementId.InvalidElementId)
                {
                    view.ViewTemplateId = ElementId.InvalidElementId;
                }

                view.SetBackground(ViewDisplayBackground.CreateGradient(new Color(189, 209, 208),
                    new Color(242, 242, 242), new Color(165, 165, 165)));

                var cats = new List<Category>();
                var catIDs = new List<int>();

                // Only categories that actually have non-type elements in the new view are
                // gathered, once each, and only those that allow bound parameters.
                foreach (var el in new FilteredElementCollector(_doc, view.Id).WhereElementIsNotElementType()
                    .Where(x => x.Category != null && x.Category.AllowsBoundParameters))
                {
                    if (!catIDs.Contains(el.Category.Id.IntegerValue))
                    {
                        cats.Add(el.Category);
                        catIDs.Add(el.Category.Id.IntegerValue);
                    }
                }

                // Shared override: halftone, coarse detail and 70 percent surface transparency, so
                // existing geometry fades behind the green floors.
                var catSettings = new OverrideGraphicSettings();
                catSettings.SetHalftone(true);
                catSettings.SetDetailLevel(ViewDetailLevel.Coarse);
                catSettings.SetSurfaceTransparency(70);

                foreach (var cat in cats)
                {
                    // Floors are forced visible and overridden element by element. Each branch
                    // logs and moves on if the category refuses the change.
                    if (cat.Id.IntegerValue == (int)BuiltInCategory.OST_Floors)
                    {
                        try
                        {
                            view.SetCategoryHidden(cat.Id, false);
                            var floors = new FilteredElementCollector(_doc, view.Id).OfCategoryId(cat.Id)
                                .WhereElementIsNotElementType().ToElements();

                            foreach (var f in floors)
                            {
                                view.SetElementOverrides(f.Id, catSettings);
                            }
                        }
                        catch (Exception exc)
                        {
                            SharedData.Log.AddLine($@"Exception setting category hidden for category {cat.Name}: {exc}", true);
                        }
                    }
                    else if (exceptions.Contains((BuiltInCategory)cat.Id.IntegerValue))
                    {
                        try
                        {
                            view.SetCategoryOverrides(cat.Id, catSettings);
                        }
                        catch (Exception e)
                        {
                            SharedData.Log.AddLine($@"Exception setting category overrides for category {cat.Name}: {e}", true);
                        }
                    }
                    else
                    {
                        try
                        {
                            view.SetCategoryHidden(cat.Id, true);
                        }
                        catch (Exception e)
                        {
                            SharedData.Log.AddLine($@"Exception setting category visibility for category {cat.Name}: {e}", true);
                        }
                    }
                }

                view.DisplayStyle = DisplayStyle.ShadingWithEdges;
                PreviewView = view;

                // Base type for the temporary floors: the first floor-category type whose
                // GetCompoundStructure call does not throw.
                fl = new FilteredElementCollector(_doc).OfClass(typeof(FloorType)).Cast<FloorType>()
                   .FirstOrDefault(x => x.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Floors
                                        && FloorHasCompoundStructure(x));

                if (fl != null)
                {
                    var layers = fl.GetCompoundStructure().LayerCount;
                    if (layers > 1)
                    {
                        var structure = fl.GetCompoundStructure();
                        // Layers are deleted from the last index down to 1, so the indices still
                        // to delete never shift. Only layer 0 remains, and it later carries the
                        // thickness.
                        for (var ii = structure.LayerCount - 1; ii >= 1; ii--)
                        {
                            structure.DeleteLayer(ii);
                        }
                        fl.SetCompoundStructure(structure);
                    }
                }

                var tempMaterialName = $@"##COBie Temp Display Material##";
                var tempMaterial = new FilteredElementCollector(_doc).OfClass(typeof(Material)).Where(
                        x => x.Name == tempMaterialName)
                    .Cast<Material>()
                    .FirstOrDefault();

                // The material is looked up by name, so repeated previews reuse one material
                // instead of creating duplicates.
                if (tempMaterial == null)
                {
                    var tempMaterialId = Material.Create(_doc, tempMaterialName);
                    tempMaterial = (Material)_doc.GetElement(tempMaterialId);
                }

                tempMaterial.Transparency = 60;
                tempMaterial.Color = new Color(0, 255, 0);

                if (fl != null)
                {
                    var fs = fl.GetCompoundStructure();
                    fs.SetMaterialId(0, tempMaterial.Id);
                    fl.SetCompoundStructure(fs);

                    // The base type is registered under its current layer width, so a space whose
                    // rounded height equals it uses the base type unchanged.
                    floorTypeDic.Add(fl.GetCompoundStructure().GetLayerWidth(0), fl);
                }

                trans.Commit();
            }

            using (var trans = new Transaction(_doc, @"Create Temporary Roofs"))
            {
                trans.Start();

                // FloorsFailureProcessor is attached as the failures preprocessor for this
                // transaction, so it handles the failures raised while the floors below are
                // created.
                var failureHandlingOptions = trans.GetFailureHandlingOptions();
                var failures = new FloorsFailureProcessor();
                failureHandlingOptions.SetFailuresPreprocessor(failures);
                trans.SetFailureHandlingOptions(failureHandlingOptions);

                // A space is skipped if it was not marked with an outline, its element no longer
                // resolves to a SpatialElement, or its area is now zero.
                foreach (var space in spaces.Where(x => x.HasValidOutline))
                {
                    if (!(_doc.GetElement(space.ID) is SpatialElement sp) || !(sp.Area > 0))
                    {
                        continue;
                    }

                    try
                    {
                        var curveArray = new CurveArray();

                        // Only the first boundary loop is used, so the floor follows the outer
                        // outline without openings for any inner loops.
                        foreach (var sb in sp.GetBoundarySegments(new SpatialElementBoundaryOptions()).ToArray()[0])
                        {
                            curveArray.Append(sb.GetCurve());
                        }

                        // The room height is rounded to one decimal, so a height of 9.96 becomes
                        // 10.0 and shares a type with any other space rounding to 10.0.
                        var height = Math.Round(sp.get_Parameter(BuiltInParameter.ROOM_HEIGHT).AsDouble(), 1);

                        FloorType newType;
                        if (floorTypeDic.ContainsKey(height))
                        {
                            newType = floorTypeDic[height];
                        }
                        else
                        {
#pragma warning disable CS0618 // Type or member is obsolete
                            // A new height gets a copy of the base type named "height " plus the
                            // value, with its single layer set to that thickness; the copy is
                            // cached for later spaces.
                            newType = (FloorType)(fl.Duplicate("height " + height));
#pragma warning restore CS0618 // Type or member is obsolete

                            var cs = newType.GetCompoundStructure();
                            cs.SetLayerWidth(0, height);
                            newType.SetCompoundStructure(cs);

                            floorTypeDic.Add(height, newType);
                        }

                        var roof = _doc.Create.NewFloor(curveArray, newType, (Level)_doc.GetElement(sp.LevelId), false);
                        // Adding the same UniqueId twice throws, and that error goes to the catch
                        // below like any other per-space failure.
                        _roomRoofMap.Add(sp.UniqueId, roof.Id);
                        // The floor's offset above the level is set to its own thickness. Since a
                        // floor hangs down from its top, the block then spans from the level up to
                        // the room height.
                        roof.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).Set(newType.GetCompoundStructure().GetLayerWidth(0));
                    }
                    catch (Exception e)
                    {
                        // A failure for one space is logged and the loop goes on to the rest.
                        SharedData.Log.AddLine($@"Exception creating temporary floor for space '{space.Number} : {space.Name}': {e}", true);
                    }
                }

                // The control is built on the view stored in PreviewView by the first transaction
                // and returned after this transaction commits.
                var previewControl = new PreviewControl(_doc, PreviewView.Id) { IsManipulationEnabled = true };
                trans.Commit();
                return previewControl;
            }
        }

        /// <summary>
        /// Reports whether GetCompoundStructure can be called on the type without throwing; any
        /// exception counts as having no compound structure.
        /// </summary>
        private bool FloorHasCompoundStructure(FloorType ft)
        {
            try
            {
                ft.GetCompoundStructure();
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
