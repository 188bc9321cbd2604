/*
 * Window that lists MCError entries: the constructor copies the supplied list into an observable
 * collection and makes the window its own DataContext, so the XAML binds to MyErrors.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;

namespace DORRENO.Revit.ModelChecker.MCCommon
{
    /// <summary>
    /// Interaction logic for Dlg_Errors.xaml
    /// </summary>
    public partial class Dlg_Errors
    {
        #region Properties ====================================================
        public ObservableCollection<MCError> MyErrors { get; set; }
        #endregion

        #region Constructors =================================================
        /// <summary>
        /// InitializeComponent runs first. The list is copied item by item, so later changes to ers
        /// do not reach the dialog, and a null list throws.
        /// </summary>
        public Dlg_Errors(List<MCError> ers)
        {
            InitializeComponent();
            MyErrors = [];
            foreach (MCError er in ers)
                MyErrors.Add(er);
            DataContext = this;
        }
        #endregion

        #region Events =======================================================
        private void Btn_OK_Click(object sender, RoutedEventArgs e) => Close();
        #endregion
    }
}
