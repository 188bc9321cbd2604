/*
 * Window that shows an AboutVM as its data context and closes when its OK button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using BIT.GraphicElements;

namespace DORRENO.COBie.Core.Shell
{
    public partial class Dlg_About : Window
    {
        public Dlg_About(AboutVM vm)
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
