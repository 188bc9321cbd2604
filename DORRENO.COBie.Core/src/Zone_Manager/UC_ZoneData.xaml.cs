/*
 * Edits the ZoneData given as DataContext. Its Save and Cancel buttons raise events for the host
 * to handle. Save first raises ValidateZone and then raises SaveZone only if the zone is still
 * valid.
 */
using System.Windows;
using System.Windows.Controls;

namespace DORRENO.COBie.Core.Zone_Manager
{
    /// <summary>
    /// Interaction logic for UC_ZoneData.xaml: edits the ZoneData it is given as DataContext.
    /// </summary>
    public partial class UC_ZoneData : UserControl
    {
        public delegate void ZoneDataDelegate(ZoneData sender);
        public event ZoneDataDelegate ValidateZone;
        public event ZoneDataDelegate SaveZone;
        public event ZoneDataDelegate Cancel;

        public UC_ZoneData()
        {
            InitializeComponent();
        }

        public void ScrollToTop()
        {
            SvZone.ScrollToTop();
        }

        private void btn_Save_Click(object sender, RoutedEventArgs e)
        {
            var zone = DataContext as ZoneData;
            if (zone == null) return;
            // ValidateZone handlers run before ValidForReturn is read, so they can decide whether
            // SaveZone is raised.
            ValidateZone?.Invoke(zone);
            if (zone.ValidForReturn)
                SaveZone?.Invoke(zone);
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            var zone = DataContext as ZoneData;
            if (zone == null) return;
            Cancel?.Invoke(zone);
        }
    }
}
