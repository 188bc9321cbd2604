/*
 * Dialog for picking element types grouped by category, bound to an IdentifyVM whose Categories
 * hold CategoryDataModify nodes. Apply closes it with a true dialog result and Cancel with false.
 * The select buttons set IsChecked on every type in every category. The expand and collapse menu
 * items call SetBranchExpansion either on all categories that have instances or on the single
 * branch whose menu was clicked.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BIT.GraphicElements;
using DORRENO.COBie.Core.Localization;

namespace DORRENO.COBie.Core.Modify
{
    public partial class Dlg_Select : Window
    {
        private readonly IdentifyVM _myContext;

        public Dlg_Select(IdentifyVM vm)
        {
            InitializeComponent();

            _myContext = vm;
            DataContext = _myContext;
        }

        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Covers every type, including those in categories without instances or in collapsed
            // branches.
            foreach (CategoryDataModify catData in _myContext.Categories)
                foreach (TypeData instance in catData.Types)
                    instance.IsChecked = true;
        }
        private void BtnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            foreach (CategoryDataModify catData in _myContext.Categories)
                foreach (TypeData instance in catData.Types)
                    instance.IsChecked = false;
        }
        private void MiExpandAll_Click(object sender, RoutedEventArgs e)
        {
            IdentifyVM vm = DataContext as IdentifyVM;
            if (vm == null)
                return;

            // Expanding everything asks first; only an explicit No stops it, so any other result
            // goes ahead.
            if (AutodeskMessagebox.Show(CobieResources.Application_Title_Short, CobieResources.Warning_ExpandAllSpeed, null,
                                        AutodeskMessagebox.AutodeskMessageboxImages.Warning,
                                        new[] { AutodeskMessagebox.AutodeskMessageboxResults.Yes,
                                                AutodeskMessagebox.AutodeskMessageboxResults.No }) == AutodeskMessagebox.AutodeskMessageboxResults.No)
                return;

            // Categories whose types have no instances are skipped and keep their current
            // expansion state.
            foreach (CategoryDataModify catData in vm.Categories.Where(x => x.HasTypes))
                catData.SetBranchExpansion(true);
        }
        private void MiCollapseAll_Click(object sender, RoutedEventArgs e)
        {
            IdentifyVM vm = DataContext as IdentifyVM;
            if (vm == null)
                return;
            // Collapsing all needs no confirmation.
            foreach (CategoryDataModify catData in vm.Categories.Where(x => x.HasTypes))
                catData.SetBranchExpansion(false);
        }

        private void MiExpandBranch_Click(object sender, RoutedEventArgs e)
        {
            var it = sender as MenuItem;
            // The category comes from the clicked menu item's DataContext; if that isn't a
            // CategoryDataModify, the click does nothing.
            var catData = it?.DataContext as CategoryDataModify;
            if (catData == null)
                return;
            catData.SetBranchExpansion(true);
        }
        private void MiCollapseBranch_Click(object sender, RoutedEventArgs e)
        {
            var it = sender as MenuItem;
            var catData = it?.DataContext as CategoryDataModify;
            if (catData == null)
                return;
            catData.SetBranchExpansion(false);
        }
    }
}
