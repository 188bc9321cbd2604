/*
 * Window that shows a HelpVM as its data context and closes when its OK button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using BIT.GraphicElements;

namespace DORRENO.COBie.Core.Shell
{
    public partial class Dlg_Help : Window
    {
        public Dlg_Help(HelpVM vm)
        {
            InitializeComponent();
            DataContext = vm;
        }

        void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
