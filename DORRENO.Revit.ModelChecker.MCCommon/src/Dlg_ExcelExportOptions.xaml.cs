using System.Windows;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

namespace DORRENO.Revit.ModelChecker.MCCommon
{
    /// <summary>
    /// Asks where the Excel results go and whether the element lists go with them.
    /// </summary>
    public partial class Dlg_ExcelExportOptions : Window
    {
        private readonly ExcelExportOptionsVM _vm;

        /// <summary>
        /// The dialog and its view model share one instance, so a path chosen with Browse is what
        /// the caller reads back from the view model.
        /// </summary>
        public Dlg_ExcelExportOptions(ExcelExportOptionsVM vm)
        {
            InitializeComponent();
            _vm = vm;
            DataContext = vm;
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            _vm.Browse();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // OK with no export location does nothing: the dialog stays open and DialogResult
            // stays unset, so the caller exports only when a location was chosen.
            if (string.IsNullOrEmpty(_vm.ExportLocation))
                return;

            DialogResult = true;
            Close();
        }
    }
}
