/*
 * Wraps an xlFile in a MarshalByRefObject so callers in another application domain can drive the
 * workbook through a proxy. One of the Initialize overloads must run first, because every other
 * member reads MyFile and would throw on null. Sheet operations find a sheet by name and hand the
 * call to the matching xlSheet. When the sheet is missing, each method falls back to its own
 * result: an empty string, a SheetDoesNotExist error, nothing, or 1.
 */
using System.Linq;

namespace xlConnector
{
    public class FileWrapper : System.MarshalByRefObject
    {
        private xlFile MyFile { get; set; }

        /// <summary>
        /// Creates a new workbook at filePath with one sheet named defaultSheetName; creation
        /// failures land in LoadError instead of being thrown.
        /// </summary>
        public void Initialize(string filePath, string defaultSheetName = "Sheet1")
        {
            MyFile = new xlFile(filePath, defaultSheetName);
        }

        /// <summary>
        /// Opens an existing workbook, read-only unless openEditable is true; open failures land in
        /// LoadError.
        /// </summary>
        public void Initialize(string filePath, bool openEditable)
        {
            MyFile = new xlFile(filePath, openEditable);
        }

        /// <summary>
        /// Returns the first sheet's error and leaves the remaining sheets uncached; null means
        /// every sheet succeeded.
        /// </summary>
        public xlError CacheAllHeaders(int headerRow)
        {
            foreach (xlSheet xls in MyFile.Sheets)
            {
                xlError er = xls.CacheHeaders(headerRow);
                if (er != null)
                {
                    return er;
                }
            }
            return null;
        }

        /// <summary>
        /// Like CacheAllHeaders, this stops at the first failing sheet, so later sheets keep no
        /// style cache.
        /// </summary>
        public xlError CacheAllColumnStyles(int styleRow)
        {
            foreach (xlSheet xls in MyFile.Sheets)
            {
                xlError er = xls.CacheColumnStyles(styleRow);
                if (er != null)
                {
                    return er;
                }
            }
            return null;
        }

        public void Close()
        {
            MyFile.Close();
        }

        public string GetCellReferenceFromValue(string sheetName, int rowIndex, string searchValue)
        {
            xlSheet xls = FindSheet(sheetName);
            if (xls == null) return string.Empty;

            return xls.GetCellReferenceFromValue(rowIndex, searchValue);
        }

        public string GetCellReferenceFromHeaderCache(string sheetName, string searchValue)
        {
            xlSheet xls = FindSheet(sheetName);
            if (xls != null)
            {
                return xls.GetCellReferenceFromHeaderCache(searchValue);
            }
            return string.Empty;
        }

        public xlError SetCellValue(string sheetName, string colRef, uint rowIndex, string value, bool saveNow, bool useSharedStrings = false, bool setStyleFromColumnCache = false)
        {
            xlSheet xls = FindSheet(sheetName);
            if (xls != null)
            {
                return xls.SetCellValue(colRef, rowIndex, value, saveNow, useSharedStrings, setStyleFromColumnCache);
            }
            return new xlError(xlError.erType.SheetDoesNotExist, $"Sheet '{sheetName}' does not exist.") { ErrorData = sheetName };
        }

        public xlError CopyCellStyle(string sheetName, string sourceColumn, uint sourceRow, string targetColumn, uint targetRow)
        {
            xlSheet xls = FindSheet(sheetName);
            if (xls != null)
            {
                return xls.CopyCellStyle(sourceColumn, sourceRow, targetColumn, targetRow);
            }
            return new xlError(xlError.erType.SheetDoesNotExist, $"Sheet '{sheetName}' does not exist.") { ErrorData = sheetName };
        }


        public void SaveSheet(string sheetName)
        {
            FindSheet(sheetName)?.Save();
        }

        /// <summary>
        /// The nullable result is null only when the sheet is missing, which yields 1.
        /// </summary>
        public uint GetLastUsedCell(string sheetName, string targetColumn)
        {
            xlSheet xls = FindSheet(sheetName);
            return xls?.GetLastUsedCell(targetColumn) ?? 1;
        }

        /// <summary>
        /// Null means the create or open in Initialize succeeded.
        /// </summary>
        public xlError LoadError => MyFile.LoadError;

        /// <summary>
        /// The match is exact and case-sensitive, and the first sheet wins when names repeat.
        /// </summary>
        private xlSheet FindSheet(string sheetName) =>
            MyFile.Sheets.FirstOrDefault(x => x.SheetName == sheetName);
    }
}
