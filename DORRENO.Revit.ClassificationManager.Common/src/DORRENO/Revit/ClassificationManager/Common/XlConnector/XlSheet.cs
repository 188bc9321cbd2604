#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

#endregion

namespace DORRENO.Revit.ClassificationManager.Common.XlConnector
{
    /// <summary>
    ///     Class representing an excel worksheet. Extends the OpenXmlFile Object by
    ///     a sheets name.
    /// </summary>
    [Localizable(false)]
    public class XlSheet : MarshalByRefObject
    {
        private readonly Dictionary<string, string> _headerCache = new Dictionary<string, string>();
        private readonly Dictionary<string, UInt32Value> _columnStyleCache = new Dictionary<string, UInt32Value>();
        private readonly SheetData _mySd;
        private IsolatedStorageException _storageException;

        /// <summary>
        ///     Initialize a new instance of the XlSheet object.
        ///     Requires a valid excel sheet.
        /// </summary>
        /// <param name="f">The file of a sheet</param>
        /// <param name="s">The worksheet.</param>
        /// <param name="name">The sheets name.</param>
        public XlSheet(XlFile f, Worksheet s, string name)
        {
            MySheet = s;
            _mySd = s.GetFirstChild<SheetData>();
            MyFile = f;
            SheetName = name;
        }

        /// <summary>
        ///     Get the open xml worksheet.
        /// </summary>
        public Worksheet MySheet { get; set; }

        /// <summary>
        ///     Get/set the excel file the worksheet sits on.
        /// </summary>
        public XlFile MyFile { get; set; }

        /// <summary>
        ///     Get/set the sheet name.
        /// </summary>
        public string SheetName { get; set; }

        /// <summary>
        ///     Get the cell value.
        /// </summary>
        /// <param name="columnName">
        ///     The column name, can be used to find the cell.
        /// </param>
        /// <param name="rowIndex">The row of the cell.</param>
        /// <param name="useCachedStringTable">
        ///     Optional. Default = false.
        ///     Shared strings are read from the file's cached shared strings if true.
        /// </param>
        /// <returns></returns>
        public string GetCellValue([Localizable(false)] string columnName, int rowIndex, bool useCachedStringTable = false)
        {
            var theCell = GetCell(columnName, rowIndex);

            return theCell != null ? GetCellValue(theCell, useCachedStringTable) : null;
        }

        /// <summary>
        ///     Get the cell value.
        /// </summary>
        /// <param name="c">The cell.</param>
        /// <param name="useCachedStringTable">
        ///     Optional. Default = false.
        ///     Shared strings are read from the file's cached shared strings if true.
        /// </param>
        /// <returns></returns>
        public string GetCellValue(Cell c, bool useCachedStringTable = false)
        {
            if (c == null)
            {
                return null;
            }

            if (c.DataType == null)
            {
                return c.CellValue != null ? c.CellValue.InnerText : string.Empty;
            }

            switch (c.DataType.Value)
            {
                case CellValues.Boolean:
                    return c.CellValue.InnerText;
                case CellValues.InlineString:
                    return c.InlineString?.InnerText ?? c.CellValue?.InnerText;
                case CellValues.Date:
                    return c.CellValue.InnerText;
                case CellValues.Error:
                    return c.CellValue.InnerText;
                case CellValues.Number:
                    return c.CellValue.InnerText;
                case CellValues.SharedString:
                    int id = int.Parse(c.CellValue.InnerText);
                    return !useCachedStringTable ? MyFile.StringTable.ElementAt(id).InnerText : MyFile.SharedStrings[id].InnerText;
                case CellValues.String:
                    return c.CellValue.InnerText;
                default:
                    return null;
            }
        }

        /// <summary>
        ///     Get the cell value as date timme, only for dates.
        /// </summary>
        /// <param name="columnName">
        ///     The column name, can be used to find the cell.
        /// </param>
        /// <param name="rowIndex">The row of the cell.</param>
        /// <returns></returns>
        public DateTime? GetCellValueAsDate(string columnName, int rowIndex)
        {
            var theCell = GetCell(columnName, rowIndex);

            if (theCell == null)
            {
                return null;
            }

            if (theCell.DataType != null)
            {
                return null;
            }

            DateTime result;
            try
            {
                result = DateTime.FromOADate(double.Parse(theCell.CellValue.InnerText));
            }
            catch
            {
                return null;
            }
            return result;
        }

