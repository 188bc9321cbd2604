/*
 * Dialog for choosing how each field is updated, bound to a FieldsVM. The Blank, All and None
 * buttons set that choice on every enabled field at once, while disabled fields keep theirs.
 * Finish closes with a true result only after the view model's ValidateClose accepts it.
 */
using System.Linq;
using System.Windows;

namespace DORRENO.COBie.Core.Modify
{
    public partial class Dlg_Update : Window
    {
        private readonly FieldsVM _vm;

        public Dlg_Update(FieldsVM vm)
        {
            InitializeComponent();

            _vm = vm;
            this.DataContext = _vm;
        }

        private void btn_Blank_Click(object sender, RoutedEventArgs e)
        {
            foreach (FieldData field in _vm.AllFields.Where(x => x.IsEnabled))
                field.SetBlank = true;
        }
        private void btn_All_Click(object sender, RoutedEventArgs e)
        {
            foreach (FieldData field in _vm.AllFields.Where(x => x.IsEnabled))
                field.SetAll = true;
        }
        private void btn_None_Click(object sender, RoutedEventArgs e)
        {
            foreach (FieldData field in _vm.AllFields.Where(x => x.IsEnabled))
                field.SetNone = true;
        }
        private void btn_Contacts_Click(object sender, RoutedEventArgs e)
        {
            _vm.ShowContacts();
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }
        private void btn_Finish_Click(object sender, RoutedEventArgs e)
        {
            // When validation fails, the window stays open and no dialog result is set.
            if (!_vm.ValidateClose())
                return;

            this.DialogResult = true;
            Close();
        }
    }
}
