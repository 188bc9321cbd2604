/*
 * Settings panel for the active configuration: three private routed commands, each always
 * executable, tie the browse-image, open and new buttons to handlers that act on a ConfiguratorVM
 * data context. Browsing shows a single-file open dialog limited to image files and stores the
 * chosen path as the configuration's ImagePath; open and new go straight to the view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;

namespace DORRENO.Revit.ModelChecker.MCConfigurator
{
    public partial class UC_GeneralSettings : UserControl
    {
        public UC_GeneralSettings()
        {
            InitializeComponent();

            // The routed commands on the buttons find their handlers only through these bindings
            // on this control.
            var cmdBinding_BrowseImage = new CommandBinding(_cmdBrowseImage, exec_BrowseImage, avail_Always);
            var cmdBinding_Open = new CommandBinding(_cmdOpen, exec_Open, avail_Always);
            var cmdBinding_New = new CommandBinding(_cmdNew, exec_New, avail_Always);

            CommandBindings.Add(cmdBinding_BrowseImage);
            CommandBindings.Add(cmdBinding_Open);
            CommandBindings.Add(cmdBinding_New);

            btn_BrowseImage.Command = _cmdBrowseImage;
            btn_Open.Command = _cmdOpen;
            btn_New.Command = _cmdNew;
        }

        private void exec_BrowseImage(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(DataContext is ConfiguratorVM vm)) return;

            var openFileDialog = new OpenFileDialog
            {
                AddExtension = true,
                CheckFileExists = true,
                Filter = MCResources.Label_DialogFilter_ImageFiles,
                Multiselect = false,
                Title = MCResources.Label_SelectImageFile
            };

            var dialogResult = openFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool; cancelling gives false and leaves the image path
            // unchanged.
            if (dialogResult != true) return;

            vm.ActiveConfiguration.ImagePath = openFileDialog.FileName;
        }

        public void exec_Open(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(DataContext is ConfiguratorVM vm)) return;

            vm.Open();
        }

        public void exec_New(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(DataContext is ConfiguratorVM vm)) return;

            vm.New();
        }

        private readonly RoutedCommand _cmdBrowseImage = new RoutedCommand();
        private readonly RoutedCommand _cmdOpen = new RoutedCommand();
        private readonly RoutedCommand _cmdNew = new RoutedCommand();

        private void avail_Always(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            // Handled stops the CanExecute query routing further, and true keeps all three buttons
            // enabled.
            e.Handled = true;
        }
    }
}