        /// <summary>
        ///     Return a cells' formula as string.
        /// </summary>
        /// <param name="columnName">The column name.</param>
        /// <param name="rowIndex">The row index.</param>
        /// <returns></returns>
        public string GetCellFormula(string columnName, int rowIndex)
        {
            var theCell = GetCell(columnName, rowIndex);

            return theCell != null ? GetCellFormula(theCell) : null;
        }

        /// <summary>
        ///     Return a cells' formula as string.
        /// </summary>
        /// <param name="c">The cell</param>
        /// <returns></returns>
        public string GetCellFormula(Cell c)
        {
            return c.CellFormula?.Text;
        }

        /// <summary>
        ///     Set a cells' value
        /// </summary>
        /// <param name="columnIndex">Column index of the cell.</param>
        /// <param name="rowIndex">Row index of the cell.</param>
        /// <param name="value">The new value of the cell.</param>
        /// <param name="saveNow">Allows to save the value directly.</param>
        /// <param name="useSharedStrings">Optional. Default = false</param>
        /// <param name="setStyleFromColumnCache">Optional. Default = false</param>
        /// <returns>XlError with details, or null if work has been done.</returns>
        public XlError SetCellValue(string columnIndex, uint rowIndex, string value, bool saveNow, bool useSharedStrings = false, bool setStyleFromColumnCache = false)
        {
            try
            {
                var theCell = InsertCellInWorksheet(columnIndex, rowIndex, MySheet.WorksheetPart, saveNow);
                if (theCell == null)
                {
                    return new XlError(XlError.ErType.Unknown, "Failed to set cell '" + columnIndex + rowIndex + "' value to '" + value + "'.", _storageException);
                }

                if (useSharedStrings)
                {
                    if (MyFile.StringTable == null)
                    {
                        if (MyFile.Document.WorkbookPart.SharedStringTablePart == null)
                        {
                            MyFile.Document.WorkbookPart.AddNewPart<SharedStringTablePart>();
                        }

                        if (MyFile.Document.WorkbookPart.SharedStringTablePart.SharedStringTable == null)
                        {
                            MyFile.Document.WorkbookPart.SharedStringTablePart.SharedStringTable = new SharedStringTable();
                        }

                        MyFile.StringTable = MyFile.Document.WorkbookPart.SharedStringTablePart.SharedStringTable;
                    }

                    var newIndex = InsertSharedStringItem(value, MyFile.StringTable.SharedStringTablePart, saveNow);
                    theCell.CellValue = new CellValue(newIndex.ToString());
                    theCell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                }
                else
                {
                    theCell.CellValue = new CellValue(value);
                    theCell.DataType = new EnumValue<CellValues>(CellValues.String);
                }

                if (setStyleFromColumnCache && _columnStyleCache.ContainsKey(columnIndex))
                {
                    theCell.StyleIndex = _columnStyleCache[columnIndex];
                }

                if (saveNow)
                {
                    MySheet.Save();
                }
                return null;
            }
            catch (Exception e)
            {
                return new XlError(XlError.ErType.Unknown, $"Failed to set cell '{columnIndex + rowIndex}' value to '{value}'.", e);
            }
        }

        /// <summary>
        ///     Allows to save the sheet and any string table differences.
        /// </summary>
        public void Save()
        {
            try
            {
                MySheet.Save();
                MyFile.StringTable?.Save();
            }
            catch (IsolatedStorageException ex)
            {
                _storageException = ex;
                throw;
            }
        }

        /// <summary>
        ///     Copy a cell style onto another cell.
        /// </summary>
        /// <param name="sourceColumn">The source cells' column.</param>
        /// <param name="sourceRow">The source cells' row.</param>
        /// <param name="targetColumn">The target cells' column.</param>
        /// <param name="targetRow">The target cells' row.</param>
        /// <returns>XlError with details, or null if work has been done.</returns>
        public XlError CopyCellStyle(string sourceColumn, uint sourceRow, string targetColumn, uint targetRow)
        {
            try
            {
                var theRow = int.Parse(sourceRow.ToString());
                var theCell = GetCell(sourceColumn, theRow);
                var newRow = int.Parse(targetRow.ToString());
                var toStyle = GetCell(targetColumn, newRow);
                toStyle.StyleIndex = theCell.StyleIndex;

                return null;
            }
            catch (Exception e)
            {
                return new XlError(XlError.ErType.Unknown, $"Failed to copy cell style from cell '{sourceColumn + sourceRow}' to cell '{targetColumn + targetRow}'.", e);
            }
        }

