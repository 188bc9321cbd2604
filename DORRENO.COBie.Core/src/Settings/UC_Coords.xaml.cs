/*
 * Code-behind for the coordinate settings panel, which keeps eight radio buttons in step with four
 * SettingManager flags that choose bounding box or location point for families, floors, rooms and
 * spaces. When DataContext changes, the buttons are seeded from the manager. After that, each
 * Checked event writes the matching bounding-box flag back.
 */
using System.Windows;
using System.Windows.Controls;

namespace DORRENO.COBie.Core.Settings
{
    /// <summary>
    /// Interaction logic for UC_Coords.xaml
    /// </summary>
    public partial class UC_Coords : UserControl
    {
        public UC_Coords()
        {
            InitializeComponent();
        }

		void RadioButton_Checked(object sender, RoutedEventArgs e)
		{
            // The hard cast throws if the handler is attached to anything other than a
            // RadioButton. The sender is then matched by reference against the named buttons, and
            // a button not listed here changes nothing.
            var rb = (RadioButton)sender;
			var st = rb.DataContext as SettingManager;
			if (st == null) return;
            if(rb == rb_FamBox)
            {
                st.FamilyByBoundingBox = true;
                return;
            }
            // A point button writes false to the same bounding-box flag rather than setting a
            // separate location-point flag.
            if (rb == rb_FamPoint)
            {
                st.FamilyByBoundingBox= false;
                return;
            }
            if (rb == rb_FloorBox)
            {
                st.FloorsByBoundingBox = true;
                return;
            }
            if (rb == rb_FloorPoint)
            {
                st.FloorsByBoundingBox = false;
                return;
            }
            if (rb == rb_RoomBox)
            {
                st.RoomsByBoundingBox = true;
                return;
            }
            if (rb == rb_RoomPoint)
            {
                st.RoomsByBoundingBox= false;
                return;
            }
            if (rb == rb_SpaceBox)
            {
                st.SpacesByBoundingBox = true;
                return;
            }
            if (rb == rb_SpacePoint)
            {
                st.SpacesByBoundingBox = false;
                return;
            }
		}

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var st = DataContext as SettingManager;
            if (st == null) return;
            rb_FamBox.IsChecked = st.FamilyByBoundingBox;
            rb_FamPoint.IsChecked = st.FamilyByLocationPoint;
            rb_FloorBox.IsChecked = st.FloorsByBoundingBox;
            rb_FloorPoint.IsChecked = st.FloorsByLocationPoint;
            rb_RoomBox.IsChecked = st.RoomsByBoundingBox;
            rb_RoomPoint.IsChecked = st.RoomsByLocationPoint;
            rb_SpaceBox.IsChecked = st.SpacesByBoundingBox;
            rb_SpacePoint.IsChecked = st.SpacesByLocationPoint;
        }
    }
}
