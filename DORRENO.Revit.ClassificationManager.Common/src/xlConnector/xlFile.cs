using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace xlConnector
{
    public class xlFile
    {
        public SpreadsheetDocument Document { get; set; }
        public List<xlSheet> Sheets { get; set; }

        public SharedStringTable StringTable { get; set; }

        // Cached SharedStrings array to avoid repeated enumeration
        public SharedStringItem[] SharedStrings { get; set; }

        public xlError LoadError { get; set; }

        /// <summary>
        /// Never throws. Any failure is stored in LoadError, and Sheets or StringTable may then
        /// stay null.
        /// </summary>
        public xlFile(string filePath, string defaultSheetName = "Sheet1")
        {
            try
            {
                // Create brand-new SpreadsheetDocument
                Document = SpreadsheetDocument.Create(filePath, SpreadsheetDocumentType.Workbook);

                // Add WorkbookPart
                WorkbookPart workbookPart = Document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();

                // Add a single new worksheet (e.g., "Sheet1" by default)
                WorksheetPart newWorksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                Worksheet worksheet = new Worksheet(new SheetData());
                newWorksheetPart.Worksheet = worksheet;

                // Create the root <sheets> element and add a <sheet> for our worksheet
                Sheets sheetsElement = Document.WorkbookPart.Workbook.AppendChild(new Sheets());
                Sheet sheet = new Sheet()
                {
                    Id = Document.WorkbookPart.GetIdOfPart(newWorksheetPart),
                    SheetId = 1,
                    Name = defaultSheetName
                };
                sheetsElement.Append(sheet);

                // Add our new sheet to the list
                Sheets = new List<xlSheet>();
                xlSheet newXlSheet = new xlSheet(this, worksheet, defaultSheetName);
                Sheets.Add(newXlSheet);

                // Create a shared string table
                SharedStringTablePart shareStringPart = Document.WorkbookPart.AddNewPart<SharedStringTablePart>();
                SharedStringTable sst = new SharedStringTable();
                shareStringPart.SharedStringTable = sst;
                StringTable = sst;

                // Save the workbook to disk
                workbookPart.Workbook.Save();
            }
            catch (Exception e)
            {
                LoadError = new xlError(xlError.erType.FileCreateFailed, "Failed to create Excel file.", e);
            }
        }

        public xlFile(string filePath, bool openEditable)
        {
            // Markup compatibility is processed in all parts against Office 2010 formats, so
            // content from later versions is handled while loading.
            OpenSettings os = new OpenSettings()
            {
                MarkupCompatibilityProcessSettings = new MarkupCompatibilityProcessSettings(MarkupCompatibilityProcessMode.ProcessAllParts, FileFormatVersions.Office2010)
            };

            try
            {
                // Open the spreadsheet document
                Document = SpreadsheetDocument.Open(filePath, openEditable, os);

                // Load the shared strings table
                StringTable = Document.WorkbookPart.SharedStringTablePart?.SharedStringTable;

                // Load all sheets
                Sheets = new List<xlSheet>();
                foreach (var sheet in Document.WorkbookPart.Workbook.Descendants<Sheet>())
                {
                    // If a sheet entry's part is not a WorksheetPart, the cast throws and loading
                    // ends as FileLoadFailed.
                    WorksheetPart wsp = (WorksheetPart)Document.WorkbookPart.GetPartById(sheet.Id);
                    var attrs = sheet.GetAttributes();
                    // Stays empty when the sheet element has no name attribute.
                    string sheetName = "";
                    foreach (var attr in attrs)
                    {
                        if (attr.LocalName == "name")
                        {
                            sheetName = attr.Value;
                        }
                    }
                    Sheets.Add(new xlSheet(this, wsp.Worksheet, sheetName));
                }

                // Cache the shared strings
                UpdateSharedStringsFromTable();
            }
            catch (System.IO.IOException e)
            {
                // IO failures, such as a file held open elsewhere, keep their own message. All
                // other exceptions get a generic text.
                LoadError = new xlError(xlError.erType.FileOpen, e.Message, e);
            }
            catch (Exception e)
            {
                LoadError = new xlError(xlError.erType.FileLoadFailed, "Failed to load Excel file.", e);
            }
        }

        /// <summary>
        /// First case-sensitive match, or null when none matches.
        /// </summary>
        public xlSheet GetSheet(string name)
        {
            foreach (var s in Sheets)
            {
                if (s.SheetName == name)
                {
                    return s;
                }
            }
            return null;
        }

        /// <summary>
        /// Optional convenience method to create and return a brand-new sheet,
        /// appended to the workbook, without needing direct Document.Workbook calls.
        /// </summary>
        public xlSheet AddNewSheet(string name = "")
        {
            try
            {
                // Create the new worksheet part
                var newWorksheetPart = Document.WorkbookPart.AddNewPart<WorksheetPart>();
                newWorksheetPart.Worksheet = new Worksheet(new SheetData());
                newWorksheetPart.Worksheet.Save();

                // The <sheets> element
                var sheetsElement = Document.WorkbookPart.Workbook.GetFirstChild<Sheets>();

                // Relationship ID
                string relationshipId = Document.WorkbookPart.GetIdOfPart(newWorksheetPart);

                // Next sheet ID
                uint newSheetID = 1;
                // The new id is the highest existing id plus one. For example, ids 1 and 3 give 4,
                // and the default name becomes "Sheet4".
                if (sheetsElement.Elements<Sheet>().Any())
                {
                    newSheetID = sheetsElement.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
                }

                // Provide a default name if none given
                if (string.IsNullOrEmpty(name))
                {
                    name = $"Sheet{newSheetID}";
                }

                // Append the new <sheet> record
                var sheet = new Sheet()
                {
                    Id = relationshipId,
                    SheetId = (uint)newSheetID,
                    Name = name
                };
                sheetsElement.Append(sheet);

                // Wrap in xlSheet
                var thisPart = (WorksheetPart)Document.WorkbookPart.GetPartById(sheet.Id);
                var xlSheet = new xlSheet(this, thisPart.Worksheet, name);

                // Save workbook
                Document.WorkbookPart.Workbook.Save();

                // Add to our in-memory list
                Sheets.Add(xlSheet);
                return xlSheet;
            }
            catch
            {
                // Any exception returns null, and the sheet is then absent from Sheets.
                return null;
            }
        }

        public void Close()
        {
            Document.Close();
        }

        /// <summary>
        /// Updates the cached array of SharedStringItems from the StringTable.
        /// Call this once after opening/creating a workbook, or if you modify the table directly.
        /// </summary>
        public void UpdateSharedStringsFromTable()
        {
            // Without a table the previous array is kept, which is null if it was never set.
            if (StringTable != null)
            {
                SharedStrings = StringTable.Elements<SharedStringItem>().ToArray();
            }
        }
    }
}
