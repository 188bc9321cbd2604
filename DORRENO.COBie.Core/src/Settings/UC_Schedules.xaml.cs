/*
 * Code-behind for the schedules panel, where select-all and select-none both go through
 * SetAllSchedules to switch every listed schedule flag of the SettingManager in DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace DORRENO.COBie.Core.Settings
{
    /// <summary>
    /// Interaction logic for UC_Schedules.xaml
    /// </summary>
    public partial class UC_Schedules : UserControl
    {
        public UC_Schedules()
        {
            InitializeComponent();
        }

        private void btn_SelectAll_Click(object sender, RoutedEventArgs e)
        {
            SetAllSchedules(true);
        }

        private void btn_SelectNone_Click(object sender, RoutedEventArgs e)
        {
            SetAllSchedules(false);
        }

        private void SetAllSchedules(bool setValue)
        {
            // Without a SettingManager nothing changes; otherwise the same value goes to all
            // twelve flags below, from Levels through OmniClass.
            var st = DataContext as SettingManager;
            if (st == null) return;
            st.Levels = setValue;
            st.Families = setValue;
            st.Doors = setValue;
            st.Windows = setValue;
            st.Types = setValue;
            st.Spaces = setValue;
            st.Rooms = setValue;
            st.DuctSystems = setValue;
            st.PipeSystems = setValue;
            st.ElectricalCircuits = setValue;
            st.SwitchSystems = setValue;
            st.OmniClass = setValue;
        }
    }
}
