using System.Windows;
using BIT.GraphicElements;

namespace DORRENO.Revit.ModelChecker.MCCommon
{
    /// <summary>
    /// The About window of the Model Checker.
    /// </summary>
    public partial class Dlg_About : Window
    {
        /// <summary>
        /// The window only displays what the view model holds; the view model is created by the
        /// caller (SharedData.ShowAbout).
        /// </summary>
        public Dlg_About(AboutVM vm)
        {
            InitializeComponent();
            DataContext = vm;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
