using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using DORRENO.COBie.Core.Settings;

namespace DORRENO.COBie.Core
{
    /// <summary>
    /// The map of COBie root parameters to the Revit parameters (or text) that fill them.
    /// </summary>
    [DebuggerDisplay("{System} : Mappings={Mappings.Count}")]
    public class ParameterMap : NotifyBase
    {
        private bool _dirty;

        public delegate void BrowseParamsDelegate(ParameterMap sender, ParameterMappingField field);
        public event BrowseParamsDelegate BrowseParams;

        public ObservableCollection<ParameterMapping> Mappings { get; }

        public Enums.ParameterSystems System { get; set; }

        /// <summary>
        /// True after any add, remove or replace in Mappings, or when any mapping differs from its
        /// last clean state.
        /// </summary>
        public bool IsDirty => _dirty || Mappings.Any(x => x.IsDirty);

        public ParameterMap()
        {
            Mappings = new ObservableCollection<ParameterMapping>();
            // Only changes to the collection itself set this. Edits inside a mapping are tracked
            // by that mapping's IsDirty.
            Mappings.CollectionChanged += (s, e) => _dirty = true;
        }

        public void Clean()
        {
            _dirty = false;
            foreach (ParameterMapping pm in Mappings)
            {
                pm.Clean();
            }
        }

        /// <summary>
        /// The Revit parameter a root parameter is read from: its first parameter field, else the root parameter itself.
        /// </summary>
        public string GetSingleParamName(string rootParameterName)
        {
            ParameterMapping pm = Mappings.FirstOrDefault(x => x.RootParameterName == rootParameterName);
            // Example: unmapped "COBie.Type.Name", or a mapping with only plain-text fields, gives
            // "COBie.Type.Name" back.
            return pm?.Fields.FirstOrDefault(x => x.IsParameter)?.Text ?? rootParameterName;
        }

        public bool ParameterHasCustomMapping(string rootParameterName)
        {
            // A root parameter with no mapping counts as not custom.
            return Mappings.FirstOrDefault(x => x.RootParameterName == rootParameterName)?.HasCustomMapping == true;
        }

        public void BrowseParameters(ParameterMappingField field)
        {
            BrowseParams?.Invoke(this, field);
        }
    }

    /// <summary>
    /// One COBie root parameter, the categories it applies to and the fields that make its value.
    /// </summary>
    [DebuggerDisplay("{RootParameterName} : {SheetType}.{ColumnType}")]
    public class ParameterMapping : NotifyBase
    {
        private string _cleanState;

        public string RootParameterName { get; }
        public bool IsInstance { get; }
        public Enums.CobieSheets SheetType { get; }
        public Enums.ColumnTypes ColumnType { get; }
        public Enums.DataTypes DataType { get; }

        public ObservableCollection<ParameterMappingField> Fields { get; }
        public List<CategoryCheckData> CategoryChecks { get; set; }

        public IEnumerable<CategoryCheckData> CheckedCategories => CategoryChecks.Where(x => x.IsChecked);
        public List<int> BICategories => CheckedCategories.Select(x => x.CategoryId).ToList();

        /// <summary>
        /// True when the value does not come from the COBie parameter of the same name alone.
        /// </summary>
        public bool HasCustomMapping => Fields.Count != 1 || Fields[0].IsPlainText || Fields[0].Text != RootParameterName;

        public bool ForceYesNoMapping => DataType == Enums.DataTypes.YesNo;
        public bool SupportsMultipleParameters => DataType == Enums.DataTypes.Text;

        /// <summary>
        /// Compares the current state string with the snapshot taken at construction or at the last
        /// Clean.
        /// </summary>
        public bool IsDirty => _cleanState != GetState();

        public ParameterMapping(string rootParameterName, bool isInstance, Enums.CobieSheets sheetType, Enums.ColumnTypes columnType, Enums.DataTypes dataType)
        {
            RootParameterName = rootParameterName;
            IsInstance = isInstance;
            SheetType = sheetType;
            ColumnType = columnType;
            DataType = dataType;
            Fields = new ObservableCollection<ParameterMappingField>();
            CategoryChecks = new List<CategoryCheckData>();
            // The snapshot is taken while Fields and CategoryChecks are empty, so filling them
            // afterwards reads as dirty until Clean is called.
            _cleanState = GetState();
        }

        public void Clean()
        {
            _cleanState = GetState();
        }

        private string GetState()
        {
            // Example: parameter "A", text "x", categories 5 and 7 give "False:A|True:x#5,7".
            // Field order and category order both count as changes.
            return string.Join("|", Fields.Select(x => x.IsPlainText + ":" + x.Text)) + "#" + string.Join(",", BICategories);
        }
    }

    /// <summary>
    /// A part of a mapped value: a Revit parameter name or plain text.
    /// </summary>
    [DebuggerDisplay("{Text} : PlainText={IsPlainText}")]
    public class ParameterMappingField : NotifyBase
    {
        private string _text = string.Empty;
        private bool _plainText;

        public string Text
        {
            get => _text;
            set
            {
                if (_text == value) return;
                _text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        public bool IsPlainText
        {
            get => _plainText;
            set
            {
                if (_plainText == value) return;
                _plainText = value;
                OnPropertyChanged(nameof(IsPlainText));
                // IsParameter is derived from the same field, so it is raised too.
                OnPropertyChanged(nameof(IsParameter));
            }
        }

        public bool IsParameter => !_plainText;
    }
}
