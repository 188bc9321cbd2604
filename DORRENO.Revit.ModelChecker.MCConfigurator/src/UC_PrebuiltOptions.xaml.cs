/*
 * Handles the options panel's buttons by calling ConfiguratorVM in the DataContext. Each handler
 * returns without effect if the DataContext is something else. Back, and a successful add, clear
 * the same three properties. Setting ShowPrebuiltEdit to false makes UC_Prebuilt slide the list
 * back.
 */
using BIT.GraphicElements;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using System.Windows;
using System.Windows.Controls;

namespace DORRENO.Revit.ModelChecker.MCConfigurator
{
    public partial class UC_PrebuiltOptions : UserControl
    {
        public UC_PrebuiltOptions()
        {
            InitializeComponent();
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ConfiguratorVM vm))
                return;
            vm.ShowPrebuiltEdit = false;
            vm.IsEditingPrebuilt = false;
            vm.PrebuiltCheck = null;
        }

        private void BtnAddToCheckset_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ConfiguratorVM vm))
                return;

            // When AddPrebuilt returns false, the panel stays open and no message appears.
            if (!vm.AddPrebuilt())
                return;

            AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Label_CheckAddedTitle, MCResources.Label_CheckAddedTextPrebuilt, AutodeskMessagebox.AutodeskMessageboxImages.Information);
            vm.ShowPrebuiltEdit = false;
            vm.IsEditingPrebuilt = false;
            vm.PrebuiltCheck = null;
        }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ConfiguratorVM vm))
                return;
            vm.ResetPrebuilt();
        }

        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ConfiguratorVM vm))
                return;

            // Starts a fresh check of the current check's type. This assumes PrebuiltCheck is not
            // null, or it throws NullReferenceException.
            vm.NewPrebuilt(new MCCommon.ViewModel.PrebuiltCheckVM(vm.PrebuiltCheck.CheckType));
        }

        private void BtnSaveCheckset_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ConfiguratorVM vm))
                return;
            vm.SavePrebuilt();
        }
    }
}
