/*
 * Runs prebuilt checks on the model's settings. Each public method takes a check and a Revit
 * document, sets how the check's result is shown, and then fills the result with one row per item
 * found or with one summary text. Rows carry element ids but are marked as not showable in the
 * model. Every method wraps its work in a try block and hands any exception to Failed, which logs
 * it and puts an error message on the check's result.
 */
using System;
using System.Linq;

using Autodesk.Revit.DB;

using DORRENO.Revit.ModelChecker.MCCommon;

namespace DORRENO.Revit.ModelChecker.MCCommands.Overall
{
    using DORRENO.Revit.ModelChecker.MCCommon.Localization;
    using DORRENO.Revit.ModelChecker.MCCommon.PrebuiltConfig;
    using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

    public static class Settings
    {
        public static void AreaSchemes(CheckVM ck, Document revDoc)
        {
            try
            {
                // The condition is set first, so it stays in place even when the collector below
                // throws.
                ck.ResultCondition = CheckVM.ResultConditions.CountAndList;

                foreach (Element scheme in new FilteredElementCollector(revDoc).OfClass(typeof(AreaScheme)))
                {
                    ck.CheckResult.ListItems.Add(new ElementData { Name = SharedRevit.GetElementDisplayName(scheme), ID = scheme.Id.IntegerValue, AllowShow = false });
                }
            }
            catch (Exception ex)
            {
                Failed(ck, "area schemes", ex);
            }
        }

        public static void DesignOptions(CheckVM ck, Document revDoc)
        {
            try
            {
                // The cast runs before the condition is set, so options of another type throw here
                // and Failed reports the error with the condition unchanged.
                OptionsDesignOptions opt = (OptionsDesignOptions)ck.PrebuiltOptions;
                ck.ResultCondition = CheckVM.ResultConditions.CountAndList;

                foreach (DesignOption option in new FilteredElementCollector(revDoc).OfClass(typeof(DesignOption)).Cast<DesignOption>())
                {
                    ElementData newItem = new ElementData { Name = SharedRevit.GetElementDisplayName(option), ID = option.Id.IntegerValue, AllowShow = false };
                    // With counts on, each option gets one extra collector that counts its
                    // elements; for example, three design options mean three more scans of the
                    // model.
                    if (opt.ShowCounts)
                        newItem.ItemsCount = new FilteredElementCollector(revDoc).WherePasses(new ElementDesignOptionFilter(option.Id)).GetElementCount();

                    ck.CheckResult.ListItems.Add(newItem);
                }

                // The count column is shown only when the counts were filled in.
                ck.CheckResult.ShowCountColumn = opt.ShowCounts;
            }
            catch (Exception ex)
            {
                Failed(ck, "design options", ex);
            }
        }

        public static void LineStyles(CheckVM ck, Document revDoc)
        {
            try
            {
                ck.ResultCondition = CheckVM.ResultConditions.CountAndList;

                // the line styles are the subcategories of the lines category
                foreach (Category style in revDoc.Settings.Categories.get_Item(BuiltInCategory.OST_Lines).SubCategories)
                {
                    // Line style rows carry the bare subcategory name, with no Lines prefix.
                    ck.CheckResult.ListItems.Add(new ElementData { Name = style.Name, ID = style.Id.IntegerValue, AllowShow = false });
                }
            }
            catch (Exception ex)
            {
                Failed(ck, "line styles", ex);
            }
        }

        public static void ObjectStyles(CheckVM ck, Document revDoc)
        {
            try
            {
                ck.ResultCondition = CheckVM.ResultConditions.CountAndList;

                // the object styles added to the categories (the subcategories), line styles apart
                foreach (Category cat in revDoc.Settings.Categories.Cast<Category>().Where(x => x.Id.IntegerValue != (int)BuiltInCategory.OST_Lines))
                {
                    // Rows are named "category : subcategory", so a subcategory Frame of Doors
                    // gives "Doors : Frame"; a category without subcategories adds no row.
                    foreach (Category style in cat.SubCategories)
                    {
                        ck.CheckResult.ListItems.Add(new ElementData { Name = cat.Name + " : " + style.Name, ID = style.Id.IntegerValue, AllowShow = false });
                    }
                }
            }
            catch (Exception ex)
            {
                Failed(ck, "object styles", ex);
            }
        }

