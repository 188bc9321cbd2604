using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Spreadsheet;
using DORRENO.Revit.ClassificationManager.Common.Enums;
using DORRENO.Revit.ClassificationManager.Common.Localization;
using DORRENO.Revit.ClassificationManager.Common.XlConnector;

namespace DORRENO.Revit.ClassificationManager.Common
{
    /// <summary>
    ///     A classification system: one sheet of the classification workbook.
    ///     <para>
    ///         Sheet layout: B1 title, B2 description, B3 publish version, B4 function, B5 the parameter the number is
    ///         written to, B6 the parameter the description is written to ("Type Name" there renames the type instead).
    ///         Row 8 holds the headers of the entry table, rows 9 on the entries: "Number", "Description", "Level"
    ///         (1 = top; an entry is a child of the last entry of a lower level above it), "Category" (a Revit category
    ///         id or name), and one column per other system, headed by that system's title, with the entry's key(s)
    ///         there (several separated by ';' or ',').
    ///     </para>
    /// </summary>
    [Localizable(false)]
    public class ClassificationSystem : NotifyBase
    {
        public const string AnyCategory = "<Any>";
        public const string TypeNameParameter = "Type Name";
        /// <summary>
        /// Row 8 holds the headers, and entries are read only from rows below it.
        /// </summary>
        private const int EntryHeaderRow = 8;

        /// <summary>
        /// Category name mapped to its Revit category id; the id is -1 when the category was given
        /// as a name.
        /// </summary>
        private readonly Dictionary<string, int> _categoryIds = new Dictionary<string, int>();

        #region Properties

        public string Title { get; set; }
        public SystemFunctions Function { get; set; }
        public string Description { get; set; }
        public string PublishVersion { get; set; }

        public string ParameterNameNumber { get; set; }
        public string ParameterNameDescription { get; set; }
        public bool NumberIsTypeName { get; set; }
        public bool DescriptionIsTypeName { get; set; }

        public ObservableCollection<ValueEntry> TopLevelEntries { get; } = new ObservableCollection<ValueEntry>();

        /// <summary>
        ///     <see cref="AnyCategory" /> and the names of the categories the entries are meant for.
        /// </summary>
        public ObservableCollection<string> CategoryOptions { get; } = new ObservableCollection<string>();

        public List<Exception> LoadExceptions { get; } = new List<Exception>();

        public bool ShowCategoryFilter => CategoryOptions.Count > 1;

        /// <summary>
        ///     The Revit category id of <see cref="CategoryFilter" />; -1 when nothing is filtered or the id is unknown.
        /// </summary>
        public int CategoryFilterId { get; private set; } = -1;

        private string _categoryFilter;
        /// <summary>
        ///     Shows only the entries meant for this category, with their parents and children.
        /// </summary>
        public string CategoryFilter
        {
            get { return _categoryFilter; }
            set
            {
                if (_categoryFilter == value) { return; }
                _categoryFilter = value;
                // -1 both when the filter is cleared and when the name has no known id.
                CategoryFilterId = value != null && _categoryIds.TryGetValue(value, out var id) ? id : -1;
                // Visibility is recomputed for every entry each time the filter changes.
                foreach (var entry in TopLevelEntries) { ApplyFilter(entry, false); }
                OnPropertyChanged(nameof(CategoryFilter));
            }
        }

        private ValueEntry _selectedValue;
        public ValueEntry SelectedValue
        {
            get { return _selectedValue; }
            set
            {
                if (_selectedValue == value) { return; }
                // Clears the flag on the previous entry, so at most one entry is marked as
                // selected.
                var previous = _selectedValue;
                _selectedValue = value;
                if (previous != null) { previous.IsSelected = false; }
                if (value != null) { value.IsSelected = true; }
                OnPropertyChanged(nameof(SelectedValue));
            }
        }

        #endregion

