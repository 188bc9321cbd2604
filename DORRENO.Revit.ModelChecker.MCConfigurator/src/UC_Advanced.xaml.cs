/*
 * Edits the filter list of the advanced check held by a ConfiguratorVM data context: filters are
 * added at the end, above or below another, deleted, or reordered by dragging. Dragging runs in
 * stages: a left press records the pointer, a move of more than five pixels starts a drag carrying
 * the FilterVM, drag enter draws a top or bottom border where the item will land, and drop moves
 * it in the check's Filters collection. Other buttons hand add, reset, new and save to the view
 * model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BIT.GraphicElements;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

namespace DORRENO.Revit.ModelChecker.MCConfigurator
{
    public partial class UC_Advanced : UserControl
    {
        public UC_Advanced()
        {
            InitializeComponent();

            // The add command is bound here with CanExecute always true and then attached to the
            // button, so the button stays enabled.
            var cmdBinding = new CommandBinding(_cmdAddFilter, exec_AddFilter, avail_Always);
            CommandBindings.Add(cmdBinding);

            btn_AddFilter.Command = _cmdAddFilter;
        }

        private void exec_AddFilter(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(DataContext is ConfiguratorVM vm)) return;

            // With no advanced check nothing is added; the new filter starts with an empty string.
            vm.AdvancedCheck?.Filters.Add(new FilterVM(vm.AdvancedCheck, ""));
        }

        private void avail_Always(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        #region Drag and Drop Sorting

        /// <summary>
        /// Pointer position at the last left press in the list, relative to the main window, used
        /// by LI_MouseMove to measure drag distance.
        /// </summary>
        private Point _lstMouse;
        private readonly RoutedCommand _cmdAddFilter = new RoutedCommand();

        private void LI_MouseMove(object sender, MouseEventArgs e)
        {
            // Only a left-button move whose original source is a Border inside a list item can
            // start a drag.
            if (e.LeftButton != MouseButtonState.Pressed || !(sender is ListViewItem) || !(e.OriginalSource is Border)) return;

            var listviewItem = (ListViewItem)sender;
            // Both points are relative to the main window; e.g. a press at (10,10) and a move to
            // (13,14) give a distance of 5, which does not yet start a drag.
            var point = Mouse.GetPosition(Application.Current.MainWindow);

            // no significant mouse move
            if (Math.Sqrt(Math.Pow(_lstMouse.X - point.X, 2) + Math.Pow(_lstMouse.Y - point.Y, 2)) <= 5) return;

            if (listviewItem != null && listviewItem.DataContext is FilterVM)
                DragDrop.DoDragDrop(listviewItem, listviewItem.DataContext, DragDropEffects.Move);
        }

        private void LI_DragOver(object sender, DragEventArgs e)
        {
            var listviewItem = sender as FrameworkElement;
            if (listviewItem != null && e.Data.GetDataPresent(typeof(FilterVM)))
            {
                var dataObject = e.Data.GetData(typeof(FilterVM));
                e.Effects = listviewItem.DataContext is FilterVM && !Equals(dataObject, listviewItem) ? DragDropEffects.Move : DragDropEffects.None;
                e.Handled = true;
            }
        }

        private void LI_Drop(object sender, DragEventArgs e)
        {
            if (!(sender is ListViewItem listviewItem)) return;

            if (listviewItem.DataContext is FilterVM target && e.Data.GetDataPresent(typeof(FilterVM)))
            {
                var source = (FilterVM)e.Data.GetData(typeof(FilterVM));
                if (source == null) return;

                // Dropping on itself does nothing. Move puts the source in the target's slot and
                // shifts the items between; e.g. moving index 1 onto index 3 in [A,B,C,D] gives
                // [A,C,D,B].
                if (source != target)
                {
                    source.Check.Filters.Move(source.Check.Filters.IndexOf(source), source.Check.Filters.IndexOf(target));
                    listviewItem.BorderThickness = new Thickness(0);
                }
            }

            e.Handled = true;
        }

        private void ListViewItem_DragEnter(object sender, DragEventArgs e)
        {
            if (!(sender is ListViewItem listViewItem) || !e.Data.GetDataPresent(typeof(FilterVM))) return;

            if (!(listViewItem.DataContext is FilterVM target) || !(DataContext is ConfiguratorVM vm)) return;

            var source = (FilterVM)e.Data.GetData(typeof(FilterVM));
            e.Effects = !ReferenceEquals(source, target) ? DragDropEffects.Move : DragDropEffects.None;

            // Bottom border when the target lies after the source, top border otherwise, matching
            // where LI_Drop's Move places the item: dragging down lands after the target, dragging
            // up before it.
            if (e.Effects == DragDropEffects.Move)
                listViewItem.BorderThickness = vm.AdvancedCheck.Filters.IndexOf(target) > vm.AdvancedCheck.Filters.IndexOf(source) ?
                    new Thickness(0, 0, 0, 3) : new Thickness(0, 3, 0, 0);

            e.Handled = true;
        }

        private void ListViewItem_DragLeave(object sender, DragEventArgs e)
        {
            if (!(sender is ListViewItem listviewItem)) return;

            listviewItem.BorderThickness = new Thickness(0);
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement trigger;
            if ((trigger = sender as FrameworkElement) == null) return;

            FilterVM context;
            if ((context = trigger.DataContext as FilterVM) == null) return;

            if (!(DataContext is ConfiguratorVM viewModel)) return;

            viewModel.AdvancedCheck.Filters.Remove(context);
        }

        /// <summary>
        /// Preview tunnels before child controls handle the press, so the drag start point is
        /// recorded even when an inner control takes the click.
        /// </summary>
        private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _lstMouse = Mouse.GetPosition(Application.Current.MainWindow);
        }

        private void BtnAddToCheckset_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ConfiguratorVM vm)) return;

            if (vm.AddAdvanced())
            {
                AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Label_CheckAddedTitle, MCResources.Label_CheckAddedText);
            }
        }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ConfiguratorVM vm)) return;
            vm.ResetAdvanced();
        }

        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ConfiguratorVM vm)) return;
            vm.NewAdvanced();
        }

        #endregion Drag and Drop Sorting

        private void BtnSaveCheckset_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ConfiguratorVM vm)) return;

            vm.SaveAdvanced();
        }

        private void MiDelete_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ConfiguratorVM vm)) return;

            if (!(sender is MenuItem miSender)) return;

            if (!(miSender.DataContext is FilterVM context)) return;

            vm.AdvancedCheck.Filters.Remove(context);
        }

        private void MiAddAbove_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ConfiguratorVM vm)) return;

            if (!(sender is MenuItem miSender)) return;

            if (!(miSender.DataContext is FilterVM context)) return;

            // Inserting at the context filter's index puts the new filter directly above it and
            // pushes the context down one place.
            vm.AdvancedCheck.Filters.Insert(vm.AdvancedCheck.Filters.IndexOf(context), new FilterVM(vm.AdvancedCheck, ""));
        }

        private void MiAddBelow_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ConfiguratorVM vm)) return;

            if (!(sender is MenuItem miSender)) return;

            if (!(miSender.DataContext is FilterVM context)) return;

            // For the last filter, index plus one equals Count, which Insert accepts as an append.
            vm.AdvancedCheck.Filters.Insert(vm.AdvancedCheck.Filters.IndexOf(context) + 1, new FilterVM(vm.AdvancedCheck, ""));
        }
    }
}
