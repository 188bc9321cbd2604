/*
 * Wraps one OpenXML worksheet so cells can be read and written by column letters and row number.
 * Reads go through GetRow and GetCell, which scan the SheetData for the row with that RowIndex and
 * the cell whose CellReference is the column plus the row. Writes go through SetCellValue, which
 * finds or creates the cell in order with InsertCellInWorksheet and can store text in the
 * workbook's shared string table through InsertSharedStringItem. CacheHeaders and
 * CacheColumnStyles must run before GetCellReferenceFromHeaderCache or cached-style writes can use
 * their data. An IsolatedStorageException caught while saving or inserting is kept and attached to
 * the error that a later failed write returns.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace xlConnector
{
    /// <summary>
    /// Derives from MarshalByRefObject so that callers in another application domain work with this
    /// instance by reference instead of a copy.
    /// </summary>
    public class xlSheet : MarshalByRefObject
    {
        /// <summary>
        /// Taken once in the constructor, and every row lookup and GetLastUsedCell scans it;
        /// InsertCellInWorksheet fetches the sheet data again from the WorksheetPart.
        /// </summary>
        readonly SheetData mySD;

        /// <summary>
        /// Maps column letters to header text; CacheHeaders fills it and
        /// GetCellReferenceFromHeaderCache searches it.
        /// </summary>
        readonly Dictionary<string, string> _headerCache = new Dictionary<string, string>();
        /// <summary>
        /// Maps column letters to the StyleIndex found in a style row; CacheColumnStyles fills it
        /// and SetCellValue reads it when setStyleFromColumnCache is true.
        /// </summary>
        readonly Dictionary<string, UInt32Value> _columnStyleCache = new Dictionary<string, UInt32Value>();

        /// <summary>
        /// Holds the last IsolatedStorageException from Save or InsertCellInWorksheet; it becomes
        /// the inner exception of the error SetCellValue returns when no cell could be inserted.
        /// </summary>
        IsolatedStorageException _storageException;

        public Worksheet mySheet { get; set; }
        public xlFile myFile { get; set; }
        public string SheetName { get; set; }

        public xlSheet(xlFile f, Worksheet s, string name)
        {
            mySheet = s;
            // The worksheet must already contain SheetData, because every later row lookup goes
            // through this value.
            mySD = s.GetFirstChild<SheetData>();
            myFile = f;
            SheetName = name;
        }

        /// <summary>
        /// Returns null when the row or the cell does not exist, while an existing cell with no
        /// value gives an empty string, so callers can tell the two apart.
        /// </summary>
        public string GetCellValue([System.ComponentModel.Localizable(false)] string columnName, int rowIndex, bool useCachedStringTable = false)
        {
            var cell = GetCell(columnName, rowIndex);
            if (cell != null)
                return GetCellValue(cell, useCachedStringTable);
            
            return null;
        }
        
        public string GetCellValue(Cell c, bool useCachedStringTable = false)
        {
            if (c == null)
                return null;

            // In OpenXML a cell with no type attribute holds a number, so its raw text is
            // returned; a date then comes back as its serial number.
            if ((c.DataType == null) && (c.CellValue != null))
                return c.CellValue.InnerText;
            if ((c.DataType == null) && (c.CellValue == null))
                return string.Empty;
            // Boolean, Date, Error, Number and String cells return their stored text unchanged,
            // inline strings prefer the InlineString element's text, and shared strings are looked
            // up by index.
            if (c.DataType.Value == CellValues.Boolean)
                return c.CellValue.InnerText;
            else if (c.DataType.Value == CellValues.Date)
                return c.CellValue.InnerText;
            else if (c.DataType.Value == CellValues.Error)
                return c.CellValue.InnerText;
            else if (c.DataType.Value == CellValues.Number)
                return c.CellValue.InnerText;
            else if (c.DataType.Value == CellValues.InlineString)
                return c.InlineString != null ? c.InlineString.InnerText : c.CellValue?.InnerText;
            else if (c.DataType.Value == CellValues.SharedString)
            {
                // For shared strings the cell value is a zero-based index into the table;
                // int.Parse throws if the text is not numeric.
                var stringId = int.Parse(c.CellValue.InnerText);
                // Without the cache, ElementAt walks the table's children from the start on every
                // call; with it, the SharedStrings collection held by the file is indexed
                // directly.
                return !useCachedStringTable ? myFile.StringTable.ElementAt(stringId).InnerText : myFile.SharedStrings[stringId].InnerText;
            }
            else if (c.DataType.Value == CellValues.String)
                return c.CellValue.InnerText;

            // Reached for any data type not handled above.
            return null;
        }

        /// <summary>
        /// Only cells with no data type are read as dates, because dates are stored as untyped OLE
        /// Automation serial numbers; for example 1.5 becomes 31 Dec 1899 at 12:00.
        /// </summary>
        public DateTime? GetCellValueAsDate(string columnName, int rowIndex)
        {
            var cell = GetCell(columnName, rowIndex);
            if (cell == null || cell.DataType != null)
                return null;
            
            DateTime? dt;
            try
            {
                // InnerText joins all child text, so a cell that also holds a formula fails to
                // parse and gives null.
                dt = DateTime.FromOADate(double.Parse(cell.InnerText));
            }
            catch
            {
                // Any parse or range failure gives null instead of an exception.
                dt = null;
            }
            return dt;
        }

        public string GetCellFormula(string columnName, int rowIndex)
        {
            var cell = GetCell(columnName, rowIndex);
            if (cell != null)
                return GetCellFormula(cell);
            
            return null;
        }

        /// <summary>
        /// c must not be null here; only the formula element is null-checked, and a cell without a
        /// formula gives null.
        /// </summary>
        public string GetCellFormula(Cell c)
        {
            return c.CellFormula?.Text;
        }

        /// <summary>
        /// Returns null on success and an xlError on failure, catching all exceptions. Text is
        /// stored as a String cell, or as a SharedString index when useSharedStrings is true.
        /// Without saveNow the caller must call Save later.
        /// </summary>
        public xlError SetCellValue(string columnIndex, uint rowIndex, string value, bool saveNow, bool useSharedStrings = false, bool setStyleFromColumnCache = false)
        {
            try
            {
                // Creates the row and cell if missing; null means an IsolatedStorageException
                // occurred and its details are in _storageException.
                var currentCell = InsertCellInWorksheet(columnIndex, rowIndex, mySheet.WorksheetPart, saveNow);
                if (currentCell == null)
                        return new xlError(xlError.erType.Unknown, $"Failed to set cell '{columnIndex + rowIndex}' value to '{value}'.", _storageException);

                if (useSharedStrings)
                {
                    // Creates the shared string part and table on the first shared write and keeps
                    // the table on the file, so later writes and Save use the same table.
                    if (myFile.StringTable == null)
                    {
                        if (myFile.Document.WorkbookPart.SharedStringTablePart == null)
                            myFile.Document.WorkbookPart.AddNewPart<SharedStringTablePart>();

                        if (myFile.Document.WorkbookPart.SharedStringTablePart.SharedStringTable == null)
                            myFile.Document.WorkbookPart.SharedStringTablePart.SharedStringTable = new SharedStringTable();

                        myFile.StringTable = myFile.Document.WorkbookPart.SharedStringTablePart.SharedStringTable;
                    }
                    
                    // Writing the same text again reuses its index: writing "Wall" to two cells
                    // stores the same number in both.
                    var stringId = InsertSharedStringItem(value, myFile.StringTable.SharedStringTablePart, saveNow);
                    currentCell.CellValue = new CellValue(stringId.ToString());
                    currentCell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                }
                else
                {
                    currentCell.CellValue = new CellValue(value);
                    currentCell.DataType = new EnumValue<CellValues>(CellValues.String);
                }


                // The style is applied only if the column had a cell in the style row when it was
                // cached; otherwise the cell keeps whatever style it had.
                if (setStyleFromColumnCache && _columnStyleCache.ContainsKey(columnIndex))
                {
                    currentCell.StyleIndex = _columnStyleCache[columnIndex];
                }

                // Only the worksheet is saved here; with saveNow the shared string table was
                // already saved inside InsertSharedStringItem.
                if (saveNow)
                    mySheet.Save();

                return null;
            }
            catch (Exception e)
            {
                return new xlError(xlError.erType.Unknown, $"Failed to set cell '{columnIndex + rowIndex}' value to '{value}'.", e);
            }
        }

        /// <summary>
        /// Saves the worksheet and, if one was created or loaded, the shared string table. A
        /// storage exception is recorded before it is rethrown, so a later failed insert can report
        /// it.
        /// </summary>
        public void Save()
        {
            try
            {
                mySheet.Save();
                myFile.StringTable?.Save();
            }
            catch (IsolatedStorageException ise)
            {
                _storageException = ise;
                throw;
            }
        }

        /// <summary>
        /// Both cells must already exist; a missing one causes a NullReferenceException that is
        /// returned as an xlError. Rows above int.MaxValue fail the parse and also return an error.
        /// </summary>
        public xlError CopyCellStyle(string sourceColumn, uint sourceRow, string targetColumn, uint targetRow)
        {
            try
            {
                var intSourceRow = int.Parse(sourceRow.ToString());
                var sourceCell = GetCell(sourceColumn, intSourceRow);

                var intTargetRow = int.Parse(targetRow.ToString());
                var targetCell = GetCell(targetColumn, intTargetRow);

                targetCell.StyleIndex = sourceCell.StyleIndex;

                return null;
            }
            catch (Exception e)
            {
                return new xlError(xlError.erType.Unknown, $"Failed to copy cell style from cell '{sourceColumn + sourceRow}' to cell '{targetColumn + targetRow}'.", e);
            }
        }

        /// <summary>
        /// Copies only the row-level StyleIndex; the styles of the cells in the row are not
        /// changed. Both rows must exist.
        /// </summary>
        public xlError CopyRowStyle(uint sourceRow, uint targetRow)
        {
            try
            {
                var intSourceRow = int.Parse(sourceRow.ToString());
                var sourceROW = GetRow(intSourceRow);

                var intTargetRow = int.Parse(targetRow.ToString());
                var targetROW = GetRow(intTargetRow);

                targetROW.StyleIndex = sourceROW.StyleIndex;

                return null;
            }
            catch (Exception e)
            {
                return new xlError(xlError.erType.Unknown, $"Failed to copy row style from row {sourceRow} to row {targetRow}.", e);
            }
        }

        /// <summary>
        /// Returns the column letters of the first cell in the row whose text equals searchValue
        /// exactly, or an empty string when the row is missing or nothing matches.
        /// </summary>
        public string GetCellReferenceFromValue(int rowIndex, string searchValue)
        {
            var rw = GetRow(rowIndex);
            if (rw == null) return string.Empty;

            foreach (var fc in rw.Elements<Cell>())
            {
                var val = GetCellValue(fc);
                if (val == searchValue)
                {
                    return getColumn(fc.CellReference.Value);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Replaces the header cache with every cell of the row, keyed by column letters. An error
        /// is returned only for a missing row; an exception thrown by Add is not caught here.
        /// </summary>
        public xlError CacheHeaders(int headerRow)
        {
            var rw = GetRow(headerRow);
            if (rw == null) return new xlError(xlError.erType.RowDoesNotExist, $"The row '{headerRow}' does not exist", null) { ErrorData = headerRow.ToString() };

            _headerCache.Clear();
            foreach (var cell in rw.Elements<Cell>())
            {
                _headerCache.Add(getColumn(cell.CellReference.Value), GetCellValue(cell));
            }

            return null;
        }

        /// <summary>
        /// If the style row is missing, row 1 is used instead: a new row 2 of empty cells with row
        /// 1's columns is appended and cached, so each of those columns maps to no style.
        /// </summary>
        public xlError CacheColumnStyles(int styleRow)
        {
            try
            {
                var rw = GetRow(styleRow);
                if (rw == null)
                {
                    // try row styles on row 1 (as a special case)
                    rw = GetRow(1);

                    if (rw == null)
                    {
                        return new xlError(xlError.erType.RowDoesNotExist, $"The row '{styleRow}' does not exist", null);
                    }

                    // Appended after all existing rows, not inserted in RowIndex order.
                    var row2 = new Row { RowIndex = 2 };
                    mySD.Append(row2);
                    foreach(var rw1Cell in rw.Elements<Cell>())
                    {
                        // Each reference is copied with its "1" replaced by "2", for example B1
                        // becomes B2.
                        var fakeCell = new Cell { CellReference = rw1Cell.CellReference.Value.Replace("1", "2") };
                        row2.Append(fakeCell);
                    }

                    rw = row2;
                }

                _columnStyleCache.Clear();
                foreach (var cell in rw.Elements<Cell>())
                {
                    // StyleIndex is null for cells without a style; that null is cached and
                    // written by later cached-style writes.
                    _columnStyleCache.Add(getColumn(cell.CellReference.Value), cell.StyleIndex);
                }

                return null;
            }
            catch (Exception ex)
            {
                return new xlError(xlError.erType.Unknown, "Failed to cache column styles", ex);
            }
        }

        /// <summary>
        /// Reverse lookup: returns the column of the first cached header equal to searchValue, or
        /// an empty string if there is none.
        /// </summary>
        public string GetCellReferenceFromHeaderCache(string searchValue)
        {
            return _headerCache.ContainsValue(searchValue) ? _headerCache.FirstOrDefault(x => x.Value == searchValue).Key : string.Empty;
        }

        /// <summary>
        /// Builds a map from each cell's text to its column letters, skipping cells with no value
        /// or empty text; for duplicate text the first cell wins. With forceLowerCase, "Name" in
        /// column C gives "name" → "C".
        /// </summary>
        public Dictionary<string, string> GetCellDataForRow(int rowIndex, bool forceLowerCase = false)
        {
            var rw = GetRow(rowIndex);
            if (rw == null) return null;

            var headerValues = new Dictionary<string, string>();
            var cells = rw.Elements<Cell>();
            foreach (var cell in cells.Where(x => x.CellValue != null))
            {
                var headerValue = forceLowerCase ? GetCellValue(cell).ToLower() : GetCellValue(cell);
                if (!string.IsNullOrEmpty(headerValue) && !headerValues.ContainsKey(headerValue))
                {
                    headerValues.Add(headerValue, getColumn(cell.CellReference.Value));
                }
            }
            return headerValues;
        }

        /// <summary>
        /// Returns the index of the last row that contains a value in the targetColumn.
        /// </summary>
        /// <param name="targetColumn"></param>
        /// <returns></returns>
        public uint GetLastUsedCell(string targetColumn)
        {
            // An empty sheet reports row 1.
            if (!mySD.Elements<Row>().Any())
            {
                return 1;
            }

            // Starts at the last row element and walks down one row number at a time, rescanning
            // with GetCell, until the column holds a value. Row 1 is returned even if it is empty.
            // With column B filled in rows 1–3 of five rows, the result is 3.
            var lastFilledRow = (uint)mySD.Elements<Row>().Last().RowIndex;

            while (1 == 1)
            {
                var cell = GetCell(targetColumn, (int)lastFilledRow);
                if (cell != null && !String.IsNullOrEmpty(GetCellValue(cell)))
                {
                    return lastFilledRow;
                }
                if (lastFilledRow == 1)
                {
                    return 1;
                }
                lastFilledRow--;
            }
        }

        /// <summary>
        /// Linear scan; returns null when no row has that index.
        /// </summary>
        public Row GetRow(int rowIndex)
        {
            return mySD.Elements<Row>().FirstOrDefault(rw => rw.RowIndex == rowIndex);
        }

        public Cell GetCell([System.ComponentModel.Localizable(false)] string columnIndex, Row row)
        {
            // Matches the exact reference text, so the column letters must match the stored case
            // and the row must have a RowIndex.
            return row.Elements<Cell>().FirstOrDefault(x => x.CellReference.Value == (columnIndex + row.RowIndex));
        }

        /// <summary>
        /// Returns null when the row is missing instead of searching a null row.
        /// </summary>
        Cell GetCell(string columnIndex, int rowIndex)
        {
            var row = GetRow(rowIndex);
            return row != null ? GetCell(columnIndex, row) : null;
        }

        /// <summary>
        /// Insert a Shared String
        /// </summary>
        /// <param name="text"></param>
        /// <param name="shareStringPart"></param>
        /// <returns>The index of the inserted string item</returns>
        static int InsertSharedStringItem(string text, SharedStringTablePart shareStringPart, bool saveNow)
        {
            // If the part does not contain a SharedStringTable, create one.
            if (shareStringPart.SharedStringTable == null)
            {
                shareStringPart.SharedStringTable = new SharedStringTable();
            }

            var i = 0;

            // Iterate through all the items in the SharedStringTable. If the text already exists, return its index.
            foreach (var item in shareStringPart.SharedStringTable.Elements<SharedStringItem>())
            {
                // Compares InnerText, so a rich-text item matches on all of its runs' text joined
                // together.
                if (item.InnerText == text)
                {
                    return i;
                }
                i++; 
            }

            // The text does not exist in the part. Create the SharedStringItem and return its index.
            shareStringPart.SharedStringTable.AppendChild(new SharedStringItem(new Text(text)));
            if(saveNow)
                shareStringPart.SharedStringTable.Save();

            return i;
        }

        /// <summary>
        /// Given a column name, a row index, and a WorksheetPart, inserts a cell into the worksheet. 
        /// If the cell already exists, returns it. 
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="rowIndex"></param>
        /// <param name="worksheetPart"></param>
        /// <returns></returns>
        Cell InsertCellInWorksheet(string columnName, uint rowIndex, WorksheetPart worksheetPart, bool SaveNow)
        {
            var worksheet = worksheetPart.Worksheet;
            var sheetData = worksheet.GetFirstChild<SheetData>();
            string cellReference = columnName + rowIndex;

            try
            {
                Cell newCell;

                // If the worksheet does not contain a row with the specified row index, insert one.
                var row = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex == rowIndex);
                if (row == null)
                {
                    row = new Row { RowIndex = rowIndex };
                    // Inserts before the first higher row to keep the order; if there is none the
                    // row goes last.
                    var nextRow = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex > rowIndex);
                    if (nextRow != null)
                        sheetData.InsertBefore(row, nextRow);
                    else
                        sheetData.Append(row);
                }

                // If there is not a cell with the specified column name, insert one.  
                Cell refCell;
                // Return if the desired cell already exists
                refCell = row.Elements<Cell>().FirstOrDefault(c => c.CellReference.Value == columnName + rowIndex);
                if (refCell != null)
                    return refCell;

                refCell = null;
                var compare = new refCompare();
                // Check each cell in the row for value where ref > our new ref
                foreach (var cell in row.Elements<Cell>())
                {
                    // Finds the first cell whose column sorts after the new one; inserting C2 into
                    // a row holding A2 and D2 places it before D2.
                    if (compare.Compare(cell.CellReference.Value, cellReference) > 0)
                    {
                        refCell = cell;
                        break;
                    }
                }


                // Add the new cell
                var cell1 = new Cell { CellReference = cellReference };

                // Cells are 'scrambled' otherwise, if new value is inserted somewhere that theres not a full set of data, then the 
                // empty cells will appear at the end.  This is due to the nature of the library used.
                // Container objects are sorted by type and all instances of one type has to be next to each other.  To insert something
                // we have to work within these confines.
                newCell = cell1;
                if (refCell == null)
                {
                    row.Append(newCell);
                }
                else
                {
                    row.InsertBefore(newCell, refCell);
                }

                if (SaveNow)
                    worksheet.Save();

                return newCell;
            }
            catch (IsolatedStorageException ise)
            {
                // Returns null instead of throwing; SetCellValue turns that into an xlError that
                // carries this exception.
                _storageException = ise;
                return null;
            }
        }

        /// <summary>
        /// Given a cell name, parses the specified cell to get the row index
        /// </summary>
        /// <param name="cellRef"></param>
        public static int getRow(string cellRef)
        {
            // Create a new string for to store the numeric portion of the reference
            string rowPart = string.Empty;

            // Step through the cell reference from from back to front
            for (int i = 0; i < cellRef.Length; i++)
            {
                // Walks back from the end collecting digits until the first non-digit, so "AB12"
                // gives 12; a reference that ends in a letter leaves the text empty and int.Parse
                // throws.
                if (Char.IsNumber(cellRef, cellRef.Length - 1 - i))
                {
                    // For each numeric character, prepend it to the numeric string
                    rowPart = rowPart.Insert(0, cellRef[cellRef.Length - 1 - i].ToString());
                }
                else
                {
                    // Once a nonnumeric character is found, the process is complete
                    return int.Parse(rowPart);
                }
            }
            // Reached only when every character is a digit.
            return -1;
        }

        /// <summary>
        /// Given a cell name, parses the specified cell to get the column index
        /// </summary>
        /// <param name="cellRef"></param>
        public static string getColumn(string cellRef)
        {
            // Create a new string for to store the column portion of the reference
            string columnPart;
            // Removes the row number text from the reference, so "AB12" gives "AB"; Replace
            // removes every occurrence of that text.
            var row = getRow(cellRef);
            columnPart = cellRef.Replace(row.ToString(), string.Empty);
            return columnPart;
        }
    }

    /// <summary>
    /// Orders references by column only: a shorter column comes first, then a case-insensitive
    /// alphabetical comparison, so "Z" sorts before "AA" and row numbers are ignored.
    /// </summary>
    public class refCompare: IComparer<string>
    {
        public int Compare(string x, string y)
        {
            var xRow = xlSheet.getRow(x);
            var yRow = xlSheet.getRow(y);

            var xColumn = x?.Replace(xRow.ToString(), string.Empty);
            var yColumn = y?.Replace(yRow.ToString(), string.Empty);

            if (xColumn == null || yColumn == null)
            {
                return -1;
            }

            if (xColumn.Length > yColumn.Length)
            {
                return 1;
            }

            if (xColumn.Length < yColumn.Length)
                return -1;
            else
            {
                // Columns of equal length are compared ignoring case; "B" against "C" gives a
                // negative result.
                return string.Compare(xColumn, yColumn, true);
            }
        }
    }

    /// <summary>
    /// Holds one worksheet, saves it on request, and derives from MarshalByRefObject so that it is
    /// used by reference across application domains; ShowMe has an empty body.
    /// </summary>
    internal class SheetWrapper : System.MarshalByRefObject
    {
        public Worksheet mySheet { get; set; }

        public void Save()
        {
            mySheet.Save();
        }

        public void ShowMe() { }
    }
}
