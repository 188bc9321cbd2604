/*
 * Copies the Excel template over the chosen location, opens the copy with the Open XML SDK and
 * appends rows to its two sheets. ExportReport walks every file, heading and section of the
 * report; WriteSection recurses into subsections before writing its own checks. AddRow numbers
 * each new row after the last row already present and names its cells by column letters from
 * ColumnName.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

namespace DORRENO.Revit.ModelChecker.MCCommon
{
    /// <summary>
    /// Writes the results of a run to an Excel workbook made from the template (SharedData.ExcelTemplatePath):
    /// a row per check on the sheet "Results" and, if asked, a row per listed element on the sheet "Elements".
    /// </summary>
    public class ExcelExporter : IResultExporter
    {
        public const string ResultsSheet = "Results";
        public const string ElementsSheet = "Elements";

        /// <inheritdoc />
        public void ExportReport(ReportRunVM report, string saveLocation, bool exportLists)
        {
            // Any existing file at the location is overwritten by the template.
            File.Copy(SharedData.ExcelTemplatePath, saveLocation, true);

            using (var document = SpreadsheetDocument.Open(saveLocation, true))
            {
                // Both sheets are looked up up front; First throws if the template lacks either
                // name, even when lists are not exported.
                var results = GetSheetData(document, ResultsSheet);
                var elements = GetSheetData(document, ElementsSheet);

                foreach (var file in report.FileResults)
                {
                    foreach (var heading in file.Headings)
                    {
                        foreach (var section in heading.Sections)
                        {
                            WriteSection(results, elements, exportLists, file, heading, section);
                        }
                    }
                }

                document.WorkbookPart.Workbook.Save();
            }
        }

        private static void WriteSection(SheetData results, SheetData elements, bool exportLists, FileReportVM file, HeadingVM heading, SectionVM section)
        {
            foreach (var sub in section.SubSections)
            {
                // Subsections are written first, so their rows come before the checks of the
                // section itself.
                WriteSection(results, elements, exportLists, file, heading, sub);
            }

            foreach (var check in section.Checks)
            {
                var result = check.CheckResult;
                // Results columns: file, heading, section, check, result tooltip, summed item
                // count of all list items, custom value, failure message when shown, error
                // message.
                AddRow(results, file.RevitFileName, heading.HeaderValue, section.HeaderValue, check.HeaderValue, result.ReportResultTooltip,
                    result.ListItems.Sum(x => x.ItemsCount), result.ResultCustomValue, result.ShowFailureMessage ? check.FailureMessage : string.Empty,
                    result.ErrorMessage);

                // Element rows are written only when the caller asks for lists and the result
                // shows its list.
                if (!exportLists || !result.ShowList) continue;

                foreach (var item in result.ListItems)
                {
                    AddRow(elements, file.RevitFileName, check.HeaderValue, item.CategoryName, item.FamilyName, item.TypeName, item.Name,
                        item.ID, item.ItemsCount, item.Value);
                }
            }
        }

        private static SheetData GetSheetData(SpreadsheetDocument document, string sheetName)
        {
            var sheet = document.WorkbookPart.Workbook.Descendants<Sheet>().First(x => x.Name == sheetName);
            var part = (WorksheetPart)document.WorkbookPart.GetPartById(sheet.Id);
            return part.Worksheet.GetFirstChild<SheetData>();
        }

        private static void AddRow(SheetData sheetData, params object[] values)
        {
            // Rows follow the last row already in the sheet, keeping the template's header: with a
            // header in row 1 the first row written is 2; an empty sheet starts at 1.
            uint rowIndex = (sheetData.Elements<Row>().LastOrDefault()?.RowIndex?.Value ?? 0) + 1;
            var row = new Row { RowIndex = rowIndex };
            for (int i = 0; i < values.Length; i++)
            {
                var cell = new Cell { CellReference = ColumnName(i) + rowIndex.ToString(CultureInfo.InvariantCulture) };
                // Only int values become number cells; anything else becomes inline text, and a
                // null or non-string value is written as empty text.
                if (values[i] is int number)
                {
                    cell.DataType = CellValues.Number;
                    cell.CellValue = new CellValue(number.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    cell.DataType = CellValues.InlineString;
                    // Preserve keeps leading and trailing spaces of the text.
                    cell.InlineString = new InlineString(new Text(values[i] as string ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve });
                }
                row.AppendChild(cell);
            }
            sheetData.AppendChild(row);
        }

        private static string ColumnName(int index)
        {
            var name = string.Empty;
            // Bijective base 26: index 0 gives A, 25 gives Z, and 26 gives AA (i=27 prepends A,
            // then i=1 prepends A again).
            for (int i = index + 1; i > 0; i = (i - 1) / 26)
            {
                name = (char)('A' + (i - 1) % 26) + name;
            }
            return name;
        }
    }
}
