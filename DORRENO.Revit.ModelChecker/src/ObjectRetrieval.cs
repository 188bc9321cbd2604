/*
 * Collects Revit elements, views and linked documents with filtered element collectors, and builds
 * a list of unused types, families, view types and materials that could be purged.
 * GetAllByCategory and GetAllPlacedInstances are general query helpers, and the purge code reuses
 * them. GetPurgableElements calls one helper per element class and joins their results. Most purge
 * helpers take every type of a class, drop the type ids that placed instances reference, and in
 * some cases keep one type back when all types of a group would otherwise go. Material purging
 * removes materials from a candidate list as it finds them used, so the helpers that take the list
 * change it in place.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using Material = Autodesk.Revit.DB.Material;
#endregion

namespace DORRENO.Revit.ModelChecker.MCCommands
{
    public static class ObjectRetrieval
    {
        #region Other ObjectRetrievals
        /// <summary>
        /// Picks whether a category query returns element types, placed instances, or both.
        /// </summary>
        public enum ObjectHeirarchy
        {
            TypeOnly,
            InstanceOnly,
            TypeOrInstance
        }

        /// <summary>
        /// ViewIndependent keeps only model elements that are not owned by a single view, and Any
        /// applies no view filter.
        /// </summary>
        public enum ViewOption
        {
            ViewIndependent,
            Any
        }

        /// <summary>
        /// Curves keeps curve-driven elements, Points keeps elements that are not curve driven and
        /// have a point location, and Any applies no curve filter.
        /// </summary>
        public enum CurveOption
        {
            Curves,
            Points,
            Any
        }

        /// <summary>
        /// Filters the document by one built-in category and then narrows the collector by
        /// hierarchy and view ownership. When invert is true, the category filter is flipped, so
        /// every element outside the category passes. Grouped elements are dropped last unless
        /// includeGrouped is set.
        /// </summary>
        public static List<Element> GetAllByCategory(BuiltInCategory cat, ObjectHeirarchy hierarchy, Document doc, bool invert, bool includeGrouped, ViewOption viewOpt)
        {
            var collector = new FilteredElementCollector(doc).WherePasses(new ElementCategoryFilter(cat, invert));
            switch (hierarchy)
            {
                case ObjectHeirarchy.TypeOnly:
                    collector = collector.WhereElementIsElementType();
                    break;
                case ObjectHeirarchy.InstanceOnly:
                    collector = collector.WhereElementIsNotElementType();
                    break;
                case ObjectHeirarchy.TypeOrInstance:
                    break;
            }

            switch (viewOpt)
            {
                case ViewOption.ViewIndependent:
                    collector = collector.WhereElementIsViewIndependent();
                    break;
                case ViewOption.Any:
                    break;
            }

            // An element outside any group has GroupId equal to InvalidElementId, so this test
            // keeps only ungrouped elements when includeGrouped is false.
            return collector.Where(x => includeGrouped || x.GroupId == ElementId.InvalidElementId).ToList();
        }

        /// <summary>
        /// Gathers the placed instances of every type (FamilySymbol) of a family. Each instance is
        /// found by searching the symbol's category and matching its type id. The result is
        /// concatenated symbol by symbol, so instances appear grouped by type.
        /// </summary>
        public static List<Element> GetAllInstances(Family fam, UIDocument doc)
        {
            var elements = new List<Element>();
            var fSyms = from FamilySymbol fs in
                            new FilteredElementCollector(doc.Document).WherePasses(new FamilySymbolFilter(fam.Id))
                        select fs;

            foreach (var sym in fSyms)
            {
                // Filtering by the symbol's category first keeps the integer type-id comparison to
                // a smaller set of candidates.
                var allInstancesOfThisType = new FilteredElementCollector(doc.Document)
                    .WhereElementIsNotElementType()
                    .OfCategoryId(sym.Category.Id).Where(x => x.GetTypeId() != null && x.GetTypeId().IntegerValue == sym.Id.IntegerValue)
                    .ToList();

                if (allInstancesOfThisType.Count > 0)
                {
                    elements.AddRange(allInstancesOfThisType);
                }
            }

            return elements;
        }

        /// <summary>
        /// Returns placed, non-type elements that have a Location. curves, includeLines and
        /// includeGroupedElems pick which of these are kept. When includeGroups is set, every Group
        /// element is appended without the grouped-element check. The purge code calls this with
        /// Any, grouped elements included, groups and lines excluded, and view-independent only.
        /// </summary>
        public static List<Element> GetAllPlacedInstances(Document doc, CurveOption curves, bool includeGroupedElems, bool includeGroups, bool includeLines, bool viewIndependent)
        {
            var fec = new FilteredElementCollector(doc).WhereElementIsNotElementType();
            if (viewIndependent)
            {
                fec = fec.WhereElementIsViewIndependent();
            }

            ICollection<Element> elements;
            switch (curves)
            {
                case CurveOption.Any:
                    elements = fec.ToElements();
                    break;
                case CurveOption.Curves:
                    elements = fec.WhereElementIsCurveDriven().ToElements();
                    break;
                case CurveOption.Points:
                    // Passing true inverts the filter, so this collector keeps elements that are
                    // not curve driven.
                    var f = new ElementIsCurveDrivenFilter(true);
                    elements = fec.WherePasses(f).ToElements();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("curves", MCResources.Warning_InvalidCurveOption);
            }

            // Elements without a location are dropped here for every curve option.
            var elems = elements.Where(x => x.Location != null);

            var toReturn = new List<Element>();


            foreach (var elem in elems)
            {
                // In Points mode, only elements whose location is a LocationPoint pass.
                // includeLines is ignored here, because model curves never have point locations.
                if (curves == CurveOption.Points)
                {
                    if (elem.Location is LocationPoint &&
                        (includeGroupedElems || elem.GroupId == ElementId.InvalidElementId))
                    {
                        toReturn.Add(elem);
                    }
                }
                else
                {
                    if (includeLines)
                    {
                        if (includeGroupedElems || elem.GroupId == ElementId.InvalidElementId)
                        {
                            toReturn.Add(elem);
                        }
                    }
                    else
                    {
                        // With includeLines false, the four model-curve classes (line, arc, NURBS
                        // spline, ellipse) are skipped. Other curve-driven elements such as walls
                        // are still returned.
                        if (!(elem is ModelLine) && !(elem is ModelArc) && !(elem is ModelNurbSpline) &&
                            !(elem is ModelEllipse))
                        {
                            if (includeGroupedElems || elem.GroupId == ElementId.InvalidElementId)
                            {
                                toReturn.Add(elem);
                            }
                        }
                    }
                }
            }

            if (includeGroups)
            {
                var groups = new FilteredElementCollector(doc).OfClass(typeof(Group)).ToList();
                toReturn.AddRange(groups);
            }
            return toReturn;
        }

        /// <summary>
        /// Finds the documents open in the same application that are loaded as links of parentDoc.
        /// The short display names of the parent's Revit link references are matched against each
        /// linked document's file name. The match uses exact, case-sensitive string equality, so a
        /// link whose open document has a different file name is not returned.
        /// </summary>
        public static List<Document> GetLinkedDocs(Document parentDoc)
        {
            // Each external resource reference id is resolved to its element, and the cast on the
            // next line expects each one to be a RevitLinkType.
            var linkElems = ExternalResourceUtils.GetAllExternalResourceReferences(parentDoc, ExternalResourceTypes.BuiltInExternalResourceTypes.RevitLink).Select(parentDoc.GetElement);

            var linkNames = linkElems.Cast<RevitLinkType>().Select(x => x.GetExternalResourceReference(ExternalResourceTypes.BuiltInExternalResourceTypes.RevitLink).GetResourceShortDisplayName()).ToList();

            var linked = from Document doc in parentDoc.Application.Documents
                         where doc.IsLinked && linkNames.Any((fileName) =>
                         {
                             // Path.GetFileName returns null only for a null path, so a document
                             // without a path name is treated as no match instead of throwing.
                             var extractedFileName = Path.GetFileName(doc.PathName);
                             if (extractedFileName == null)
                                 return false;
                             return extractedFileName.Equals(fileName);


                         })
                         select doc;


            return linked.ToList();
        }
        #endregion

        #region Purge Implementation
        /// <summary>
        /// Concatenates the purge candidates from every per-class helper in a fixed order, so the
        /// result can hold many element kinds. The final bool passed to GetPurgableTypes decides
        /// whether one type is kept when none of that class's types is placed. Floors, pipes,
        /// stairs and dimensions keep one type, while cable trays, ceilings, groups and text notes
        /// can lose every type.
        /// </summary>
        public static List<Element> GetPurgableElements(Document doc)
        {
            var purgableElems = new List<Element>();
            purgableElems.AddRange(GetPurgableFamilies(doc));
            purgableElems.AddRange(GetPurgableViewtypes(doc));
            purgableElems.AddRange(GetPurgableTypes(typeof(CableTray), typeof(CableTrayType), doc, false));
            purgableElems.AddRange(GetPurgableTypes(typeof(Autodesk.Revit.DB.Ceiling), typeof(CeilingType), doc, false));
            purgableElems.AddRange(GetPurgableTypes(typeof(FilledRegion), typeof(FilledRegionType), doc, true));
            purgableElems.AddRange(GetPurgableTypes(typeof(Floor), typeof(FloorType), doc, true));
            purgableElems.AddRange(GetPurgableTypes(typeof(Pipe), typeof(PipeType), doc, true));
            purgableElems.AddRange(GetPurgableTypes(typeof(Railing), typeof(RailingType), doc, true));
            purgableElems.AddRange(GetPurgableRoofs(doc));
            purgableElems.AddRange(GetPurgableTypes(typeof(Stairs), typeof(StairsType), doc, true));
            purgableElems.AddRange(GetPurgableTypes(typeof(WallFoundation), typeof(WallFoundationType), doc, true));
            purgableElems.AddRange(GetPurgableTypes(typeof(Rebar), typeof(RebarBarType), doc, true));
            purgableElems.AddRange(GetPurgableTypes(typeof(AreaReinforcement), typeof(AreaReinforcementType), doc, true));
            purgableElems.AddRange(GetPurgableTypes(typeof(PathReinforcement), typeof(PathReinforcementType), doc, true));
            purgableElems.AddRange(GetPurgableTypes(typeof(FabricArea), typeof(FabricAreaType), doc, true));
            purgableElems.AddRange(GetPurgableWalls(doc));
            purgableElems.AddRange(GetPurgableTypes(typeof(Group), typeof(GroupType), doc, false));
            purgableElems.AddRange(GetPurgableTypes(typeof(Dimension), typeof(DimensionType), doc, true));
            purgableElems.AddRange(GetPurgableMaterials(doc));
            purgableElems.AddRange(GetPurgableTypes(typeof(TextNote), typeof(TextNoteType), doc, false));
            return purgableElems;
        }

        /// <summary>
        /// Returns views from several view classes, with duplicates removed. If placeableOnly is
        /// false, every View and ViewSheet is collected first. If it is true, only 3D, plan,
        /// schedule and section views are returned.
        /// </summary>
        public static List<View> GetAllViews(Document doc, bool placeableOnly)
        {
            var views = new List<View>();

            if (!placeableOnly)
            {
                views.AddRange(new FilteredElementCollector(doc)
                .OfClass(typeof(View)).ToList().Cast<View>().ToList());

                views.AddRange(new FilteredElementCollector(doc)
                    .OfClass(typeof(ViewSheet)).ToList().Cast<View>().ToList());
            }

            views.AddRange(new FilteredElementCollector(doc)
                .OfClass(typeof(View3D)).ToList().Cast<View>().ToList());

            views.AddRange(new FilteredElementCollector(doc)
                .OfClass(typeof(ViewPlan)).ToList().Cast<View>().ToList());

            views.AddRange(new FilteredElementCollector(doc)
                .OfClass(typeof(ViewSchedule)).ToList().Cast<View>().ToList());

            views.AddRange(new FilteredElementCollector(doc)
                .OfClass(typeof(ViewSection)).ToList().Cast<View>().ToList());

            // Collectors overlap (a plan is also a View), so views are grouped by integer id and
            // the first one kept. This way each view appears once, in the order it was first
            // added.
            return views.GroupBy(x => x.Id.IntegerValue).Select(g => g.First()).ToList();
        }


        /// <summary>
        /// Starts from every material in the document and removes each one found in use. Whatever
        /// remains is returned as purgeable. Usage is checked in two passes. The first covers
        /// materials on placed, view-independent elements. The second covers parameters and
        /// compound-structure layers of element types that none of those placed elements use.
        /// </summary>
        private static List<Material> GetPurgableMaterials(Document doc)
        {
            var materials = (new FilteredElementCollector(doc)
                .OfClass(typeof(Material)).ToList().Cast<Material>()).ToList();

            var matElems = GetAllPlacedInstances(doc, CurveOption.Any, true, false, false, true);
            // Holds the integer ids of types referenced by placed elements. The second pass checks
            // only types missing from this list.
            var typeElems = new List<int>();
            //remove any used in any element's parameters or profiles' materials
            var comparer = new MatCompare();
            foreach (var elem in matElems)
            {
                if (elem.GetTypeId().IntegerValue != ElementId.InvalidElementId.IntegerValue)
                {
                    if (!typeElems.Contains(elem.GetTypeId().IntegerValue))
                        typeElems.Add(elem.GetTypeId().IntegerValue);
                }
                // GetMaterialIds(false) and GetMaterialIds(true) are joined so that paint
                // materials count as used together with geometry materials. Distinct avoids repeat
                // lookups.
                var usedMaterialIds = elem.GetMaterialIds(false).Concat(elem.GetMaterialIds(true)).Distinct();
                foreach (var id in usedMaterialIds)
                {
                    var tempMat = doc.GetElement(id);
                    var m = tempMat as Material;
                    if (m != null)
                    {
                        // Contains uses the MatCompare comparer, but the removal below finds the
                        // list entry by integer element id. A material is taken out only when both
                        // checks agree.
                        if (materials.Contains(m, comparer))
                        {
                            var mat = materials.First(x => x.Id.IntegerValue == m.Id.IntegerValue);
                            materials.Remove(mat);
                        }
                    }
                }
            }

            //remove any material used in types not used for placement elements
            var unusedTypeIds = new FilteredElementCollector(doc).WhereElementIsElementType().WhereElementIsViewIndependent().Distinct().ToList();
            foreach (var utype in unusedTypeIds)
            {
                if (!typeElems.Contains(utype.Id.IntegerValue))
                {
                    // Materials can be referenced by ElementId parameters of the type, and for
                    // host types (walls, floors, roofs and the like) by compound-structure layers.
                    // Both sources are cleared.
                    RemoveMatsByParameter(utype, doc, materials, comparer);
                    var hostAtt = utype as HostObjAttributes;
                    if (hostAtt != null)
                        RemoveCsMaterials(hostAtt.GetCompoundStructure(), doc, materials, comparer);
                }

            }

            return materials;
        }

        /// <summary>
        /// Removes from mats each material assigned to a layer of the compound structure. A null
        /// structure, which hosts without layers return, is ignored.
        /// </summary>
        private static void RemoveCsMaterials(CompoundStructure cs, Document doc, List<Material> mats, MatCompare mc)
        {
            if (cs == null)
                return;
            foreach (var layer in cs.GetLayers())
            {
                // A layer with no material has an invalid id, and GetElement then yields no
                // Material, so the layer is skipped.
                var elem = doc.GetElement(layer.MaterialId);
                var m = elem as Material;
                if (m != null)
                {
                    if (mats.Contains(m, mc))
                    {
                        var mat = mats.First(x => x.Id.IntegerValue == m.Id.IntegerValue);
                        mats.Remove(mat);
                    }
                }
            }
        }

        /// <summary>
        /// Looks at every parameter of the element that stores an ElementId. If that id resolves to
        /// a Material still in mats, the material is removed. Other ElementId parameters, such as
        /// those that point at levels or types, fail the cast and are ignored.
        /// </summary>
        private static void RemoveMatsByParameter(Element e, Document doc, List<Material> mats, MatCompare mc)
        {
            foreach (Parameter t in e.Parameters)
            {
                if (t.StorageType == StorageType.ElementId)
                {
                    var mt1 = doc.GetElement(t.AsElementId());
                    var mt = mt1 as Material;
                    if (mt != null)
                    {
                        if (mats.Contains(mt, mc))
                        {
                            var mat = mats.First(x => x.Id.IntegerValue == mt.Id.IntegerValue);
                            mats.Remove(mat);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the elements of typeType whose ids are not referenced as a type id by any
        /// element of instType. When leaveOneType is set and every type is unused, the first type
        /// is kept. For example, three floor types with no floors placed give two candidates. With
        /// one floor placed on type A, B and C are returned and nothing is kept back.
        /// </summary>
        private static List<Element> GetPurgableTypes(Type instType, Type typeType, Document doc, bool leaveOneType)
        {
            var placed = (new FilteredElementCollector(doc)
                    .OfClass(instType).Where(x => x.GetTypeId().IntegerValue != ElementId.InvalidElementId.IntegerValue)
                    .Select(x => x.GetTypeId().IntegerValue)).Distinct().ToList();


            var allTypes = new FilteredElementCollector(doc)
                    .OfClass(typeType).ToList();

            var unusedTypes = allTypes.Where(x => !placed.Contains(x.Id.IntegerValue)).ToList();

            if (leaveOneType)
            {
                // The keep-one step runs only when nothing of this class is placed. If any type is
                // in use, all unused types are returned.
                if (unusedTypes.Count != 0)
                    if (unusedTypes.Count == allTypes.Count)
                        unusedTypes.Remove(unusedTypes[0]);
            }

            return unusedTypes;
        }

        /// <summary>
        /// Starts from every unused wall type and then, for each WallKind, keeps one type back when
        /// all types of that kind are unused. For example, if the document has two curtain-wall
        /// types and neither is placed, one of them is removed from the candidates, so the document
        /// keeps at least one type of each kind.
        /// </summary>
        private static List<Element> GetPurgableWalls(Document doc)
        {
            var purgableElems = GetPurgableTypes(typeof(Wall), typeof(WallType), doc, false);
            var wallTypes = new FilteredElementCollector(doc).OfClass(typeof(WallType)).ToList();
            var wallTypeDict = new Dictionary<WallKind, List<Element>>();
            foreach (var w in wallTypes)
            {
                var wall = w as WallType;
                if (wall != null)
                {
                    if (wallTypeDict.ContainsKey(wall.Kind))
                        wallTypeDict[wall.Kind].Add(wall);
                    else
                    {
                        var lst = new List<Element> { wall };
                        wallTypeDict.Add(wall.Kind, lst);
                    }
                }
            }

            // typesPerKind is only indexed when its count equals a non-empty group's count, so it
            // always has at least one entry there.
            foreach (var wk in wallTypeDict.Keys)
            {
                var typesPerKind = purgableElems.OfType<WallType>().Where(x => x.Kind == wk).ToList();
                if (wallTypeDict[wk].Count == typesPerKind.Count)
                    purgableElems.Remove(typesPerKind[0]);
            }

            return purgableElems;
        }

        /// <summary>
        /// Finds unused types in the Roofs category and then keeps one roof type back for each of
        /// two groups. Types with a compound structure are keyed "basic" and types without one are
        /// keyed "sloped". A group loses one candidate only when all of its types are unused.
        /// </summary>
        private static List<Element> GetPurgableRoofs(Document doc)
        {
            var purgableElems = GetPurgableByCategory(BuiltInCategory.OST_Roofs, doc);
            var roofTypes = new FilteredElementCollector(doc).OfClass(typeof(RoofType)).ToList();
            var roofTypeDict = new Dictionary<string, List<RoofType>>();
            foreach (var e in roofTypes)
            {
                var roof = e as RoofType;

                if (roof != null)
                {
                    // The presence of a compound structure is the only test that decides which key
                    // a roof type is grouped under.
                    if (roof.GetCompoundStructure() != null)
                    {
                        if (roofTypeDict.ContainsKey("basic"))
                            roofTypeDict["basic"].Add(roof);
                        else
                        {
                            var lst = new List<RoofType> { roof };
                            roofTypeDict.Add("basic", lst);
                        }
                    }
                    else
                    {
                        if (roofTypeDict.ContainsKey("sloped"))
                            roofTypeDict["sloped"].Add(roof);
                        else
                        {
                            var lst = new List<RoofType> { roof };
                            roofTypeDict.Add("sloped", lst);
                        }
                    }
                }
            }

            foreach (var key in roofTypeDict.Keys)
            {
                if (key == "basic")
                {
                    var typesPerKind = (purgableElems.OfType<RoofType>().Where(x => x.GetCompoundStructure() != null)).ToList();
                    if (roofTypeDict[key].Count == typesPerKind.Count)
                        purgableElems.Remove(typesPerKind[0]);
                }
                else
                {
                    var typesPerKind = (purgableElems.OfType<RoofType>().Where(x => x.GetCompoundStructure() == null)).ToList();
                    if (roofTypeDict[key].Count == typesPerKind.Count)
                        purgableElems.Remove(typesPerKind[0]);
                }
            }

            return purgableElems;

        }

        /// <summary>
        /// Unused family symbols come first. A family is then added when every one of its symbol
        /// ids is among those candidates and its IsUserCreated flag is true. All() returns true for
        /// an empty set, so a user-created family with no symbols is also added.
        /// </summary>
        private static List<Element> GetPurgableFamilies(Document doc)
        {
            var purgableElems = GetPurgableTypes(typeof(FamilyInstance), typeof(FamilySymbol), doc, false);
            var typeIds = purgableElems.Select(x => x.Id.IntegerValue).ToList();
            foreach (Family fam in new FilteredElementCollector(doc).OfClass(typeof(Family)))
            {
                if (fam.GetFamilySymbolIds().All((x) => typeIds.Contains(x.IntegerValue)))
                {
                    if (fam.IsUserCreated)
                    {
                        purgableElems.Add(fam);
                    }
                }
            }
            return purgableElems;
        }

        /// <summary>
        /// Takes the type ids referenced by every instance in the category, grouped ones included,
        /// and returns the category's types that none of those instances reference.
        /// </summary>
        private static List<Element> GetPurgableByCategory(BuiltInCategory cat, Document doc)
        {
            var placed = GetAllByCategory(cat, ObjectHeirarchy.InstanceOnly, doc, false, true, ViewOption.Any)
                .Where(x => x.GetTypeId().IntegerValue != ElementId.InvalidElementId.IntegerValue)
                .Select(x => x.GetTypeId().IntegerValue).ToList();
            return GetAllByCategory(cat, ObjectHeirarchy.TypeOnly, doc, false, true, ViewOption.Any)
                .Where(x => !placed.Contains(x.Id.IntegerValue)).Distinct().ToList();
        }

        /// <summary>
        /// Collects the type ids referenced by 3D, plan, schedule, section and sheet views. The
        /// view family types that none of them reference are candidates, except types of the
        /// excluded view families, which are never returned. Within each remaining family, if all
        /// of its types are unused, the first one is kept.
        /// </summary>
        private static List<ViewFamilyType> GetPurgableViewtypes(Document doc)
        {
            var view3DElems = new FilteredElementCollector(doc).OfClass(typeof(View3D))
                .Where(x => x.GetTypeId().IntegerValue != ElementId.InvalidElementId.IntegerValue)
                .Select(x => x.GetTypeId().IntegerValue).ToList();
            var viewPlanElems = new FilteredElementCollector(doc).OfClass(typeof(ViewPlan))
                .Where(x => x.GetTypeId().IntegerValue != ElementId.InvalidElementId.IntegerValue)
                .Select(x => x.GetTypeId().IntegerValue).ToList();
            var scheduleElems = new FilteredElementCollector(doc).OfClass(typeof(ViewSchedule))
                .Where(x => x.GetTypeId().IntegerValue != ElementId.InvalidElementId.IntegerValue)
                .Select(x => x.GetTypeId().IntegerValue).ToList();
            var vSectionElems = new FilteredElementCollector(doc).OfClass(typeof(ViewSection))
                .Where(x => x.GetTypeId().IntegerValue != ElementId.InvalidElementId.IntegerValue)
                .Select(x => x.GetTypeId().IntegerValue).ToList();
            var sheetElems = new FilteredElementCollector(doc).OfClass(typeof(ViewSheet))
                .Where(x => x.GetTypeId().IntegerValue != ElementId.InvalidElementId.IntegerValue)
                .Select(x => x.GetTypeId().IntegerValue).ToList();
            var vTypes = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().ToList();
            // vAll is the same list object as view3DElems, so the AddRange calls extend that list
            // in place with the other view classes' type ids.
            var vAll = view3DElems;
            vAll.AddRange(viewPlanElems);
            vAll.AddRange(scheduleElems);
            vAll.AddRange(vSectionElems);
            vAll.AddRange(sheetElems);

            // View family types of these families are left out of the purge result, whether they
            // are used or not.
            var excludedViewTypes = new List<ViewFamily>
            {
                ViewFamily.AreaPlan,
                ViewFamily.CeilingPlan,
                ViewFamily.Detail,
                ViewFamily.Drafting,
                ViewFamily.Elevation,
                ViewFamily.FloorPlan,
                ViewFamily.Legend,
                ViewFamily.Rendering,
                ViewFamily.Section,
                ViewFamily.ThreeDimensional,
            };

            var vTypesUn = vTypes.Where(x => !vAll.Contains(x.Id.IntegerValue)).Where(x => !excludedViewTypes.Contains(x.ViewFamily)).ToList();

            var viewtypeDict = new Dictionary<ViewFamily, List<ViewFamilyType>>();

            // Groups every view family type by family, excluded families included. A family whose
            // types are all excluded gets zero candidates, so its count never matches and nothing
            // is removed for it.
            foreach (var t in vTypes)
            {
                if (viewtypeDict.ContainsKey(t.ViewFamily))
                    viewtypeDict[t.ViewFamily].Add(t);
                else
                {
                    var lst = new List<ViewFamilyType> { t };
                    viewtypeDict.Add(t.ViewFamily, lst);
                }
            }

            foreach (var vf in viewtypeDict.Keys)
            {
                var typesPerKind = vTypesUn.Where(x => x.ViewFamily == vf).ToList();
                // For example, if a family has two types and both are unused candidates, the first
                // is removed from the result so one type of that family stays.
                if (viewtypeDict[vf].Count == typesPerKind.Count)
                    vTypesUn.Remove(typesPerKind[0]);
            }

            return vTypesUn;
        }

        #endregion
    }
}
