/*
 * Modal window for picking parameters from a List<ParamCheck> set as DataContext; OK is enabled
 * only while at least one entry is selected, and a double-click on a text block accepts at once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace DORRENO.COBie.Core.Settings
{
    /// <summary>
    /// Interaction logic for Dlg_ParamSelection.xaml
    /// </summary>
    public partial class Dlg_ParamSelection : Window
    {
        public Dlg_ParamSelection()
        {
            InitializeComponent();
            var bind = new CommandBinding(_cmdOk, this.exec_OK, this.avail_OK);
            this.CommandBindings.Add(bind);
            // The button named btn_Import carries the OK command here.
            this.btn_Import.Command = _cmdOk;
        }

        private void exec_OK(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = true;
        }

        private readonly RoutedCommand _cmdOk = new RoutedCommand();

        private void avail_OK(object sender, CanExecuteRoutedEventArgs e)
        {
            // With no DataContext, or one that is not a List<ParamCheck>, the null-conditional
            // yields null and OK stays disabled.
            e.CanExecute = (this.DataContext as List<ParamCheck>)?.FirstOrDefault(x => x.IsSelected) != null;
            e.Handled = true;
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A left double-click sets DialogResult directly, without the selection check that
            // avail_OK applies to the button.
            if (e.ClickCount > 1 && e.LeftButton == MouseButtonState.Pressed)
            {
                DialogResult = true;
            }
        }
    }
}