        /// <summary>
        ///     Reads the system's settings and entries from its sheet; the mapping columns refer to the other systems of
        ///     <paramref name="allSystems" /> by title.
        /// </summary>
        /// <returns>False when <see cref="LoadExceptions" /> holds errors.</returns>
        public bool LoadFromSheet(XlSheet sheet, List<ClassificationSystem> allSystems)
        {
            Clear();
            try
            {
                Description = sheet.GetCellValue("B", 2, true);
                PublishVersion = sheet.GetCellValue("B", 3, true);
                ParameterNameNumber = sheet.GetCellValue("B", 5, true);
                ParameterNameDescription = sheet.GetCellValue("B", 6, true);
                // "Type Name" is matched case-insensitively.
                NumberIsTypeName = string.Equals(ParameterNameNumber, TypeNameParameter, StringComparison.OrdinalIgnoreCase);
                DescriptionIsTypeName = string.Equals(ParameterNameDescription, TypeNameParameter, StringComparison.OrdinalIgnoreCase);

                // Header names are looked up in lower case, and each one maps to its column.
                var headers = sheet.GetCellDataForRow(EntryHeaderRow, true) ?? new Dictionary<string, string>();
                // Without a Number column there are no entries. The error is recorded and loading
                // stops here.
                if (!headers.TryGetValue("number", out var keyColumn))
                {
                    LoadExceptions.Add(new Exception(string.Format(CMResources.Warning_ClassificationNoEntries, sheet.SheetName)));
                    return false;
                }
                headers.TryGetValue("description", out var descriptionColumn);
                headers.TryGetValue("level", out var levelColumn);
                headers.TryGetValue("category", out var categoryColumn);
                // Other systems' columns are found by their lower-cased title. This system's own
                // title and systems without a title are ignored.
                var mappingColumns = allSystems
                    .Where(x => x != this && x.Title != null && headers.ContainsKey(x.Title.ToLower()))
                    .ToDictionary(x => x, x => headers[x.Title.ToLower()]);

                var parents = new Stack<(int Level, ValueEntry Entry)>();
                // Only rows present in the sheet data are enumerated, so fully empty rows never
                // reach the loop.
                var rows = sheet.MySheet.GetFirstChild<SheetData>().Elements<Row>().Where(x => x.RowIndex > EntryHeaderRow);
                foreach (var row in rows)
                {
                    string Value(string column) => column == null ? null : sheet.GetCellValue(sheet.GetCell(column, row), true);

                    var key = Value(keyColumn);
                    // A row without a number is skipped; it does not reset the hierarchy.
                    if (string.IsNullOrWhiteSpace(key)) { continue; }
                    // Without a Level column every entry is top level. An unreadable level is
                    // recorded, that row is skipped, and loading goes on, so the result is false.
                    var level = 1;
                    if (levelColumn != null && !int.TryParse(Value(levelColumn), out level))
                    {
                        LoadExceptions.Add(new Exception(string.Format(CMResources.Warning_ClassificationInvalidLevel,
                            sheet.SheetName, row.RowIndex.Value, Value(levelColumn))));
                        continue;
                    }

                    var entry = NewEntry(key, Value(descriptionColumn), Value(categoryColumn));
                    foreach (var mapping in mappingColumns)
                    {
                        var text = Value(mapping.Value);
                        // "21-01; 21-02," gives two keys, and the mapping keeps the raw text
                        // flagged as multiple. A single key is stored trimmed.
                        var keys = (text ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
                        if (keys.Count == 0) { continue; }
                        entry.MappedValues.Add(new ValueMapping(mapping.Key, keys.Count == 1 ? keys[0] : text, keys.Count > 1));
                    }
                    AddEntry(parents, entry, level);
                }
            }
            catch (Exception ex)
            {
                // Entries read before the failure stay loaded.
                LoadExceptions.Add(new Exception(string.Format(CMResources.Warning_ClassificationLoadFailed, sheet.SheetName), ex));
            }
            FillCategoryOptions();
            return LoadExceptions.Count == 0;
        }

        /// <summary>
        ///     Reads the entries from a Revit classification text file: one entry a line, tab separated
        ///     number, description, level and optionally the category id.
        /// </summary>
        public bool LoadFromTxt(string path)
        {
            Clear();
            try
            {
                var parents = new Stack<(int Level, ValueEntry Entry)>();
                // Lines with fewer than three fields or a non-numeric level, such as blank lines,
                // are skipped without an error.
                foreach (var parts in File.ReadAllLines(path).Select(x => x.Split('\t')))
                {
                    if (parts.Length < 3 || !int.TryParse(parts[2], out var level)) { continue; }
                    AddEntry(parents, NewEntry(parts[0], parts[1], parts.Length > 3 ? parts[3] : null), level);
                }
            }
            catch (Exception ex)
            {
                LoadExceptions.Add(ex);
            }
            FillCategoryOptions();
            return LoadExceptions.Count == 0;
        }

        /// <summary>
        ///     The entry with this key, at any depth, or null.
        /// </summary>
        public ValueEntry FindEntry(string key)
        {
            // Searches depth-first. Keys are compared exactly, including case.
            var pending = new Stack<ValueEntry>(TopLevelEntries);
            while (pending.Count > 0)
            {
                var entry = pending.Pop();
                if (entry.Key == key) { return entry; }
                foreach (var child in entry.Children) { pending.Push(child); }
            }
            return null;
        }

        public override string ToString()
        {
            return Title;
        }

        private void Clear()
        {
            LoadExceptions.Clear();
            TopLevelEntries.Clear();
            CategoryOptions.Clear();
            _categoryIds.Clear();
        }

        private ValueEntry NewEntry(string key, string description, string category)
        {
            var entry = new ValueEntry(this, key.Trim()) { Description = description };
            if (!string.IsNullOrWhiteSpace(category))
            {
                // A numeric category becomes its category name when the id is known. Otherwise the
                // trimmed text is kept, and a non-numeric one gets id -1.
                var id = int.TryParse(category, out var parsed) ? parsed : -1;
                entry.Category = SharedItems.CategoryIdMap.TryGetValue(id, out var name) ? name : category.Trim();
                _categoryIds[entry.Category] = id;
            }
            return entry;
        }

        private void AddEntry(Stack<(int Level, ValueEntry Entry)> parents, ValueEntry entry, int level)
        {
            // For levels 1, 2, 3, 2, the second 2 pops the 3 and the first 2 and becomes a child
            // of the 1. A jump from 1 to 3 makes the 3 a child of the 1. A level at or below the
            // first level starts a new top-level entry.
            while (parents.Count > 0 && parents.Peek().Level >= level) { parents.Pop(); }
            if (parents.Count == 0) { TopLevelEntries.Add(entry); }
            else { parents.Peek().Entry.Children.Add(entry); }
            parents.Push((level, entry));
        }

        private void FillCategoryOptions()
        {
            // With no categories there are no options, so ShowCategoryFilter stays false.
            if (_categoryIds.Count == 0) { return; }
            CategoryOptions.Add(AnyCategory);
            foreach (var name in _categoryIds.Keys.OrderBy(x => x)) { CategoryOptions.Add(name); }
            CategoryFilter = AnyCategory;
        }

        private bool ApplyFilter(ValueEntry entry, bool parentShown)
        {
            // Children of a shown entry are shown too, so a matching entry keeps its whole
            // subtree.
            var shown = parentShown || _categoryFilter == null || _categoryFilter == AnyCategory || entry.Category == _categoryFilter;
            var childShown = false;
            // |= always makes the recursive call, so every child's visibility is updated even
            // after one is found visible.
            foreach (var child in entry.Children) { childShown |= ApplyFilter(child, shown); }
            // An entry stays visible when any descendant is shown, keeping the path to a match.
            entry.IsVisible = shown || childShown;
            return entry.IsVisible;
        }
    }
}
