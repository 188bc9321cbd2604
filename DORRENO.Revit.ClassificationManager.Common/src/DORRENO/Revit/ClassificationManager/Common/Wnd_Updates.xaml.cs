/*
 * A WPF dialog shows an UpdateDialogVM and lets the user open its download URL or close the
 * window. Both buttons use private RoutedCommands bound on this window, and download is offered
 * only while the DataContext is an UpdateDialogVM with a non-empty URL.
 */
using BIT.GraphicElements.Updates;
using DORRENO.Revit.ClassificationManager.Common.Localization;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace DORRENO.Revit.ClassificationManager.Common
{
    public partial class Wnd_Updates : Window
    {
        readonly RoutedCommand _cmdDownload = new RoutedCommand();
        readonly RoutedCommand _cmdClose = new RoutedCommand();

        public Wnd_Updates(UpdateDialogVM vm)
        {
            InitializeComponent();

            // Passing the CanExecute handler lets WPF disable BtnDownload automatically when there
            // is no URL.
            var cb1 = new CommandBinding(_cmdDownload, exec_Download, avail_Download);
            var cb2 = new CommandBinding(_cmdClose, exec_Close);

            this.CommandBindings.Add(cb1);
            this.CommandBindings.Add(cb2);
            BtnDownload.Command = _cmdDownload;
            BtnClose.Command = _cmdClose;

            DataContext = vm;
        }

        void exec_Download(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(DataContext is UpdateDialogVM vm)) return;

            try
            {
                // Any failure to start the process is caught and shown as an error message box
                // instead of propagating.
                Process.Start(vm.DownloadURL);
            }
            catch
            {
                MessageBox.Show(CMResources.Warning_DownloadStartFailed, CMResources.Label_Error, MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }

        void exec_Close(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        void avail_Download(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (DataContext is UpdateDialogVM vm && !string.IsNullOrEmpty(vm.DownloadURL));
            // Marks the CanExecute query as answered here.
            e.Handled = true;
        }
    }
}
