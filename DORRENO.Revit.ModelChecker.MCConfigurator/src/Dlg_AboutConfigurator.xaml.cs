/*
 * Shows an about window whose bindings read the supplied AboutVM; the OK button only closes it.
 */
using System.Windows;
using BIT.GraphicElements;

namespace DORRENO.Revit.ModelChecker.MCConfigurator
{
    public partial class Dlg_AboutConfigurator : Window
    {
        public Dlg_AboutConfigurator(AboutVM vm)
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
