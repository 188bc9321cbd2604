/*
 * Code-behind for the mappings panel. When the nested details editor raises BrowseParameters, the
 * field is passed on to the ParameterMap in DataContext, or dropped if there is none.
 */
using System.Windows.Controls;

namespace DORRENO.COBie.Core.Settings
{
    /// <summary>
    /// Interaction logic for UC_Mappings.xaml
    /// </summary>
    public partial class UC_Mappings : UserControl
    {
        public UC_Mappings()
        {
            InitializeComponent();
        }

        void UC_MappingDetails_BrowseParameters(ParameterMappingField field)
        {
            var mp = DataContext as ParameterMap;
            if (mp == null) return;
            mp.BrowseParameters(field);
        }
    }
}
