/*
 * Window that uses the given text as its data context; the close button sets a true dialog result,
 * which closes it when it was shown as a dialog.
 */
using System.Windows;

namespace DORRENO.COBie.Core.QC
{
    public partial class dlg_Feedback : Window
    {
        public dlg_Feedback(string display)
        {
            InitializeComponent();

            this.DataContext = display;
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
