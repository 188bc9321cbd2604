/*
 * Page view models for the wizard: answer buttons, free text, a parameter condition, a level
 * comparison, a name comparison and the final naming page. PageQuestions continues as soon as an
 * answer is selected, passing that answer's NextPageId and AnswerArgs. The PageDataEntry pages
 * instead expose CanContinue, which is raised again whenever a property it reads is set, and they
 * leave CompletePage to the base class. PageLevel and PageName build their comparison lists
 * through CreateComparers and, through CheckOnlyOne, keep at most one comparison checked. Each
 * Reset returns the page's entries to their starting values.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

namespace DORRENO.Revit.ModelChecker.MCCommon.Wizard
{
    /// <summary>
    /// A question with answer buttons; choosing an answer continues to the answer's next page.
    /// </summary>
    public class PageQuestions : OptionPageVM
    {
        /// <summary>
        /// null means no answer has been chosen; CompletePage then raises nothing.
        /// </summary>
        private Option _selected;

        public ObservableCollection<Option> Options { get; } = new ObservableCollection<Option>();

        public Option SelectedOption
        {
            get { return _selected; }
            set
            {
                // Selecting the option that is already selected is ignored, so clicking the same
                // answer twice does not continue twice.
                if (_selected == value)
                    return;

                _selected = value;
                OnPropertyChanged("SelectedOption");
                // Setting null, as happens when a list clears its selection, only notifies the
                // view. Any other value continues straight away through CompletePage.
                if (value != null)
                    CompletePage();
            }
        }

        public override void CompletePage()
        {
            // With no answer chosen, no Continue is raised.
            if (SelectedOption != null)
                OnCompletionEvent(SelectedOption.NextPageId, SelectedOption.AnswerArgs);
        }

        public override void Reset()
        {
            // Writes the field rather than the property, which skips the equality check and the
            // continue branch. The notification lets the view clear its selection, so the same
            // answer can be chosen again afterwards.
            _selected = null;
            OnPropertyChanged("SelectedOption");
        }
    }

    /// <summary>
    /// A question with a text (e.g. the phase name) besides the answers.
    /// </summary>
    public class PageTextAndOptions : PageQuestions
    {
        private string _text = string.Empty;

        public string Text
        {
            get { return _text; }
            set
            {
                if (_text == value)
                    return;

                _text = value;
                OnPropertyChanged("Text");
            }
        }

        public override void Reset()
        {
            // Text is cleared through its property so the view is told; the base call then clears
            // the chosen answer.
            Text = string.Empty;
            base.Reset();
        }
    }

    /// <summary>
    /// A page with one text (e.g. a class name).
    /// </summary>
    public class PageTextEntry : PageDataEntry
    {
        private string _text = string.Empty;

        public string Text
        {
            get { return _text; }
            set
            {
                if (_text == value)
                    return;

                _text = value;
                OnPropertyChanged("Text");
                // CanContinue reads Text, so both notifications are raised.
                OnPropertyChanged("CanContinue");
            }
        }

        /// <summary>
        /// Only null or empty text blocks continuing; text made only of spaces counts as entered.
        /// </summary>
        public override bool CanContinue => !string.IsNullOrEmpty(Text);

        public override void Reset()
        {
            Text = string.Empty;
        }
    }

    /// <summary>
    /// A parameter, a condition and a value; the value may be left to the user of the checkset (user defined).
    /// </summary>
    public class PageParameter : PageDataEntry
    {
        private ListItemVM _selectedItem;
        private string _parameterName = string.Empty;
        private string _parameterValue = string.Empty;
        /// <summary>
        /// None is both the starting class and the class Reset returns to.
        /// </summary>
        private UnitConverter.UnitClasses _unitClass = UnitConverter.UnitClasses.None;
        private UnitConverter.Units _unit = UnitConverter.Units.None;
        private bool _enableUnits;

        /// <summary>The conditions offered (Id = FilterVM.Conditions)</summary>
        public ObservableCollection<ListItemVM> Items { get; } = new ObservableCollection<ListItemVM>();

        public ListItemVM SelectedItem
        {
            get { return _selectedItem; }
            // SelectedItem is the chosen condition. CanContinue reads it, so CanContinue is raised
            // too.
            set { if (_selectedItem == value) return; _selectedItem = value; OnPropertyChanged("SelectedItem"); OnPropertyChanged("CanContinue"); }
        }

        public string ParameterName
        {
            get { return _parameterName; }
            set { if (_parameterName == value) return; _parameterName = value; OnPropertyChanged("ParameterName"); OnPropertyChanged("CanContinue"); }
        }

        public string ParameterValue
        {
            get { return _parameterValue; }
            // The value does not take part in CanContinue, so only ParameterValue itself is raised
            // here.
            set { if (_parameterValue == value) return; _parameterValue = value; OnPropertyChanged("ParameterValue"); }
        }

        public UnitConverter.UnitClasses UnitClass
        {
            get { return _unitClass; }
            set
            {
                if (_unitClass == value) return;
                _unitClass = value;
                OnPropertyChanged("UnitClass");
                // Changing the class replaces the unit with that class's default from
                // UnitConverter. Raising Units then makes the view reload the list of units that
                // are valid for the new class.
                Unit = UnitConverter.GetDefaultUnit(value);
                OnPropertyChanged("Units");
            }
        }

        /// <summary>The units of the chosen unit class</summary>
        public List<UnitConverter.Units> Units => UnitConverter.GetValidUnits(UnitClass);

        public UnitConverter.Units Unit
        {
            get { return _unit; }
            set { if (_unit == value) return; _unit = value; OnPropertyChanged("Unit"); }
        }

        public bool EnableUnits
        {
            get { return _enableUnits; }
            set { if (_enableUnits == value) return; _enableUnits = value; OnPropertyChanged("EnableUnits"); }
        }

        /// <summary>
        /// A parameter name and a condition are enough to continue. The value may stay empty, and
        /// UserDefined is not consulted.
        /// </summary>
        public override bool CanContinue => !string.IsNullOrEmpty(ParameterName) && SelectedItem != null;

        public override void Reset()
        {
            SelectedItem = null;
            ParameterName = string.Empty;
            ParameterValue = string.Empty;
            // If UnitClass was something other than None, this also sets Unit to
            // GetDefaultUnit(None) through the setter. If it already was None, the setter returns
            // early and Unit keeps its value.
            UnitClass = UnitConverter.UnitClasses.None;
            EnableUnits = false;
            UserDefined = false;
        }
    }

    /// <summary>
    /// A level elevation and how the element's level compares with it.
    /// </summary>
    public class PageLevel : PageDataEntry
    {
        /// <summary>
        /// Decimal feet, starting at 0.
        /// </summary>
        private double _levelHeight;

        public PageLevel()
        {
            // Six numeric comparisons, offered in this order.
            Comparers = CreateComparers(FilterVM.Conditions.Equal, FilterVM.Conditions.NotEqual, FilterVM.Conditions.GreaterThan,
                FilterVM.Conditions.LessThan, FilterVM.Conditions.GreaterOrEqual, FilterVM.Conditions.LessOrEqual);
            // Wired once; the handler keeps a single comparer checked and refreshes CanContinue.
            foreach (var c in Comparers)
                c.PropertyChanged += Comparer_PropertyChanged;
        }

        /// <summary>The comparisons offered (Id = FilterVM.Conditions), one is checked</summary>
        public List<ListItemVM> Comparers { get; }

        /// <summary>The elevation in decimal feet</summary>
        public double LevelHeight
        {
            get { return _levelHeight; }
            set { if (_levelHeight == value) return; _levelHeight = value; OnPropertyChanged("LevelHeight"); }
        }

        /// <summary>
        /// The height is not checked, because 0 is a valid elevation. One checked comparer is
        /// enough to continue.
        /// </summary>
        public override bool CanContinue => Comparers.Any(x => x.IsChecked);

        public override void Reset()
        {
            Comparers.ForEach(x => x.IsChecked = false);
            LevelHeight = 0;
            UserDefined = false;
        }

        /// <summary>
        /// Id holds the condition's enum value, so the chosen condition can be read back from it.
        /// Value is the long display text from SharedData, fetched with false as the second
        /// argument.
        /// </summary>
        internal static List<ListItemVM> CreateComparers(params FilterVM.Conditions[] conditions)
        {
            return conditions.Select(x => new ListItemVM { Id = x, Value = SharedData.GetConditionDisplayLong(x, false) }).ToList();
        }

        private void Comparer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs for every property change of any comparer; CheckOnlyOne itself ignores changes
            // that are not a box being checked.
            CheckOnlyOne(Comparers, sender, e);
            OnPropertyChanged("CanContinue");
        }

        /// <summary>Keeps a single item of the list checked</summary>
        internal static void CheckOnlyOne(List<ListItemVM> items, object sender, PropertyChangedEventArgs e)
        {
            // Acts only when an item becomes checked. Unchecking the sole checked item leaves all
            // items unchecked, which turns CanContinue false. The nested handler calls raised for
            // the items unchecked below return at this guard, so they go no further.
            if (e.PropertyName != "IsChecked" || !(sender is ListItemVM item) || !item.IsChecked)
                return;

            // Example: Equal is checked and the user checks LessThan. Equal is unchecked and
            // LessThan stays checked.
            foreach (var other in items.Where(x => x != item))
                other.IsChecked = false;
        }
    }

    /// <summary>
    /// The name (or number) of a family, level, option, phase, room, space, view or workset and how it compares.
    /// </summary>
    public class PageName : PageDataEntry
    {
        public enum NamingObjectTypes
        {
            Family,
            Level,
            Option,
            PhaseCreated,
            PhaseDemolished,
            Room,
            Space,
            View,
            Workset
        }

        private bool _isNumber;
        private NamingObjectTypes _objectType;
        private string _text = string.Empty;

        public PageName()
        {
            // Text comparisons, including matching or not matching a regular expression.
            Comparers = PageLevel.CreateComparers(FilterVM.Conditions.Equal, FilterVM.Conditions.NotEqual, FilterVM.Conditions.Contains,
                FilterVM.Conditions.DoesNotContain, FilterVM.Conditions.MatchesRegex, FilterVM.Conditions.DoesNotMatchRegex);
            foreach (var c in Comparers)
                c.PropertyChanged += Comparer_PropertyChanged;
        }

        /// <summary>The comparisons offered (Id = FilterVM.Conditions), one is checked</summary>
        public List<ListItemVM> Comparers { get; }

        public bool IsNumber
        {
            get { return _isNumber; }
            set { if (_isNumber == value) return; _isNumber = value; OnPropertyChanged("IsNumber"); }
        }

        public NamingObjectTypes ObjectType
        {
            get { return _objectType; }
            set { if (_objectType == value) return; _objectType = value; OnPropertyChanged("ObjectType"); }
        }

        public string Text
        {
            get { return _text; }
            set { if (_text == value) return; _text = value; OnPropertyChanged("Text"); OnPropertyChanged("CanContinue"); }
        }

        /// <summary>
        /// When the value is left to the user of the checkset, Text may stay empty. Otherwise a
        /// checked comparer and a non-empty text are both needed. The base UserDefined setter
        /// raises CanContinue, so toggling it refreshes this result.
        /// </summary>
        public override bool CanContinue => Comparers.Any(x => x.IsChecked) && (UserDefined || !string.IsNullOrEmpty(Text));

        public override void Reset()
        {
            Comparers.ForEach(x => x.IsChecked = false);
            Text = string.Empty;
            UserDefined = false;
        }

        private void Comparer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PageLevel.CheckOnlyOne(Comparers, sender, e);
            OnPropertyChanged("CanContinue");
        }
    }

    /// <summary>
    /// The end of the wizard: the name, description and failure text of the new check.
    /// </summary>
    public class PageDone : PageDataEntry
    {
        private string _name = string.Empty;
        private string _description = string.Empty;
        private string _failText = string.Empty;

        public string Name
        {
            get { return _name; }
            // Only Name is required to continue; Description and FailText may stay empty.
            set { if (_name == value) return; _name = value; OnPropertyChanged("Name"); OnPropertyChanged("CanContinue"); }
        }

        public string Description
        {
            get { return _description; }
            set { if (_description == value) return; _description = value; OnPropertyChanged("Description"); }
        }

        public string FailText
        {
            get { return _failText; }
            set { if (_failText == value) return; _failText = value; OnPropertyChanged("FailText"); }
        }

        /// <summary>
        /// Plain property: it raises no change notice and Reset does not clear it.
        /// </summary>
        public bool ShowFailureText { get; set; }

        public override bool CanContinue => !string.IsNullOrEmpty(Name);

        public override void Reset()
        {
            Name = string.Empty;
            Description = string.Empty;
            FailText = string.Empty;
        }
    }
}
