/*
 * Settings panel whose buttons decide, for each category in a SettingManager's CategorySettings,
 * whether AsRoom is set. All Rooms and All Spaces set every category one way. The MEP, MEP-run and
 * default buttons copy each category's own preset option, so a category becomes a room only where
 * that preset is Room. A mouse-wheel handler passes scrolling to the parent once the inner scroll
 * viewer reaches its top or bottom.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static DORRENO.COBie.Core.Enums;

namespace DORRENO.COBie.Core.Settings
{
    public partial class UC_Spaces : UserControl
    {
        public UC_Spaces()
        {
            InitializeComponent();
        }

        private void btn_AllRooms_Click(object sender, RoutedEventArgs e)
        {
            // Each handler does nothing when the panel isn't bound to a SettingManager.
            SettingManager vm = this.DataContext as SettingManager;
            if (vm == null)
                return;
            foreach (CategoryData catData in vm.CategorySettings)
                catData.AsRoom = true;
        }

        private void btn_AllSpaces_Click(object sender, RoutedEventArgs e)
        {
            SettingManager vm = this.DataContext as SettingManager;
            if (vm == null)
                return;
            foreach (CategoryData catData in vm.CategorySettings)
                catData.AsRoom = false;
        }

        private void btn_SpacesMEP_Click(object sender, RoutedEventArgs e)
        {
            SettingManager vm = this.DataContext as SettingManager;
            if (vm == null)
                return;
            foreach (CategoryData catData in vm.CategorySettings)
                catData.AsRoom = (catData.AllMepOption == RoomOptionTypes.Room);
        }

        private void btn_MEPRuns_Click(object sender, RoutedEventArgs e)
        {
            SettingManager vm = this.DataContext as SettingManager;
            if (vm == null)
                return;
            foreach (CategoryData catData in vm.CategorySettings)
                catData.AsRoom = (catData.MepRunOption == RoomOptionTypes.Room);
        }

        private void btn_Default_Click(object sender, RoutedEventArgs e)
        {
            SettingManager vm = this.DataContext as SettingManager;
            if (vm == null)
                return;
            foreach (CategoryData catData in vm.CategorySettings)
                catData.AsRoom = (catData.DefaultOption == RoomOptionTypes.Room);
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var srcolViwer = sender as ScrollViewer;
            if (srcolViwer == null || e.Handled)
                return;

            // Because && binds tighter than ||, this means: scrolling up at the very top, or
            // scrolling down at or past the bottom. For example, Delta 120 with VerticalOffset 0
            // forwards the event.
            if (e.Delta > 0 && srcolViwer.VerticalOffset == 0 || e.Delta <= 0 && srcolViwer.VerticalOffset >= srcolViwer.ExtentHeight - srcolViwer.ViewportHeight)
            {
                // Marking the original as handled stops this viewer from consuming it, and a fresh
                // MouseWheel event raised on the parent lets an outer scroller move.
                e.Handled = true;
                MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = MouseWheelEvent;
                eventArg.Source = sender;

                var parentElement = srcolViwer.Parent as UIElement;
                if (parentElement != null)
                    parentElement.RaiseEvent(eventArg);
            }
        }
    }
}
