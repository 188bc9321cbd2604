/*
 * Shows the results of a check: when a CheckVM becomes its data context it rebuilds the grid
 * columns, row buttons send the element's ID through ShowElement, and mouse-wheel scrolling over
 * the list is handed on to its parent.
 */
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace DORRENO.Revit.ModelChecker.MCCommon
{
    public partial class UC_Result : UserControl, IComponentConnector
    {
        /// <summary>
        /// Raised with the clicked row's ID; with no subscriber a click does nothing.
        /// </summary>
        public event ShowDelegate ShowElement;

        public UC_Result() => InitializeComponent();

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;

            if (button is null) return;

            // Each row's button takes that row's ElementData as its DataContext, which is how the
            // clicked item is found.
            var item = button.DataContext as ElementData;

            if (item is null) return;

            ShowElement?.Invoke(item.ID);
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = DataContext as CheckVM;

            // If the list is hidden, the current columns stay as they are.
            if (vm is null || !vm.CheckResult.ShowList) return;

            // A text column is shown only if at least one item has a value; if every FamilyName is
            // empty, there is no family column.
            var anyCategoryName = vm.CheckResult.ListItems.Any(x => !string.IsNullOrEmpty(x.CategoryName));
            var anyFamilyName = vm.CheckResult.ListItems.Any(x => !string.IsNullOrEmpty(x.FamilyName));
            var anyTypeName = vm.CheckResult.ListItems.Any(x => !string.IsNullOrEmpty(x.TypeName));
            var anyName = vm.CheckResult.ListItems.Any(x => !string.IsNullOrEmpty(x.Name));

            //header
            GvFailures.Columns.Clear();

            // The columns were cleared first, so repeated data-context changes don't stack them
            // up; the show column always comes first.
            GvFailures.Columns.Add(TryFindResource("GvcShow") as GridViewColumn);

            if (vm.CheckResult.ShowCountColumn)
                GvFailures.Columns.Add(TryFindResource("GvcCount") as GridViewColumn);

            if(anyCategoryName)
                GvFailures.Columns.Add(TryFindResource("GvcCategory") as GridViewColumn);

            if (anyFamilyName)
                GvFailures.Columns.Add(TryFindResource("GvcFamily") as GridViewColumn);

            if (anyTypeName)
                GvFailures.Columns.Add(TryFindResource("GvcType") as GridViewColumn);

            if (anyName)
                GvFailures.Columns.Add(TryFindResource("GvcName") as GridViewColumn);

            // The ID column is left out while reporting.
            if (!vm.IsReporting)
                GvFailures.Columns.Add(TryFindResource("GvcId") as GridViewColumn);

            if (vm.CheckResult.ShowValues)
                GvFailures.Columns.Add(TryFindResource("GvcValue") as GridViewColumn);
        }

        private void ListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var lv = sender as ListView;
            if (lv is null) return;

            SharedData.PassScrollingEventToParent(lv, MouseWheelEvent, e);
        }

        public delegate void ShowDelegate(int elemId);
    }
}
