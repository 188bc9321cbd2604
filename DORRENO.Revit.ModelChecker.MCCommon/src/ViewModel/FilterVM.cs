/*
 * Holds one filter row of a check and tells bound views about each change through NotifyBase. Each
 * setter returns early when the value is unchanged. Value and Validation also refresh the
 * DisplayText and FieldIsCheckbox properties that are derived from them. Whether the row shows its
 * operator depends on its position in the owning CheckVM's Filters list, so code that reorders
 * that list calls NotifyOrderChanged. Typed user-defined values are checked through IDataErrorInfo
 * by a Validator, and Clone copies the row with the same Id or a fresh one.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace DORRENO.Revit.ModelChecker.MCCommon.ViewModel
{
    /// <summary>
    /// One filter row of a check: which elements (category/property) must meet which condition on which value.
    /// The enum member names are stored in the checkset xml.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Operator} {Category} {Property} {Condition} {Value}")]
    public class FilterVM : NotifyBase, IDataErrorInfo
    {
        #region enums
        /// <summary>
        /// GetCategoryDisplay has resource labels for Category, Family and APIType. The rest are
        /// spaced out by ExpandByCapitals, so ApiParameters reads "Api Parameters" and PhaseCreated
        /// reads "Phase Created".
        /// </summary>
        public enum Categories
        {
            Category,
            Parameter,
            Family,
            APIType,
            ApiParameters,
            TypeProperties,
            TypeOrInstance,
            StructuralType,
            Host,
            HostParameter,
            Room,
            RoomPlaced,
            Space,
            SpacePlaced,
            Level,
            PhaseCreated,
            PhaseDemolished,
            PhaseStatus,
            DesignOption,
            View,
            Workset,
            Redundant
        }

        /// <summary>
        /// GetConditionDisplay shows symbols for the six comparisons and lower-cased expanded names
        /// for the others, so DoesNotMatchRegex reads "does not match regex".
        /// </summary>
        public enum Conditions
        {
            Equal,
            NotEqual,
            GreaterThan,
            LessThan,
            GreaterOrEqual,
            LessOrEqual,
            Contains,
            DoesNotContain,
            Defined,
            Undefined,
            HasValue,
            HasNoValue,
            MatchesParameter,
            DoesNotMatchParameter,
            MatchesRegex,
            DoesNotMatchRegex,
            Included,
            Duplicated
        }

        /// <summary>
        /// GetOperatorDisplay has resource labels only for And and Or; Exclude is shown by its
        /// name.
        /// </summary>
        public enum Operators
        {
            And,
            Or,
            Exclude
        }

        /// <summary>
        /// Boolean makes a user-defined field a checkbox, and the indexer then skips value
        /// validation. Length values are shown converted by DisplayText.
        /// </summary>
        public enum ValidationTypes
        {
            None,
            Integer,
            Numeric,
            Length,
            Boolean
        }
        #endregion enums

        #region fields
        /// <summary>
        /// A new row starts as And, Category, Equal, with an empty property and value, at indent
        /// level 0.
        /// </summary>
        private Categories _category = Categories.Category;
        private string _property = string.Empty;
        private Conditions _condition = Conditions.Equal;
        private string _value = string.Empty;
        private bool _caseInsensitive;
        private Operators _operator = Operators.And;
        private UnitConverter.Units _unit = UnitConverter.Units.None;
        private UnitConverter.UnitClasses _unitClass = UnitConverter.UnitClasses.None;
        private string _fieldTitle = string.Empty;
        private bool _fieldIsUserDefined;
        private ValidationTypes _validation = ValidationTypes.None;
        private int _indentLevel;
        #endregion fields

        /// <summary>
        /// An empty idOverride gives a fresh Guid. Otherwise the string must parse as a Guid, or
        /// new Guid throws FormatException. The row is not added to check.Filters here.
        /// </summary>
        public FilterVM(CheckVM check, string idOverride)
        {
            Check = check;
            Id = string.IsNullOrEmpty(idOverride) ? Guid.NewGuid() : new Guid(idOverride);
        }

        #region properties
        public Guid Id { get; }
        public CheckVM Check { get; set; }
        public Categories Category { get => _category; set { if (_category == value) { return; } _category = value; OnPropertyChanged(); } }
        public string Property { get => _property; set { if (_property == value) { return; } _property = value; OnPropertyChanged(); } }
        public Conditions Condition { get => _condition; set { if (_condition == value) { return; } _condition = value; OnPropertyChanged(); } }
        /// <summary>
        /// DisplayText is derived from Value, so it is refreshed along with it.
        /// </summary>
        public string Value { get => _value; set { if (_value == value) { return; } _value = value; OnPropertyChanged(); OnPropertyChanged(nameof(DisplayText)); } }
        public bool CaseInsensitive { get => _caseInsensitive; set { if (_caseInsensitive == value) { return; } _caseInsensitive = value; OnPropertyChanged(); } }
        public Operators Operator { get => _operator; set { if (_operator == value) { return; } _operator = value; OnPropertyChanged(); } }
        public UnitConverter.Units Unit { get => _unit; set { if (_unit == value) { return; } _unit = value; OnPropertyChanged(); } }
        public UnitConverter.UnitClasses UnitClass { get => _unitClass; set { if (_unitClass == value) { return; } _unitClass = value; OnPropertyChanged(); } }
        public string FieldTitle { get => _fieldTitle; set { if (_fieldTitle == value) { return; } _fieldTitle = value; OnPropertyChanged(); } }
        public bool FieldIsUserDefined { get => _fieldIsUserDefined; set { if (_fieldIsUserDefined == value) { return; } _fieldIsUserDefined = value; OnPropertyChanged(); } }
        /// <summary>
        /// Validation decides both FieldIsCheckbox and how DisplayText formats Value, so both are
        /// refreshed with it.
        /// </summary>
        public ValidationTypes Validation { get => _validation; set { if (_validation == value) { return; } _validation = value; OnPropertyChanged(); OnPropertyChanged(nameof(FieldIsCheckbox)); OnPropertyChanged(nameof(DisplayText)); } }
        public int IndentLevel { get => _indentLevel; set { if (_indentLevel == value) { return; } _indentLevel = value; OnPropertyChanged(); } }

        /// <summary>A user-defined field that takes a yes/no answer</summary>
        public bool FieldIsCheckbox => Validation == ValidationTypes.Boolean;

        /// <summary>The first filter of a check has no operator</summary>
        public bool ShowOperator => Check == null || Check.Filters.IndexOf(this) > 0;

        /// <summary>The value as the user reads it: lengths (stored in decimal feet) in the current units</summary>
        public string DisplayText
        {
            get
            {
                // The stored text is parsed with the invariant culture, so "3.5" gives 3.5 feet. A
                // value that does not parse, or any row that is not a length, is shown as stored.
                if (Validation == ValidationTypes.Length && double.TryParse(Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double length))
                {
                    // UseMetric reads the user setting on every call, so each re-read of
                    // DisplayText follows the current unit choice.
                    return UnitConverter.GetFormattedValue(length, SharedData.UseMetric ? UnitConverter.UnitTypes.Metric : UnitConverter.UnitTypes.Imperial);
                }
                return Value;
            }
        }

        /// <summary>The error of a typed user-defined value (Validator), as the views that edit it show it</summary>
        public string this[string columnName] => columnName == nameof(Value) && FieldIsUserDefined && !FieldIsCheckbox ? GetValueError() : null;

        public string Error => null;
        #endregion properties

        #region methods
        /// <summary>
        /// With newId false, the current Id is passed as a string, so the copy keeps it. With newId
        /// true, an empty string makes the constructor create a new Id. The copy points to the same
        /// Check but is not placed in its Filters.
        /// </summary>
        public FilterVM Clone(bool newId)
        {
            return new FilterVM(Check, newId ? string.Empty : Id.ToString())
            {
                Category = Category,
                Property = Property,
                Condition = Condition,
                Value = Value,
                CaseInsensitive = CaseInsensitive,
                Operator = Operator,
                Unit = Unit,
                UnitClass = UnitClass,
                FieldTitle = FieldTitle,
                FieldIsUserDefined = FieldIsUserDefined,
                Validation = Validation,
                IndentLevel = IndentLevel
            };
        }

        /// <summary>Tells the views that the position of this filter in its check changed</summary>
        public void NotifyOrderChanged()
        {
            // ShowOperator depends on the row's index in Check.Filters and raises no change of its
            // own, so views are told here after a move. IndentLevel is raised as well, even though
            // its value is unchanged.
            OnPropertyChanged(nameof(ShowOperator));
            OnPropertyChanged(nameof(IndentLevel));
        }

        private string GetValueError()
        {
            // The Validator receives this row as MyFilter and checks Value in the current culture,
            // whereas DisplayText parses the stored value with the invariant culture.
            var result = new Validator { MyFilter = this }.Validate(Value, CultureInfo.CurrentCulture);
            // A failing result whose ErrorContent is not a string yields null, so no error is
            // shown.
            return result.IsValid ? null : result.ErrorContent as string;
        }

        /// <summary>The conditions that compare numbers</summary>
        public static bool ConditionRequiresNumeric(Conditions condition)
        {
            // Only the four ordering comparisons count as numeric. For example, GreaterThan gives
            // true, while Equal and NotEqual give false.
            switch (condition)
            {
                case Conditions.GreaterThan:
                case Conditions.LessThan:
                case Conditions.GreaterOrEqual:
                case Conditions.LessOrEqual:
                    return true;
                default:
                    return false;
            }
        }
        #endregion methods
    }
}
