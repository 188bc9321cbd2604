/*
 * Two model checks fill a CheckVM's result list from a Revit document. Worksets lists every user
 * workset, optionally with an element count. WorksetPlacement flags links that share a workset
 * with anything else, and levels or grids on a workset that also holds other elements. Both set
 * ResultCondition before returning early, so a document that is not workshared gives an empty
 * list. Any exception is passed to Settings.Failed with a label.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

using DORRENO.Revit.ModelChecker.MCCommon;

namespace DORRENO.Revit.ModelChecker.MCCommands.Overall
{
    using DORRENO.Revit.ModelChecker.MCCommon.PrebuiltConfig;
    using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

    public static class Workshare
    {
        public static void Worksets(CheckVM ck, Document revDoc)
        {
            try
            {
                // If PrebuiltOptions is not an OptionsWorksets, the cast throws, and the catch
                // below reports it.
                OptionsWorksets opt = (OptionsWorksets)ck.PrebuiltOptions;
                ck.ResultCondition = CheckVM.ResultConditions.CountAndList;
                if (!revDoc.IsWorkshared)
                    return;

                foreach (Workset workset in new FilteredWorksetCollector(revDoc).OfKind(WorksetKind.UserWorkset))
                {
                    // A workset is not an element, so the row gets the invalid id (-1) and cannot
                    // be shown.
                    ElementData newItem = new ElementData { Name = workset.Name, ID = ElementId.InvalidElementId.IntegerValue, AllowShow = false };
                    if (opt.ShowCounts)
                        newItem.ItemsCount = new FilteredElementCollector(revDoc).WherePasses(new ElementWorksetFilter(workset.Id)).GetElementCount();

                    ck.CheckResult.ListItems.Add(newItem);
                }

                ck.CheckResult.ShowCountColumn = opt.ShowCounts;
            }
            catch (Exception ex)
            {
                Settings.Failed(ck, "worksets", ex);
            }
        }

        public static void WorksetPlacement(CheckVM ck, Document revDoc)
        {
            try
            {
                ck.ResultCondition = CheckVM.ResultConditions.CountAndList;
                if (!revDoc.IsWorkshared)
                    return;

                // a link is expected alone on its workset, levels and grids on worksets that hold only levels and grids
                Dictionary<int, string> worksets = new FilteredWorksetCollector(revDoc).OfKind(WorksetKind.UserWorkset).ToDictionary(x => x.Id.IntegerValue, x => x.Name);
                // The ContainsKey filter drops elements on non-user worksets, so only user
                // worksets form groups.
                foreach (IGrouping<int, Element> onWorkset in new FilteredElementCollector(revDoc).WhereElementIsNotElementType()
                    .Where(x => worksets.ContainsKey(x.WorksetId.IntegerValue)).GroupBy(x => x.WorksetId.IntegerValue))
                {
                    List<Element> elements = onWorkset.ToList();
                    // With 3 levels and 1 grid, onlyDatums is true and nothing is flagged. Add one
                    // wall, and all four datums are flagged.
                    bool onlyDatums = elements.All(IsDatum);
                    // A link is flagged whenever anything else shares its workset, even another
                    // link, so two links on one workset are both listed.
                    foreach (Element misplaced in elements.Where(x => (IsLink(x) && elements.Count > 1) || (IsDatum(x) && !onlyDatums)))
                    {
                        ck.CheckResult.ListItems.Add(new ElementData { Name = SharedRevit.GetElementDisplayName(misplaced), ID = misplaced.Id.IntegerValue, AllowShow = true, Value = worksets[onWorkset.Key] });
                    }
                }

                ck.CheckResult.ShowValues = true;
            }
            catch (Exception ex)
            {
                Settings.Failed(ck, "workset placement", ex);
            }
        }

        private static bool IsLink(Element e)
        {
            // This counts Revit links and linked CAD instances, but not imported ones.
            return e is RevitLinkInstance || (e is ImportInstance import && import.IsLinked);
        }

        private static bool IsDatum(Element e)
        {
            // An element without a category never counts as a datum.
            return e.Category != null && (e.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Levels || e.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Grids);
        }
    }
}
