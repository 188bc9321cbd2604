using System.Windows.Controls;

namespace DORRENO.COBie.Core.Settings
{
    /// <summary>
    /// Interaction logic for UC_Component.xaml
    /// </summary>
    public partial class UC_Component : UserControl
    {
        /// <summary>
        /// The code-behind only loads the XAML. This view has no handlers.
        /// </summary>
        public UC_Component()
        {
            InitializeComponent();
        }
    }
}
