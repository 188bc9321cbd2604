/*
 * Code-behind for the editor of one ParameterMapping, held in the control's DataContext, whose
 * ordered Fields collection it edits. Its buttons add a placeholder field, reset the list to the
 * root parameter, remove a field, or raise BrowseParameters so the hosting control can pick a
 * parameter for a field. Dragging a field's image onto another field's border reorders Fields:
 * MouseMove starts the drag with the field itself as data, DragEnter and DragOver decide whether a
 * move is allowed and draw a drop marker, Drop moves the item, and DragLeave clears the marker.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using DORRENO.COBie.Core.Localization;

namespace DORRENO.COBie.Core.Settings
{
    /// <summary>
    /// Interaction logic for UC_MappingDetails.xaml
    /// </summary>
    public partial class UC_MappingDetails : UserControl
    {
        /// <summary>
        /// Raised with the field whose browse button was clicked; this control only forwards the
        /// request and leaves choosing and applying a parameter to the subscriber.
        /// </summary>
        public delegate void BrowseParametersDelegate(ParameterMappingField field);
        public event BrowseParametersDelegate BrowseParameters;

        public UC_MappingDetails()
        {
            InitializeComponent();
        }

        private void btn_AddField_Click(object sender, RoutedEventArgs e)
        {
            var bt = sender as Button;
            if (bt == null || !(bt.DataContext is ParameterMapping)) return;
            var mapping = (ParameterMapping)bt.DataContext;
            var fields = mapping.Fields;
            
            ParameterMappingField field;
            // A mapping that does not take multiple parameters gets a plain-text field with an
            // enter-text prompt. Otherwise the new field keeps the default IsPlainText and is
            // prompted for a parameter name.
            if (!mapping.SupportsMultipleParameters)
            {
                field = new ParameterMappingField
                {
                    Text = CobieResources.DefaultText_EnterText,
                    IsPlainText = true
                };
            }
            else
            {
                field = new ParameterMappingField { Text = CobieResources.DefaultText_EnterParameterName };
            }

            fields.Add(field);
        }

        private void btn_Reset_Click(object sender, RoutedEventArgs e)
        {
            var bt = sender as Button;
            if (bt == null) return;
            var mapping = bt.DataContext as ParameterMapping;
            if (mapping == null) return;
            // Reset leaves exactly one field: the mapping's root parameter name, marked as a
            // parameter rather than plain text.
            mapping.Fields.Clear();
            mapping.Fields.Add(new ParameterMappingField { Text = mapping.RootParameterName, IsPlainText = false});
        }

        private void btn_Remove_Click(object sender, RoutedEventArgs e) {
            var bt = sender as Button;
            if (bt == null) return;
            // The mapping comes from the whole control, while the field comes from the clicked
            // button's row, so both contexts must be set for removal to happen.
            var mapping = DataContext as ParameterMapping;
            if (mapping == null) return;
            var field = bt.DataContext as ParameterMappingField;
            if (field == null) return;
            mapping.Fields.Remove(field);
        }

        private void btn_BrowseParams_Click(object sender, RoutedEventArgs e) {
            var bt = sender as Button;
            if (bt == null) return;
            var datacontext = bt.DataContext as ParameterMappingField;
            if (datacontext == null) return;				
            BrowseParameters?.Invoke(datacontext);
        }

        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed) return;
            var img = sender as FrameworkElement;
            if(img == null || !(img.DataContext is ParameterMappingField)) return;
            DragDrop.DoDragDrop(img, img.DataContext, DragDropEffects.Move);
        }

        private void Border_DragOver(object sender, DragEventArgs e)
        {
            var fe = sender as FrameworkElement;
            if (fe == null) return;
            var mapping = DataContext as ParameterMapping;
            if (mapping == null) return;
            var target = fe.DataContext;
            object source = null;
            if (e.Data.GetDataPresent(typeof(ParameterMappingField)))
            {
                source = e.Data.GetData(typeof(ParameterMappingField));
            }
            // A move is offered only when the dragged field differs from the one under the pointer
            // and belongs to this mapping's Fields. When no field data is present, source stays
            // null, Contains fails and None is shown.
            e.Effects = source != target && mapping.Fields.Contains(source) ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        private void Border_Drop(object sender, DragEventArgs e)
        {
            var border = sender as Border;
            if (border == null) return;
            var target = border.DataContext as ParameterMappingField;
            if (target == null) return;
            if (!e.Data.GetDataPresent(typeof(ParameterMappingField))) return;
            var source = e.Data.GetData(typeof(ParameterMappingField)) as ParameterMappingField;
            if (source == target) return;
            var mapping = DataContext as ParameterMapping;
            if (mapping == null) return;
            // For Fields [A, B, C], dropping A on C calls Move(0, 2) and gives [B, C, A]; dropping
            // C on A calls Move(2, 0) and gives [C, A, B].
            mapping.Fields.Move(mapping.Fields.IndexOf(source), mapping.Fields.IndexOf(target));
            border.BorderThickness = new Thickness(0);
        }

        private void Border_DragEnter(object sender, DragEventArgs e)
        {
            var border = sender as Border;
            if (border == null) return;
            var mapping = DataContext as ParameterMapping;
            if (mapping == null) return;
            var target = border.DataContext as ParameterMappingField;
            if (target == null) return;
            ParameterMappingField source = null;
            if (e.Data.GetDataPresent(typeof(ParameterMappingField)))
            {
                source = (ParameterMappingField)e.Data.GetData(typeof(ParameterMappingField));
            }
            e.Effects = source != target && mapping.Fields.Contains(target) ? DragDropEffects.Move : DragDropEffects.None;
            if(source != target && mapping.Fields.Contains(target))
            {
                // The marker shows where the dragged field will land: above the target when the
                // target comes before the source, and below it otherwise. With C dragged over A in
                // [A, B, C], index 0 < 2 draws a top line.
                border.BorderThickness = mapping.Fields.IndexOf(target) < mapping.Fields.IndexOf(source)
                                         ? new Thickness(0, 3, 0, 0)
                                         : new Thickness(0, 0, 0, 3);
            }
            e.Handled = true;
        }
        private void Border_DragLeave(object sender, DragEventArgs e)
        {
            var border = sender as Border;
            if (border == null) return;
            border.BorderThickness = new Thickness(0);
        }
    }
}
