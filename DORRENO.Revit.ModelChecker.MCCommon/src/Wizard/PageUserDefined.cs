/*
 * Backs a wizard page where the user names a user-defined field, gives an optional default value
 * and picks one validation type. The type list is built once from every FilterVM.ValidationTypes
 * value, and each item's change event feeds x_PropertyChanged, which keeps at most one item
 * checked. SetSourcePage must be called with the preceding page before the page is used, since it
 * decides whether the type list is shown and which type starts checked. Reset clears the entered
 * text and every check but keeps the source page.
 */
using System.ComponentModel;
using System.Linq;

using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

namespace DORRENO.Revit.ModelChecker.MCCommon.Wizard
{
    public class PageUserDefined : PageDataEntry
    {
        /// <summary>
        /// One entry per enum value, filled in the constructor and never replaced, so SetSourcePage
        /// can count on finding the None and Length entries with First.
        /// </summary>
        private readonly System.Collections.Generic.List<ListItemVM> _paramTypes = null;

        private bool _showParameterTypes = true;
        public bool ShowParameterTypes
        {
            get
            {
                return this._showParameterTypes;
            }
            set
            {
                if (this._showParameterTypes == value)
                {
                    return;
                }
                this._showParameterTypes = value;
                OnPropertyChanged("ShowParameterTypes");
                OnPropertyChanged("CanContinue");
            }
        }
        private string _fieldName = string.Empty;
        public string FieldName
        {
            get
            {
                return this._fieldName;
            }
            set
            {
                if (this._fieldName == value)
                {
                    return;
                }
                this._fieldName = value;
                OnPropertyChanged("FieldName");
                OnPropertyChanged("CanContinue");
            }
        }

        private string _defaultValue = string.Empty;
        public string DefaultValue
        {
            get
            {
                return this._defaultValue;
            }
            set
            {
                if (this._defaultValue == value)
                {
                    return;
                }
                this._defaultValue = value;
                OnPropertyChanged("DefaultValue");
            }
        }

        public System.Collections.Generic.List<ListItemVM> ParameterTypes
        {
            get
            {
                return this._paramTypes;
            }
        }

        private OptionPageVM _sourcePage;
        public OptionPageVM SourcePage
        {
            get
            {
                return this._sourcePage;
            }
        }

        public override bool CanContinue
        {
            get
            {
                // Only the field name gates progress; the chosen validation type and the default
                // value play no part here.
                return !string.IsNullOrEmpty(FieldName);
            }
        }

        public PageUserDefined()
        {
            this._paramTypes = ((FilterVM.ValidationTypes[])
                System.Enum.GetValues(typeof(FilterVM.ValidationTypes)))
                .Cast<FilterVM.ValidationTypes>()
                .Select(x =>
                {
                    // Id holds the enum value itself, which SetSourcePage casts back to
                    // FilterVM.ValidationTypes when looking for an entry.
                    return new ListItemVM()
                    {
                        Id = x,
                        Value = GetDisplayValidation(x)
                    };
                }).ToList();
            this._paramTypes.ForEach(x =>
            {
                x.PropertyChanged += x_PropertyChanged;
            });
        }

        public void SetSourcePage(OptionPageVM source)
        {
            this._sourcePage = source;
            // The type list is shown only after a PageParameter; after a PageLevel or any other
            // page it is hidden, yet a type is still preselected below.
            this.ShowParameterTypes = source is PageParameter;

            // When the item reports the change, checking it runs x_PropertyChanged, which unchecks
            // whatever was checked before, so a second call switches the choice rather than adding
            // a second one.
            if (source is PageLevel)
            {
                ParameterTypes
                    .First(x => (FilterVM.ValidationTypes)x.Id == FilterVM.ValidationTypes.Length)
                    .IsChecked = true;
            }
            else
            {
                ParameterTypes
                    .First(x => (FilterVM.ValidationTypes)x.Id == FilterVM.ValidationTypes.None)
                    .IsChecked = true;
            }
        }
        public override void CompletePage()
        {
            OnCompletionEvent(NextPageId, null);
        }
        public override void Reset()
        {
            FieldName = string.Empty;
            DefaultValue = string.Empty;

            // Each uncheck reaches x_PropertyChanged but skips its clearing loop, so afterwards no
            // type is selected until SetSourcePage runs again.
            ParameterTypes.ForEach(x => x.IsChecked = false);
        }

        private void x_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //onlya single option can be selected.
            if (e.PropertyName != "IsChecked")
                return;
            if (!(sender is ListItemVM listItem))
                return;
            // Setting the other items to false re-enters this handler once per item, but those
            // calls take the unchecked path and only raise CanContinue, so the recursion stops
            // after one level.
            if (listItem.IsChecked)
            {
                foreach (ListItemVM otherItem in ParameterTypes.Where(x => x != sender))
                {
                    otherItem.IsChecked = false;
                }
            }

            OnPropertyChanged("CanContinue");
        }

        private string GetDisplayValidation(FilterVM.ValidationTypes typ)
        {
            switch (typ)
            {
                case FilterVM.ValidationTypes.Boolean:
                    return MCResources.Label_Validation_YesNo;
                case FilterVM.ValidationTypes.None:
                    return MCResources.Label_Validation_Text;
                case FilterVM.ValidationTypes.Numeric:
                    return MCResources.Label_Validation_Number;
                // Types without a localized label, such as Length, are shown by their enum name.
                default:
                    return typ.ToString();
            }
        }
    }
}
