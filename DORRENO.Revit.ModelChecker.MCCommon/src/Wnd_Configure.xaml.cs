/*
 * A WPF window for opening, editing and saving a model-checker configuration held in a
 * ConfigurationVM, which also serves as the window's DataContext. Four static routed commands get
 * keyboard gestures and are bound to handlers and availability checks, and the buttons are wired
 * to them. Opening goes through a Wnd_Open dialog. It then either reuses an already-read
 * configuration or parses XML read from a local file or downloaded to a temporary file. Saving is
 * handed to SaveConfiguration subscribers, a successful load is reported through SetRunState, and
 * unsaved changes are checked before opening another file and when closing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Net;
using BIT.GraphicElements;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;
using System.Xml;
using System.IO;

namespace DORRENO.Revit.ModelChecker.MCCommon
{
   /// <summary>
   /// Interaction logic for Wnd_Configure.xaml
   /// </summary>
   public partial class Wnd_Configure : Window
   {
      /// <summary>
      /// The configuration being edited. While it is null, Save and Finish are disabled, and
      /// Window_Loaded starts the open dialog.
      /// </summary>
      private ViewModel.ConfigurationVM _config = null;

      /// <summary>
      /// Public path of the currently-open Configuration File
      /// </summary>
      public string FilePath {
         get {
            if (_config != null) {
               return _config.FilePath;
            }
            return string.Empty;
         }
      }

      private static readonly RoutedCommand _cmdOpen = new RoutedCommand();
      private static readonly RoutedCommand _cmdSave = new RoutedCommand();
      private static readonly RoutedCommand _cmdFinish = new RoutedCommand();
      private static readonly RoutedCommand _cmdCancel = new RoutedCommand();

      /// <summary>
      /// Raised by Save and Finish. A handler may set CancelWindowClose on the arguments to stop
      /// Finish from closing the window.
      /// </summary>
      public event SaveDelegate SaveConfiguration;
      public delegate void SaveDelegate(SaveConfigurationArguments args);

      /// <summary>
      /// Raised in exec_Open only after a configuration has been read successfully, passing the
      /// newly current configuration.
      /// </summary>
      public event SetRunStateDelegate SetRunState;
      public delegate void SetRunStateDelegate(ViewModel.ConfigurationVM config);

      /// <summary>
      /// Filepath (including filename) of the revit file we are associated with.
      /// </summary>
      public string RevitFile { get; set; }

      /// <summary>
      /// The default path for saving.
      /// </summary>
      public string DefaultPath {
         get {
            // Empty when RevitFile does not name an existing file; otherwise the folder containing
            // it.
            return !File.Exists(RevitFile) ? string.Empty : Path.GetDirectoryName(RevitFile);
         }
      }

      /// <summary>
      /// The default filename for saving a configuration file
      /// </summary>
      public string DefaultFileName
      {
         get {
            // For an existing Revit file named Tower.rvt this gives "Tower MC Configuration.xml";
            // otherwise the plain default name is used.
            return !File.Exists(RevitFile) ? "MC Configuration.xml" : Path.GetFileNameWithoutExtension(RevitFile) + " MC Configuration.xml";
         }
      }
      
      public Wnd_Configure(ViewModel.ConfigurationVM cfg)
      {

         InitializeComponent();
         _config = cfg;
         // DialogMode is set only when the supplied configuration was already read successfully.
         if (_config != null && _config.HasRead) {
            _config.DialogMode = true;
         }

         DataContext = _config;

         _cmdOpen.InputGestures.Add(new KeyGesture(Key.O, ModifierKeys.Control));
         _cmdSave.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control));
         _cmdCancel.InputGestures.Add(new KeyGesture(Key.Escape));

         // Save needs a read configuration with a non-http path, and Finish needs only a read
         // configuration. Open and Cancel are always enabled.
         CommandBinding cbOpen = new CommandBinding(_cmdOpen, exec_Open, avail_Always);
         CommandBinding cbSave = new CommandBinding(_cmdSave, exec_Save, avail_PathIsLocal);
         CommandBinding cbFinish = new CommandBinding(_cmdFinish, exec_Finish, avail_HasFile);
         CommandBinding cbCancel = new CommandBinding(_cmdCancel, exec_Cancel, avail_Always);

         CommandBindings.Add(cbOpen);
         CommandBindings.Add(cbSave);
         CommandBindings.Add(cbFinish);
         CommandBindings.Add(cbCancel);

         btn_Open.Command = _cmdOpen;
         btn_Save.Command = _cmdSave;
         btn_Finish.Command = _cmdFinish;
         btn_Cancel.Command = _cmdCancel;
      }

      #region Commands

      /// <summary>
      /// Command that displays Open-Filename dialog
      /// </summary>
      private void exec_Open(object sender, ExecutedRoutedEventArgs e)
      {

         // Validation and the unsaved-changes prompt must both pass before the current
         // configuration is replaced; a false result aborts the open.
         if (_config != null && !CheckDirty()) {
            return;
         }

         Wnd_Open openWindow = new Wnd_Open();

         try {
            // Anything but a confirmed dialog returns. An exception from ShowDialog is swallowed,
            // and execution continues with the dialog's DataContext.
            if (openWindow.ShowDialog() != true) {
               return;
            }
         } catch (Exception) {
         }

         OpenVM openVM = (OpenVM)openWindow.DataContext;
         var db = openVM.SelectedDb;
         // An already-read entry is used as is. Otherwise its text is read from disk when the path
         // exists locally, or downloaded when it does not.
         if (db.HasRead) {
            _config = db;
         }
         else {
            string cfgTxt;
            // Stays MinValue for downloaded files, because no local write time exists for them.
            var modified = DateTime.MinValue;
            if (File.Exists(openVM.SelectedDb.FilePath)) {
               cfgTxt = File.ReadAllText(openVM.SelectedDb.FilePath);
               modified = new FileInfo(openVM.SelectedDb.FilePath).LastWriteTime;
            }
            else {
               try {
                  using (WebClient client = new WebClient()) {
                     // Appending the current file time to the title gives each download a distinct
                     // temporary name; the file is deleted once it has been read.
                     string tempPath = Path.Combine(Path.GetTempPath(), db.Title + DateTime.Now.ToFileTime().ToString());
                     client.DownloadFile(db.FilePath, tempPath);
                     cfgTxt = File.ReadAllText(tempPath);
                     File.Delete(tempPath);
                  }
               }
               catch (Exception e2) {

                  // A failed download shows the exception message and returns, leaving the
                  // previous configuration in place.
                  AutodeskMessagebox.Show(
                     MCResources.Application_Title_Short,
                     MCResources.Warning_FailedTitle,
                     string.Format(MCResources.Warning_DownloadPublicFailed, e2.Message),
                     AutodeskMessagebox.AutodeskMessageboxImages.FatalData
                     );
                  return;
               }
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(cfgTxt);

            _config = new ConfigurationVM(doc) {
               FilePath = openVM.SelectedDb.FilePath
            };
            // When the configuration carries no date of its own, the local file's last write time
            // is used instead.
            if (_config.IsDefaultDate) {
               _config.LastUpdate = modified;
            }

         }
        
         // Reached for both reused and freshly parsed configurations. Only a successful read makes
         // the configuration current for binding and notifies SetRunState.
         if (_config.HasRead) {
            SetRunState?.Invoke(_config);
            DataContext = _config;
            _config.DialogMode = true;
         }
         else {
            AutodeskMessagebox.Show(
                        MCResources.Application_Title_Short,
                        MCResources.Warning_ConfigNotLoaded,
                        _config.ReadException != null ? "\r\n\r\n" + MCResources.Label_Error + ": " + _config.ReadException.Message : string.Empty,
                        AutodeskMessagebox.AutodeskMessageboxImages.FatalData
                        );
            // By this point the previous configuration has already been overwritten, so after a
            // failed read nothing is loaded and Save and Finish become unavailable.
            _config = null;
         }
      }

      /// <summary>
      /// Command that saves, but doesn't close the window.
      /// </summary>
      private void exec_Save(object sender, ExecutedRoutedEventArgs e)
      {
         if(_config == null) {
            return;
         }

         // CancelWindowClose is not examined here because Save never closes the window.
         SaveConfiguration?.Invoke(new SaveConfigurationArguments { CancelWindowClose = false, Configuration = _config });
      }

      /// <summary>
      /// Command that saves (if allowed) and closes the window.
      /// </summary>
      private void exec_Finish(object sender, ExecutedRoutedEventArgs e)
      {
         if (_config == null) {
            return;
         }

         SaveConfigurationArguments args = new SaveConfigurationArguments {
            CancelWindowClose = false, Configuration = _config
         };

         SaveConfiguration?.Invoke(args);

         // A subscriber sets CancelWindowClose when the window should stay open, for example when
         // the save could not be completed.
         if (!args.CancelWindowClose) {
            Close();
         }
      }

      /// <summary>
      /// Command that closes the window without saving.
      /// </summary>
      private void exec_Cancel(object sender, ExecutedRoutedEventArgs e)
      {
         Close();
      }

      /// <summary>
      /// Command that is always available.
      /// </summary>
      private void avail_Always(object sender, CanExecuteRoutedEventArgs e)
      {
         e.CanExecute = true;
         e.Handled = true;
      }

      /// <summary>
      /// Command that is available whenever a cfg file is available (loaded, but may not be saved to disk)
      /// </summary>
      private void avail_HasFile(object sender, CanExecuteRoutedEventArgs e)
      {
         e.CanExecute = _config?.HasRead ?? false;
         e.Handled = true;
      }

      /// <summary>
      /// Command that is available whenever the cfg file has been loaded and has a local path specified.
      /// </summary>
      private void avail_PathIsLocal(object sender, CanExecuteRoutedEventArgs e)
      {
         // The prefix test ignores case, so paths starting with "http", "HTTP" or "https" all
         // disable Save. A local path enables it once the configuration has been read.
         e.CanExecute = !(string.IsNullOrEmpty(_config?.FilePath)) && _config.HasRead && !_config.FilePath.ToLower().StartsWith("http");
         e.Handled = true;
      }

      #endregion

      /// <summary>
      /// Returns true when the current configuration may be replaced or discarded: the details are
      /// valid and either nothing is dirty, or the user answered Yes or No. Invalid details, Cancel
      /// or any other result return false. Callers must ensure _config is not null.
      /// </summary>
      private bool CheckDirty()
      {

         if(!UcConfigure.ValidateDetails()) {
            return false;
         }

         if (!_config.AreAnyDirty()) {
            return true;
         }

         switch (AutodeskMessagebox.Show(
            MCResources.Application_Title_Short,
            MCResources.Warning_UnsavedChangesTitle,
            MCResources.Warning_UnsavedChanges,
            AutodeskMessagebox.AutodeskMessageboxImages.QuestionStopLast,
            new[] {
                  AutodeskMessagebox.AutodeskMessageboxResults.Yes,
                  AutodeskMessagebox.AutodeskMessageboxResults.No,
                  AutodeskMessagebox.AutodeskMessageboxResults.Cancel
            }
            )
            ) {

            case AutodeskMessagebox.AutodeskMessageboxResults.Yes:
               // The save goes through the SaveConfiguration event, and its outcome is not
               // checked, so Yes always returns true.
               exec_Save(null, null);
               return true;
            case AutodeskMessagebox.AutodeskMessageboxResults.No:
               return true;
            case AutodeskMessagebox.AutodeskMessageboxResults.Cancel:
               return false;
            default:
               return false;
         }

      }

      /// <summary>
      /// Ensure that if we have unsaved changes, we give the user the option of doing something about it.
      /// </summary>
      private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
      {

         if(_config == null) {
            return;
         }

         // Closing is cancelled when validation fails or the user picks Cancel at the
         // unsaved-changes prompt.
         if (!CheckDirty()) {
            e.Cancel = true;
         }

      }

      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         if(_config == null) {
            // When the window was created without a configuration, the open dialog appears as soon
            // as the window loads.
            exec_Open(null, null);
         }
      }
   }
}