        /// <summary>
        ///     Copy a row style onto an other row.
        /// </summary>
        /// <param name="sourceRow">The original row.</param>
        /// <param name="targetRow">The target row.</param>
        /// <returns>XlError with details, or null if work has been done.</returns>
        public XlError CopyRowStyle(uint sourceRow, uint targetRow)
        {
            try
            {
                var theRow = int.Parse(sourceRow.ToString());
                var origRw = GetRow(theRow);
                var newRow = int.Parse(targetRow.ToString());
                var toStyle = GetRow(newRow);
                toStyle.StyleIndex = origRw.StyleIndex;

                return null;
            }
            catch (Exception e)
            {
                return new XlError(XlError.ErType.Unknown, $"Failed to copy row style from row {sourceRow} to row {targetRow}.", e);
            }
        }

        /// <summary>
        ///     Get a column reference to a cell that contains a given value in
        ///     a specific row.
        /// </summary>
        /// <param name="searchValue">The value to search.</param>
        /// <param name="rowIndex">The row index.</param>
        /// <returns>String cell reference.</returns>
        public string GetCellReferenceFromValue(int rowIndex, string searchValue)
        {
            var theRow = GetRow(rowIndex);
            if (theRow == null)
            {
                return string.Empty;
            }

            foreach (var c in theRow.Elements<Cell>())
            {
                var theValue = GetCellValue(c);
                if (theValue == searchValue)
                {
                    return GetColumn(c.CellReference.Value);
                }
            }

            return string.Empty;
        }

        /// <summary>
        ///     Cache the worksheets' column header in a dictionary.
        /// </summary>
        /// <param name="headerRow">The row number the column headers are in.</param>
        /// <returns>XlError with details, or null if work has been done.</returns>
        public XlError CacheHeaders(int headerRow)
        {
            var theRow = GetRow(headerRow);
            if (theRow == null)
            {
                return new XlError(XlError.ErType.RowDoesNotExist, $"The row '{headerRow}' does not exist", null)
                { ErrorData = headerRow.ToString() };
            }

            _headerCache.Clear();

            foreach (var c in theRow.Elements<Cell>())
            {
                var theIndex = GetColumn(c.CellReference.Value);

                _headerCache.Add(theIndex, GetCellValue(c));
            }

            return null;
        }

        /// <summary>
        ///     Cache the worksheets' row styles in a dictionary.
        /// </summary>
        /// <param name="styleRow">The row index the style is found in.</param>
        /// <returns>XlError with details, or null if work has been done.</returns>
        public XlError CacheColumnStyles(int styleRow)
        {
            try
            {
                var theRow = GetRow(styleRow);
                if (theRow == null)
                {
                    theRow = GetRow(1);
                    if (theRow == null)
                    {
                        return new XlError(XlError.ErType.RowDoesNotExist, $"The row '{styleRow}' does not exist", null);
                    }
                    var newRow = new Row { RowIndex = new UInt32Value(2U) };
                    _mySd.Append(new List<Row>()
                    {
                        newRow
                    });
                    foreach (var c in theRow.Elements<Cell>())
                    {
                        Cell newCell = new Cell()
                        {
                            CellReference = c.CellReference.Value.Replace("1", "2")
                        };
                        newRow.Append(new List<Cell>()
                        {
                            newCell
                        });
                    }
                    theRow = newRow;
                }

                _columnStyleCache.Clear();

                foreach (var c in theRow.Elements<Cell>())
                {
                    var theIndex = GetColumn(c.CellReference.Value);

                    _columnStyleCache.Add(theIndex, c.StyleIndex);
                }

                return null;
            }
            catch (Exception e)
            {
                return new XlError(XlError.ErType.Unknown, "Failed to cache column styles", e);
            }
        }

