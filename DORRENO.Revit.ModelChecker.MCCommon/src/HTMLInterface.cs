/*
 * Builds HTML model-check reports by filling text templates with report data, and writes one page
 * per checked Revit file. The constructor loads six embedded templates once. It records a load
 * failure or a blank template as an exception, which is exposed through ReadErrorReport and
 * ReadExceptionReport; the generation methods themselves never consult it. ExportReport calls
 * GetReportText for each file result, which fills the shell, the tab strip and the file summary,
 * then walks headings, sections and checks through GetHeading, GetSection, GetCheck and
 * BuildListView. Every substitution goes through ReplacePlaceHolder, and most data values are
 * HTML-encoded before insertion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using BIT.GraphicElements;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

namespace DORRENO.Revit.ModelChecker.MCCommon
{
    /// <summary>
    ///     Native Revit version of a result generator
    /// </summary>
    [Localizable(false)]
    public class HTMLInterface : IResultExporter
    {
        // Path to report templates
        private readonly string _basePath = Path.GetDirectoryName(typeof(HTMLInterface).Assembly.Location);

        // Error loading report
        private readonly Exception _erReport;

        /// <summary>
        /// Templates start as empty strings so each has a defined value if loading throws partway;
        /// blank templates are then flagged as an error.
        /// </summary>
        private readonly string _rptShell = string.Empty;
        private readonly string _rptTab = string.Empty;
        private readonly string _rptFileReport = string.Empty;
        private readonly string _rptHeading = string.Empty;
        private readonly string _rptSection = string.Empty;
        private readonly string _rptCheck = string.Empty;

        /// <summary>
        ///     Used by HTML Distributed version for custom reports
        /// </summary>
        public HTMLInterface()
        {
            // Check if report files are in this dll or in a subfolder
            if (Directory.GetFiles(_basePath, "Tmp_*.html", SearchOption.TopDirectoryOnly).Length == 0)
                _basePath = Path.Combine(_basePath, "Resources");

            // Exceptions from reading resources are stored rather than thrown, so a missing
            // resource does not abort construction.
            try
            {
                // The shell is the outer page that receives the tabs, the file summary and the
                // check structure.
                _rptShell =
                    SharedData.GetEmbeddedText(
                        "DORRENO.Revit.ModelChecker.MCCommon.ReportTemplates.Tmp_Rpt_Shell.html");
                _rptTab =
                    SharedData.GetEmbeddedText("DORRENO.Revit.ModelChecker.MCCommon.ReportTemplates.Tmp_Rpt_Tab.html");
                _rptHeading =
                    SharedData.GetEmbeddedText(
                        "DORRENO.Revit.ModelChecker.MCCommon.ReportTemplates.Tmp_Rpt_Detail_Heading.html");
                _rptSection =
                    SharedData.GetEmbeddedText(
                        "DORRENO.Revit.ModelChecker.MCCommon.ReportTemplates.Tmp_Rpt_Detail_Section.html");
                _rptCheck =
                    SharedData.GetEmbeddedText(
                        "DORRENO.Revit.ModelChecker.MCCommon.ReportTemplates.Tmp_Rpt_Detail_Check.html");
                // The file report template becomes the FileData block inside the shell.
                _rptFileReport =
                    SharedData.GetEmbeddedText(
                        "DORRENO.Revit.ModelChecker.MCCommon.ReportTemplates.Tmp_Rpt_FileReport.html");
            }
            catch (Exception e)
            {
                // Templates read before the failing one keep their text; the rest stay empty.
                _erReport = e;
            }

            // If unable to load err report, exit
            if (_erReport != null) return;

            // Check for blank templates
            if (string.IsNullOrWhiteSpace(_rptSection)
                || string.IsNullOrWhiteSpace(_rptTab)
                || string.IsNullOrWhiteSpace(_rptCheck)
                || string.IsNullOrWhiteSpace(_rptShell)
                || string.IsNullOrWhiteSpace(_rptHeading)
                || string.IsNullOrWhiteSpace(_rptFileReport))
                _erReport = new Exception(MCResources.Warning_BlankReportTemplates);
        }

        /// <summary>
        /// True when a template failed to load or was blank.
        /// </summary>
        public bool ReadErrorReport => _erReport != null;

        public Exception ReadExceptionReport => _erReport;
        
        // Value used to seperate the "key" value from the replacement value. This two characters cannot appear anywhere else in the templates.
        private string _replaceQualifier = "**";

        /// <inheritdoc />
        public void ExportReport(ReportRunVM report, string saveLocation, bool exportLists)
        {
            // Each file result gets its own page, and each page carries tabs for all files with
            // its own tab marked active.
            foreach (FileReportVM reportFile in report.FileResults)
            {
                // Passing reportFile as the override makes this page show that file instead of
                // report.ActiveResult.
                var html = GetReportText(report, reportFile);

                // This name must match the RefLink built in GenerateTab so tabs link between
                // sibling pages; results with equal DisplayName write to the same path and the
                // later one wins.
                string reportPath = Path.Combine(saveLocation, reportFile.DisplayName + ".html");

                SaveFile(html, reportPath);
            }
        }

        public string GetReportText(ReportRunVM report, FileReportVM activeResultOverride = null)
        {
            // A null override falls back to the result currently active in the report.
            var activeReport = activeResultOverride ?? report.ActiveResult;

            var tabs = string.Empty;
            // The active tab is the one whose RevitFile equals the shown result's RevitFile.
            foreach (FileReportVM reportFile in report.FileResults)
                tabs += GenerateTab(reportFile, reportFile.RevitFile == activeReport.RevitFile);

            // Replace returns new strings, so the cached template field stays intact for the next
            // call.
            var shell = _rptShell;
            // Localized labels are inserted as they are, without encoding.
            shell = ReplacePlaceHolder(shell, "AppName", MCResources.Application_Title_Long);
            shell = ReplacePlaceHolder(shell, "LabelTitle", MCResources.Label_Title);
            shell = ReplacePlaceHolder(shell, "LabelDate", MCResources.Label_Date);
            shell = ReplacePlaceHolder(shell, "LabelAuthor", MCResources.Label_Author);
            shell = ReplacePlaceHolder(shell, "LabelDescription", MCResources.Label_Description);

            // Config values are encoded so characters such as < or & cannot break the markup.
            shell = ReplacePlaceHolder(shell, "ChecksetImage", WebUtility.HtmlEncode(report.Config.ImagePath));
            shell = ReplacePlaceHolder(shell, "ConfigTitle", WebUtility.HtmlEncode(report.Config.Title));
            shell = ReplacePlaceHolder(shell, "ConfigDate", WebUtility.HtmlEncode(report.Config.UpdateDisplay));
            shell = ReplacePlaceHolder(shell, "ConfigAuthor", WebUtility.HtmlEncode(report.Config.Author));
            shell = ReplacePlaceHolder(shell, "ConfigDescription", WebUtility.HtmlEncode(report.Config.Description));

            // Tab markup is already encoded inside GenerateTab and is inserted raw.
            shell = ReplacePlaceHolder(shell, "Tabs", tabs);

            var fileData = _rptFileReport;

            fileData = ReplacePlaceHolder(fileData, "LabelCheckSummary", MCResources.Label_CheckSummaryTitle);
            fileData = ReplacePlaceHolder(fileData, "LabelReportDate", MCResources.Label_ReportDate);
            fileData = ReplacePlaceHolder(fileData, "LabelRevitFilePath", MCResources.Label_RevitFilePath);
            fileData = ReplacePlaceHolder(fileData, "LabelChecksetFile", MCResources.Label_ChecksetFile);

            // PassPercentText and DateDisplay are inserted without encoding.
            fileData = ReplacePlaceHolder(fileData, "PassRate", activeReport.PassPercentText);
            fileData = ReplacePlaceHolder(fileData, "ResultShownClass",
                activeReport.HasPassFail ? "overallShown" : "overallHidden");
            // Example: 69.9 gives resultLow, 70 gives resultMedium, 89.9 gives resultMedium and 90
            // gives resultHigh.
            if (activeReport.PassPercent < 70.0)
                fileData = ReplacePlaceHolder(fileData, "ResultClass", "resultLow");
            else if (activeReport.PassPercent < 90.0)
                fileData = ReplacePlaceHolder(fileData, "ResultClass", "resultMedium");
            else
                fileData = ReplacePlaceHolder(fileData, "ResultClass", "resultHigh");
            fileData = ReplacePlaceHolder(fileData, "ResultDate", activeReport.DateDisplay);
            fileData = ReplacePlaceHolder(fileData, "ResultRevitFile", WebUtility.HtmlEncode(activeReport.RevitFile));
            fileData = ReplacePlaceHolder(fileData, "ResultChecksetFile", WebUtility.HtmlEncode(activeReport.ConfigFile));
            // CheckBreakdown is inserted raw, so any markup it carries reaches the page.
            fileData = ReplacePlaceHolder(fileData, "ResultBreakdown", activeReport.CheckBreakdown);
            fileData = ReplacePlaceHolder(fileData, "RevitFileName", WebUtility.HtmlEncode(activeReport.RevitFileName));
            fileData = ReplacePlaceHolder(fileData, "RevitFile", WebUtility.HtmlEncode(activeReport.RevitFile));
            fileData = ReplacePlaceHolder(fileData, "ReportDate", activeReport.DateDisplay);
            fileData = ReplacePlaceHolder(fileData, "ConfigFile", WebUtility.HtmlEncode(activeReport.ConfigFile));

            // Replace scans the whole string, so a **Key** marker appearing inside inserted data
            // would itself be replaced by a later call; this is why the qualifier must not occur
            // elsewhere.
            shell = ReplacePlaceHolder(shell, "FileData", fileData);

            // Headings are separated by newlines; an empty Headings list leaves CheckStructure
            // empty.
            var checkStructure = string.Join("\n", activeReport.Headings.Select(GetHeading));
            shell = ReplacePlaceHolder(shell, "CheckStructure", checkStructure);

            return shell;
        }

        /// <summary>
        /// showActive only chooses the CSS class that marks the current page's tab.
        /// </summary>
        public string GenerateTab(FileReportVM vm, bool showActive)
        {
            var tab = ReplacePlaceHolder(_rptTab, "TabName", WebUtility.HtmlEncode(vm.DisplayName));
            tab = ReplacePlaceHolder(tab, "TabClass", showActive ? "tabItemActive" : "tabItem");
            // Builds the same relative file name that ExportReport saves to, so the link works
            // when pages share a folder.
            tab = ReplacePlaceHolder(tab, "RefLink", WebUtility.HtmlEncode(vm.DisplayName + ".html"));

            return tab;
        }

        public void SaveFile(string html, string filePath)
        {
            // Create file.
            try
            {
                // File.CreateText overwrites an existing file and writes UTF-8.
                var sw = File.CreateText(filePath);
                sw.Write(html);
                sw.Close();
            }
            catch (Exception ex)
            {
#pragma warning disable 618
                AutodeskMessagebox.Show(MCResources.Application_Title_Short, $"Failed to save file '{filePath}'",
                    ex.Message, AutodeskMessagebox.AutodeskMessageboxImages.Error);
#pragma warning restore 618
            }
        }

        /// <summary>
        /// Prefixes the HTML with a Version, StartHTML and EndHTML header for clipboard use.
        /// </summary>
        public string ClipboardHTML(string standardHTML)
        {
            // Return string in format necessary for Word clipboard
            // http://msdn.microsoft.com/en-us/library/99x5652f(v=VS.90).aspx#Y692

            var html = @"Version:0.9" + "\n"; //Version of clipboard format
            // StartHTML is fixed at 46, the offset this header assigns to the start of the HTML.
            html += @"StartHTML:0000046" + "\n";

            // Example: a 100-character HTML string gives 146, which is written as 0000146.
            var length = standardHTML.Length + 46;
            var lengthText = length.ToString();
            // Pads to seven digits; values with more digits are written unpadded.
            while (lengthText.Length < 7)
            {
                lengthText = "0" + lengthText;
            }

            html += @"EndHTML:" + lengthText + "\n";
            html += standardHTML;

            return html;
        }

        // Used by normal generation methods

        private string ReplacePlaceHolder(string fullString, string placeHolder, string newValue)
        {
            // Example: placeholder Title becomes **Title**; the closing qualifier stops
            // **RevitFile** from matching inside **RevitFileName**.
            var findValue = _replaceQualifier + placeHolder + _replaceQualifier;
            // All occurrences are replaced; if none is found the string comes back unchanged.
            return fullString.Replace(findValue, newValue);
        }

        // Methods for generating report

        private string GetHeading(HeadingVM heading)
        {
            var reportHeading = _rptHeading;

            // Heading values are encoded; the breakdown below is markup and is not.
            reportHeading = ReplacePlaceHolder(reportHeading, "Title", WebUtility.HtmlEncode(heading.HeaderValue));
            // Turns the summary's colour attributes into inline CSS, e.g. Foreground="#FF00FF00"
            // becomes style="color: #00FF00", dropping the leading FF.
            reportHeading = ReplacePlaceHolder(reportHeading, "Breakdown",
                heading.FormattedSummary.Replace("Foreground=\"#FF", "style=\"color: #"));

            reportHeading = ReplacePlaceHolder(reportHeading, "Description", WebUtility.HtmlEncode(heading.Description));

            // Section blocks are concatenated with no separator, and an empty list leaves Content
            // empty.
            var sections = string.Join(string.Empty, heading.Sections.Select(GetSection));
            reportHeading = ReplacePlaceHolder(reportHeading, "Content", sections);

            return reportHeading;
        }

        private string GetSection(SectionVM section)
        {
            // Fills the section template the same way GetHeading fills a heading.
            var reportSection = _rptSection;

            reportSection = ReplacePlaceHolder(reportSection, "Title", WebUtility.HtmlEncode(section.HeaderValue));
            reportSection = ReplacePlaceHolder(reportSection, "Breakdown",
                section.FormattedSummary.Replace("Foreground=\"#FF", "style=\"color: #"));
            reportSection = ReplacePlaceHolder(reportSection, "Description", WebUtility.HtmlEncode(section.Description));

            var content = string.Empty;
            // Sections recurse to any depth; items that are neither SectionVM nor CheckVM add
            // nothing.
            foreach (StructureItemBase structure in section.SubItems)
                switch (structure)
                {
                    case SectionVM subSection:
                        content += GetSection(subSection);
                        break;
                    case CheckVM check:
                        content += GetCheck(check);
                        break;
                }

            // The content is inserted after the section's own fields, so nested section text is
            // not scanned for this section's earlier keys.
            reportSection = ReplacePlaceHolder(reportSection, "Content", content);

            return reportSection;
        }

        private string GetCheck(CheckVM check)
        {
            var reportCheck = _rptCheck;

            // Each known result picks one icon; any other value throws and aborts the whole report
            // text.
            switch (check.CheckResult.Result)
            {
                // Icons are referenced by absolute web address rather than embedded in the page.
                case SharedData.CheckResults.Pass:
                    reportCheck = ReplacePlaceHolder(reportCheck, "ResultImage",
                        "https://www.reports.example/modelchecker/reports/Icon_Report_Pass_26.png");
                    break;
                case SharedData.CheckResults.Fail:
                    reportCheck = ReplacePlaceHolder(reportCheck, "ResultImage",
                        "https://www.reports.example/modelchecker/reports/Icon_Report_Fail_26.png");
                    break;
                case SharedData.CheckResults.Error:
                    reportCheck = ReplacePlaceHolder(reportCheck, "ResultImage",
                        "https://www.reports.example/modelchecker/reports/Icon_Error_26.png");
                    break;
                case SharedData.CheckResults.Report:
                    reportCheck = ReplacePlaceHolder(reportCheck, "ResultImage",
                        "https://www.reports.example/modelchecker/reports/Icon_Report_Report_26.png");
                    break;
                case SharedData.CheckResults.NotRun:
                    reportCheck = ReplacePlaceHolder(reportCheck, "ResultImage",
                        "https://www.reports.example/modelchecker/reports/Icon_Report_NotRun_26.png");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The tooltip text is encoded like the other check fields.
            reportCheck = ReplacePlaceHolder(reportCheck, "ResultTooltip",
                WebUtility.HtmlEncode(check.CheckResult.ReportResultTooltip));

            reportCheck = ReplacePlaceHolder(reportCheck, "Title", WebUtility.HtmlEncode(check.HeaderValue));
            reportCheck = ReplacePlaceHolder(reportCheck, "Description", WebUtility.HtmlEncode(check.Description));

            // Each optional block becomes an empty string when its flag is off, so the template
            // keeps no unfilled marker.
            var failureMessage = check.CheckResult.ShowFailureMessage
                ? "<div class=\"portalHeadlineText\" style=\"margin-top: 15px\">" +
                  WebUtility.HtmlEncode(check.FailureMessage) + "</div>"
                : string.Empty;
            reportCheck = ReplacePlaceHolder(reportCheck, "FailureMessage", failureMessage);

            // TotalDisplay is inserted without encoding.
            var totalCount = check.CheckResult.ShowTotalCount
                ? "<div class=\"portalHeadlineText\" style=\"margin-top: 15px\">" + MCResources.Label_Count + ": " +
                  check.CheckResult.TotalDisplay + "</div>"
                : string.Empty;
            reportCheck = ReplacePlaceHolder(reportCheck, "TotalCount", totalCount);

            // The custom value block appears only when HasCustomValue is set.
            var customValue = check.CheckResult.HasCustomValue
                ? "<div class=\"portalHeadlineText\" style=\"margin-top: 15px\">" + MCResources.Label_ResultTitle +
                  ": " + WebUtility.HtmlEncode(check.CheckResult.ResultCustomValue) + "</div>"
                : string.Empty;
            reportCheck = ReplacePlaceHolder(reportCheck, "CustomValue", customValue);

            // The error block holds a localized heading plus the encoded error message.
            var error = check.CheckResult.HasError
                ? "<div class=\"portalHeadlineText\" style=\"margin-top: 15px\">" + MCResources.Label_Error +
                  "</div><div class=\"portalStandardText\" style=\"margin-top: 15px\">" +
                  WebUtility.HtmlEncode(check.CheckResult.ErrorMessage) + "</div>"
                : string.Empty;
            reportCheck = ReplacePlaceHolder(reportCheck, "Error", error);

            // The item table is built only when ShowList is set.
            reportCheck = ReplacePlaceHolder(reportCheck, "ItemList",
                check.CheckResult.ShowList ? BuildListView(check) : string.Empty);

            return reportCheck;
        }

        private string BuildListView(CheckVM check)
        {
            // A column appears if any item in ListItems has a value for it; rows are then drawn
            // from ListItemsView. Example: if one item has a family name, every row gets a Family
            // cell, empty where that item has none.
            var showCat = check.CheckResult.ListItems.Any(x => !string.IsNullOrEmpty(x.CategoryName));
            var showFam = check.CheckResult.ListItems.Any(x => !string.IsNullOrEmpty(x.FamilyName));
            var showTyp = check.CheckResult.ListItems.Any(x => !string.IsNullOrEmpty(x.TypeName));
            var showNam = check.CheckResult.ListItems.Any(x => !string.IsNullOrEmpty(x.Name));

            var tableHead = string.Empty;
            // Header cells and the row cells below use the same conditions in the same order, so
            // the columns line up.
            if (check.CheckResult.ShowCountColumn) tableHead += "<th>Count</th>";
            if (showCat) tableHead += "<th>" + MCResources.Label_Category + "</th>";
            if (showFam) tableHead += "<th>" + MCResources.Label_Family + "</th>";
            if (showTyp) tableHead += "<th>" + MCResources.Label_Type + "</th>";
            if (showNam) tableHead += "<th>" + MCResources.Label_Name + "</th>";
            // Reporting checks get no ID column.
            if (!check.IsReporting) tableHead += "<th>" + MCResources.Label_ID + "</th>";
            if (check.CheckResult.ShowValues) tableHead += "<th>" + MCResources.Label_Value + "</th>";

            // The header cells are wrapped in a single table row.
            tableHead = $"<tr>{tableHead}</tr>";

            List<string> tableRows = new List<string>();
            // Produces one row per item in the view; an empty view gives a table with only the
            // header.
            foreach (ElementData item in check.CheckResult.ListItemsView)
            {
                var tableRow = string.Empty;
                // ItemsCount and ID go in unencoded; the text columns are encoded.
                if (check.CheckResult.ShowCountColumn) tableRow += $"<td>{item.ItemsCount}</td>";
                if (showCat) tableRow += "<td>" + WebUtility.HtmlEncode(item.CategoryName) + "</td>";
                if (showFam) tableRow += "<td>" + WebUtility.HtmlEncode(item.FamilyName) + "</td>";
                if (showTyp) tableRow += "<td>" + WebUtility.HtmlEncode(item.TypeName) + "</td>";
                if (showNam) tableRow += "<td>" + WebUtility.HtmlEncode(item.Name) + "</td>";
                if (!check.IsReporting) tableRow += $"<td>{item.ID}</td>";
                if (check.CheckResult.ShowValues) tableRow += "<td>" + WebUtility.HtmlEncode(item.Value) + "</td>";

                // Rows are collected and joined with newlines after the loop.
                tableRows.Add("<tr>" + tableRow + "</tr>");
            }

            // The table sits inside a scrolling container so long lists do not stretch the page.
            return "<div class=\"tableScroll\">\n<table class=\"itemList\">\n" + tableHead + "\n" +
                   string.Join("\n", tableRows) + "\n</table>\n</div>";
        }
    }
}
