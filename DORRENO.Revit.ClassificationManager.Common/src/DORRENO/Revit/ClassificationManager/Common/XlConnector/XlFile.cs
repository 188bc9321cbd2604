/*
 * Wraps an Open XML spreadsheet package. It either creates a new workbook with one empty sheet and
 * an empty shared string table, or opens an existing one and builds an XlSheet wrapper for each
 * sheet entry the workbook lists. Both constructors catch failures and record them in LoadError
 * instead of throwing, so callers must check LoadError before using Document or Sheets. Sheets
 * added later through AddNewSheet are written into the workbook and appended to the same list, and
 * Close closes the underlying package.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DORRENO.Revit.ClassificationManager.Common.XlConnector
{
    public class XlFile
    {
        public SpreadsheetDocument Document { get; set; }
        public List<XlSheet> Sheets { get; set; }
        public SharedStringTable StringTable { get; set; }
        /// <summary>
        /// A copy of the table's items taken at load time, so strings appended to StringTable
        /// afterwards do not appear in it; the creating constructor never fills it.
        /// </summary>
        public SharedStringItem[] SharedStrings { get; set; }

        /// <summary>
        /// Null when construction succeeded; after a failure, the other properties may be null or
        /// only partly built.
        /// </summary>
        public XlError LoadError { get; set; }

        public XlFile(string filePath, string defaultSheetName = "Sheet1")
        {
            try
            {
                // Create empty Excel file
                Document = SpreadsheetDocument.Create(filePath, SpreadsheetDocumentType.Workbook);

                // Create Workbook part
                var workbookPart = Document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();

                // Create the empty worksheet
                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                Worksheet worksheet = new Worksheet(new SheetData());
                worksheetPart.Worksheet = worksheet;

                // Create Sheets collection in Workbook
                Sheets sheets = Document.WorkbookPart.Workbook.AppendChild(new Sheets());

                // Append a new SheetEntry for our new worksheet
                Sheet sheet = new Sheet()
                {
                    Id = Document.WorkbookPart.GetIdOfPart(worksheetPart),
                    SheetId = 1,
                    Name = defaultSheetName
                };
                sheets.Append(new List<Sheet>() { sheet });

                // Create sheets list
                Sheets = new List<XlSheet>();
                // The wrapper holds the same Worksheet object attached to the part above, so edits
                // made through it land in that part.
                XlSheet newSheet = new XlSheet(this, worksheet, defaultSheetName);
                Sheets.Add(newSheet);

                // Create empty string table
                SharedStringTablePart stringPart = Document.WorkbookPart.AddNewPart<SharedStringTablePart>();
                SharedStringTable stringTable = new SharedStringTable();
                stringPart.SharedStringTable = stringTable;
                StringTable = stringTable;

                // Save changes to document
                workbookPart.Workbook.Save();
            }
            catch (Exception ex)
            {
                //file can not save,it may be open
                LoadError = new XlError(XlError.ErType.FileCreateFailed, "Failed to create Excel file.", ex);
            }
        }

        /// <summary>
        /// When openEditable is false the package is opened read-only; markup compatibility
        /// processing for all parts, targeting Office 2010, is applied as parts load.
        /// </summary>
        public XlFile(string filePath, bool openEditable)
        {
            //https://github.com/OfficeDev/Open-XML-SDK/issues/1314
            OpenSettings openSettings = new OpenSettings() { MarkupCompatibilityProcessSettings =
                new MarkupCompatibilityProcessSettings(MarkupCompatibilityProcessMode.ProcessAllParts, FileFormatVersions.Office2010) };
            try
            {
                Document = SpreadsheetDocument.Open(filePath, openEditable, openSettings);
                // A workbook without a shared string part leaves StringTable null, and
                // UpdateSharedStringsFromTable then also leaves SharedStrings null.
                StringTable = Document.WorkbookPart.SharedStringTablePart?.SharedStringTable;
                // Create sheets list
                Sheets = new List<XlSheet>();
                foreach (Sheet sheet in Document.WorkbookPart.Workbook.Descendants<Sheet>())
                {
                    // A sheet entry whose relationship points to a part that is not a
                    // WorksheetPart makes this cast throw, which ends loading through the generic
                    // catch as FileLoadFailed.
                    WorksheetPart sheetPart = (WorksheetPart)Document.WorkbookPart.GetPartById(sheet.Id);
                    string sheetName = "";
                    // Reads the name from the raw attributes; a sheet entry without one keeps the
                    // empty name.
                    foreach (OpenXmlAttribute attr in sheet.GetAttributes())
                    {
                        if (attr.LocalName == "name")
                        {
                            sheetName = attr.Value;
                        }
                    }
                    Sheets.Add(new XlSheet(this, sheetPart.Worksheet, sheetName));
                }
                UpdateSharedStringsFromTable();
            }
            catch (IOException ex)
            {
                //file can not save,it may be open
                LoadError = new XlError(XlError.ErType.FileOpen, ex.Message, ex);
            }
            catch (Exception ex)
            {
                // Reached for any failure other than an IOException, including the cast above.
                LoadError = new XlError(XlError.ErType.FileLoadFailed, "Failed to load Excel file.", ex);
            }
        }

        /// <summary>
        /// Exact, case-sensitive comparison; the first matching wrapper is returned.
        /// </summary>
        public XlSheet GetSheet(string name)
        {
            foreach (XlSheet sheet in Sheets)
            {
                if (sheet.SheetName == name)
                    return sheet;
            }
            return null; //not found
        }

        public XlSheet AddNewSheet(string name = "")
        {
            try
            {
                // Create the empty worksheet
                WorksheetPart newWorksheetPart = Document.WorkbookPart.AddNewPart<WorksheetPart>();
                newWorksheetPart.Worksheet = new Worksheet(new SheetData());
                newWorksheetPart.Worksheet.Save();
                // Get Sheets collection in Workbook
                Sheets sheetsList = Document.WorkbookPart.Workbook.GetFirstChild<Sheets>();
                // Append a new worksheet and associate it with the workbook.
                string relationshipId = Document.WorkbookPart.GetIdOfPart(newWorksheetPart);

                // Example: with existing SheetIds 1, 2 and 5 the new id is 6, and the default name
                // becomes "Sheet6"; gaps in the ids are not reused.
                uint sheetID = 1;
                if (sheetsList.Elements<Sheet>().Any())
                {
                    sheetID = sheetsList.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
                }

                // A caller-supplied name is used unchanged.
                if (String.IsNullOrEmpty(name))
                {
                    name = "Sheet" + sheetID;
                }

                Sheet sheet = new Sheet()
                {
                    Id = relationshipId,
                    SheetId = sheetID,
                    Name = name
                };
                sheetsList.Append(new List<Sheet>() { sheet });
                // Resolves the new relationship id, which gives back newWorksheetPart.
                WorksheetPart worksheetPart = (WorksheetPart)Document.WorkbookPart.GetPartById(sheet.Id);
                XlSheet toAdd = new XlSheet(this, worksheetPart.Worksheet, name);
                Document.WorkbookPart.Workbook.Save();
                // The wrapper is added only after the workbook save succeeds; any exception
                // returns null, but parts and entries appended before the failure stay in the
                // package.
                Sheets.Add(toAdd);
                return toAdd;
            }
            catch
            {
                return null;
            }
        }

        public void Close()
        {
            // Closes the package opened or created by the constructor.
            Document.Close();
        }

        private void UpdateSharedStringsFromTable()
        {
            if (StringTable != null)
                SharedStrings = StringTable.Elements<SharedStringItem>().ToArray();
        }
    }
}