        /// <summary>
        ///     Return a cell refernce from a cached header.
        /// </summary>
        /// <param name="searchValue">The header to search.</param>
        /// <returns>The column reference, e.g. C or string.Empty if not found.</returns>
        public string GetCellReferenceFromHeaderCache(string searchValue)
        {
            return _headerCache.ContainsValue(searchValue) ? _headerCache.FirstOrDefault(x => x.Value == searchValue).Key : string.Empty;
        }


        /// <summary>
        ///     Return data of a row as a dictionary with the cell content as keys and the cell references as values
        /// </summary>
        /// <param name="rowIndex">The rows' index.</param>
        /// <param name="forceLowerCase">Returns all values as lowercase if true.</param>
        /// <returns>Dictionary[String] Cell Content. Dictionary[String] Cell Reference</returns>
        public Dictionary<string, string> GetCellDataForRow(int rowIndex, bool forceLowerCase = false)
        {
            //select target row
            var theRow = GetRow(rowIndex);
            if (theRow == null)
            {
                return null;
            }

            var theDic = new Dictionary<string, string>();
            foreach (Cell c in theRow.Elements<Cell>().Where(x => x.CellValue != null))
            {
                string theValue = forceLowerCase ? GetCellValue(c).ToLower() : GetCellValue(c);

                if (string.IsNullOrEmpty(theValue) || theDic.ContainsKey(theValue))
                {
                    continue;
                }

                theDic.Add(theValue, GetColumn(c.CellReference.Value));
            }

            return theDic;
        }

        /// <summary>
        ///     Retrieve the last used row in a column. This will iterate back from the last
        ///     row until a cell with a value is found. Minimum return value is 1.
        /// </summary>
        /// <param name="targetColumn">The column to search.</param>
        /// <returns>Index of last used cell or 1.</returns>
        public uint GetLastUsedCell(string targetColumn)
        {
            if (!_mySd.Elements<Row>().Any())
            {
                return 1;
            }

            var lastPossibleCell = (uint)_mySd.Elements<Row>().Last().RowIndex;

            while (true)
            {
                var cell = GetCell(targetColumn, (int)lastPossibleCell);
                if (cell != null && !string.IsNullOrEmpty(GetCellValue(cell)))
                {
                    return lastPossibleCell;
                }

                if (lastPossibleCell == 1)
                {
                    return 1;
                }

                lastPossibleCell--;
            }
        }

        /// <summary>
        ///     Retrieve a row by its index.
        /// </summary>
        /// <param name="rowIndex">The index of the row to retrieve.</param>
        /// <returns>The row or null.</returns>
        public Row GetRow(int rowIndex)
        {
            return _mySd.Elements<Row>().FirstOrDefault(rw => rw.RowIndex == rowIndex);
        }

        /// <summary>
        ///     Retrieve a cell by its column name and target row.
        /// </summary>
        /// <param name="columnIndex">The column name.</param>
        /// <param name="row">The row the cell sits in.</param>
        /// <returns>The cell or null.</returns>
        public Cell GetCell([Localizable(false)] string columnIndex, Row row)
        {
            return row.Elements<Cell>().FirstOrDefault(x => x.CellReference.Value == columnIndex + row.RowIndex);
        }

        private Cell GetCell(string columnIndex, int rowIndex)
        {
            var theRow = GetRow(rowIndex);

            return theRow != null ? GetCell(columnIndex, theRow) : null;
        }

        // Given text and a SharedStringTablePart, creates a SharedStringItem with the specified text 
        // and inserts it into the SharedStringTablePart. If the item already exists, returns its index.
        private static int InsertSharedStringItem(string text, SharedStringTablePart shareStringPart, bool saveNow)
        {
            // If the part does not contain a SharedStringTable, create one.
            if (shareStringPart.SharedStringTable == null)
            {
                shareStringPart.SharedStringTable = new SharedStringTable();
            }

            int i = 0;

            // Iterate through all the items in the SharedStringTable. If the text already exists, return its index.
            foreach (SharedStringItem item in shareStringPart.SharedStringTable.Elements<SharedStringItem>())
            {
                if (item.InnerText == text)
                {
                    return i;
                }
                i++;
            }

            // The text does not exist in the part. Create the SharedStringItem and return its index.
            shareStringPart.SharedStringTable.AppendChild(new SharedStringItem(new Text(text)));
            if (saveNow)
            {
                shareStringPart.SharedStringTable.Save();
            }
            return i;
        }

