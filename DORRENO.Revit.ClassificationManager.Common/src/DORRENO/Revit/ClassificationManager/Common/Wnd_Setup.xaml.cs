/*
 * A setup dialog, bound to a SetupVM, where the user picks a ClassificationDatabase from three
 * list boxes and then finishes or cancels. The constructor wires three routed commands to their
 * buttons. Finish is enabled only while the view model's CanFinish returns true, and finishing
 * saves the recent-files list before closing with DialogResult true. Browse turns off
 * select-on-mouse-up on all three lists, and a 500 ms timer turns it back on from the UI thread.
 * Double-clicking an item selects it in whichever collection holds it, and a list that is already
 * at its top or bottom hands the mouse-wheel event to an outer element.
 */
namespace DORRENO.Revit.ClassificationManager.Common
{
    using BIT.GraphicElements;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    ///     Interaction logic for Wnd_Setup.xaml
    /// </summary>
    public partial class Wnd_Setup : Window
    {
        #region Fields

        readonly RoutedCommand _cmdCancel = new RoutedCommand();
        readonly RoutedCommand _cmdFinish = new RoutedCommand();
        readonly RoutedCommand _cmdBrowse = new RoutedCommand();
        readonly SetupVM _vm;

        #endregion

        #region Constructors

        public Wnd_Setup(SetupVM vm)
        {
            this.InitializeComponent();
            _vm = vm;
            this.DataContext = _vm;

            CommandBinding cb1 = new CommandBinding(_cmdCancel, Exec_Cancel);
            // Avail_Finish is the CanExecute handler here, so the Finish button is enabled or
            // disabled as the view model's CanFinish result changes.
            CommandBinding cb2 = new CommandBinding(_cmdFinish, Exec_Finish, Avail_Finish);
            CommandBinding cb3 = new CommandBinding(_cmdBrowse, Exec_Browse);

            this.CommandBindings.Add(cb1);
            this.CommandBindings.Add(cb2);
            this.CommandBindings.Add(cb3);

            btn_Cancel.Command = _cmdCancel;
            btn_Finish.Command = _cmdFinish;
            btn_Browse.Command = _cmdBrowse;
        }

        #endregion

        #region Methods

        void btn_New_Click(object sender, RoutedEventArgs e)
        {
            // A click does nothing unless the clicked button's DataContext is a
            // ClassificationDatabase.
            if (sender is not Button btn || btn.DataContext is not ClassificationDatabase db) return;
            _vm.New(db);
        }

        void Exec_Browse(object sender, ExecutedRoutedEventArgs e)
        {
            BehaviorSelectOnMouseUp.SetShouldSelectItemOnMouseUp(LbRecent, false);
            BehaviorSelectOnMouseUp.SetShouldSelectItemOnMouseUp(LbPublic, false);
            BehaviorSelectOnMouseUp.SetShouldSelectItemOnMouseUp(LbLocal, false);

            _vm.Browse();

            // The timer makes a single 500 ms delay: its Elapsed handler stops and disposes it on
            // the first tick.
            System.Timers.Timer t = new System.Timers.Timer(500);
            t.Elapsed += Tmr_Elapsed;
            t.Start();
        }

        void Tmr_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (sender is not System.Timers.Timer t) return;
            t.Stop();
            t.Dispose();
            // System.Timers raises Elapsed on a thread-pool thread, so the list boxes are changed
            // through the window's Dispatcher.
            this.Dispatcher.Invoke(() =>
            {
                BehaviorSelectOnMouseUp.SetShouldSelectItemOnMouseUp(LbRecent, true);
                BehaviorSelectOnMouseUp.SetShouldSelectItemOnMouseUp(LbPublic, true);
                BehaviorSelectOnMouseUp.SetShouldSelectItemOnMouseUp(LbLocal, true);
            });
        }

        void Avail_Finish(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _vm.CanFinish();
            // Marking the query handled stops it from routing any further.
            e.Handled = true;
        }

        void Exec_Cancel(object sender, ExecutedRoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        void Exec_Finish(object sender, ExecutedRoutedEventArgs e)
        {
            _vm.UpdateRecentFiles();

            this.DialogResult = true;
            this.Close();
        }

        void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is not ListBoxItem item || item.DataContext is not ClassificationDatabase db) return;

            // The collections are checked in a fixed order: public, then company, then recent. If
            // the item is in more than one, only the first match is selected.
            if (_vm.PublicDbs.Contains(db))
                _vm.SelectedPublic = db;
            else if (_vm.CompanyDbs.Contains(db))
                _vm.SelectedCompany = db;
            else if (_vm.RecentDbs.Contains(db))
                _vm.SelectedRecent = db;

            // The dialog finishes only if the setter made this item the view model's SelectedDb.
            // Otherwise it stays open.
            if (_vm.SelectedDb != db) return;

            // Passing nulls works because Exec_Finish reads neither argument.
            this.Exec_Finish(null, null);
        }

        void Listbox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is not ListBox lb || e.Handled) return;

            // The first ScrollViewer found in depth-first order is used, normally the list box's
            // own.
            ScrollViewer sv = FindVisualChildren<ScrollViewer>(lb).OfType<ScrollViewer>().FirstOrDefault();
            if (sv == null) return;
            // Example: wheel up (Delta 120) at VerticalOffset 0, or wheel down with the offset at
            // ExtentHeight minus ViewportHeight. The list cannot scroll further, so the event is
            // marked handled and a copy is raised on the scroll viewer's parent, letting an outer
            // container scroll.
            if ((e.Delta > 0 && sv.VerticalOffset == 0) || (e.Delta <= 0 && sv.VerticalOffset >= sv.ExtentHeight - sv.ViewportHeight))
            {
                e.Handled = true;
                MouseWheelEventArgs wheel = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = MouseWheelEvent,
                    Source = sender
                };

                if (sv.Parent is UIElement uie) uie.RaiseEvent(wheel);
            }
        }

        public static List<DependencyObject> FindVisualChildren<T>(DependencyObject parent)
        {
            if (parent == null) return null;
            List<DependencyObject> retList = new List<DependencyObject>();
            // count holds the last child index, so the loop bound is inclusive.
            int count = VisualTreeHelper.GetChildrenCount(parent) - 1;
            for (int i = 0; i <= count; i++)
            {
                DependencyObject obj = VisualTreeHelper.GetChild(parent, i);
                // Matches are collected at every depth, with each parent listed before its
                // descendants.
                if (obj is T) retList.Add(obj);

                List<DependencyObject> childList = FindVisualChildren<T>(obj);
                if (childList != null) retList.AddRange(childList);
            }

            return retList;
        }

        #endregion
    }
}
