/*
 * Round-trips the Model Checker's data through its own readers and writers. A checkset is read and
 * saved, and the run state of one ConfigurationVM is applied to another. A report built in memory
 * is written as XML and read back, and the same report is exported to a workbook whose cells are
 * read with the Open XML SDK. Every test starts from the checkset at Fixture and writes only into
 * a temporary directory made per test instance and deleted in Dispose. RunWithResults gives the
 * report and export tests the same results, so their counts and rows agree.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DORRENO.Revit.ModelChecker.MCCommon;
using DORRENO.Revit.ModelChecker.MCCommon.PrebuiltConfig;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;
using Xunit;

namespace DORRENO.Tests.ModelChecker
{
    /// <summary>The Model Checker's checkset, run state and report files, read and written by RMCCommon (tests/ModelChecker/Checkset.xml).</summary>
    public class ModelCheckerTests : IDisposable
    {
        /// <summary>
        /// Resolved against the test output directory, so the checkset must be copied beside the
        /// test assembly; the add-in tests read the same file through this field.
        /// </summary>
        public static readonly string Fixture = Path.Combine(AppContext.BaseDirectory, "ModelChecker", "Checkset.xml");
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own directory, and
        /// Dispose removes it with everything written into it.
        /// </summary>
        readonly string _dir = Directory.CreateTempSubdirectory("mc").FullName;

        /// <summary>
        /// Logging is set up in the constructor, before any test builds a view model.
        /// </summary>
        public ModelCheckerTests() => SharedData.InitializeLogging(false);

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Single throws when no check or more than one check carries the name, so the check names
        /// in the checkset must be unique.
        /// </summary>
        static CheckVM Check(ConfigurationVM cfg, string name) => cfg.GetFlattenedStructure().OfType<CheckVM>().Single(x => x.Name == name);

        [Fact]
        public void Checkset_ReadAndSaved_KeepsHeadingsSectionsChecksAndFilters()
        {
            var cfg = new ConfigurationVM(Fixture);
            Assert.True(cfg.HasRead, cfg.ReadException?.ToString());
            var path = Path.Combine(_dir, "saved.xml");
            // The exception text is passed as the assertion message, so a failed read or save
            // shows its cause.
            Assert.True(cfg.Save(out var ex, path), ex?.ToString());

            // Everything below is read from the saved copy, so it checks what Save wrote rather
            // than the original file.
            var back = new ConfigurationVM(path);
            Assert.True(back.HasRead, back.ReadException?.ToString());
            Assert.Equal("Test checkset", back.Title);
            var heading = back.Headings.Single(x => x.HeaderValue == "General");
            Assert.Equal(new[] { "1", "2" }, heading.Sections.Select(x => x.Name));
            // The second section comes back switched off by default; the add-in tests turn it on
            // before running.
            Assert.False(heading.Sections[1].IsCheckedDefault);
            Assert.Equal("1.1", heading.Sections[0].SubSections.Single().Name);

            var walls = Check(back, "Walls without mark");
            // Assert.Same requires ParentSection to be the very sub-section object in the heading
            // tree, not an equal copy built on read.
            Assert.Same(heading.Sections[0].SubSections[0], walls.ParentSection);
            Assert.Equal(CheckVM.ResultConditions.FailMatchingElements, walls.ResultCondition);
            // Filters are compared in order as (Category, Condition) pairs, so a reordering on
            // save fails here.
            Assert.Equal(
                new[] { (FilterVM.Categories.Category, FilterVM.Conditions.Included), (FilterVM.Categories.TypeOrInstance, FilterVM.Conditions.Equal), (FilterVM.Categories.Parameter, FilterVM.Conditions.HasNoValue) },
                walls.Filters.Select(x => (x.Category, x.Condition)));
            Assert.True(walls.Filters[2].FieldIsCheckbox);
            Assert.Equal("Check the mark", walls.Filters[2].FieldTitle);
            Assert.Equal(Guid.Parse("7f3c1d2a-0000-4000-8000-000000000007"), walls.Filters[2].Id);

            var warnings = Check(back, "Warnings");
            Assert.Equal(CheckVM.CheckTypes.WarningCount, warnings.CheckType);
            Assert.True(((OptionsWarnings)warnings.PrebuiltOptions).ShowList);
            // A file written by Save reads back as being in the current format.
            Assert.True(back.FileFormatIsCurrent);
        }

        [Fact]
        public void RunState_WrittenByGetRunStateDocument_IsReadBack()
        {
            var cfg = new ConfigurationVM(Fixture);
            // Three kinds of run state are changed: a check's checkbox, a heading's expansion and
            // the value of the check's single user-defined filter.
            Check(cfg, "Doors").IsChecked = false;
            cfg.Headings.Single(x => x.HeaderValue == "General").IsExpanded = false;
            Check(cfg, "Walls without mark").UserDefinedFilters.Single().Value = "False";
            var state = new XmlDocument();
            // The state is reparsed from its OuterXml text, so the second configuration sees only
            // what was serialized and shares no nodes with the first.
            state.LoadXml(cfg.GetRunStateDocument().OuterXml);

            // A fresh configuration from the same checkset, which keeps its default state until
            // SetRunStateFromXml runs.
            var other = new ConfigurationVM(Fixture);
            other.SetRunStateFromXml(state);

            Assert.False(Check(other, "Doors").IsChecked);
            // A check left untouched still comes back checked after the state is applied.
            Assert.True(Check(other, "Warnings").IsChecked);
            Assert.False(other.Headings.Single(x => x.HeaderValue == "General").IsExpanded);
            Assert.Equal("False", Check(other, "Walls without mark").UserDefinedFilters.Single().Value);
        }

        /// <summary>
        /// Builds a one-file report with three checks. "Walls without mark" lists elements 101 and
        /// 102, "Doors" lists element 7 with ItemsCount 3, and "Warnings" is left not run.
        /// </summary>
        static ReportRunVM RunWithResults(ConfigurationVM cfg)
        {
            var file = new FileReportVM(cfg, @"C:\Models\Tower.rvt");
            var checks = file.GetAllChecks();
            var walls = checks.Single(x => x.Name == "Walls without mark");
            walls.CheckResult.CheckWasRun = true;
            walls.CheckResult.ListItems.Add(new ElementData { ID = 101, Name = "Basic Wall", CategoryName = "Walls", AllowShow = true });
            walls.CheckResult.ListItems.Add(new ElementData { ID = 102, Name = "Basic Wall", CategoryName = "Walls", AllowShow = true });
            var doors = checks.Single(x => x.Name == "Doors");
            doors.CheckResult.CheckWasRun = true;
            doors.CheckResult.ListItems.Add(new ElementData { ID = 7, Name = "Single", CategoryName = "Doors", ItemsCount = 3 });
            // A fixed RunDate lets the XML round trip compare the date exactly.
            var run = new ReportRunVM { Config = cfg, RunDate = new DateTime(2024, 5, 6, 7, 8, 9) };
            run.FileResults.Add(file);
            // The fail, pass, report and not-run counts are read from ActiveResult, so it must
            // point at the file added above.
            run.ActiveResult = file;
            return run;
        }

        [Fact]
        public void Report_GeneratedAsXml_IsReadBack()
        {
            var cfg = new ConfigurationVM(Fixture);
            var run = RunWithResults(cfg);
            // The walls check fails because it has FailMatchingElements and two listed elements.
            // Doors was run with one listed element and counts as a report, Warnings was not run,
            // and nothing passes, giving (1, 0, 1, 1).
            Assert.Equal((1, 0, 1, 1), (run.ActiveResult.FailCount, run.ActiveResult.PassCount, run.ActiveResult.ReportCount, run.ActiveResult.NotRunCount));

            // GenerateXml feeds ReadXml directly, so the report passes through its XML form and
            // nothing else.
            var back = XmlInterface.ReadXml(XmlInterface.GenerateXml(run));

            Assert.Equal(run.RunDate, back.RunDate);
            var file = back.FileResults.Single();
            Assert.Equal(@"C:\Models\Tower.rvt", file.RevitFile);
            Assert.Equal("Test checkset", back.Config.Title);
            Assert.Equal(new[] { "General" }, file.Headings.Select(x => x.HeaderValue));
            var walls = file.GetAllChecks().Single(x => x.Name == "Walls without mark");
            // Result is never set in RunWithResults; Fail is derived from the stored list items
            // under the FailMatchingElements condition.
            Assert.Equal(SharedData.CheckResults.Fail, walls.CheckResult.Result);
            Assert.Equal(new[] { 101, 102 }, walls.CheckResult.ListItems.Select(x => x.ID));
            Assert.Equal(3, file.GetAllChecks().Single(x => x.Name == "Doors").CheckResult.ListItems.Single().ItemsCount);
            // The counts match those taken before writing, so the derived results survive the
            // round trip, not just the list items.
            Assert.Equal((1, 0, 1, 1), (file.FailCount, file.PassCount, file.ReportCount, file.NotRunCount));
        }

        [Fact]
        public void ExcelExport_WritesARowPerCheck_AndTheListedElements()
        {
            var run = RunWithResults(new ConfigurationVM(Fixture));
            var path = Path.Combine(_dir, "results.xlsx");

            new ExcelExporter().ExportReport(run, path, true);

            // The workbook is opened with isEditable false, and the using declaration closes it
            // before Dispose deletes the directory.
            using var doc = SpreadsheetDocument.Open(path, false);
            // Returns each row below the header as cell texts. A cell gives its inline string when
            // it has one and its stored value otherwise, so text and number cells both come back
            // as strings.
            string[][] Rows(string sheet)
            {
                var id = doc.WorkbookPart.Workbook.Descendants<Sheet>().Single(x => x.Name == sheet).Id;
                return ((WorksheetPart)doc.WorkbookPart.GetPartById(id)).Worksheet.Descendants<Row>()
                    .Skip(1).Select(r => r.Elements<Cell>().Select(c => c.InlineString?.InnerText ?? c.CellValue?.Text).ToArray()).ToArray();
            }
            var results = Rows(ExcelExporter.ResultsSheet);
            // Column 3 holds each check's name with its Required or Optional suffix, one row per
            // check in checkset order.
            Assert.Equal(new[] { "Walls without mark - Required", "Doors - Optional", "Warnings - Optional" }, results.Select(x => x[3]));
            Assert.Equal(new[] { "FAIL", "COUNT AND LIST", "NOT RUN" }, results.Select(x => x[4]));
            // The count column of the failing walls check holds 2, its two listed elements.
            Assert.Equal("2", results[0][5]);
            // the element list of the failing check and of the listing check, not of the one not run
            Assert.Equal(new[] { "101", "102", "7" }, Rows(ExcelExporter.ElementsSheet).Select(x => x[6]));
        }
    }
}