        public static void ProjectInformation(CheckVM ck, Document revDoc)
        {
            try
            {
                ck.ResultCondition = CheckVM.ResultConditions.CountAndList;

                Element pInfo = revDoc.ProjectInformation;
                // Every parameter of the project information element becomes a row, ordered by
                // parameter name.
                foreach (Parameter p in pInfo.Parameters.Cast<Parameter>().OrderBy(x => x.Definition.Name))
                {
                    // All rows share the project information element's id and differ only in name
                    // and value.
                    ElementData newItem = new ElementData
                    {
                        Name        = p.Definition.Name,
                        ID          = pInfo.Id.IntegerValue,
                        AllowShow   = false,
                        Value       = SharedRevit.GetParamValue(p, true, true, revDoc)
                    };

                    ck.CheckResult.ListItems.Add(newItem);
                }

                // Turns on the value column so the parameter values appear in the list.
                ck.CheckResult.ShowValues = true;
            }
            catch (Exception ex)
            {
                Failed(ck, "project information", ex);
            }
        }

        public static void AreaComputation(CheckVM ck, Document revDoc)
        {
            try
            {
                ck.ResultCondition = CheckVM.ResultConditions.CountOnly;
                // There is no list here: the result is a single text that tells whether volumes
                // are computed as well as areas.
                ck.CheckResult.ResultCustomValue = AreaVolumeSettings.GetAreaVolumeSettings(revDoc).ComputeVolumes ? "Areas and Volumes" : "Areas only";
            }
            catch (Exception ex)
            {
                Failed(ck, "area computation", ex);
            }
        }

        public static void BrowserOrganization(CheckVM ck, Document revDoc)
        {
            try
            {
                ck.ResultCondition = CheckVM.ResultConditions.CountAndList;

                // the organizations in use for the views and the sheets
                foreach (Element org in new[]
                {
                    Autodesk.Revit.DB.BrowserOrganization.GetCurrentBrowserOrganizationForViews(revDoc),
                    Autodesk.Revit.DB.BrowserOrganization.GetCurrentBrowserOrganizationForSheets(revDoc)
                }.GroupBy(x => x.Id.IntegerValue).Select(x => x.First()))
                {
                    // Grouping by id keeps one row when views and sheets use the same organization
                    // element, so the list holds one or two rows; a null organization throws on
                    // its Id and goes to Failed.
                    ck.CheckResult.ListItems.Add(new ElementData { Name = SharedRevit.GetElementDisplayName(org), ID = org.Id.IntegerValue, AllowShow = false });
                }
            }
            catch (Exception ex)
            {
                Failed(ck, "browser organization", ex);
            }
        }

        public static void ProjectCoordinates(CheckVM ck, Document revDoc)
        {
            try
            {
                ck.ResultCondition = CheckVM.ResultConditions.CountOnly;

                // the position of the project origin in the active location's shared coordinates
                ProjectLocation location = revDoc.ActiveProjectLocation;
                // GetProjectPosition at XYZ.Zero gives the north/south and east/west offsets, the
                // elevation, and the angle in radians.
                ProjectPosition position = location.GetProjectPosition(XYZ.Zero);
                // Lengths are formatted in metric or imperial units according to the shared
                // setting.
                UnitConverter.UnitTypes units = SharedData.UseMetric ? UnitConverter.UnitTypes.Metric : UnitConverter.UnitTypes.Imperial;

                // The angle is converted from radians to degrees and rounded to three places: 0.5
                // rad gives 0.5 × 180 / π = 28.6479, shown as 28.648°.
                ck.CheckResult.ResultCustomValue = string.Format("{0}: N/S {1}, E/W {2}, {3} {4}, {5}\u00B0",
                    location.Name,
                    UnitConverter.GetFormattedValue(position.NorthSouth, units),
                    UnitConverter.GetFormattedValue(position.EastWest, units),
                    MCResources.Label_Elevation,
                    UnitConverter.GetFormattedValue(position.Elevation, units),
                    Math.Round(position.Angle * 180 / Math.PI, 3));
            }
            catch (Exception ex)
            {
                Failed(ck, "project coordinates", ex);
            }
        }

        internal static void Failed(CheckVM ck, string checkName, Exception ex)
        {
            // The log gets the English check name and the full exception text, while the result
            // shown to the user gets the check's title and only the exception message.
            SharedData.Log.AddLine($"Exception in {checkName}: {ex}", true);
            ck.CheckResult.ErrorMessage = PrebuiltCheckVM.GetTitle(ck.CheckType) + ": " + ex.Message;
        }
    }
}
