/*
 * Code-behind for the parameter wizard page that checks the entered value before the page
 * completes. A ValidatorNumeric is attached to the value box's binding once, and its UnitClass
 * follows the PageParameter in the DataContext through that page's PropertyChanged event. The
 * Continue click repeats the check in code. When a non-numeric value meets a condition or a unit
 * that needs a number, it shows a warning and stays on the page.
 */
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using BIT.GraphicElements;

using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

namespace DORRENO.Revit.ModelChecker.MCCommon.Wizard
{
    /// <summary>
    /// Interaction logic for UC_PageParameter.xaml
    /// </summary>
    public partial class UC_PageParameter
    {
        private readonly ValidatorNumeric _validator = new ValidatorNumeric();

        public UC_PageParameter()
        {
            InitializeComponent();
            this.DataContextChanged += UC_PageParameter_DataContextChanged;

            //add validation to the binding expression for text.
            var bindExp = tb_Value.GetBindingExpression(TextBox.TextProperty);
            // The binding expression exists only after InitializeComponent; if the box has no Text
            // binding, no rule is added and only Button_Click checks the value.
            bindExp?.ParentBinding.ValidationRules.Add(this._validator);
        }

        private void UC_PageParameter_DataContextChanged(
            object sender,
            DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is PageParameter paramPage)
            {
                paramPage.PropertyChanged += UC_PageParameter_PropertyChanged;
            }
        }

        private void UC_PageParameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "UnitClass")
                return;
            if (!(sender is PageParameter paramPage))
                return;

            // The current text is pushed again so the validator re-runs under the new unit class
            // and the box's error state matches it.
            this._validator.UnitClass = paramPage.UnitClass;
            var bindingExp = tb_Value.GetBindingExpression(TextBox.TextProperty);
            bindingExp?.UpdateSource();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var paramPage = (PageParameter)DataContext;

            var cond = (FilterVM.Conditions)paramPage.SelectedItem.Id;
            // TryParse yields false for null or text such as "abc" and reads numbers in the user's
            // culture, so the decimal separator follows regional settings.
            var isNumeric = double.TryParse(paramPage.ParameterValue,
                NumberStyles.Any, CultureInfo.CurrentCulture, out var value);

            // This check comes first, so when both rules fail the message naming the condition is
            // the one shown.
            if (FilterVM.ConditionRequiresNumeric(cond) && !isNumeric)
            {
                var display = SharedData.GetConditionDisplayLong(cond, false);
                var msg = string.Format(MCResources.Validation_NonNumericWhenRequired, display);
                AutodeskMessagebox.Show(MCResources.Application_Title_Short,
                    MCResources.Warning_InvalidValueTitle, msg);

                return;
            }
            else if (paramPage.EnableUnits &&
                paramPage.UnitClass != UnitConverter.UnitClasses.None &&
                !isNumeric)
            {
                var msg = MCResources.Validation_NonNumericWithUnit;
                AutodeskMessagebox.Show(MCResources.Application_Title_Short,
                    MCResources.Warning_InvalidValueTitle, msg);
                return;
            }

            ((PageParameter)DataContext).CompletePage();
        }
    }


}
