/*
 * Runs a set of model checks against a Revit document, each writing its result into the CheckVM it
 * is given. Each check first sets ck.ResultCondition to say how the result is shown. It then fills
 * either ResultCustomValue or ElementData rows in ck.CheckResult.ListItems. Each check catches its
 * own exceptions, logs them through SharedData.Log and writes a localized message into
 * CheckResult.ErrorMessage instead of throwing. The family size check opens each editable family
 * and saves a temporary copy to measure it, with a FailuresProcessing handler attached only for
 * that span to clear warnings and roll back errors.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

using DORRENO.Revit.ModelChecker.MCCommon;

namespace DORRENO.Revit.ModelChecker.MCCommands.Overall
{
    using DORRENO.Revit.ModelChecker.MCCommon.Localization;
    using DORRENO.Revit.ModelChecker.MCCommon.PrebuiltConfig;
    using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

    public static class General
    {
		/// <summary>
		/// Reports the model file size as text in ResultCustomValue rather than as a list. The path
		/// comes from revDoc.PathName unless its root contains "360", in which case a copy is
		/// searched for under the user's local collaboration cache folder for the running Revit
		/// version.
		/// </summary>
		public static void FileSize(CheckVM ck, Document revDoc)
        {
            try
            {
                ck.ResultCondition = CheckVM.ResultConditions.CountOnly;

                // pull the path from central when in the cloud and we cannot get the path from the document itself
                string analysisPath = revDoc.PathName;
                // GetFullPathRoot returns the text before the first ":/" or ":\", so
                // "X360:/Folder/m.rvt" gives "X360" and matches, while "C:\Models\m.rvt" gives "C"
                // and does not.
                if (GetFullPathRoot(revDoc.PathName).Contains("360"))
                {
                    // The cached copy is named after the central model's GUID plus ".rvt", so the
                    // search uses that name rather than the document's own file name.
                    string workshareFileName = revDoc.WorksharingCentralGUID + ".rvt";
                    string centralCacheFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Autodesk", "Revit", "Autodesk Revit " + revDoc.Application.VersionNumber, "CollaborationCache");
                    // Searches all subfolders and takes the first match whose folder is not named
                    // "CentralCache". When nothing matches, analysisPath becomes null, File.Exists
                    // below returns false and the not-found text is shown.
                    analysisPath = Directory.GetFiles(centralCacheFolder, workshareFileName, SearchOption.AllDirectories).FirstOrDefault(x => new FileInfo(x).Directory?.Name != "CentralCache");
                }

                // try to open the file size
                if (File.Exists(analysisPath))
                {
                    FileInfo file = new FileInfo(analysisPath ?? throw new InvalidOperationException("Analysis path was null"));
                    // Bytes are divided by 1,048,576 (1024 × 1024) and rounded to two places, so a
                    // 1,572,864-byte file gives 1.5 and the text "1.5 MB".
                    decimal fileSizeMb = Math.Round(file.Length / (decimal)1048576, 2);

                    string fileSizeFinal = fileSizeMb + " MB";
                    ck.CheckResult.ResultCustomValue = fileSizeFinal;
                }
                else
                {
                    ck.CheckResult.ResultCustomValue = MCResources.DefaultText_FileResultFileNotFound;
                }
            }
            catch (Exception fileEx)
            {
                SharedData.Log.AddLine($"Exception in file size: {fileEx}", true);
                ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_FileSizeFailed, fileEx);
            }
        }

		public static void Purge(CheckVM ck, Document revDoc)
        {
            try
            {
                ck.ResultCondition = CheckVM.ResultConditions.CountOnly;

                // Adds one row per element returned by ObjectRetrieval.GetPurgableElements; with
                // CountOnly the number of rows is the reported result.
                foreach(Element purgableElement in ObjectRetrieval.GetPurgableElements(revDoc))
                {
                    ElementData newItem = new ElementData
                    {
                        Name        = SharedRevit.GetElementDisplayName(purgableElement),
                        ID          = purgableElement.Id.IntegerValue,
                        AllowShow   = false
                    };

                    ck.CheckResult.ListItems.Add(newItem);
                }
            }
            catch (Exception purgeEx)
            {
                SharedData.Log.AddLine($"Exception in purge: {purgeEx}", true);
                ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_PurgeCheckFailed, purgeEx);
            }
        }
      
		/// <summary>
		/// Adds one row per warning in the document, and OptionsWarnings.ShowList decides whether
		/// the rows are listed or only counted. The cast throws if PrebuiltOptions is of another
		/// type, and the catch turns that into the error message.
		/// </summary>
		public static void Warnings(CheckVM ck, Document revDoc)
        {
            try
            {
                OptionsWarnings opt = (OptionsWarnings)ck.PrebuiltOptions;
                ck.ResultCondition = opt.ShowList ? CheckVM.ResultConditions.CountAndList : CheckVM.ResultConditions.CountOnly;

                // get warnings for the project
                foreach (FailureMessage message in revDoc.GetWarnings())
                {
                    // A warning is not tied to one element here, so every row carries
                    // InvalidElementId and only the description text tells the rows apart.
                    ElementData newItem = new ElementData
                    { 
                        Name        = message.GetDescriptionText(),
                        ID          = ElementId.InvalidElementId.IntegerValue,
                        AllowShow   = false
                    };

                    ck.CheckResult.ListItems.Add(newItem);
                }
            }
            catch(Exception wEx)
            {
                SharedData.Log.AddLine($"Exception in warnings: {wEx}", true);
                ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_WarningCheckFailed, wEx);
            }
        }

		/// <summary>
		/// Passes only when the file name without extension matches the configured FileNamePattern;
		/// a failure is recorded by adding a single blank ElementData under FailMatchingElements.
		/// </summary>
		public static void FileName(CheckVM ck, Document revDoc)
        {
            try
            {
                ck.ResultCondition = CheckVM.ResultConditions.FailMatchingElements;

                // An unsaved document has an empty PathName, which gives an empty name and fails
                // the check without running the regex. Regex.IsMatch finds a match anywhere in the
                // name unless the pattern is anchored with ^ and $.
                string docFileName = Path.GetFileNameWithoutExtension(revDoc.PathName);

                // check the file name
                if (string.IsNullOrEmpty(docFileName) || !Regex.IsMatch(docFileName, ((OptionsFileName)ck.PrebuiltOptions).FileNamePattern))
                    ck.CheckResult.ListItems.Add(new ElementData());
            }
            catch (Exception fNameEx)
            {
                SharedData.Log.AddLine($"Exception in file name: {fNameEx}", true);
                ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_FileNameCheckFailed, fNameEx);
            }
        }

        /// <summary>
        /// For each phase, counts the non-type, view-independent elements whose status in that
        /// phase is New, meaning they were created in it. Each phase becomes one row with its count
        /// in ItemsCount.
        /// </summary>
        public static void PhaseElements(CheckVM ck, Document revDoc)
        {
            try
            {
                ck.ResultCondition = CheckVM.ResultConditions.CountAndList;

                foreach (Phase phase in new FilteredElementCollector(revDoc).OfClass(typeof(Phase)).Cast<Phase>())
                {
                    ElementPhaseStatusFilter elemPhase = new ElementPhaseStatusFilter(phase.Id, ElementOnPhaseStatus.New);
                    // WhereElementIsViewIndependent leaves out view-specific elements, so
                    // annotation drawn in a single view does not add to a phase's count.
                    int count = new FilteredElementCollector(revDoc).WhereElementIsNotElementType().WhereElementIsViewIndependent().WherePasses(elemPhase).Count();
                    ElementData newItem = new ElementData
                    {
                        Name = phase.Name,
                        ID = ElementId.InvalidElementId.IntegerValue,
                        ItemsCount = count,
                        AllowShow = false
                    };
                    ck.CheckResult.ListItems.Add(newItem);
                }

                // Shows ItemsCount as a column, since the per-phase counts are the result here
                // rather than the number of rows.
                ck.CheckResult.ShowCountColumn = true;
            }
            catch (Exception exception)
            {
                SharedData.Log.AddLine($"Exception in phase elements: {exception}", true);
                ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_PhaseElementsFailed, exception);
            }

        }

        /// <summary>
        /// Groups every element type by its keynote value and lists each non-empty keynote with the
        /// number of types using it. For example, three types keyed "A1" and one keyed "B2" give
        /// two rows with counts 3 and 1. Types whose value is null or empty are dropped by the
        /// Where filter.
        /// </summary>
        public static void Keynotes(CheckVM ck, Document revDoc)
        {
            try
            {
                ck.ResultCondition = CheckVM.ResultConditions.CountAndList;

                foreach (IGrouping<string, Element> keynote in new FilteredElementCollector(revDoc)
                    .WhereElementIsElementType().ToElements()
                    .GroupBy(GetKeynoteValue)
                    .Where(x => !String.IsNullOrEmpty(x.Key)))
                {
                    ElementData newItem = new ElementData
                    {
                        Name = keynote.Key,
                        ID = ElementId.InvalidElementId.IntegerValue,
                        ItemsCount = keynote.Count(),
                        AllowShow = false
                    };
                    ck.CheckResult.ListItems.Add(newItem);
                }

                ck.CheckResult.ShowCountColumn = true;
            }
            catch (Exception exception)
            {
                SharedData.Log.AddLine($"Exception in keynotes: {exception}", true);
                ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_KeynotesFailed, exception);
            }

        }

        /// <summary>
        /// Reports the version name and build of the running Revit application, joined by a space,
        /// rather than anything stored in the model.
        /// </summary>
        public static void RevitVersion(CheckVM ck, Document revDoc)
        {
            try
            {
                ck.ResultCondition = CheckVM.ResultConditions.CountOnly;
                ck.CheckResult.ResultCustomValue = revDoc.Application.VersionName + " " + revDoc.Application.VersionBuild;
            }
            catch (Exception ex)
            {
                SharedData.Log.AddLine($"Exception in Revit version: {ex}", true);
                ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_RevitVersionFailed, ex);
            }
        }

        /// <summary>
        /// Reports the shared parameters file path from the running application's settings, so the
        /// value depends on the machine running the check, not on the model.
        /// </summary>
        public static void SharedParametersFile(CheckVM ck, Document revDoc)
        {
            try
            {
                ck.ResultCondition = CheckVM.ResultConditions.CountOnly;
                ck.CheckResult.ResultCustomValue = revDoc.Application.SharedParametersFilename;
            }
            catch (Exception ex)
            {
                SharedData.Log.AddLine($"Exception in shared parameters file: {ex}", true);
                ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_SharedParametersFailed, ex);
            }
        }

        /// <summary>
        /// Measures every editable family by saving a temporary copy of it. Lists the measured
        /// families largest first with their size in KB and writes the sum of those sizes to
        /// ResultCustomValue.
        /// </summary>
        public static void TenLargestFamilies(CheckVM ck, Document revDoc)
        {
            try
            {
                // Summed only over families that were measured, so a family whose measurement
                // threw is missing from both the total and the list.
                double totalSize = 0;
                ck.ResultCondition = CheckVM.ResultConditions.CountAndList;

                // calculate the family size of each editable family
                var dict = new System.Collections.Generic.Dictionary<Family, double>();
                foreach (Family f in new FilteredElementCollector(revDoc).OfClass(typeof(Family)).Cast<Family>().Where(x => x.IsEditable))
                {
                    // A failure on one family appends its message to ErrorMessage with += and the
                    // loop moves on to the next family. The outer catch assigns ErrorMessage with
                    // =, replacing any messages appended here.
                    try
                    {
                        dict.Add(f, GetFileSizeInKb(f));
                    }
                    catch (Exception exception)
                    {
                        SharedData.Log.AddLine($"Exception in ten largest families internal: {exception}", true);
                        ck.CheckResult.ErrorMessage += String.Format(MCResources.Warning_ErrorGettingFamilySize, f.Name, exception.Message);
                    }
                }

                // add the families ordered by size
                foreach (var pair in dict.OrderByDescending(x => x.Value))
                {
                    // Sizes are formatted with "#,##0.##", so 1234.567 is shown as "1,234.57 KB"
                    // and 12.5 as "12.5 KB".
                    ElementData newItem = new ElementData
                    {
                        Name = SharedRevit.GetElementDisplayName(pair.Key),
                        ID = pair.Key.Id.IntegerValue,
                        AllowShow = false,
                        Value = Math.Round(pair.Value, 2).ToString("#,##0.##") + " KB"
                    };

                    totalSize += pair.Value;
                    ck.CheckResult.ListItems.Add(newItem);
                }

                // options
                ck.CheckResult.NonCountedItemsListMode = CheckResultVM.ListMode.Value;
                ck.CheckResult.ShowValues = true;
                ck.CheckResult.ValueSorting = ListSortDirection.Descending;
                string totalSizeString = Math.Round(totalSize, 2).ToString("#,##0.##") + " KB";
                ck.CheckResult.ResultCustomValue = totalSizeString;
            }
            catch (Exception exception)
            {
                SharedData.Log.AddLine($"Exception in ten largest families: {exception}", true);
                ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_GetFamilySizesFailed, exception);
            }
        }

        /// <summary>
        /// Returns the string of the first of the two built-in parameters present on the element,
        /// or null when neither exists; Keynotes drops null and empty results.
        /// </summary>
        private static string GetKeynoteValue(Element e)
        {
            // attempt to get parameters with both known built in ids for keynotes
            Parameter parameter = e.get_Parameter((BuiltInParameter)(-1140418))
                                  ?? e.get_Parameter((BuiltInParameter)(-1140422));

            return parameter?.AsString();
        }

        /// <summary>
        /// Opens the family as its own document and saves it to the temp folder. Reads the saved
        /// file's length in KB (bytes / 1024, so 51,200 bytes gives 50), closes the family without
        /// saving and deletes the copy.
        /// </summary>
        private static double GetFileSizeInKb(Family f)
        {
            // because we cannot set the SaveAsOptions compact file flag to false
            // we must setup a warning catcher and reset the values to the expected values
            f.Document.Application.FailuresProcessing += Application_FailuresProcessing;

            try
            {
                Document fDoc = f.Document.EditFamily(f);
                // Appending the current time as a file time gives each call its own file name;
                // OverwriteExistingFile covers a leftover file with the same name.
                string newLocation = Path.Combine(Path.GetTempPath(), f.Name + DateTime.Now.ToFileTime() + ".rfa");

                fDoc.SaveAs(ModelPathUtils.ConvertUserVisiblePathToModelPath(newLocation),
                    new SaveAsOptions { OverwriteExistingFile = true });

                FileInfo fileInfo = new FileInfo(newLocation);
                double kb = fileInfo.Length / 1024d;
                // Close(false) discards the opened family document without saving it; the copy is
                // deleted only after its size has been read.
                fDoc.Close(false);

                File.Delete(newLocation);
                return kb;
            }
            finally
            {
                f.Document.Application.FailuresProcessing -= Application_FailuresProcessing;
            }
        }

        /// <summary>
        /// Deletes every warning, and for any error or corruption failure sets the failures to be
        /// cleared after rollback. Any severity other than the four listed throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static void Application_FailuresProcessing(object sender, FailuresProcessingEventArgs e)
        {
            // get some failures to process
            foreach (FailureMessageAccessor fma in e.GetFailuresAccessor().GetFailureMessages())
            {
                switch (fma.GetSeverity())
                {
                    case FailureSeverity.Warning:
                        e.GetFailuresAccessor().DeleteWarning(fma);
                        break;

                    case FailureSeverity.Error:
                    case FailureSeverity.DocumentCorruption:
                        e.GetFailuresAccessor().SetFailureHandlingOptions(
                            e.GetFailuresAccessor().GetFailureHandlingOptions().SetClearAfterRollback(true));
                        break;

                    case FailureSeverity.None:
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // set to roll back if errors were still made
            if (e.GetFailuresAccessor().GetFailureHandlingOptions().GetClearAfterRollback())
            {
                // ClearAfterRollback is read back as the sign that the Error branch ran; only then
                // is the result changed to ProceedWithRollBack, and otherwise the processing
                // result is left as it was.
                e.SetProcessingResult(FailureProcessingResult.ProceedWithRollBack);
            }
        }

        /// <summary>
        /// Checks ":/" before ":\" and returns the text before the first occurrence, or an empty
        /// string when the path contains neither separator.
        /// </summary>
        private static string GetFullPathRoot(string docPath)
        {
            if(docPath.Contains(@":/"))
            {
                return docPath.Split(new string[] { @":/" }, StringSplitOptions.RemoveEmptyEntries)[0];
            }
            else if (docPath.Contains(@":\"))
            {
                return docPath.Split(new string[] { @":\" }, StringSplitOptions.RemoveEmptyEntries)[0];
            }

            return string.Empty;
        }
    }
}
