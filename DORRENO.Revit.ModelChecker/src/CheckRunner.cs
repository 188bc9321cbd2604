/*
 * Runs a batch of configured model checks over Revit documents and gathers the outcome into one
 * report view model. RunAllChecks finds or opens each listed file and can add its linked
 * documents. It skips any document already reported, then runs every enabled check with a progress
 * window kept current. Built-in check types are handed to dedicated routines. Custom checks go
 * through GetElements, which turns filter rows into Revit ElementFilters via GetInclusionFilter
 * and GetRevitFilter, collects the matches, and narrows them in memory with the Process*Filters
 * passes in a fixed order. Filter problems are written to the check's result message instead of
 * being thrown, while open failures are gathered and shown in one dialog at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using BIT.GraphicElements;
using DORRENO.Revit.ModelChecker.MCCommands.Overall;
using DORRENO.Revit.ModelChecker.MCCommon;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;
using Document = Autodesk.Revit.DB.Document;
using FamilyInstance = Autodesk.Revit.DB.FamilyInstance;
using FilterRule = Autodesk.Revit.DB.FilterRule;

namespace DORRENO.Revit.ModelChecker.MCCommands
{
    /// <summary>
    /// Holds the run options and configuration for one batch, and builds a fresh ReportRunVM each
    /// time RunAllChecks is called; the other methods are private helpers that fill the CheckVM
    /// objects owned by that report.
    /// </summary>
    public class CheckRunner
    {
        /// <summary>
        /// Module tag passed to SharedData.Log.AddLine so that log lines written by the filter
        /// passes can be told apart from other modules' output.
        /// </summary>
        private const string _modCode = "CR";
        /// <summary>
        /// Configuration handed to every FileReportVM built during a run; it also decides which
        /// checks exist and which of them have RunCheck set.
        /// </summary>
        private readonly ConfigurationVM _cfg;
        /// <summary>
        /// Result of the latest RunAllChecks call, reassigned at the start of each run, so a caller
        /// should read it only after the call returns.
        /// </summary>
        public ReportRunVM CheckResults { get; set; }
        /// <summary>
        /// Supplies FileList, the ordered set of files to check, each carrying its path and whether
        /// its links should be checked too.
        /// </summary>
        public BatchVM RunOptions { get; set; }

        /// <summary>
        /// Only stores the two arguments; nothing is opened or validated until RunAllChecks is
        /// called.
        /// </summary>
        public CheckRunner(BatchVM runOptions, ConfigurationVM config)
        {
            RunOptions = runOptions;
            _cfg = config;
        }

        /// <summary>
        /// For each listed file it gets a document, adds linked documents when asked, drops
        /// documents already in CheckResults, and runs every enabled check of a fresh FileReportVM
        /// against each remaining document. Per-document progress goes from 5 to 95 across the
        /// checks, then jumps to 100. Documents this method opened are closed unsaved at the end of
        /// their file's turn. Open failures are listed in an error dialog once all files are done.
        /// </summary>
        public void RunAllChecks()
        {
            if (_cfg == null)
                AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_FailedTitle, MCResources.Warning_InvalidConfig, AutodeskMessagebox.AutodeskMessageboxImages.Warning, null, AutodeskMessagebox.AutodeskMessageboxResults.OK, AutodeskMessagebox.AutodeskMessageboxResults.OK);

            // Collects one MCError per file that could not be found or opened, so the user sees a
            // single dialog at the end instead of one per file.
            var errors = new List<MCError>();
            var progress = new Dlg_Progress();
            // Setting Owner to the host process's main window handle ties the modeless WPF
            // progress window to the application window, which keeps it in front of that window
            // while the batch runs.
            var windowPlacement = new WindowInteropHelper(progress) { Owner = Process.GetCurrentProcess().MainWindowHandle };
            progress.Show();

            // Each UpdateProgress call takes a value and label for the current document, then a
            // value and label for the whole batch; later per-check calls pass -1 and an empty
            // string for the batch pair.
            progress.UpdateProgress(0, MCResources.ProgressSteps_Initializing, 0, MCResources.ProgressSteps_Initializing);
            // Percentage for the document being checked; it is reset to 5 for every document,
            // including each linked one.
            double actualProgress = 0;
            // One-based counter of input files, used for both the "(n/total)" label and the
            // overall bar; linked documents of the same file share its number.
            double iterationDoc = 0;
            progress.UpdateProgress(actualProgress, MCResources.ProgressSteps_Reading, actualProgress, MCResources.ProgressSteps_Reading);

            // A new report each run, so results from an earlier call are never mixed in.
            CheckResults = new ReportRunVM { RunDate = DateTime.Now, Config = _cfg };

            foreach (var fileSetting in RunOptions.FileList)
            {
                bool closeFile;
                Exception exOpen;
                // closeFile comes back true only when FindRevitDoc had to open the file itself, so
                // documents the user already had open stay open afterwards.
                var doc = FindRevitDoc(fileSetting, out closeFile, out exOpen);
                if (doc == null)
                {
                    // The exception is kept with the formatted message so the error dialog can
                    // show why the open failed; the rest of the loop body is skipped for this
                    // file.
                    errors.Add(new MCError(string.Format(MCResources.Warning_OpenFailed, fileSetting.FilePath), exOpen));
                    continue;
                }

                // The host document goes first, so it is reported before its links and is the one
                // the display text names without the link designator.
                var allDocs = new List<Document>() { doc };
                if (fileSetting.CheckLinks)
                    allDocs.AddRange(ObjectRetrieval.GetLinkedDocs(doc));

                // don't want to check it twice! keep a track of completed docs
                var completedDocs = CheckResults.FileResults.Select(x => x.RevitFile).ToList();
                // The match is on PathName against the RevitFile of reports already added. For
                // example, if files A and B both link C, then C is checked while A is processed
                // and dropped from B's list. A file that appears twice in FileList is checked only
                // once.
                var dupeDocs = allDocs.Where(x => completedDocs.Contains(x.PathName)).ToList();
                if (dupeDocs.Count > 0)
                    dupeDocs.ForEach(x => allDocs.Remove(x));

                // Incremented even when every document of this file was a duplicate, so the
                // "(n/total)" numbering stays in step with FileList.
                iterationDoc++;
                foreach (var d in allDocs)
                {
                    // A new FileReportVM for each document builds its own set of CheckVM objects
                    // from the configuration, so results for a host and its links stay separate.
                    var fileResult = new FileReportVM(_cfg, d.PathName);
                    actualProgress = 5;
                    // Gives labels like "(2/3) Tower.rvt" for the host, or the link designator, a
                    // space and the file name for a linked document.
                    var displayText = $"({iterationDoc}/{RunOptions.FileList.Count}) {(d == doc ? Path.GetFileName(d.PathName) : MCResources.Label_LinkDesignator + " " + Path.GetFileName(d.PathName))}";
                    // The overall bar shows finished files: with four files, the second shows (2 -
                    // 1) / 4 * 100 = 25 while its documents are checked.
                    progress.UpdateProgress(actualProgress, MCResources.ProgressSteps_BeginSectionChecks, (iterationDoc - 1) / RunOptions.FileList.Count * 100, displayText);
                    // Only checks switched on in the configuration run; disabled ones stay in the
                    // report with CheckWasRun left as they were built.
                    var checks = fileResult.GetAllChecks().Where(x => x.RunCheck).ToList();
                    // Shares 90 points among the enabled checks: 9 checks advance 10 each, taking
                    // the bar from 5 to 95. With no enabled checks the double division gives
                    // infinity, but the loop below then never runs.
                    var iteration = 90d / checks.Count;
                    foreach (var ck in checks)
                    {
                        progress.UpdateProgress(actualProgress, MCResources.ProgressSteps_RunningCheck + ": " + ck.Name, -1, "");
                        // RunCheck writes its findings straight into ck.CheckResult; an exception
                        // from it is not caught here and ends the whole run.
                        RunCheck(ck, d);
                        // Set only after RunCheck returns, so the report can tell a check that ran
                        // and found nothing from one that never ran.
                        ck.CheckResult.CheckWasRun = true;
                        actualProgress += iteration;
                        progress.UpdateProgress(actualProgress, MCResources.ProgressSteps_RunningCheck + ": " + ck.Name, -1, "");
                    }

                    progress.UpdateProgress(actualProgress, MCResources.ProgressSteps_Finalizing, -1, "");
                    progress.UpdateProgress(100, MCResources.ProgressSteps_Complete, -1, "");
                    
                    // Adding the report after its checks are done is what makes this document
                    // visible to the duplicate test for later files.
                    CheckResults.FileResults.Add(fileResult);
                }

                // Closes without saving and only for documents this method opened; linked
                // documents fetched through the host are not closed here.
                if (closeFile)
                    doc.Close(false);
            }
            progress.UpdateProgress(100, MCResources.ProgressSteps_Complete, 100, MCResources.ProgressSteps_FullComplete);

            progress.Close();

            // The dialog is modal and comes after the progress window is closed, so the two
            // windows never show at the same time.
            if (errors.Count > 0)
            {
                var ed = new Dlg_Errors(errors);
                ed.ShowDialog();
            }
        }

        /// <summary>
        /// Custom checks collect elements through GetElements and turn them into list items based
        /// on ResultCondition. Every other check type is passed to a dedicated routine that fills
        /// ck itself. An unhandled CheckType throws ArgumentOutOfRangeException.
        /// </summary>
        private void RunCheck(CheckVM ck, Document revitDoc)
        {
            switch (ck.CheckType)
            {
                case CheckVM.CheckTypes.Custom:
                    var aggElements = GetElements(ck, revitDoc);  //gets all elements to check (based on filter settings)

                    switch (ck.ResultCondition)
                    {
                        // Both conditions record one list item per matching element; whether that
                        // means failure or just a count is decided from ResultCondition by whoever
                        // reads CheckResult.
                        case CheckVM.ResultConditions.FailMatchingElements:
                        case CheckVM.ResultConditions.CountOnly:
                            foreach (var aggElement in aggElements)
                            {
                                // AllowShow is true only for elements with a Location, so element
                                // types, views and other elements without one cannot be shown from
                                // the report.
                                var editor = new ElementData
                                {
                                    Name = SharedRevit.GetElementDisplayName(aggElement),
                                    ID = aggElement.Id.IntegerValue,
                                    AllowShow = aggElement.Location != null
                                };
                                ck.CheckResult.ListItems.Add(editor);
                            }
                            break;
                        // The check fails only when nothing matched: a single empty ElementData is
                        // added then, and when elements are found the list stays empty.
                        case CheckVM.ResultConditions.FailNoElements:
                            if (aggElements.Count == 0)
                                ck.CheckResult.ListItems.Add(new ElementData());
                            break;
                        // Like the plain list, but each row also gets category, family and type
                        // names so the report can show them in columns.
                        case CheckVM.ResultConditions.CountAndList:
                            foreach (var aggElement in aggElements)
                            {
                                // Only view templates clear this flag; every other element in this
                                // branch stays showable even without a Location.
                                var allowShow = true;
                                var editor = new ElementData
                                {
                                    ID = aggElement.Id.IntegerValue,
                                    CategoryName = aggElement.Category == null ? string.Empty : aggElement.Category.Name
                                };
                                // Pattern cases are tested top to bottom, and FamilySymbol derives
                                // from ElementType, so the FamilySymbol case has to come before
                                // the ElementType case or symbols would lose their family name.
                                switch (aggElement)
                                {
                                    case Family fam:
                                        editor.FamilyName = aggElement.Name;
                                        break;
                                    // For a type row the family name comes from the parent family
                                    // and the type name from the symbol itself.
                                    case FamilySymbol fs:
                                        editor.FamilyName = fs.Family.Name;
                                        editor.TypeName = aggElement.Name;
                                        break;
                                    // Instances take both names from their symbol, so every
                                    // instance of one type shows the same family and type.
                                    case FamilyInstance fi:
                                        editor.FamilyName = fi.Symbol.Family.Name;
                                        editor.TypeName = fi.Symbol.Name;
                                        break;
                                    case ElementType _:
                                        editor.TypeName = aggElement.Name;
                                        break;
                                    // A template gets the fixed "Template" family label and cannot
                                    // be shown. TypeName is the ViewType enum name passed through
                                    // SharedData.ExpandByCapitals, and Name is the view name, so
                                    // the fallback below is skipped for views.
                                    case View v:
                                        if (v.IsTemplate)
                                        {
                                            editor.FamilyName = "Template";
                                            allowShow = false;
                                        }
                                        editor.TypeName = SharedData.ExpandByCapitals(v.ViewType.ToString());
                                        editor.Name = v.Name;
                                        break;
                                    default:
                                        // Any other element looks up its type through GetTypeId;
                                        // failures are swallowed so that one odd element leaves
                                        // its type column blank instead of stopping the listing.
                                        try
                                        {
                                            var typeEl = aggElement.Document.GetElement(aggElement.GetTypeId());
                                            if (typeEl != null)
                                                editor.TypeName = typeEl.Name;
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                }

                                // Family, type and default rows never set Name above, so they get
                                // the same display name the plain list uses.
                                if (string.IsNullOrEmpty(editor.Name))
                                    editor.Name = SharedRevit.GetElementDisplayName(aggElement);

                                editor.AllowShow = allowShow;
                                ck.CheckResult.ListItems.Add(editor);
                            }
                            break;
                    }

                    // Custom checks end here; the cases below each hand the whole check to a
                    // single routine that reads revitDoc and writes into ck.
                    return;
                case CheckVM.CheckTypes.AreaSpaceSchemes:
                    Overall.Settings.AreaSchemes(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.DesignOptions:
                    Overall.Settings.DesignOptions(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.FileSize:
                    Overall.General.FileSize(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.LineStyles:
                    Overall.Settings.LineStyles(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.ObjectStyles:
                    Overall.Settings.ObjectStyles(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.ProjectInformation:
                    Overall.Settings.ProjectInformation(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.RasterImages:
                    Overall.Links.RasterImages(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.UnusedElements:
                    Overall.General.Purge(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.ViewsNotOnSheets:
                    Overall.Views.ViewsNotOnSheets(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.ViewsWithHiddenElements:
                    Overall.Views.ViewsHiddenElements(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.VolumeComputations:
                    Overall.Settings.AreaComputation(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.WarningCount:
                    Overall.General.Warnings(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.Worksets:
                    Overall.Workshare.Worksets(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.WorksetPlacement:
                    Overall.Workshare.WorksetPlacement(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.FileName:
                    Overall.General.FileName(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.LinkedCad:
                    Overall.Links.LinkedCad(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.PinnedLinks:
                    Overall.Links.PinnedLinks(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.LinkMethod:
                    Overall.Links.LinkMethod(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.BrowserOrganization:
                    Overall.Settings.BrowserOrganization(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.PhaseElements:
                    Overall.General.PhaseElements(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.Keynotes:
                    Overall.General.Keynotes(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.Legends:
                    Overall.Views.Legends(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.RevitVersion:
                    Overall.General.RevitVersion(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.SharedParametersFile:
                    Overall.General.SharedParametersFile(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.ProjectCoordinates:
                    Overall.Settings.ProjectCoordinates(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.ImportedSkp:
                    Overall.Links.ImportedSkp(ck, revitDoc);
                    return;
                case CheckVM.CheckTypes.TenLargestFamilies:
                    Overall.General.TenLargestFamilies(ck, revitDoc);
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Turns one filter row into a Revit ElementFilter that the collector can apply before any
        /// element is built. It returns null when the row is handled by a later in-memory pass,
        /// when nothing matches, or when a lookup or parse fails. Several failures also set
        /// ErrorMessage on the owning check's result. The caller skips null, so such a row places
        /// no restriction on the collector.
        /// </summary>
        private ElementFilter GetRevitFilter(Document revDoc, FilterVM flt)
        {
            var cat = flt.Category;
            switch (cat)
            {
                //Elements
                case FilterVM.Categories.Category:
                    // Category rows only work on the name property; any other property, or a
                    // condition not listed below, falls through to null.
                    if (flt.Property == MCResources.Label_Name)
                    {
                        switch (flt.Condition)
                        {
                            case FilterVM.Conditions.Equal:
                                // Case-insensitive matching scans every category and takes the
                                // first name match; the case-sensitive path asks the categories
                                // collection by name directly.
                                var findCat = flt.CaseInsensitive
                                    ? revDoc.Settings.Categories.Cast<Category>().FirstOrDefault(x => x.Name.Equals(flt.Value, StringComparison.CurrentCultureIgnoreCase))
                                    : revDoc.Settings.Categories.get_Item(flt.Value);
                                // A missing category is reported on the check, and the break leads
                                // to the null return at the end.
                                if (findCat == null)
                                {
                                    flt.Check.CheckResult.ErrorMessage = string.Format(MCResources.Warning_CategoryNotFound, flt.Value);
                                    break;
                                }
                                return new ElementCategoryFilter(findCat.Id);
                            case FilterVM.Conditions.NotEqual:
                                // Builds the list of every category except the named one, so "not
                                // Walls" becomes a multicategory filter over all other categories.
                                var exceptCats = revDoc.Settings.Categories.Cast<Category>().Where(x => flt.CaseInsensitive ? !x.Name.Equals(flt.Value, StringComparison.CurrentCultureIgnoreCase) : x.Name != flt.Value).Select(x => x.Id).ToList();
                                if (exceptCats.Count <= 0)
                                    break;
                                return new ElementMulticategoryFilter(exceptCats);
                            case FilterVM.Conditions.Contains:
                                // Case-insensitive Contains uses CompareInfo.IndexOf with
                                // IgnoreCase under the UI culture, so the value "door" finds a
                                // category called "Doors"; the plain path uses ordinal
                                // String.Contains.
                                var containCats = revDoc.Settings.Categories.Cast<Category>().Where(x => flt.CaseInsensitive ? CultureInfo.CurrentUICulture.CompareInfo.IndexOf(x.Name, flt.Value, CompareOptions.IgnoreCase) >= 0 : x.Name.Contains(flt.Value)).Select(x => x.Id).ToList();
                                if (containCats.Count <= 0)
                                    break;
                                return new ElementMulticategoryFilter(containCats);
                            case FilterVM.Conditions.DoesNotContain:
                                // The complement of Contains: the filter lists every category
                                // whose name does not hold the value.
                                var exceptContains = revDoc.Settings.Categories.Cast<Category>().Where(x => flt.CaseInsensitive ? CultureInfo.CurrentUICulture.CompareInfo.IndexOf(x.Name, flt.Value, CompareOptions.IgnoreCase) < 0 : !x.Name.Contains(flt.Value)).Select(x => x.Id).ToList();
                                if (exceptContains.Count <= 0)
                                    break;
                                return new ElementMulticategoryFilter(exceptContains);
                        }
                    }
                    break;

                //Design Options
                case FilterVM.Categories.DesignOption:
                    // All design options in the document are loaded once and reused by every
                    // condition below.
                    var allDesignOptions = new FilteredElementCollector(revDoc).OfClass(typeof(DesignOption)).Cast<DesignOption>().ToList();

                    switch (flt.Condition)
                    {
                        case FilterVM.Conditions.Equal:
                        case FilterVM.Conditions.NotEqual:
                            // Names are compared after removing the localized primary-option tag
                            // and trimming, so a value written without the tag still matches the
                            // primary option.
                            var designOption = allDesignOptions.Where(x =>
                            {
                                var doValue = x.Name.Replace(MCResources.Label_DesignOptionPrimaryTag, string.Empty).Trim();
                                return flt.CaseInsensitive
                                    ? doValue.Equals(flt.Value.Trim(), StringComparison.CurrentCultureIgnoreCase)
                                    : doValue == flt.Value.Trim();
                            }).ToList();
                            // Only Equal and NotEqual report a missing option; the other
                            // conditions below just return null when nothing matches.
                            if (!designOption.Any())
                            {
                                flt.Check.CheckResult.ErrorMessage = string.Format(MCResources.Warning_OptionNotFound, flt.Value);
                                break;
                            }

                            // ElementDesignOptionFilter's second argument inverts it, so NotEqual
                            // passes elements that are not in that option.
                            if (designOption.Count == 1)
                                return new ElementDesignOptionFilter(designOption[0].Id, flt.Condition == FilterVM.Conditions.NotEqual);

                            // Several options can share a name across option sets. Equal ORs them,
                            // so an element in any of them passes. NotEqual ANDs the inverted
                            // filters, so with two options named "A" only elements in neither one
                            // pass.
                            var doFilters = designOption.Select(x => new ElementDesignOptionFilter(x.Id, flt.Condition == FilterVM.Conditions.NotEqual)).Cast<ElementFilter>().ToList();
                            return flt.Condition == FilterVM.Conditions.NotEqual ? (ElementFilter)new LogicalAndFilter(doFilters) : new LogicalOrFilter(doFilters);

                        // Contains ORs one filter per option whose stripped name holds the value;
                        // no match gives null and no error.
                        case FilterVM.Conditions.Contains:
                            var containOption = allDesignOptions.Where(x =>
                            {
                                var doValue = x.Name.Replace(MCResources.Label_DesignOptionPrimaryTag, string.Empty).Trim();
                                return flt.CaseInsensitive
                                    ? CultureInfo.CurrentUICulture.CompareInfo.IndexOf(doValue, flt.Value, CompareOptions.IgnoreCase) >= 0
                                    : doValue.Contains(flt.Value);
                            }).Select(x => new ElementDesignOptionFilter(x.Id)).Cast<ElementFilter>().ToList();
                            if (containOption.Count <= 0)
                                break;
                            return new LogicalOrFilter(containOption);
                        // DoesNotContain passes elements that sit in any option whose name lacks
                        // the value, not elements outside design options.
                        case FilterVM.Conditions.DoesNotContain:
                            var notContain = allDesignOptions.Where(x =>
                            {
                                var doValue = x.Name.Replace(MCResources.Label_DesignOptionPrimaryTag, string.Empty).Trim();
                                return flt.CaseInsensitive
                                    ? CultureInfo.CurrentUICulture.CompareInfo.IndexOf(doValue, flt.Value, CompareOptions.IgnoreCase) < 0
                                    : !doValue.Contains(flt.Value);
                            }).Select(x => new ElementDesignOptionFilter(x.Id)).Cast<ElementFilter>().ToList();
                            if (notContain.Count <= 0)
                                break;
                            return new LogicalOrFilter(notContain);
                        // Defined ORs a filter for every design option, so any element placed in
                        // some option passes; a document without options gives null.
                        case FilterVM.Conditions.Defined:
                            var anyDo = new List<ElementFilter>();
                            foreach (var dOption in allDesignOptions)
                            {
                                anyDo.Add(new ElementDesignOptionFilter(dOption.Id));
                            }
                            if (anyDo.Count <= 0)
                                break;
                            return new LogicalOrFilter(anyDo);
                        // Undefined builds an element-id parameter rule on a fixed built-in
                        // parameter id and passes elements whose value for it equals
                        // InvalidElementId.
                        case FilterVM.Conditions.Undefined:
                            var idParam1 = (BuiltInParameter)(-1013201);
                            var pvp1 = new ParameterValueProvider(new ElementId(idParam1));
                            FilterNumericRuleEvaluator fnre1 = new FilterNumericEquals();
                            return new ElementParameterFilter(new FilterElementIdRule(pvp1, fnre1, ElementId.InvalidElementId));
                        // The pattern comes straight from the row value; an invalid pattern makes
                        // the Regex constructor throw, and that exception leaves this method.
                        case FilterVM.Conditions.MatchesRegex:
                        case FilterVM.Conditions.DoesNotMatchRegex:
                            var regex1 = new Regex(flt.Value);
                            var startDo = new List<ElementFilter>();
                            foreach (var dOption in allDesignOptions.Where(x =>
                                flt.Condition == FilterVM.Conditions.MatchesRegex
                                    ? regex1.IsMatch(x.Name.Replace(MCResources.Label_DesignOptionPrimaryTag, string.Empty).Trim())
                                    : !regex1.IsMatch(x.Name.Replace(MCResources.Label_DesignOptionPrimaryTag, string.Empty).Trim())))
                            {
                                startDo.Add(new ElementDesignOptionFilter(dOption.Id));
                            }

                            if (startDo.Count <= 0)
                                break;
                            return new LogicalOrFilter(startDo);
                    }
                    break;

                //General
                case FilterVM.Categories.Family:
                    // In-place family rows are left to ProcessInPlaceFilters; returning null here
                    // keeps them from restricting the collector.
                    if (flt.Property == MCResources.Label_InPlace)  // Already handled outside of query filtering
                        return null;

                    // Families are matched by name under the chosen condition, and a condition not
                    // listed leaves foundFams null so no filter is made.
                    var allFamilies = new FilteredElementCollector(revDoc).OfClass(typeof(Family)).ToList();
                    List<Family> foundFams = null;
                    switch (flt.Condition)
                    {
                        case FilterVM.Conditions.Equal:
                            foundFams = allFamilies.Where(x => flt.CaseInsensitive ? x.Name.Equals(flt.Value, StringComparison.CurrentCultureIgnoreCase) : x.Name == flt.Value).Cast<Family>().ToList();
                            break;
                        case FilterVM.Conditions.NotEqual:
                            foundFams = allFamilies.Where(x => flt.CaseInsensitive ? !x.Name.Equals(flt.Value, StringComparison.CurrentCultureIgnoreCase) : x.Name != flt.Value).Cast<Family>().ToList();
                            break;
                        case FilterVM.Conditions.Contains:
                            foundFams = allFamilies.Where(x => flt.CaseInsensitive ? CultureInfo.CurrentUICulture.CompareInfo.IndexOf(x.Name, flt.Value, CompareOptions.IgnoreCase) >= 0 : x.Name.Contains(flt.Value)).Cast<Family>().ToList();
                            break;
                        case FilterVM.Conditions.DoesNotContain:
                            foundFams = allFamilies.Where(x => flt.CaseInsensitive ? CultureInfo.CurrentUICulture.CompareInfo.IndexOf(x.Name, flt.Value, CompareOptions.IgnoreCase) < 0 : !x.Name.Contains(flt.Value)).Cast<Family>().ToList();
                            break;
                        case FilterVM.Conditions.MatchesRegex:
                        case FilterVM.Conditions.DoesNotMatchRegex:
                            var regex1 = new Regex(flt.Value);
                            foundFams = allFamilies.Where(x => flt.Condition == FilterVM.Conditions.MatchesRegex ? regex1.IsMatch(x.Name) : !regex1.IsMatch(x.Name)).Cast<Family>().ToList();
                            break;
                    }
                    // Each matched family gives one FamilySymbolFilter for its types plus one
                    // FamilyInstanceFilter per type for placed instances. A family with three
                    // types therefore adds four alternatives to the OR.
                    if (foundFams != null && foundFams.Count > 0)
                    {
                        var foundFamFilters = new List<ElementFilter>();
                        foreach (var fam in foundFams)
                        {
                            foundFamFilters.Add(new FamilySymbolFilter(fam.Id));
                            foreach (ElementId et in fam.GetFamilySymbolIds())
                            {
                                foundFamFilters.Add(new FamilyInstanceFilter(revDoc, et));
                            }
                        }
                        // Counts of one only come from a single family with no types; no matches
                        // at all return null without an error message.
                        switch (foundFamFilters.Count)
                        {
                            case 0:
                                break;
                            case 1:
                                return foundFamFilters[0];
                            default:
                                return new LogicalOrFilter(foundFamFilters);
                        }
                    }
                    break;
                case FilterVM.Categories.TypeOrInstance:
                    // Value "1" or the localized true label, compared case-insensitively, gives
                    // the non-inverted ElementIsElementTypeFilter, which passes element types. Any
                    // other value gives the inverted filter, which passes non-type elements.
                    var isType = !(flt.Value.ToLower() == MCResources.Label_True.ToLower() | flt.Value == "1");
                    if (isType)
                        return new ElementIsElementTypeFilter(true);
                    return new ElementIsElementTypeFilter();

                //Levels
                case FilterVM.Categories.Level:
                    // Every level is loaded once; the name branch matches by text and the other
                    // branch compares elevations.
                    var allLevels = new FilteredElementCollector(revDoc).OfClass(typeof(Level)).Cast<Level>().ToList();
                    List<Level> foundLevels = null;
                    if (flt.Property == MCResources.Label_Name)
                    {
                        switch (flt.Condition)
                        {
                            case FilterVM.Conditions.Equal:
                                foundLevels = allLevels.Where(x => flt.CaseInsensitive ? x.Name.Equals(flt.Value, StringComparison.CurrentCultureIgnoreCase) : x.Name == flt.Value).ToList();
                                break;
                            case FilterVM.Conditions.NotEqual:
                                foundLevels = allLevels.Where(x => flt.CaseInsensitive ? !x.Name.Equals(flt.Value, StringComparison.CurrentCultureIgnoreCase) : x.Name != flt.Value).ToList();
                                break;
                            case FilterVM.Conditions.Contains:
                                // These two Contains cases use the current culture, where most
                                // other name matches in this method use the UI culture.
                                foundLevels = allLevels.Where(x => flt.CaseInsensitive ? CultureInfo.CurrentCulture.CompareInfo.IndexOf(x.Name, flt.Value, CompareOptions.IgnoreCase) >= 0 : x.Name.Contains(flt.Value)).ToList();
                                break;
                            case FilterVM.Conditions.DoesNotContain:
                                foundLevels = allLevels.Where(x => flt.CaseInsensitive ? CultureInfo.CurrentCulture.CompareInfo.IndexOf(x.Name, flt.Value, CompareOptions.IgnoreCase) < 0 : !x.Name.Contains(flt.Value)).ToList();
                                break;
                            case FilterVM.Conditions.MatchesRegex:
                            case FilterVM.Conditions.DoesNotMatchRegex:
                                var regex1 = new Regex(flt.Value);
                                foundLevels = allLevels.Where(x => flt.Condition == FilterVM.Conditions.MatchesRegex ? regex1.IsMatch(x.Name) : !regex1.IsMatch(x.Name)).ToList();
                                break;
                            // Defined keeps every level, so the filters built below pass anything
                            // tied to any level.
                            case FilterVM.Conditions.Defined:
                                foundLevels = allLevels;
                                break;
                            // Undefined makes an element-id parameter rule on a fixed built-in
                            // parameter and passes elements whose value equals InvalidElementId.
                            case FilterVM.Conditions.Undefined:
                                var idParam10 = (BuiltInParameter)(-1001952);
                                var pvp1 = new ParameterValueProvider(new ElementId(idParam10));
                                FilterNumericRuleEvaluator fnre1 = new FilterNumericEquals();
                                return new ElementParameterFilter(new FilterElementIdRule(pvp1, fnre1, ElementId.InvalidElementId));
                        }
                    }
                    else
                    {
                        // Any property other than the name compares elevation. It is rounded to
                        // three decimals and checked against the value parsed with the invariant
                        // culture for every level, so an elevation of 3.0004 equals "3". A value
                        // that does not parse throws FormatException.
                        switch (flt.Condition)
                        {
                            case FilterVM.Conditions.Equal:
                                foundLevels = allLevels.Where(x => Math.Round(x.Elevation, 3) == double.Parse(flt.Value, CultureInfo.InvariantCulture)).ToList();
                                break;
                            case FilterVM.Conditions.NotEqual:
                                foundLevels = allLevels.Where(x => Math.Round(x.Elevation, 3) != double.Parse(flt.Value, CultureInfo.InvariantCulture)).ToList();
                                break;
                            case FilterVM.Conditions.GreaterThan:
                                foundLevels = allLevels.Where(x => Math.Round(x.Elevation, 3) > double.Parse(flt.Value, CultureInfo.InvariantCulture)).ToList();
                                break;
                            case FilterVM.Conditions.LessThan:
                                foundLevels = allLevels.Where(x => Math.Round(x.Elevation, 3) < double.Parse(flt.Value, CultureInfo.InvariantCulture)).ToList();
                                break;
                            case FilterVM.Conditions.GreaterOrEqual:
                                foundLevels = allLevels.Where(x => Math.Round(x.Elevation, 3) >= double.Parse(flt.Value, CultureInfo.InvariantCulture)).ToList();
                                break;
                            case FilterVM.Conditions.LessOrEqual:
                                foundLevels = allLevels.Where(x => Math.Round(x.Elevation, 3) <= double.Parse(flt.Value, CultureInfo.InvariantCulture)).ToList();
                                break;
                        }
                    }

                    // No level found, including a condition the branch does not handle, becomes a
                    // non-showable row with InvalidElementId on the check. It reads like "level
                    // not found" and echoes the filter, with an elevation value formatted in
                    // metric or imperial units.
                    if (foundLevels == null || foundLevels.Count == 0)
                    {
                        var displayText = string.Join(" ", new List<string>()
                        {
                            SharedData.GetCategoryDisplay(flt.Category),
                            flt.Property,
                            SharedData.GetConditionDisplay(flt.Condition),
                            flt.Property == MCResources.Label_Elevation ? UnitConverter.GetFormattedValue(double.Parse(flt.Value, CultureInfo.InvariantCulture), SharedData.UseMetric ? UnitConverter.UnitTypes.Metric : UnitConverter.UnitTypes.Imperial) : flt.Value
                        });
                        // This row sits in ListItems with the matched elements, so the report
                        // shows the unmatched level rather than a separate error message.
                        var edt = new ElementData
                        {
                            AllowShow = false,
                            ID = ElementId.InvalidElementId.IntegerValue,
                            Name = string.Format(MCResources.Warning_LevelNotFound, displayText)
                        };
                        flt.Check.CheckResult.ListItems.Add(edt);
                        break;
                    }

                    // Each level adds seven alternatives: the direct level filter, a string rule
                    // matching the prefix plus level name, and five element-id rules on fixed
                    // built-in parameters. Two matched levels therefore give fourteen filters ORed
                    // together.
                    var lvlFilters = new List<ElementFilter>();
                    foreach (var fl in foundLevels)
                    {
                        lvlFilters.Add(new ElementLevelFilter(fl.Id));
                        lvlFilters.Add(GetLevelParamStringFilter(MCResources.Label_LevelSketchPlaneParameterPrefix + fl.Name, (BuiltInParameter)(-1001380)));
                        lvlFilters.Add(GetLevelParamIdFilter(fl.Id, (BuiltInParameter)(-1001383)));
                        lvlFilters.Add(GetLevelParamIdFilter(fl.Id, (BuiltInParameter)(-1001365)));
                        lvlFilters.Add(GetLevelParamIdFilter(fl.Id, (BuiltInParameter)(-1114000)));
                        lvlFilters.Add(GetLevelParamIdFilter(fl.Id, (BuiltInParameter)(-1001715)));
                        lvlFilters.Add(GetLevelParamIdFilter(fl.Id, (BuiltInParameter)(-1001651)));
                    }
                    switch (lvlFilters.Count)
                    {
                        case 0:
                            break;
                        case 1:
                            return lvlFilters[0];
                        default:
                            return new LogicalOrFilter(lvlFilters);
                    }
                    break;

                case FilterVM.Categories.PhaseCreated:
                case FilterVM.Categories.PhaseDemolished:

                    // Created and demolished rows share this name matching; only the phase status
                    // used for the filter differs.
                    var allPhases = new FilteredElementCollector(revDoc).OfClass(typeof(Phase)).Cast<Phase>().ToList();
                    List<Phase> foundPhases = null;
                    switch (flt.Condition)
                    {
                        case FilterVM.Conditions.Equal:
                            foundPhases = allPhases.Where(x => flt.CaseInsensitive ? x.Name.Equals(flt.Value, StringComparison.CurrentCultureIgnoreCase) : x.Name == flt.Value).ToList();
                            break;
                        case FilterVM.Conditions.NotEqual:
                            foundPhases = allPhases.Where(x => flt.CaseInsensitive ? !x.Name.Equals(flt.Value, StringComparison.CurrentCultureIgnoreCase) : x.Name != flt.Value).ToList();
                            break;
                        case FilterVM.Conditions.Contains:
                            foundPhases = allPhases.Where(x => flt.CaseInsensitive ? CultureInfo.CurrentUICulture.CompareInfo.IndexOf(x.Name, flt.Value, CompareOptions.IgnoreCase) >= 0 : x.Name.Contains(flt.Value)).ToList();
                            break;
                        case FilterVM.Conditions.DoesNotContain:
                            foundPhases = allPhases.Where(x => flt.CaseInsensitive ? CultureInfo.CurrentUICulture.CompareInfo.IndexOf(x.Name, flt.Value, CompareOptions.IgnoreCase) < 0 : !x.Name.Contains(flt.Value)).ToList();
                            break;
                        case FilterVM.Conditions.Defined:
                            foundPhases = allPhases;
                            break;
                        // Undefined makes an element-id parameter rule on a fixed built-in
                        // parameter and passes elements whose value is InvalidElementId.
                        case FilterVM.Conditions.Undefined:
                            var idParam20 = (BuiltInParameter)(-1012101);
                            var pvp2 = new ParameterValueProvider(new ElementId(idParam20));
                            FilterNumericRuleEvaluator fnre2 = new FilterNumericEquals();
                            return new ElementParameterFilter(new FilterElementIdRule(pvp2, fnre2, ElementId.InvalidElementId));
                        case FilterVM.Conditions.MatchesRegex:
                        case FilterVM.Conditions.DoesNotMatchRegex:
                            var regex1 = new Regex(flt.Value);
                            foundPhases = allPhases.Where(x => flt.Condition == FilterVM.Conditions.MatchesRegex ? regex1.IsMatch(x.Name) : !regex1.IsMatch(x.Name)).ToList();
                            break;
                    }
                    // Only Equal and NotEqual report a missing phase, using the filter's
                    // DisplayText; the other conditions quietly return null.
                    if (foundPhases == null || foundPhases.Count == 0)
                    {
                        if (flt.Condition != FilterVM.Conditions.Equal && flt.Condition != FilterVM.Conditions.NotEqual)
                            break;
                        flt.Check.CheckResult.ErrorMessage = string.Format(MCResources.Warning_PhaseNotFound, flt.DisplayText);
                        break;
                    }

                    // Each matched phase adds a status filter: New for phase-created rows and
                    // Demolished for phase-demolished rows. Several phases are ORed, so an element
                    // new in any of them passes.
                    var phaseFilters = new List<ElementFilter>();
                    foreach (var phase in foundPhases)
                    {
                        switch (flt.Category)
                        {
                            case FilterVM.Categories.PhaseCreated:
                                phaseFilters.Add(new ElementPhaseStatusFilter(phase.Id, ElementOnPhaseStatus.New));
                                break;
                            case FilterVM.Categories.PhaseDemolished:
                                phaseFilters.Add(new ElementPhaseStatusFilter(phase.Id, ElementOnPhaseStatus.Demolished));
                                break;
                        }
                    }

                    switch (phaseFilters.Count)
                    {
                        case 0:
                            break;
                        case 1:
                            return phaseFilters[0];
                        default:
                            return new LogicalOrFilter(phaseFilters);
                    }
                    break;
                //Phase statuses
                case FilterVM.Categories.PhaseStatus:
                    // Here the Property holds a phase name, matched exactly and case-sensitively,
                    // and Value holds the status.
                    var allPhaseStatuses = new FilteredElementCollector(revDoc).OfClass(typeof(Phase)).Cast<Phase>().FirstOrDefault(x => x.Name == flt.Property);
                    if (allPhaseStatuses == null)
                    {
                        flt.Check.CheckResult.ErrorMessage = string.Format(MCResources.Warning_PhaseNotFoundStatus, flt.Property);
                        break;
                    }
                    try
                    {
                        // Enum.Parse is case-sensitive by default, so Value must be an
                        // ElementOnPhaseStatus member name such as "Existing", or a numeric
                        // string; anything else lands in the catch and is reported.
                        var statusFilter = (ElementOnPhaseStatus)Enum.Parse(typeof(ElementOnPhaseStatus), flt.Value);
                        return new ElementPhaseStatusFilter(allPhaseStatuses.Id, statusFilter);
                    }
                    catch
                    {
                        flt.Check.CheckResult.ErrorMessage = string.Format(MCResources.Warning_InvalidPhaseStatus, flt.Value);
                    }
                    break;
                //Structural Type
                case FilterVM.Categories.StructuralType:
                    try
                    {
                        // Value must be a StructuralType member name. Equal passes that type and
                        // NotEqual passes everything else, while any other condition gives null
                        // and no message.
                        var sType = (StructuralType)Enum.Parse(typeof(StructuralType), flt.Value);
                        switch (flt.Condition)
                        {
                            case FilterVM.Conditions.Equal:
                                return new ElementStructuralTypeFilter(sType);
                            case FilterVM.Conditions.NotEqual:
                                return new ElementStructuralTypeFilter(sType, true);
                        }
                    }
                    catch
                    {
                        flt.Check.CheckResult.ErrorMessage = string.Format(MCResources.Warning_InvalidStructuralType, flt.Value);
                        break;
                    }
                    break;
                //Class Name
                case FilterVM.Categories.APIType:
                    try
                    {
                        // Value is a full type name looked up in the Revit API assembly that
                        // defines Element, for example "Autodesk.Revit.DB.Wall"; a name not found
                        // there is reported and gives null.
                        var classType = typeof(Element).Assembly.GetType(flt.Value);
                        if (classType == null)
                        {
                            flt.Check.CheckResult.ErrorMessage = string.Format(MCResources.Warning_InvalidClassName, flt.Value);
                            break;
                        }
                        return new ElementClassFilter(classType);
                    }
                    catch
                    {
                        // Any exception from the lookup or from building the class filter is
                        // reported as a conversion error rather than a missing class.
                        flt.Check.CheckResult.ErrorMessage = string.Format(MCResources.Warning_ClassConversionError, flt.Value);
                    }
                    break;

                //Views
                case FilterVM.Categories.View:
                    // The defined property checks for an owner view only. ElementOwnerViewFilter
                    // on InvalidElementId passes elements with no owner view, and it is inverted
                    // for Equal/True or NotEqual/False, so "defined = true" keeps view-specific
                    // elements.
                    if (flt.Property == MCResources.Label_Defined)
                        return new ElementOwnerViewFilter(ElementId.InvalidElementId, flt.Condition == FilterVM.Conditions.Equal && string.Equals(flt.Value, MCResources.Label_True, StringComparison.CurrentCultureIgnoreCase) || flt.Condition == FilterVM.Conditions.NotEqual && string.Equals(flt.Value, MCResources.Label_False, StringComparison.CurrentCultureIgnoreCase));

                    // Views are matched by name, and each match gives a filter for elements owned
                    // by that view, such as annotations drawn in it.
                    var allViews = new FilteredElementCollector(revDoc).OfClass(typeof(View)).Cast<View>().ToList();
                    List<View> foundViews = null;
                    switch (flt.Condition)
                    {
                        case FilterVM.Conditions.Equal:
                            foundViews = allViews.Where(x => flt.CaseInsensitive ? x.Name.Equals(flt.Value, StringComparison.CurrentCultureIgnoreCase) : x.Name == flt.Value).ToList();
                            break;
                        case FilterVM.Conditions.NotEqual:
                            foundViews = allViews.Where(x => flt.CaseInsensitive ? !x.Name.Equals(flt.Value, StringComparison.CurrentCultureIgnoreCase) : x.Name != flt.Value).ToList();
                            break;
                        case FilterVM.Conditions.Contains:
                            foundViews = allViews.Where(x => flt.CaseInsensitive ? CultureInfo.CurrentCulture.CompareInfo.IndexOf(x.Name, flt.Value, CompareOptions.IgnoreCase) >= 0 : x.Name.Contains(flt.Value)).ToList();
                            break;
                        case FilterVM.Conditions.DoesNotContain:
                            foundViews = allViews.Where(x => flt.CaseInsensitive ? CultureInfo.CurrentCulture.CompareInfo.IndexOf(x.Name, flt.Value, CompareOptions.IgnoreCase) < 0 : !x.Name.Contains(flt.Value)).ToList();
                            break;
                        // Defined and Undefined ignore the name and pass, respectively, elements
                        // that have an owner view and elements that do not.
                        case FilterVM.Conditions.Defined:
                            return new ElementOwnerViewFilter(ElementId.InvalidElementId, true);
                        case FilterVM.Conditions.Undefined:
                            return new ElementOwnerViewFilter(ElementId.InvalidElementId);
                        case FilterVM.Conditions.MatchesRegex:
                        case FilterVM.Conditions.DoesNotMatchRegex:
                            var regex1 = new Regex(flt.Value);
                            foundViews = allViews.Where(x => flt.Condition == FilterVM.Conditions.MatchesRegex ? regex1.IsMatch(x.Name) : !regex1.IsMatch(x.Name)).ToList();
                            break;
                    }

                    // Only Equal and NotEqual report a missing view, using the filter's
                    // DisplayText; other conditions fall to null without a message.
                    if (foundViews == null || foundViews.Count == 0)
                    {
                        if (flt.Condition != FilterVM.Conditions.NotEqual && flt.Condition != FilterVM.Conditions.Equal)
                            break;
                        flt.Check.CheckResult.ErrorMessage = string.Format(MCResources.Warning_ViewNotFound, flt.DisplayText);
                        break;
                    }

                    var viewFilters = new List<ElementFilter>();
                    foreach (var view in foundViews)
                    {
                        viewFilters.Add(new ElementOwnerViewFilter(view.Id));
                    }

                    switch (viewFilters.Count)
                    {
                        case 0:
                            break;
                        case 1:
                            return viewFilters[0];
                        default:
                            return new LogicalOrFilter(viewFilters);
                    }
                    break;

                //Worksets
                case FilterVM.Categories.Workset:
                    // The workset collector without a kind filter returns every workset in the
                    // document, so system worksets can match a name condition too.
                    var worksets = new FilteredWorksetCollector(revDoc).ToList();
                    List<Workset> targetWorksets = null;
                    switch (flt.Condition)
                    {
                        case FilterVM.Conditions.Equal:
                            targetWorksets = worksets.Where(x => flt.CaseInsensitive ? x.Name.Equals(flt.Value, StringComparison.CurrentCultureIgnoreCase) : x.Name == flt.Value).ToList();
                            break;
                        case FilterVM.Conditions.NotEqual:
                            targetWorksets = worksets.Where(x => flt.CaseInsensitive ? !x.Name.Equals(flt.Value, StringComparison.CurrentCultureIgnoreCase) : x.Name != flt.Value).ToList();
                            break;
                        case FilterVM.Conditions.Contains:
                            targetWorksets = worksets.Where(x => flt.CaseInsensitive ? CultureInfo.CurrentUICulture.CompareInfo.IndexOf(x.Name, flt.Value, CompareOptions.IgnoreCase) >= 0 : x.Name.Contains(flt.Value)).ToList();
                            break;
                        case FilterVM.Conditions.DoesNotContain:
                            targetWorksets = worksets.Where(x => flt.CaseInsensitive ? CultureInfo.CurrentUICulture.CompareInfo.IndexOf(x.Name, flt.Value, CompareOptions.IgnoreCase) < 0 : !x.Name.Contains(flt.Value)).ToList();
                            break;
                        case FilterVM.Conditions.MatchesRegex:
                        case FilterVM.Conditions.DoesNotMatchRegex:
                            var regex1 = new Regex(flt.Value);
                            targetWorksets = worksets.Where(x => flt.Condition == FilterVM.Conditions.MatchesRegex ? regex1.IsMatch(x.Name) : !regex1.IsMatch(x.Name)).ToList();
                            break;
                    }

                    // As with views and phases, an error is recorded only for Equal and NotEqual.
                    if (targetWorksets == null || targetWorksets.Count == 0)
                    {
                        if (flt.Condition != FilterVM.Conditions.Equal && flt.Condition != FilterVM.Conditions.NotEqual)
                            break;

                        flt.Check.CheckResult.ErrorMessage = string.Format(MCResources.Warning_WorksetNotFound, flt.DisplayText);
                        break;
                    }

                    // One workset filter per matched workset, ORed, so an element on any matched
                    // workset passes.
                    var worksetFilters = new List<ElementFilter>();
                    foreach (var workset in targetWorksets)
                    {
                        worksetFilters.Add(new ElementWorksetFilter(workset.Id));
                    }

                    switch (worksetFilters.Count)
                    {
                        case 0:
                            break;
                        case 1:
                            return worksetFilters[0];
                        default:
                            return new LogicalOrFilter(worksetFilters);
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Merges every "included" category row of a subgroup into one category filter. Each
        /// Property names a category resolved through SharedRevit.GetBic. If any name cannot be
        /// resolved, the whole inclusion is dropped with an error. A null result leaves the
        /// collector without a category restriction.
        /// </summary>
        private ElementFilter GetInclusionFilter(Document revDoc, List<FilterVM> flts)
        {
            if (flts == null || flts.Count == 0)
                return null;

            var bicList = new List<BuiltInCategory>();

            foreach (var flt in flts)
            {
                var bic = SharedRevit.GetBic(flt.Property, revDoc);
                // A result of -1 means the name was not resolved; the method stops at once, so one
                // bad row cancels the categories of the others too.
                if ((int)bic == -1)
                {
                    flt.Check.CheckResult.ErrorMessage = string.Format(MCResources.Warning_CategoryNotFoundFilter, flt.Property);
                    return null;
                }
                // User-defined rows act as checkboxes and add their category only when Value is
                // exactly the localized true label; other rows always add theirs.
                if (flt.FieldIsUserDefined && flt.Value != MCResources.Label_True)
                    continue;
                bicList.Add(bic);
            }

            // Happens when every user-defined row was unchecked; the message goes on the first
            // row's check and nothing is restricted.
            if (bicList.Count == 0)
            {
                flts[0].Check.CheckResult.ErrorMessage = MCResources.Warning_NoCategories;
                return null;
            }

            // A single category inverts only when the first row is not user-defined and its Value
            // is the false label, so a fixed row "Walls = False" passes every element outside
            // Walls.
            if (bicList.Count == 1)
                return new ElementCategoryFilter(bicList[0], !flts[0].FieldIsUserDefined && flts[0].Value == MCResources.Label_False);

            // Several categories invert only when no row is user-defined and the first row's Value
            // is the false label. Fixed rows Walls and Doors with the first set to False pass
            // everything except those two categories.
            return new ElementMulticategoryFilter(bicList, flts.FirstOrDefault(x => x.FieldIsUserDefined) == null && flts[0].Value == MCResources.Label_False);
        }

        /// <summary>
        /// Within a grouping, each subgroup gathers elements with collector filters and then
        /// narrows them with in-memory passes. The first subgroup seeds the set, later And
        /// subgroups intersect with it, and Exclude subgroups subtract. Groupings are then unioned
        /// by element id. For example, subgroup one "Walls" and an Exclude subgroup "Level 1" give
        /// walls not on Level 1, and a second grouping "Doors" adds doors.
        /// </summary>
        private List<Element> GetElements(CheckVM ck, Document revitDoc)
        {
            var elements = new List<Element>();

            foreach (var filterGroup in ck.FilterGroupings)
            {
                var cheLem = new List<Element>();
                // Marks the first subgroup of a grouping, whose results replace cheLem whatever
                // its Operator says.
                var passesFirstGroup = true;
                foreach (var subGroup in filterGroup.SubGroups)
                {
                    var elemFilters = new List<ElementFilter>();

                    // Inclusion rows are taken aside because GetInclusionFilter merges them into
                    // one category filter instead of one filter per row.
                    var inclusionFilters = subGroup.Filters.Where(x => x.Category == FilterVM.Categories.Category && x.Condition == FilterVM.Conditions.Included).ToList();
                    var inclusionFilter = GetInclusionFilter(revitDoc, inclusionFilters);
                    if (inclusionFilter != null)
                        elemFilters.Add(inclusionFilter);

                    // Except works here because the same FilterVM objects are compared by
                    // reference, so exactly the inclusion rows are removed.
                    var gatheredFilters = subGroup.Filters.Except(inclusionFilters);
                    foreach (var filter in gatheredFilters)
                    {
                        // Rows whose category has no case in GetRevitFilter, such as parameter and
                        // type-property rows, come back null and are applied by the in-memory
                        // passes below.
                        var fltr = GetRevitFilter(revitDoc, filter);
                        if (fltr != null)
                            elemFilters.Add(fltr);
                    }

                    List<Element> foundElems;
                    switch (elemFilters.Count)
                    {
                        // With no collector filter the subgroup starts empty instead of with the
                        // whole document, so the passes below have nothing to narrow.
                        case 0:
                            foundElems = new List<Element>();
                            break;
                        case 1:
                            foundElems = new FilteredElementCollector(revitDoc).WherePasses(elemFilters[0]).ToList();
                            break;
                        default:
                            // Several collector filters must all pass, so rows inside one subgroup
                            // combine with AND.
                            foundElems = new FilteredElementCollector(revitDoc).WherePasses(new LogicalAndFilter(elemFilters)).ToList();
                            break;
                    }

                    // The passes run in this order and each one replaces foundElems through ref. A
                    // failing pass overwrites the check's ErrorMessage and the remaining passes
                    // keep running on whatever list is left, so the last failure is the one
                    // reported.
                    if (!ProcessTypeFilters(ref foundElems, subGroup.Filters.Where(x => x.Category == FilterVM.Categories.TypeProperties), revitDoc))
                        ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_FilterApplyFailed, MCResources.Warning_FilterTypeType);

                    if (!ProcessInPlaceFilters(ref foundElems, subGroup.Filters.Where(x => x.Category == FilterVM.Categories.Family && x.Property == MCResources.Label_InPlace)))
                        ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_FilterApplyFailed, MCResources.Warning_FilterTypeInPlace);

                    // Duplicated conditions are left out here and in the API pass because
                    // ProcessDuplicatedParameterFilters handles them after the other narrowing;
                    // the exception text is appended to the message.
                    if (!ProcessParameterFilters(ref foundElems, subGroup.Filters.Where(x => x.Category == FilterVM.Categories.Parameter && !(x.Condition == FilterVM.Conditions.Duplicated)), revitDoc, out var e))
                        ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_FilterApplyFailed, MCResources.Warning_FilterTypeParameter) + "\r\n\r\n" + e;

                    if (!ProcessAPIFilter(ref foundElems, subGroup.Filters.Where(x => x.Category == FilterVM.Categories.ApiParameters && !(x.Condition == FilterVM.Conditions.Duplicated))))
                        ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_FilterApplyFailed, MCResources.Warning_FilterTypeApiParameter);


                    if (!ProcessSpatialElementFilters(ref foundElems, subGroup.Filters.Where(x => x.Category == FilterVM.Categories.Room || x.Category == FilterVM.Categories.Space || x.Category == FilterVM.Categories.RoomPlaced || x.Category == FilterVM.Categories.SpacePlaced)))
                        ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_FilterApplyFailed, MCResources.Warning_FilterTypeSpace);

                    // Redundancy and duplication passes come after the value filters, so
                    // duplicates are only looked for among elements that already passed.
                    if (!ProcessRedundancyFilters(ref foundElems, subGroup.Filters.Where(x => x.Category == FilterVM.Categories.Redundant)))
                        ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_FilterApplyFailed, MCResources.Warning_FilterTypeRedundant);

                    if (!ProcessDuplicatedParameterFilters(ref foundElems, subGroup.Filters.Where(x => x.Condition == FilterVM.Conditions.Duplicated), revitDoc))
                        ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_FilterApplyFailed, MCResources.Warning_FilterTypeParameterDuplication);

                    if (!ProcessHostFilters(ref foundElems, subGroup.Filters.Where(x => x.Category == FilterVM.Categories.Host)))
                        ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_FilterApplyFailed, MCResources.Warning_FilterTypeHost);

                    if (!ProcessHostParameterFilters(ref foundElems, subGroup.Filters.Where(x => x.Category == FilterVM.Categories.HostParameter), revitDoc))
                        ck.CheckResult.ErrorMessage = string.Format(MCResources.Warning_FilterApplyFailed, MCResources.Warning_FilterTypeHostParameter);

                    // Subgroups after the first combine by element id, since the same element can
                    // come back as different Element objects from separate collectors.
                    if (passesFirstGroup)
                        cheLem = foundElems;
                    else
                    {
                        // Only And and Exclude change the set; a later subgroup with any other
                        // operator has no effect on the result.
                        switch (subGroup.Operator)
                        {
                            case FilterVM.Operators.And:
                                cheLem = cheLem.Intersect(foundElems, new ElementComparerID()).ToList();
                                break;
                            case FilterVM.Operators.Exclude:
                                cheLem = cheLem.Except(foundElems, new ElementComparerID()).ToList();
                                break;
                        }
                    }

                    passesFirstGroup = false;
                }

                // Union by id keeps one entry per element even when several groupings match it, in
                // the order each element was first found.
                elements = elements.Union(cheLem, new ElementComparerID()).ToList();
            }

            return elements;
        }

        /// <summary>
        /// Each parameter row narrows the list through SharedRevit.CheckConditionMatch with the
        /// host flag false, so rows combine with AND. The first exception is returned in e with
        /// false, and elems keeps what the earlier rows produced.
        /// </summary>
        private bool ProcessParameterFilters(ref List<Element> elems, IEnumerable<FilterVM> parameterFilters, Document revitDoc, out Exception e)
        {
            e = null;

            foreach (var flt in parameterFilters)
            {
                try
                {
                    // The count re-enumerates the lazy parameterFilters sequence, and this line is
                    // written once per row, so a subgroup with three rows logs it three times.
                    SharedData.Log.AddLine($"Processing {parameterFilters.Count()} parameter filters on {elems.Count} elements.", _modCode, true);
                    // ToList forces evaluation inside the try, so an exception from any element is
                    // caught here rather than later.
                    elems = elems.Where(x => SharedRevit.CheckConditionMatch(x, flt, revitDoc, false)).ToList();
                    SharedData.Log.AddLine("Processing parameters complete", true);
                }
                catch (Exception ex)
                {
                    e = ex;
                    SharedData.Log.AddLine($"Exception applying parameter filters: {ex}", _modCode, true);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Keeps only family instances, sorted by whether they have a host. Value "1", or the true
        /// or yes labels compared case-insensitively, keeps hosted instances, and anything else
        /// keeps unhosted ones. Elements that are not family instances are always removed, so "No"
        /// drops walls too.
        /// </summary>
        private bool ProcessHostFilters(ref List<Element> elems, IEnumerable<FilterVM> hostFilters)
        {
            foreach (var filt in hostFilters)
            {
                var defined = filt.Value.ToLower() == MCResources.Label_True.ToLower() | filt.Value.ToLower() == MCResources.Label_Yes.ToLower() | filt.Value == "1";
                try
                {
                    elems = elems.Where(x =>
                    {
                        if (x is FamilyInstance fi)
                        {
                            if (!defined)
                                return fi.Host == null;
                            return fi.Host != null;
                        }
                        return false;
                    }).ToList();
                }
                catch (Exception ex)
                {
                    SharedData.Log.AddLine($"Exception applying host filters: {ex}", _modCode, true);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same pattern as ProcessParameterFilters, but passes true to CheckConditionMatch for
        /// host-side values and does not report the exception to the caller.
        /// </summary>
        private bool ProcessHostParameterFilters(ref List<Element> elems, IEnumerable<FilterVM> hostParameterFilters, Document revitDoc)
        {
            foreach (var flt in hostParameterFilters)
            {
                try
                {
                    elems = elems.Where(x => SharedRevit.CheckConditionMatch(x, flt, revitDoc, true)).ToList();
                }
                catch (Exception ex)
                {
                    SharedData.Log.AddLine($"Exception applying host parameter filters: {ex}", _modCode, true);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Matches type names against both element types in the list and the types of instances in
        /// it. An element stays when its own id or its type id is in the matched set, so a type row
        /// and the instances using it are kept or removed together.
        /// </summary>
        private bool ProcessTypeFilters(ref List<Element> elems, IEnumerable<FilterVM> typeFilters, Document revitDoc)
        {
            // use the element order for the lookup as having problems where two elements use same type combined with title block filter
            IEnumerable<Element> typeOrderedElements = elems.Where(x => x is ElementType);

            // Collects each distinct valid type id used by the list, resolves it to its
            // ElementType, and drops ids that do not resolve.
            IEnumerable<Element> elementOrderTypes = elems.Select(x => x.GetTypeId()).Where(x => x != ElementId.InvalidElementId).GroupBy(x => x.IntegerValue).Select(x => x.First()).Select(revitDoc.GetElement).Where(x => x != null);

            // Grouping by Id leaves one entry per type whether it came from the list itself or
            // from an instance's GetTypeId.
            var linkedElements = typeOrderedElements.Concat(elementOrderTypes).GroupBy(x => x.Id).Select(x => x.First()).ToList();



            foreach (var flt in typeFilters)
            {
                try
                {
                    switch (flt.Condition)
                    {
                        case FilterVM.Conditions.Equal:
                            // With Equal "Type A" where type A has id 200, both the type element
                            // 200 and every wall whose type id is 200 are kept; elements without a
                            // type are dropped.
                            var keepTypesEqual = linkedElements.Where(x => flt.CaseInsensitive ? x.Name.Equals(flt.Value, StringComparison.CurrentCultureIgnoreCase) : x.Name == flt.Value).Select(x => x.Id).ToList();
                            elems = elems.Where(x => keepTypesEqual.Contains(x.Id) || keepTypesEqual.Contains(x.GetTypeId())).ToList();
                            break;
                        case FilterVM.Conditions.NotEqual:
                            // NotEqual removes the same set that Equal would keep, so elements
                            // without a type stay.
                            var removeTypesNotEqual = linkedElements.Where(x => flt.CaseInsensitive ? x.Name.Equals(flt.Value, StringComparison.CurrentCultureIgnoreCase) : x.Name == flt.Value).Select(x => x.Id).ToList();
                            elems = elems.Where(x => !removeTypesNotEqual.Contains(x.Id) && !removeTypesNotEqual.Contains(x.GetTypeId())).ToList();
                            break;
                        case FilterVM.Conditions.Contains:
                            var keepTypesContains = linkedElements.Where(x => flt.CaseInsensitive ? CultureInfo.CurrentUICulture.CompareInfo.IndexOf(x.Name, flt.Value, CompareOptions.IgnoreCase) >= 0 : x.Name.Contains(flt.Value)).Select(x => x.Id).ToList();

                            elems = elems.Where(x => keepTypesContains.Contains(x.Id) || keepTypesContains.Contains(x.GetTypeId())).ToList();
                            break;
                        case FilterVM.Conditions.DoesNotContain:
                            // This list holds the names that do contain the value, and those
                            // elements are removed, which leaves elements whose own name or type
                            // name lacks it.
                            var removeTypesNotContain = linkedElements.Where(x => flt.CaseInsensitive ? CultureInfo.CurrentUICulture.CompareInfo.IndexOf(x.Name, flt.Value, CompareOptions.IgnoreCase) >= 0 : x.Name.Contains(flt.Value)).Select(x => x.Id).ToList();
                            elems = elems.Where(x => !removeTypesNotContain.Contains(x.Id) && !removeTypesNotContain.Contains(x.GetTypeId())).ToList();
                            break;
                        case FilterVM.Conditions.MatchesRegex:
                        case FilterVM.Conditions.DoesNotMatchRegex:
                            // Both regex conditions keep elements linked to the chosen list, built
                            // from matching names for MatchesRegex and non-matching names for
                            // DoesNotMatchRegex.
                            var re = new Regex(flt.Value);
                            var keepTypesWild = linkedElements.Where(x => flt.Condition == FilterVM.Conditions.MatchesRegex ? re.IsMatch(x.Name) : !re.IsMatch(x.Name)).Select(x => x.Id).ToList();
                            elems = elems.Where(x => keepTypesWild.Contains(x.Id) || keepTypesWild.Contains(x.GetTypeId())).ToList();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    SharedData.Log.AddLine($"Exception applying type filters: {ex}", _modCode, true);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Flags elements that share a location or a type with another element in the list. Value
        /// True keeps only the flagged ones, False removes them, and any other value leaves the
        /// list as is.
        /// </summary>
        private bool ProcessRedundancyFilters(ref List<Element> elems, IEnumerable<FilterVM> redundancyFilters)
        {
            foreach (var filt in redundancyFilters)
            {
                try
                {
                    var redundantElements = new List<Element>();
                    // Location mode groups by ElementComparerLocation.GetLocationHash and only
                    // looks at groups with more than one element.
                    if (filt.Property == MCResources.Label_Location)
                        foreach (var group in elems.GroupBy(ElementComparerLocation.GetLocationHash).Where(x => x.Count() > 1))
                        {
                            switch (group.Key)
                            {
                                // Groups whose hash key is "Skip" are never counted as redundant.
                                case "Skip":
                                    continue;
                                // Curve-based groups are compared pair by pair with
                                // ElementComparerLocation.Equals, and only within the same
                                // category. Each element is added to the checked list before its
                                // inner loop, so it is never compared with itself and each pair is
                                // tested once.
                                case "Curve Based":
                                    var checkedListCurve = new List<int>();
                                    var comparerCurve = new ElementComparerLocation();
                                    foreach (var element in group.Where(x => x.Category != null))
                                    {
                                        checkedListCurve.Add(element.Id.IntegerValue);
                                        foreach (var compareElement in group.Where(x => !checkedListCurve.Contains(x.Id.IntegerValue) && x.Category != null && x.Category.Id.IntegerValue == element.Category.Id.IntegerValue && comparerCurve.Equals(x, element)))
                                        {
                                            // Both members of a matching pair are flagged: three
                                            // overlapping lines give pairs (1,2), (1,3) and (2,3).
                                            redundantElements.Add(element);
                                            redundantElements.Add(compareElement);
                                        }
                                    }
                                    continue;
                            }

                            var checkedList = new List<int>();
                            // Other groups skip elements of one fixed category id. Non-spatial
                            // elements in a shared-hash group are flagged directly, and rooms or
                            // spaces only count when CheckRoom matches them against another room
                            // or space.
                            foreach (var element in group.Where(x => x.Category.Id.IntegerValue != -2000127))
                            {
                                if (element is Autodesk.Revit.DB.Architecture.Room || element is Autodesk.Revit.DB.Mechanical.Space)
                                {
                                    foreach (var compareElement in group.Where(x => (x is Autodesk.Revit.DB.Architecture.Room || x is Autodesk.Revit.DB.Mechanical.Space) && !checkedList.Contains(x.Id.IntegerValue)))
                                    {
                                        if (ElementComparerLocation.CheckRoom(element, compareElement))
                                        {
                                            redundantElements.Add(element);
                                            redundantElements.Add(compareElement);
                                        }
                                    }

                                    if (!checkedList.Contains(element.Id.IntegerValue))
                                        checkedList.Add(element.Id.IntegerValue);
                                }
                                else
                                    redundantElements.Add(element);
                            }
                        }
                    else if (filt.Property == MCResources.Label_Type)
                        foreach (var group in elems.GroupBy(x => x.GetTypeId().IntegerValue).Where(x => x.Key != ElementId.InvalidElementId.IntegerValue && x.Count() > 1))
                            foreach (var element in @group)
                                redundantElements.Add(element);

                    if (filt.Value == MCResources.Label_True)
                        elems = redundantElements;
                    else if (filt.Value == MCResources.Label_False)
                        elems = elems.Except(redundantElements).ToList();
                }
                catch (Exception ex)
                {
                    SharedData.Log.AddLine($"Exception applying redundancy filters: {ex}", _modCode, true);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// An element counts as in-place when it is an in-place family, a type of one, or an
        /// instance of one. Value True keeps only those, False removes them, and other values
        /// change nothing.
        /// </summary>
        private bool ProcessInPlaceFilters(ref List<Element> elems, IEnumerable<FilterVM> inPlaceFilters)
        {
            foreach (var filt in inPlaceFilters)
            {
                try
                {
                    var allInPlace = elems.Where(x => (x is Family fam && fam.IsInPlace) || (x is FamilySymbol fs && fs.Family.IsInPlace) || (x is FamilyInstance fi && fi.Symbol.Family.IsInPlace)).ToList();

                    if (filt.Value == MCResources.Label_True)
                    {
                        elems = allInPlace;
                    }
                    else if (filt.Value == MCResources.Label_False)
                    {
                        elems = elems.Except(allInPlace).ToList();
                    }
                }
                catch (Exception ex)
                {
                    SharedData.Log.AddLine($"Exception applying in place filters: {ex}", _modCode, true);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Looks up the room or space that holds each family instance and keeps elements by the
        /// filter row. Other elements have no spatial element and only pass rows that accept a
        /// missing one. Each row replaces the list, so rows combine with AND.
        /// </summary>
        private bool ProcessSpatialElementFilters(ref List<Element> elems, IEnumerable<FilterVM> spatialFilters)
        {
            foreach (var filt in spatialFilters)
            {
                try
                {
                    var foundElems = new List<Element>();
                    foreach (var elem in elems)
                    {
                        SpatialElement spatialElement = null;
                        switch (filt.Category)
                        {
                            case FilterVM.Categories.Room:
                            case FilterVM.Categories.RoomPlaced:
                                // Room and RoomPlaced read FamilyInstance.Room, while Space and
                                // SpacePlaced read FamilyInstance.Space; non-instances give null
                                // through the as cast.
                                spatialElement = (elem as FamilyInstance)?.Room;
                                break;
                            case FilterVM.Categories.Space:
                            case FilterVM.Categories.SpacePlaced:
                                spatialElement = (elem as FamilyInstance)?.Space;
                                break;
                        }

                        if (filt.Property == MCResources.Label_Name || filt.Property == MCResources.Label_Validation_Number)
                        {
                            string val = null;
                            if (spatialElement != null)
                            {
                                // The number is removed from the name and the rest trimmed, so a
                                // name of "Office 101" with number "101" is compared as "Office".
                                val = filt.Property == MCResources.Label_Name
                                    ? spatialElement.Name.Replace(spatialElement.Number, string.Empty).Trim()
                                    : spatialElement.Number;
                            }

                            // From Equal to the regex cases, an element without a room or space
                            // never passes, even for NotEqual and DoesNotContain.
                            switch (filt.Condition)
                            {
                                case FilterVM.Conditions.Equal:
                                    if ((spatialElement != null) && (filt.CaseInsensitive ? val.Equals(filt.Value, StringComparison.CurrentCultureIgnoreCase) : val == filt.Value))
                                        foundElems.Add(elem);
                                    break;
                                case FilterVM.Conditions.NotEqual:
                                    if ((spatialElement != null) && (filt.CaseInsensitive ? !val.Equals(filt.Value, StringComparison.CurrentCultureIgnoreCase) : val != filt.Value))
                                        foundElems.Add(elem);
                                    break;
                                case FilterVM.Conditions.Contains:
                                    if ((spatialElement != null) && (filt.CaseInsensitive ? CultureInfo.CurrentUICulture.CompareInfo.IndexOf(val, filt.Value, CompareOptions.IgnoreCase) >= 0 : val.Contains(filt.Value)))
                                        foundElems.Add(elem);
                                    break;
                                case FilterVM.Conditions.DoesNotContain:
                                    if ((spatialElement != null) && (filt.CaseInsensitive ? CultureInfo.CurrentUICulture.CompareInfo.IndexOf(val, filt.Value, CompareOptions.IgnoreCase) < 0 : !val.Contains(filt.Value)))
                                        foundElems.Add(elem);
                                    break;
                                // Defined with True needs a spatial element and a non-empty value.
                                // Defined with False passes elements with neither, and Undefined
                                // mirrors this.
                                case FilterVM.Conditions.Defined:
                                    if (filt.Value == MCResources.Label_True && spatialElement != null && !string.IsNullOrEmpty(val))
                                        foundElems.Add(elem);
                                    else if (filt.Value == MCResources.Label_False && (spatialElement == null || string.IsNullOrEmpty(val)))
                                        foundElems.Add(elem);
                                    break;
                                case FilterVM.Conditions.Undefined:
                                    if (filt.Value == MCResources.Label_True)
                                    {
                                        if (spatialElement == null || string.IsNullOrEmpty(val))
                                            foundElems.Add(elem);
                                    }
                                    else if (filt.Value == MCResources.Label_False && spatialElement != null && !string.IsNullOrEmpty(val))
                                        foundElems.Add(elem);
                                    break;
                                case FilterVM.Conditions.MatchesRegex:
                                case FilterVM.Conditions.DoesNotMatchRegex:
                                    // A new Regex is built for each element; an invalid pattern
                                    // throws and the whole pass returns false.
                                    var re = new Regex(filt.Value);
                                    if ((spatialElement != null) && (filt.Condition == FilterVM.Conditions.MatchesRegex ? re.IsMatch(val) : !re.IsMatch(val)))
                                        foundElems.Add(elem);
                                    break;
                            }
                        }
                        else if (filt.Property == MCResources.Label_Defined)
                        {
                            // This property only tests whether a room or space exists. Equal/True
                            // and NotEqual/False keep contained elements, and the opposite pairs
                            // keep the rest.
                            switch (filt.Condition)
                            {
                                case FilterVM.Conditions.Equal:
                                    if ((filt.Value == MCResources.Label_True && spatialElement != null) || (filt.Value == MCResources.Label_False && spatialElement == null))
                                        foundElems.Add(elem);
                                    break;
                                case FilterVM.Conditions.NotEqual:
                                    if ((filt.Value == MCResources.Label_True && spatialElement == null) || (filt.Value == MCResources.Label_False && spatialElement != null))
                                        foundElems.Add(elem);
                                    break;
                            }
                        }
                    }

                    // Any property other than name, number or defined adds nothing above, so such
                    // a row empties the list.
                    elems = foundElems;
                }
                catch (Exception ex)
                {
                    SharedData.Log.AddLine($"Exception applying spatial element filters: {ex}", _modCode, true);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads a member named by filt.Property through reflection on each element's runtime type.
        /// It uses the property when readable, and otherwise a parameterless get_ method of that
        /// name, whose result is turned into a string. Each row replaces the list, so rows combine
        /// with AND.
        /// </summary>
        private bool ProcessAPIFilter(ref List<Element> elems, IEnumerable<FilterVM> apiFilters)
        {
            foreach (var filt in apiFilters)
            {
                try
                {
                    var foundElems = new List<Element>();
                    foreach (var elem in elems)
                    {

                        PropertyInfo prop = null;
                        try
                        {
                            // An ambiguous match or other non-null-reference error stops the whole
                            // pass with false; the catch filter lets a NullReferenceException
                            // leave prop null.
                            prop = elem.GetType().GetProperty(filt.Property);
                        }
                        catch (NullReferenceException)
                        {
                            //Ignore
                        }
                        catch (Exception ex)
                        {
                            SharedData.Log.AddLine($"Exception applying API Filter getting property info: {ex}", true);
                            return false;
                        }

                        // This lookup sits outside the inner try, so an exception from it is
                        // caught by the outer handler and stops the pass.
                        MethodInfo meth = elem.GetType().GetMethod($"get_{filt.Property}");
                        object propVal = prop == null || !prop.CanRead || prop.GetMethod == null
                            ? null
                            : prop.GetValue(elem, null);

                        if (propVal == null && meth != null)
                        {
                            // Used only when the property gave nothing; a null result from the
                            // method stays null.
                            propVal = meth.Invoke(elem, null)?.ToString();
                        }

                        switch (filt.Condition)
                        {
                            case FilterVM.Conditions.Equal:
                                // Case-insensitive comparison only applies when the property was
                                // found; a value from the get_ method is compared with exact
                                // string equality.
                                if ((prop != null && filt.CaseInsensitive) ? string.Equals(propVal?.ToString(), filt.Value, StringComparison.CurrentCultureIgnoreCase) : propVal?.ToString() == filt.Value)
                                    foundElems.Add(elem);
                                break;
                            case FilterVM.Conditions.NotEqual:
                                if ((prop == null || filt.CaseInsensitive) ? !string.Equals(propVal?.ToString(), filt.Value, StringComparison.CurrentCultureIgnoreCase) : propVal?.ToString() != filt.Value)
                                    foundElems.Add(elem);
                                break;
                            case FilterVM.Conditions.GreaterThan:
                            case FilterVM.Conditions.LessThan:
                            case FilterVM.Conditions.GreaterOrEqual:
                            case FilterVM.Conditions.LessOrEqual:
                                // Numeric conditions only pass when the property's value is boxed
                                // as a double, so int or ElementId properties never match. A
                                // double Elevation of 10.0 with GreaterThan "9.5" is kept.
                                if ((prop != null) && (propVal != null) && (propVal is double))
                                {
                                    var numPropVal = (double)propVal;
                                    // The row value is parsed with NumberStyles.Any and the
                                    // invariant culture; text that does not parse drops every
                                    // element for that row.
                                    if (double.TryParse(filt.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var numFltVal))
                                    {
                                        switch (filt.Condition)
                                        {
                                            case FilterVM.Conditions.GreaterThan:
                                                if (numPropVal > numFltVal) foundElems.Add(elem);
                                                break;
                                            case FilterVM.Conditions.LessThan:
                                                if (numPropVal < numFltVal) foundElems.Add(elem);
                                                break;
                                            case FilterVM.Conditions.GreaterOrEqual:
                                                if (numPropVal >= numFltVal) foundElems.Add(elem);
                                                break;
                                            case FilterVM.Conditions.LessOrEqual:
                                                if (numPropVal <= numFltVal) foundElems.Add(elem);
                                                break;
                                        }
                                    }
                                }
                                break;
                            case FilterVM.Conditions.Contains:
                                // A null value never contains anything, so such elements are
                                // dropped for Contains.
                                if ((prop != null && propVal != null && filt.CaseInsensitive) ? CultureInfo.CurrentUICulture.CompareInfo.IndexOf(propVal.ToString(), filt.Value, CompareOptions.IgnoreCase) >= 0 : propVal?.ToString().Contains(filt.Value) == true)
                                    foundElems.Add(elem);
                                break;
                            case FilterVM.Conditions.DoesNotContain:
                                // Needs the property to exist; a null value then counts as not
                                // containing the text.
                                if (prop != null)
                                {
                                    if (propVal == null || (filt.CaseInsensitive ? CultureInfo.CurrentUICulture.CompareInfo.IndexOf(propVal.ToString(), filt.Value, CompareOptions.IgnoreCase) < 0 : !propVal.ToString().Contains(filt.Value)))
                                        foundElems.Add(elem);
                                }
                                break;
                            case FilterVM.Conditions.Defined:
                                // Defined only tests whether the property exists on the type, not
                                // its value, so a property that is present but null still counts
                                // as defined.
                                if ((prop != null) && string.Equals(filt.Value, MCResources.Label_True, StringComparison.CurrentCultureIgnoreCase) || (prop == null) && string.Equals(filt.Value, MCResources.Label_False, StringComparison.CurrentCultureIgnoreCase))
                                    foundElems.Add(elem);
                                break;
                            case FilterVM.Conditions.Undefined:
                                if ((prop == null) && string.Equals(filt.Value, MCResources.Label_True, StringComparison.CurrentCultureIgnoreCase) || (prop != null) && string.Equals(filt.Value, MCResources.Label_False, StringComparison.CurrentCultureIgnoreCase))
                                    foundElems.Add(elem);
                                break;
                            // True needs a found property with a non-empty string value; False
                            // passes a null or empty value, even when the property does not exist.
                            case FilterVM.Conditions.HasValue:
                                if ((prop != null && string.Equals(filt.Value, MCResources.Label_True, StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(propVal?.ToString()))
                                    || (string.Equals(filt.Value, MCResources.Label_False, StringComparison.CurrentCultureIgnoreCase) && string.IsNullOrEmpty(propVal?.ToString())))
                                    foundElems.Add(elem);
                                break;
                            case FilterVM.Conditions.MatchesRegex:
                            case FilterVM.Conditions.DoesNotMatchRegex:
                                // Null values are skipped for both regex conditions; the static
                                // Regex.IsMatch uses the framework's regex cache, so the pattern
                                // is not rebuilt for every element.
                                if (propVal != null)
                                {
                                    if ((prop != null && filt.Condition == FilterVM.Conditions.MatchesRegex) ? Regex.IsMatch(propVal.ToString(), filt.Value) : !Regex.IsMatch(propVal.ToString(), filt.Value))
                                        foundElems.Add(elem);
                                }
                                break;
                        }
                    }

                    elems = foundElems;
                }
                catch (Exception ex)
                {
                    SharedData.Log.AddLine($"Exception applying API filters: {ex}", _modCode, true);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Groups elements by a parameter or API property value and flags every group of two or
        /// more with a non-empty value. Mark values "A", "A", "B" and "" flag the two "A" elements,
        /// and blanks are never duplicates. True keeps only the flagged ones, and any other value
        /// removes them.
        /// </summary>
        private bool ProcessDuplicatedParameterFilters(ref List<Element> elems, IEnumerable<FilterVM> duplicationFilters, Document revitDoc)
        {
            foreach (var filt in duplicationFilters)
            {
                try
                {
                    var duplicatedParameters = new List<Element>();
                    switch (filt.Category)
                    {
                        case FilterVM.Categories.Parameter:
                            foreach (var group in elems.GroupBy(x => SharedRevit.GetParamValue(x, filt.Property, true, false, revitDoc)).Where(x => !string.IsNullOrEmpty(x.Key) && x.Count() > 1))
                            {
                                duplicatedParameters.AddRange(group);
                            }
                            break;
                        case FilterVM.Categories.ApiParameters:
                            foreach (var group in elems.GroupBy(x => SharedRevit.GetApiParameterValue(x, filt.Property)).Where(x => !string.IsNullOrEmpty(x.Key) && x.Count() > 1))
                            {
                                duplicatedParameters.AddRange(group);
                            }
                            break;
                    }

                    // A row with another category flags nothing, so True empties the list and any
                    // other value keeps it whole.
                    elems = filt.Value == MCResources.Label_True
                        ? duplicatedParameters
                        : elems.Except(duplicatedParameters).ToList();
                }
                catch (Exception ex)
                {
                    SharedData.Log.AddLine($"Exception applying duplicate parameter filters: {ex}", _modCode, true);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reuses an open document whose PathName equals the requested path exactly, then falls
        /// back to opening the file. closeFile is true only on the opening path, and exOpen holds
        /// the exception when opening fails, with null returned.
        /// </summary>
        private Document FindRevitDoc(FileCheckSetting fs, out bool closeFile, out Exception exOpen)
        {
            exOpen = null;
            closeFile = false;
            foreach (Document d in SharedRevit.RevitApp.Application.Documents)
            {
                // This is ordinal, case-sensitive string equality, so a path with different letter
                // case or separators is not matched and the file is opened again.
                if (d.PathName != fs.FilePath)
                    continue;
                closeFile = false;
                return d;
            }

            try
            {
                // Set before the open call, so it is still true on failure; the caller skips null
                // documents before it reads this flag.
                closeFile = true;
                var newDoc = SharedRevit.RevitApp.Application.OpenDocumentFile(fs.FilePath);
                return newDoc;
            }
            catch (Exception ex)
            {
                exOpen = ex;
                return null;
            }
        }

        /// <summary>
        /// Builds a rule that a string built-in parameter equals levelName; the final false is the
        /// rule's case-sensitivity flag, so case is ignored.
        /// </summary>
        private ElementParameterFilter GetLevelParamStringFilter(string levelName, BuiltInParameter param)
        {
            var pvp = new ParameterValueProvider(new ElementId(param));
            FilterStringRuleEvaluator fnre = new FilterStringEquals();

            var fr = new FilterStringRule(pvp, fnre, levelName, false);
            var pfilter = new ElementParameterFilter(fr);
            return pfilter;
        }

        /// <summary>
        /// Builds a rule that an element-id built-in parameter equals the given level id, which
        /// lets elements tied to a level through that parameter pass the level filter.
        /// </summary>
        private ElementParameterFilter GetLevelParamIdFilter(ElementId id, BuiltInParameter param)
        {
            var pvp = new ParameterValueProvider(new ElementId(param));
            FilterNumericRuleEvaluator fnre = new FilterNumericEquals();

            var fr = new FilterElementIdRule(pvp, fnre, id);
            var pfilter = new ElementParameterFilter(fr);
            return pfilter;
        }
    }
}
