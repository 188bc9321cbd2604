/*
 * Code-behind for the attributes settings panel, whose buttons and menu items act on the
 * SettingManager held in DataContext. Check-all and check-none set IsChecked on every entry of its
 * Attributes list. The menu handlers expand or collapse either every entry in that list or only
 * the CategoryParameterData that the clicked menu item is bound to. Each handler does nothing when
 * the expected data object is missing.
 */
using System.Windows;
using System.Windows.Controls;

namespace DORRENO.COBie.Core.Settings
{
    /// <summary>
    /// Interaction logic for UC_Attributes.xaml
    /// </summary>
    public partial class UC_Attributes : UserControl
    {
        public UC_Attributes()
        {
            InitializeComponent();
        }

        void BtnCheckAll_Click(object sender, RoutedEventArgs e)
        {
            var st = DataContext as SettingManager;
            // Only the entries directly in Attributes are assigned here; nothing in this loop
            // walks into nested entries.
            if (st != null)
            {
                foreach (var parameterData in st.Attributes)
                {
                    parameterData.IsChecked = true;
                }
            }
        }
        void BtnCheckNone_Click(object sender, RoutedEventArgs e)
        {
            var st = DataContext as SettingManager;
            if (st != null)
            {
                foreach( var parameterData in st.Attributes ) {
                    parameterData.IsChecked = false;
                }
            }
        }
        private void MiExpandAll_Click(object sender, RoutedEventArgs e)
        {
            var st = DataContext as SettingManager;
            if (st == null) return;
            st.Attributes.ForEach(x => x.ExpandBranch(true));
        }
        private void MiCollapseAll_Click(object sender, RoutedEventArgs e)
        {
            var st = DataContext as SettingManager;
            if (st == null) return;
            st.Attributes.ForEach(x => x.ExpandBranch(false));
        }
        private void MiExpandBranch_Click(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            if (mi == null) return;
            // The menu item's DataContext picks the branch to expand; if it is not a
            // CategoryParameterData, the click is ignored.
            var pd = mi.DataContext as CategoryParameterData;
            if (pd == null) return;
            pd.ExpandBranch(true);
        }
        private void MiCollapseBranch_Click(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            if (mi == null) return;
            var pd = mi.DataContext as CategoryParameterData;
            if (pd == null) return;
            pd.ExpandBranch(false);
        }
    }
}
