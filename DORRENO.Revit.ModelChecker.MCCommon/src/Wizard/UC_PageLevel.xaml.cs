/*
 * Code-behind for the level wizard page that wires the Continue button to a private routed
 * command. WPF enables the button through avail_Continue and runs exec_Continue on click. Both
 * depend on the elevation text box's validation state and on the DataContext being a PageLevel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DORRENO.Revit.ModelChecker.MCCommon.Wizard
{
    /// <summary>
    /// Interaction logic for UC_PageLevel.xaml
    /// </summary>
    public partial class UC_PageLevel
    {
        private readonly RoutedCommand _cmdContinue = new RoutedCommand();
        public UC_PageLevel()
        {
            InitializeComponent();

            var binding = new CommandBinding(this._cmdContinue,
                exec_Continue, avail_Continue);
            this.CommandBindings.Add(binding);

            this.btn_Continue.Command = this._cmdContinue;
        }

        private void exec_Continue(object sender, ExecutedRoutedEventArgs e)
        {
            // The text is pushed to the source first so the error check below judges what is typed
            // now, not the last committed value.
            var bindingExp = tb_Elevation.GetBindingExpression(TextBox.TextProperty);
            bindingExp?.UpdateSource();

            //when textbox has errors, we can't proceed.
            if (!System.Windows.Controls.Validation.GetHasError(tb_Elevation))
            {
                var dctx = (PageLevel)this.DataContext;
                dctx.CompletePage();
            }
        }

        private void avail_Continue(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.DataContext is PageLevel &&
                (this.DataContext as PageLevel).CanContinue &&
                !System.Windows.Controls.Validation.GetHasError(tb_Elevation);
            // Marking the query handled stops it from routing on to bindings higher up the tree.
            e.Handled = true;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (!(sender is TextBox tb))
                    return;

                var bindingExp = tb.GetBindingExpression(TextBox.TextProperty);
                // Return commits the typed text to the view model at once rather than waiting for
                // the binding's own update trigger, so validation and Continue's state refresh
                // immediately.
                bindingExp?.UpdateSource();

                tb.CaretIndex = tb.Text.Length;
            }
        }
    }
}
