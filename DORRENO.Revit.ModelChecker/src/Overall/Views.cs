/*
 * Runs prebuilt checks on the model's views. Each method sets the check's result condition, lists
 * the matching views as rows, and hands any exception to Settings.Failed for logging and the error
 * message. GetViewData builds every row, with the view's name and id, and marks it as showable in
 * the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

using DORRENO.Revit.ModelChecker.MCCommon;

namespace DORRENO.Revit.ModelChecker.MCCommands.Overall
{
    using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

    public static class Views
    {
        public static void ViewsNotOnSheets(CheckVM ck, Document revDoc)
        {
            try
            {
                ck.ResultCondition = CheckVM.ResultConditions.CountAndList;

                // the views placed on sheets, and the schedules through their sheet instances
                HashSet<ElementId> placed = new HashSet<ElementId>(new FilteredElementCollector(revDoc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().SelectMany(x => x.GetAllPlacedViews()));
                // Schedules are added through the ids of their sheet instances, and the hash set
                // drops any id already present.
                placed.UnionWith(new FilteredElementCollector(revDoc).OfClass(typeof(ScheduleSheetInstance)).Cast<ScheduleSheetInstance>().Select(x => x.ScheduleId));

                // A view is listed when it is not a template, is not in the placed set and is not
                // a titleblock revision schedule.
                foreach (View view in ObjectRetrieval.GetAllViews(revDoc, true).Where(x => !x.IsTemplate && !placed.Contains(x.Id) && !(x is ViewSchedule schedule && schedule.IsTitleblockRevisionSchedule)))
                {
                    ck.CheckResult.ListItems.Add(GetViewData(view));
                }
            }
            catch (Exception ex)
            {
                Settings.Failed(ck, "views not on sheets", ex);
            }
        }

        public static void ViewsHiddenElements(CheckVM ck, Document revDoc)
        {
            try
            {
                ck.ResultCondition = CheckVM.ResultConditions.CountAndList;

                // count the elements hidden in each view: every element is tested in every view
                List<Element> elements = new FilteredElementCollector(revDoc).WhereElementIsNotElementType().Where(x => x.Category != null).ToList();
                // Schedules and templates are skipped, and elements without a category were
                // already left out of the list above.
                foreach (View view in ObjectRetrieval.GetAllViews(revDoc, true).Where(x => !x.IsTemplate && !(x is ViewSchedule)))
                {
                    // The cost grows as elements times views: 2,000 elements in 150 views make
                    // 300,000 IsHidden calls.
                    int count = elements.Count(x => x.IsHidden(view));
                    // Views with no hidden elements add no row, so every listed view has a count
                    // of at least one.
                    if (count == 0)
                        continue;

                    ElementData newItem = GetViewData(view);
                    newItem.ItemsCount = count;
                    ck.CheckResult.ListItems.Add(newItem);
                }

                ck.CheckResult.ShowCountColumn = true;
            }
            catch (Exception ex)
            {
                Settings.Failed(ck, "views with hidden elements", ex);
            }
        }

        public static void Legends(CheckVM ck, Document revDoc)
        {
            try
            {
                ck.ResultCondition = CheckVM.ResultConditions.CountAndList;

                foreach (View view in new FilteredElementCollector(revDoc).OfClass(typeof(View)).Cast<View>().Where(x => x.ViewType == ViewType.Legend && !x.IsTemplate))
                {
                    ck.CheckResult.ListItems.Add(GetViewData(view));
                }
            }
            catch (Exception ex)
            {
                Settings.Failed(ck, "legends", ex);
            }
        }

        private static ElementData GetViewData(View view)
        {
            // These rows are marked as showable, unlike the rows of the settings checks.
            return new ElementData { Name = SharedRevit.GetViewName(view), ID = view.Id.IntegerValue, AllowShow = true };
        }
    }
}
