/*
 * A WPF dialog shows an update view model and offers to open its download address or close. The
 * constructor binds two private routed commands to handlers on the window, attaches them to the
 * buttons and then sets the view model as DataContext. Each handler reads the view model back from
 * DataContext.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using BIT.GraphicElements.Updates;
using canExecuteRoutedEventArgs = System.Windows.Input.CanExecuteRoutedEventArgs;
using executedRoutedEventArgs = System.Windows.Input.ExecutedRoutedEventArgs;
using DorrenoLoc = DORRENO.Revit.ModelChecker.MCCommon.Localization.MCResources;

namespace DORRENO.Revit.ModelChecker.MCCommon
{
    /// <summary>
    /// Логика взаимодействия для Wnd_Updates.xaml
    /// </summary>
    public partial class Wnd_Updates : Window
    {
        readonly RoutedCommand _cmdDownload = new RoutedCommand();
        readonly RoutedCommand _cmdClose = new RoutedCommand();

        public Wnd_Updates(UpdateDialogVM vm)
        {
            InitializeComponent();

            // The download binding gets a CanExecute handler, so WPF enables the download button
            // only while that check passes.
            CommandBinding cbDownload = new CommandBinding(_cmdDownload, exec_Download, avail_Download);
            CommandBinding cbClose = new CommandBinding(_cmdClose, exec_Close);
            
            CommandBindings.Add(cbDownload);
            CommandBindings.Add(cbClose);
            
            BtnDownload.Command = _cmdDownload;
            BtnClose.Command = _cmdClose;

            DataContext = vm;
        }

        void exec_Download(object sender, executedRoutedEventArgs e)
        {
            if (!(DataContext is UpdateDialogVM vm))
            {
                return;
            }
                

            try
            {
                // Any exception from starting the address is caught and reported in a localized
                // error box rather than propagated.
                Process.Start(vm.DownloadURL);
            }
            catch
            {
                MessageBox.Show(DorrenoLoc.Warning_DownloadStartFailed, DorrenoLoc.Label_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        void exec_Close(object sender, executedRoutedEventArgs e) 
        {
            Close();
        }
        void avail_Download(object sender, canExecuteRoutedEventArgs e)
        {
            // This is false when DataContext is not an UpdateDialogVM or when its DownloadURL is
            // null or empty.
            e.CanExecute = DataContext is UpdateDialogVM vm && !string.IsNullOrEmpty(vm.DownloadURL);
            e.Handled = true;
        }
    }
}
