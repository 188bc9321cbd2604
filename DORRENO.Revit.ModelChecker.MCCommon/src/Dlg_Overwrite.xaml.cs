/*
 * Confirmation window that lists the names passed in and reports the answer through DialogResult:
 * the Yes button sets true and the No button sets false.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;

namespace DORRENO.Revit.ModelChecker.MCCommon
{
    /// <summary>
    ///  Provides confirmation to overwrite templates and views.
    /// </summary>
    public partial class Dlg_Overwrite
    {
        /// <summary>
        ///  List of item names to be overwritten.
        /// </summary>
        public ObservableCollection<string> FileList { get; set; }

        //=============================================================================
        public Dlg_Overwrite(IEnumerable<string> duplicates)
        {
            InitializeComponent();
            // The names are copied into a new collection, and the window binds to itself so the
            // XAML list reads FileList.
            FileList = [.. duplicates];
            DataContext = this;
        }

        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is set before Close, so a caller using ShowDialog receives true here
            // and false from BtnNo_Click.
            DialogResult = true;
            Close();
        }

        private void BtnNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
