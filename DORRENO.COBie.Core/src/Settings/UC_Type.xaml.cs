/*
 * Settings panel with no code beyond loading its markup.
 */
using System.Windows;
using System.Windows.Controls;


namespace DORRENO.COBie.Core.Settings
{
    public partial class UC_Type : UserControl
    {
        public UC_Type()
        {
            InitializeComponent();
        }
    }
}