        // Given a column name, a row index, and a WorksheetPart, returns the cell, creating the row and cell if they are not found.
        private Cell InsertCellInWorksheet(string columnName, uint rowIndex, WorksheetPart worksheetPart, bool saveNow)
        {
            var worksheet = worksheetPart.Worksheet;
            var sheetData = worksheet.GetFirstChild<SheetData>();

            var cellReference = columnName + rowIndex;

            try
            {
                // If the worksheet does not contain a row with the specified row index, insert one.
                var row = sheetData.Elements<DocumentFormat.OpenXml.Spreadsheet.Row>().FirstOrDefault(r => r.RowIndex == rowIndex);
                if (row == null)
                {
                    row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = rowIndex };
                    var nextRow = sheetData.Elements<DocumentFormat.OpenXml.Spreadsheet.Row>().FirstOrDefault(r => r.RowIndex != null && r.RowIndex.Value > rowIndex);
                    if (nextRow != null)
                    {
                        sheetData.InsertBefore(row, nextRow);
                    }
                    else
                    {
                        sheetData.Append(new List<DocumentFormat.OpenXml.Spreadsheet.Row>
                        {
                            row
                        });
                    }
                }

                // If there is not a cell with the specified column name, insert one.                
                var refCell = row.Elements<Cell>().FirstOrDefault(c => c.CellReference.Value == columnName + rowIndex);
                if (refCell != null)
                {
                    return refCell;
                }

                Cell insertedCell = null;
                var cCmp = new RefCompare();
                foreach (var c in row.Elements<Cell>())
                {
                    if (cCmp.Compare(c.CellReference.Value, cellReference) <= 0)
                    {
                        continue;
                    }

                    insertedCell = c;
                    break;
                }

                var newCell = new Cell()
                {
                    CellReference = cellReference
                };

                if (insertedCell == null)
                {
                    row.Append(new List<Cell>
                    {
                        newCell
                    });
                }
                else
                {
                    row.InsertBefore(newCell, insertedCell);
                }

                if (saveNow)
                {
                    worksheet.Save();
                }

                return newCell;
            }
            catch (IsolatedStorageException ex)
            {
                _storageException = ex;
                return null;
            }
        }

        /// <summary>
        ///     Retrieve the row the given cell is at.
        /// </summary>
        /// <param name="cellRef">The cell.</param>
        /// <returns>Row index</returns>
        public static int GetRow(string cellRef)
        {
            string rnum = string.Empty;
            for (int counter = 0; counter < cellRef.Length; counter++)
            {
                if (char.IsNumber(cellRef, (cellRef.Length - 1) - counter))
                {
                    rnum = rnum.Insert(0, cellRef[cellRef.Length - 1 - counter].ToString());
                }
                else
                {
                    return int.Parse(rnum);
                }
            }

            return -1;
        }

        /// <summary>
        ///     Retrieve the column name of a given cell.
        /// </summary>
        /// <param name="cellRef">The cell.</param>
        /// <returns>Column index/name</returns>
        public static string GetColumn(string cellRef)
        {
            var row = GetRow(cellRef);
            return cellRef.Replace(row.ToString(), string.Empty);
        }
    }

    /// <summary>
    ///     Class used to compare two cell references.
    /// </summary>
    public class RefCompare : IComparer<string>
    {
        /// <summary>
        ///     Compare two cell references by their columns.
        ///     Return values: negative if x smaller than y, 0 if x same as y, positive if x greater than y
        /// </summary>
        /// <param name="x">The one cell reference to compare.</param>
        /// <param name="y">The other cell reference to compare.</param>
        /// <returns></returns>
        public int Compare(string x, string y)
        {
            var xR = XlSheet.GetRow(x);
            var yR = XlSheet.GetRow(y);

            var xColRef = x?.Replace(xR.ToString(), string.Empty);
            var yColRef = y?.Replace(yR.ToString(), string.Empty);

            if (xColRef == null || yColRef == null)
            {
                return -1;
            }

            if (xColRef.Length > yColRef.Length)
            {
                return 1;
            }

            if (xColRef.Length < yColRef.Length)
            {
                return -1;
            }

            return string.Compare(xColRef, yColRef, StringComparison.OrdinalIgnoreCase);
        }
    }
}
