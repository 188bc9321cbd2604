/*
 * Window where the user builds the list of model files for a batch check and sets, per file,
 * whether links are checked; the edited options are exposed through MyOptions. The constructor
 * wraps the given configuration in a BatchVM used as DataContext. It then binds eight routed
 * commands to exec_ handlers and avail_ checks, so most buttons enable only while the list has
 * entries. Run closes with DialogResult true. Any other close passes through Window_Closing, which
 * asks for confirmation when listed files would be discarded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using Microsoft.Win32;

using Localization = DORRENO.Revit.ModelChecker.MCCommon.Localization;

namespace DORRENO.Revit.ModelChecker.MCCommon
{
    /// <summary>
    /// Interaction logic for Dlg_RunOptions.xaml
    /// </summary>
    public partial class Dlg_RunOptions : Window
    {
        #region Custom Commands

        /// <summary>
        /// A command only works after the constructor adds a CommandBinding for it to
        /// this.CommandBindings, pairing it with an exec_ handler and an avail_ check.
        /// </summary>
        private readonly System.Windows.Input.RoutedCommand _cmdAddCurrent = new System.Windows.Input.RoutedCommand();
        private readonly System.Windows.Input.RoutedCommand _cmdAdd = new System.Windows.Input.RoutedCommand();
        private readonly System.Windows.Input.RoutedCommand _cmdClear = new System.Windows.Input.RoutedCommand();
        private readonly System.Windows.Input.RoutedCommand _cmdAllLinks = new System.Windows.Input.RoutedCommand();
        private readonly System.Windows.Input.RoutedCommand _cmdNoLinks = new System.Windows.Input.RoutedCommand();
        private readonly System.Windows.Input.RoutedCommand _cmdRun = new System.Windows.Input.RoutedCommand();
        private readonly System.Windows.Input.RoutedCommand _cmdCancel = new System.Windows.Input.RoutedCommand();
        private readonly System.Windows.Input.RoutedCommand _cmdHelp = new System.Windows.Input.RoutedCommand();

        #endregion Custom Commands

        public Dlg_RunOptions(ViewModel.ConfigurationVM cfg)
        {
            InitializeComponent();

            // Title, image and configuration are copied from cfg into the view model so XAML
            // bindings reach them through the DataContext set next.
            this.MyOptions = new ViewModel.BatchVM(null, null)
            {
                DialogTitle = cfg.Title,
                MainImage = cfg.MainImage,
                Configuration = cfg,
            };

            this.DataContext = this.MyOptions;

            // Because the bindings sit on the window itself, Ctrl+A (add files) and F1 (help) work
            // anywhere in the window.
            _cmdAdd.InputGestures.Add(new KeyGesture(Key.A, ModifierKeys.Control));
            _cmdHelp.InputGestures.Add(new KeyGesture(Key.F1));

            var cbCurrent = new CommandBinding(_cmdAddCurrent, exec_AddCurrent, avail_AddCurrent);
            var cbAdd = new CommandBinding(_cmdAdd, exec_Add, avail_Always);
            var cbClear = new CommandBinding(_cmdClear, exec_Clear, avail_HasFiles);
            var cbAllLinks = new CommandBinding(_cmdAllLinks, exec_AllLinks, avail_HasFiles);
            var cbNoLinks = new CommandBinding(_cmdNoLinks, exec_NoLinks, avail_HasFiles);
            var cbRun = new CommandBinding(_cmdRun, exec_Run, avail_HasFiles);
            var cbCancel = new CommandBinding(_cmdCancel, exec_Cancel, avail_Always);
            var cbHelp = new CommandBinding(_cmdHelp, exec_Help, avail_Always);

            this.CommandBindings.Add(cbCurrent);
            this.CommandBindings.Add(cbAdd);
            this.CommandBindings.Add(cbClear);
            this.CommandBindings.Add(cbAllLinks);
            this.CommandBindings.Add(cbNoLinks);
            this.CommandBindings.Add(cbRun);
            this.CommandBindings.Add(cbCancel);
            this.CommandBindings.Add(cbHelp);

            // With Command assigned, each button enables itself from the matching avail_ handler,
            // so Run greys out while FileList.Count is 0.
            this.btn_AddFiles.Command = _cmdAdd;

            this.btn_Clear.Command = _cmdClear;
            this.btn_AllLinks.Command = _cmdAllLinks;
            this.btn_NoLinks.Command = _cmdNoLinks;

            this.btn_Run.Command = _cmdRun;
            this.btn_Cancel.Command = _cmdCancel;
        }

        public ViewModel.BatchVM MyOptions { get; }

        private void exec_AddCurrent(object sender, ExecutedRoutedEventArgs e)
        {
            // Paths are compared with case-sensitive string ==, so the current file is added only
            // when no entry holds exactly the same string.
            if (MyOptions.FileList.FirstOrDefault(x => x.FilePath == this.MyOptions.CurrentFilePath) == null)
                this.MyOptions.FileList.Add(new ViewModel.FileCheckSetting() { FilePath = this.MyOptions.CurrentFilePath });
        }

        private void exec_Add(object sender, ExecutedRoutedEventArgs e)
        {
            // The filter comes from a localized format string with the *.rvt pattern inserted, and
            // Multiselect lets one pass add several models.
            OpenFileDialog dialog = new OpenFileDialog()
            {
                AddExtension = true,
                CheckFileExists = true,
                CheckPathExists = true,
                DefaultExt = ".rvt",
                DereferenceLinks = true,
                Filter = string.Format(Localization.MCResources.DefaultText_RevitProjectsFilter, "(*.rvt)|*.rvt"),
                Multiselect = true,
                Title = Localization.MCResources.Label_AddModelsTitle
            };

            var ret = dialog.ShowDialog();

            // ShowDialog returns bool?, so both false and null end here with the list unchanged.
            if (ret != true)
                return;

            // Each chosen file is added unless an identical path is already listed; picking three
            // files, one of them already present, adds two.
            foreach (var f in dialog.FileNames)
                if (MyOptions.FileList.FirstOrDefault(x => x.FilePath == f) == null)
                    this.MyOptions.FileList.Add(new ViewModel.FileCheckSetting() { FilePath = f });
        }

        private void exec_Clear(object sender, ExecutedRoutedEventArgs e)
        {
            // The list is emptied only when the warning box is answered Yes.
            var msgRes = BIT.GraphicElements.AutodeskMessagebox.Show(Localization.MCResources.Application_Title_Short, Localization.MCResources.Warning_RemoveAllFilesTitle, Localization.MCResources.Warning_RemoveAllFiles, BIT.GraphicElements.AutodeskMessagebox.AutodeskMessageboxImages.Warning, new List<BIT.GraphicElements.AutodeskMessagebox.AutodeskMessageboxResults>() { BIT.GraphicElements.AutodeskMessagebox.AutodeskMessageboxResults.Yes, BIT.GraphicElements.AutodeskMessagebox.AutodeskMessageboxResults.No });

            if (msgRes == BIT.GraphicElements.AutodeskMessagebox.AutodeskMessageboxResults.Yes)
                this.MyOptions.FileList.Clear();
        }

        private void exec_AllLinks(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var f in this.MyOptions.FileList)
                f.CheckLinks = true;
        }

        private void exec_NoLinks(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var f in this.MyOptions.FileList)
                f.CheckLinks = false;
        }

        private void exec_Run(object sender, ExecutedRoutedEventArgs e)
        {
            // A second guard besides avail_HasFiles: with no files, a warning is shown and the
            // dialog stays open.
            if (MyOptions.FileList.Count < 1)
            {
                BIT.GraphicElements.AutodeskMessagebox.Show(Localization.MCResources.Application_Title_Short, Localization.MCResources.Warning_NoFilesSelectedTitle, Localization.MCResources.Warning_NoFilesSelected, BIT.GraphicElements.AutodeskMessagebox.AutodeskMessageboxImages.Warning);

                return;
            }

            // DialogResult is set before Close so Window_Closing sees true and skips the discard
            // prompt.
            this.DialogResult = true;

            this.Close();
        }

        private void exec_Cancel(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it, so Window_Closing
            // runs with false and the discard confirmation still applies.
            this.DialogResult = false;
        }

        private void exec_Help(object sender, ExecutedRoutedEventArgs e)
        {
            SharedData.ShowHelp();
        }

        private void avail_Always(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void avail_AddCurrent(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only while the current file's path is not yet listed, matching the check in
            // exec_AddCurrent.
            e.CanExecute = MyOptions.FileList.FirstOrDefault(x => x.FilePath == this.MyOptions.CurrentFilePath) == null;
            e.Handled = true;
        }

        private void avail_HasFiles(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MyOptions.FileList.Count > 0;
            e.Handled = true;
        }

        /// <summary>
        /// Returns true when closing may go ahead: at once for an empty list, otherwise only if the
        /// user answers Yes to losing the listed files.
        /// </summary>
        public bool CheckClosing()
        {
            if (MyOptions.FileList.Count <= 0)
                return true;

            var msgRes = BIT.GraphicElements.AutodeskMessagebox.Show(Localization.MCResources.Application_Title_Short, Localization.MCResources.Warning_CancelLoseChangesTitle, Localization.MCResources.Warning_CancelLoseChanges, BIT.GraphicElements.AutodeskMessagebox.AutodeskMessageboxImages.Question, new List<BIT.GraphicElements.AutodeskMessagebox.AutodeskMessageboxResults>() { BIT.GraphicElements.AutodeskMessagebox.AutodeskMessageboxResults.Yes, BIT.GraphicElements.AutodeskMessagebox.AutodeskMessageboxResults.No });

            return msgRes == BIT.GraphicElements.AutodeskMessagebox.AutodeskMessageboxResults.Yes;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A close without Run or Cancel, such as the title-bar button, leaves DialogResult
            // null, so it is forced to false and treated as a cancel.
            if (!DialogResult.HasValue)
                this.DialogResult = false;

            // Only non-Run closes are confirmed; answering No cancels the close and keeps the
            // list.
            if (!DialogResult.Value && !CheckClosing())
                e.Cancel = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Per-row remove button: its DataContext is the row's FileCheckSetting, and any other
            // sender or context is ignored.
            var btn = sender as System.Windows.Controls.Button;

            if (btn == null)
                return;

            var item = btn.DataContext as ViewModel.FileCheckSetting;

            if (item == null)
                return;

            MyOptions.FileList.Remove(item);
        }
    }
}
