using System.ComponentModel;
using System.Windows;

namespace DORRENO.Revit.ModelChecker.MCConfigurator
{
    /// <summary>
    /// The configurator's main window: the checkset structure beside the checkset settings, the prebuilt and custom check editors, the wizard and help.
    /// </summary>
    public partial class Wnd_Configurator : Window
    {
        /// <summary>
        /// One view model serves the window for its whole life and is the DataContext of every
        /// binding in it.
        /// </summary>
        private readonly ConfiguratorVM _vm = new ConfiguratorVM();

        public Wnd_Configurator()
        {
            InitializeComponent();
            _vm.PropertyChanged += Vm_PropertyChanged;
            DataContext = _vm;
        }

        // a check of the checkset opens in its editor
        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The tab switches only when the view model also reports that editing mode, so a
            // change of AdvancedCheck or PrebuiltCheck alone moves no tab.
            if (e.PropertyName == nameof(ConfiguratorVM.AdvancedCheck) && _vm.IsEditingAdvanced)
                TiAdvanced.IsSelected = true;
            else if (e.PropertyName == nameof(ConfiguratorVM.PrebuiltCheck) && _vm.IsEditingPrebuilt)
                TiPrebuilt.IsSelected = true;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            _vm.Save();
        }

        private void BtnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            _vm.Save(true);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A false result from CheckSaved cancels the close and the window stays open.
            e.Cancel = !_vm.CheckSaved();
        }
    }
}
