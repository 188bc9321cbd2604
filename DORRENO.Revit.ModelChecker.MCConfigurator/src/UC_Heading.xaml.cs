/*
 * Heading view whose code only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace DORRENO.Revit.ModelChecker.MCConfigurator
{
    public partial class UC_Heading : UserControl
    {
        public UC_Heading()
        {
            InitializeComponent();
        }
    }
}
