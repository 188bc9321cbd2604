/*
 * Validates the value typed into a filter's combo box as a number for the filter's unit class. One
 * ValidatorNumeric is added to the Text binding in the constructor, takes the unit class whenever
 * the data context becomes a FilterVM, and is updated again when that FilterVM reports a UnitClass
 * change.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DORRENO.Revit.ModelChecker.MCCommon;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

namespace DORRENO.Revit.ModelChecker.MCConfigurator
{
    public partial class UC_FilterValue : UserControl
    {
        readonly ValidatorNumeric _validator = new ValidatorNumeric();

        public UC_FilterValue()
        {
            InitializeComponent();

            var expression = cmb_Value.GetBindingExpression(ComboBox.TextProperty);
            expression?.ParentBinding.ValidationRules.Add(_validator);

            DataContextChanged += UC_FilterValue_DataContextChanged;
        }

        private void UC_FilterValue_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = DataContext as FilterVM;
            if (vm == null) return;

            vm.PropertyChanged += filterVM_PropertyChanged;
            _validator.UnitClass = vm.UnitClass;
        }

        private void filterVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var filter = sender as FilterVM;
            if (filter == null) return;

            if (e.PropertyName != "UnitClass") return;

            _validator.UnitClass = filter.UnitClass;

            var expression = cmb_Value.GetBindingExpression(ComboBox.TextProperty);
            // Pushing the current text to the source reruns the validation rules, so a value valid
            // under the old unit class is checked again under the new one.
            expression?.UpdateSource();
        }
    }
}
