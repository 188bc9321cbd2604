/*
 * Code-behind for the naming panel, which edits the ordered Fields list of the NamingConfiguration
 * in DataContext. Add appends a field set to NameFields.NA, and Remove deletes the row whose
 * button was clicked. Rows are reordered by dragging a field's image onto another row's border,
 * through the usual mouse-move, enter, over, drop and leave sequence, with the drag carrying the
 * NamingFieldData itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DORRENO.COBie.Core.Settings
{
	/// <summary>
    /// Interaction logic for UC_Naming.xaml
	/// </summary>
    public partial class UC_Naming : UserControl
    {
        public UC_Naming()
        {
            InitializeComponent();
        }

        private void btn_Add_Click(object sender, RoutedEventArgs e)
        {
            var cfg = DataContext as NamingConfiguration;
            if( cfg != null )
            {
                cfg.Fields.Add( new NamingFieldData { FieldValue = Enums.NameFields.NA } );
            }
        }
        private void btn_Remove_Click(object sender, RoutedEventArgs e)
        {
            var cfg = DataContext as NamingConfiguration;
            if( cfg != null )
            {
                var bt = sender as Button;
                if( bt != null )
                {
                    var fdata = bt.DataContext as NamingFieldData;
                    if( fdata != null )
                    {
                        cfg.Fields.Remove(fdata);
                    }
                }
            }
        }
        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only while the left button is held. DoDragDrop runs until the drop
            // ends, and an image bound to anything other than NamingFieldData starts nothing.
            if (e.LeftButton != MouseButtonState.Pressed) return;
            var img = sender as FrameworkElement;
            if (img != null)
            {
                if (img.DataContext is NamingFieldData)
                {
                    DragDrop.DoDragDrop(img, img.DataContext, DragDropEffects.Move);
                }
            }
        }

        private void Border_DragOver(object sender, DragEventArgs e)
        {
            var fe = sender as FrameworkElement;
            if (fe == null) return;
            var target = fe.DataContext;
            object source = null;
            if (e.Data.GetDataPresent(typeof(NamingFieldData)))
            {
                source = e.Data.GetData(typeof(NamingFieldData));
            }
            // Only identity is compared, so a drag carrying no NamingFieldData leaves source null,
            // which differs from the row and is still offered as a move. Drop then ignores it
            // because the data check there fails.
            e.Effects = source != target ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        private void Border_Drop(object sender, DragEventArgs e)
        {
            var border = sender as Border;
            if (border == null) return;
            var target = border.DataContext as NamingFieldData;
            if (target == null) return;
            if (!e.Data.GetDataPresent(typeof(NamingFieldData))) return;
            var source = e.Data.GetData(typeof(NamingFieldData)) as NamingFieldData;
            if (source == target) return;
            var cfg = DataContext as NamingConfiguration;
            if (cfg == null) return;
            // Move takes the source from its current index to the target's: in [A, B, C], dropping
            // A on C gives [B, C, A], and dropping C on A gives [C, A, B].
            cfg.Fields.Move(cfg.Fields.IndexOf(source), cfg.Fields.IndexOf(target));
            border.BorderThickness = new Thickness ( 0 );
        }

        private void Border_DragLeave(object sender, DragEventArgs e)
        {
            var border = sender as Border;
            if (border == null) return;
            border.BorderThickness = new Thickness(0);
        }

        private void Border_DragEnter(object sender, DragEventArgs e)
        {
            var fe = sender as FrameworkElement;
            if (fe == null) return;
            var target = fe.DataContext;
            object source = null;
            if (e.Data.GetDataPresent(typeof (NamingFieldData)))
            {
                source = e.Data.GetData(typeof (NamingFieldData));
            }
            e.Effects = source != target ? DragDropEffects.Move : DragDropEffects.None;
            // The marker is a top line on the row entered, whichever direction the drag comes
            // from; DragLeave and Drop reset it to zero.
            if( source != target )
            {
                var border = sender as Border;
                if (border != null)
                {
                    border.BorderThickness = new Thickness(0, 3, 0, 0);
                }
            }
            e.Handled = true;
        }
    }
}
