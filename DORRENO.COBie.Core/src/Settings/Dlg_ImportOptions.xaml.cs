/*
 * Modal window that edits an ImportVM and closes with DialogResult true through a routed Import
 * command, or false through Cancel. The command is enabled only while at least one of contacts,
 * mapping or settings is selected.
 */
using DORRENO.COBie.Core.Localization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DORRENO.COBie.Core.Settings
{
    /// <summary>
    /// Interaction logic for Dlg_ImportOptions.xaml
    /// </summary>
    public partial class Dlg_ImportOptions : Window
    {
        private readonly ImportVM _vm;

        public Dlg_ImportOptions(ImportVM vm)
        {
            InitializeComponent();
            _vm = vm;
            this.DataContext = _vm;
            // The binding links the command to its handlers; assigning it to the button makes the
            // button enable and disable with avail_Import.
            var bind = new CommandBinding(_cmdImport, this.exec_Import, this.avail_Import);
            this.CommandBindings.Add(bind);
            this.btn_Import.Command = _cmdImport;
        }

        private void exec_Import(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog.
            DialogResult = true;
        }

        private readonly RoutedCommand _cmdImport = new RoutedCommand();

        private void avail_Import(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _vm != null && (_vm.ImportContacts || _vm.ImportMapping || _vm.ImportSettings);
            // Marking the query handled stops it from routing further up the tree.
            e.Handled = true;
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
