/*
 * Shows a model-check report window bound to a ReportRunVM, which can copy the report to the
 * clipboard as HTML, export it to HTML files or Excel, open help, close, and expand or collapse
 * the report tree. The constructor creates window-local routed commands, gives some of them key
 * gestures, binds each one to its handler and to buttons or menu items, and then stores the view
 * model as both DataContext and _vm. Every handler reads that view model, mostly its ActiveResult.
 * When an export step fails, the handler shows an AutodeskMessagebox and stops. Element ids from
 * the embedded report control are passed on to the host through ShowElement.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Diagnostics;

using BIT.GraphicElements;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;

namespace DORRENO.Revit.ModelChecker.MCCommon {
    public partial class Wnd_Report : Window {

        /// <summary>
        /// Signature of the ShowElement event; the argument is the element id received from the
        /// report control.
        /// </summary>
        public delegate void ShowEvent(int elemId);
        public event ShowEvent ShowElement;

        /// <summary>
        /// This is the same object as DataContext; handlers read ActiveResult, FileResults and
        /// Config from it.
        /// </summary>
        readonly ReportRunVM _vm;
        /// <summary>
        /// These commands do nothing by themselves; they run only through the CommandBindings added
        /// in the constructor, so a key gesture and its button reach the same handler.
        /// </summary>
        readonly System.Windows.Input.RoutedCommand _cmdClipboard = new System.Windows.Input.RoutedCommand();
        readonly System.Windows.Input.RoutedCommand _cmdHtml = new System.Windows.Input.RoutedCommand();
        readonly System.Windows.Input.RoutedCommand _cmdExcel = new System.Windows.Input.RoutedCommand();
        readonly System.Windows.Input.RoutedCommand _cmdCancel = new System.Windows.Input.RoutedCommand();
        readonly System.Windows.Input.RoutedCommand _cmdHelp = new System.Windows.Input.RoutedCommand();
        readonly System.Windows.Input.RoutedCommand _cmdExpand = new System.Windows.Input.RoutedCommand();
        readonly System.Windows.Input.RoutedCommand _cmdCollapse = new System.Windows.Input.RoutedCommand();

        public Wnd_Report(ReportRunVM result) {
            InitializeComponent();

            // Only clipboard, HTML, help and cancel get key gestures; Excel, expand and collapse
            // are reachable only through their button or menu items.
            _cmdClipboard.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.C, System.Windows.Input.ModifierKeys.Control));
            _cmdHtml.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.H, System.Windows.Input.ModifierKeys.Control));
            // No control in this code is assigned _cmdHelp, so F1 is its only trigger here.
            _cmdHelp.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F1));
            _cmdCancel.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Escape));

            var cbClipboard = new System.Windows.Input.CommandBinding(_cmdClipboard, exec_Clipboard, avail_Always);
            var cbHtml = new System.Windows.Input.CommandBinding(_cmdHtml, exec_Html, avail_Always);
            var cbExcel = new System.Windows.Input.CommandBinding(_cmdExcel, exec_Excel, avail_Always);
            var cbCancel = new System.Windows.Input.CommandBinding(_cmdCancel, exec_Cancel, avail_Always);
            var cbHelp = new System.Windows.Input.CommandBinding(_cmdHelp, exec_Help, avail_Always);
            var cbExpand = new System.Windows.Input.CommandBinding(_cmdExpand, exec_Expand, avail_Always);
            var cbCollapse = new System.Windows.Input.CommandBinding(_cmdCollapse, exec_Collapse, avail_Always);
            // The bindings sit on the window, so commands raised by any element inside it route up
            // to these handlers.
            CommandBindings.Add(cbClipboard);
            CommandBindings.Add(cbHtml);
            CommandBindings.Add(cbExcel);
            CommandBindings.Add(cbCancel);
            CommandBindings.Add(cbHelp);
            CommandBindings.Add(cbExpand);
            CommandBindings.Add(cbCollapse);

            btn_Clipboard.Command = _cmdClipboard;
            this.BtnExportHtml.Command = _cmdHtml;
            btn_ExportExcel.Command = _cmdExcel;
            btn_Cancel.Command = _cmdCancel;
            MiExpandAll.Command = _cmdExpand;
            MiCollapseAll.Command = _cmdCollapse;

            this.DataContext = result;
            _vm = result;
        }

        void exec_Clipboard(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            // HTMLInterface reports a failed read through the ReadErrorReport flag rather than by
            // throwing, so the flag is checked first and the exception message is shown.
            var html = new HTMLInterface();
            if (html.ReadErrorReport) {
                AutodeskMessagebox.Show(MCResources.Application_Title_Short,
                    MCResources.Warning_HtmlReadFailed,
                    html.ReadExceptionReport.Message,
                    AutodeskMessagebox.AutodeskMessageboxImages.Warning);
                return;
            }

            var reportString = html.GetReportText(_vm, null); // Get report as HTML text

            string clipboardText = html.ClipboardHTML(reportString); // Convert for clipboard

            // A single DataObject carries both formats, so the paste target can choose the richer
            // one it supports.
            DataObject cb = new System.Windows.DataObject();
            cb.SetText(clipboardText, TextDataFormat.Html);         // Set clipboard as Html text
            cb.SetText(reportString);                               // Set Unicode text to original Html text
            System.Windows.Clipboard.SetDataObject(cb);             // Assign DataObject to clipboard

            AutodeskMessagebox.Show(MCResources.Application_Title_Short,
                MCResources.Info_ReportCopiedTitle,
                MCResources.Info_ReportCopiedText);
        }

        void exec_Html(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            var htmlInterface = new HTMLInterface();
            if (htmlInterface.ReadErrorReport) {
                AutodeskMessagebox.Show(MCResources.Application_Title_Short,
                    MCResources.Warning_HtmlReadFailed,
                    htmlInterface.ReadExceptionReport.Message,
                    AutodeskMessagebox.AutodeskMessageboxImages.Warning);
                return;
            }

            var dialog = new System.Windows.Forms.FolderBrowserDialog() {
                Description = MCResources.Label_HtmlFolderTitle,
                ShowNewFolderButton = true
            };

            // The dialog starts in the last export folder if it still exists, otherwise in the
            // folder of the active Revit file; any exception here just leaves the dialog's default
            // start folder.
            try {
                if (Directory.Exists(SharedData.HtmlExportLocation))
                    dialog.SelectedPath = SharedData.HtmlExportLocation;
                else 
                    dialog.SelectedPath = Path.GetDirectoryName(_vm.ActiveResult.RevitFile);
            }
            catch {
            }

            // Cancelling returns before the export location is remembered.
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            // If the folder cannot be created, an error is shown and the handler returns, so
            // HtmlExportLocation keeps its old value.
            if (!Directory.Exists(dialog.SelectedPath)) {
                try {
                    Directory.CreateDirectory(dialog.SelectedPath);
                }
                catch (Exception ex) {
                    AutodeskMessagebox.Show(MCResources.Application_Title_Short,
                        MCResources.Warning_HtmlCreateDirectoryFailed,
                        ex.Message,
                        AutodeskMessagebox.AutodeskMessageboxImages.Error);
                    return;
                }
            }

            // The location is saved before the overwrite check, so it is remembered even when the
            // user then declines to overwrite.
            SharedData.HtmlExportLocation = dialog.SelectedPath;
            // Each file result maps to DisplayName + ".html" in the chosen folder; for example,
            // folder C:\Out and DisplayName "Tower" give C:\Out\Tower.html. Only paths that
            // already exist are collected.
            List<string> conflictingPaths = _vm.FileResults.Where(x => File.Exists(Path.Combine(dialog.SelectedPath, x.DisplayName + ".html"))).Select(x => Path.Combine(dialog.SelectedPath, x.DisplayName + ".html")).ToList();

            if (conflictingPaths.Count > 0) {
                var dialogOverwrite = new Dlg_Overwrite(conflictingPaths);
                // ShowDialog returns a nullable bool, so closing the dialog (null) aborts the
                // export just as a false answer does.
                if (dialogOverwrite.ShowDialog() != true) {
                    return;
                }
            }

            htmlInterface.ExportReport(_vm, dialog.SelectedPath, true);
            // After export, only the active result's file is opened, and only if it actually
            // exists; Process.Start opens it with its associated program.
            string successPath = Path.Combine(dialog.SelectedPath, _vm.ActiveResult.DisplayName + ".html");

            if (File.Exists(successPath)) {
                Process.Start(successPath);
            }
        }

        void exec_Excel(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            // Intercept old format if setting active
            if (!_vm.Config.FileFormatIsCurrent) {
                if (AutodeskMessagebox.Show(MCResources.Application_Title_Short,
                    MCResources.Warning_OldVersionTitle,
                    MCResources.Warning_OldVersionText,
                    AutodeskMessagebox.AutodeskMessageboxImages.Warning,
                     new List<AutodeskMessagebox.AutodeskMessageboxResults>() { AutodeskMessagebox.AutodeskMessageboxResults.Cancel, AutodeskMessagebox.AutodeskMessageboxResults.OK }) !=
                    AutodeskMessagebox.AutodeskMessageboxResults.OK) {
                    return;
                }
            }

            // The options view model is edited by the dialog, and after a true result its
            // ExportLocation and ExportLists are read back from the same object.
            var exportOptions = new ExcelExportOptionsVM(_vm);
            var excelExportWindow = new Dlg_ExcelExportOptions(exportOptions);

            if (excelExportWindow.ShowDialog() != true)
                return;

            try {
                var excelInterface = new ExcelExporter();
                excelInterface.ExportReport(_vm, exportOptions.ExportLocation, exportOptions.ExportLists);
            }
            catch (Exception ex) {
                AutodeskMessagebox.Show(MCResources.Application_Title_Short,
                    MCResources.Warning_FailedTitle,
                    string.Format(MCResources.Warning_ExportFailedText, ex.Message),
                    AutodeskMessagebox.AutodeskMessageboxImages.Error);
                return;
            }

            // The user is offered to open the file only when it exists at the chosen location. A
            // failure to launch it is reported but not rethrown.
            if (File.Exists(exportOptions.ExportLocation)) {
                AutodeskMessagebox.AutodeskMessageboxResults command = AutodeskMessagebox.Show(MCResources.Application_Title_Short,
                    MCResources.Info_OpenExportTitle,
                    MCResources.Info_OpenExportText,
                    AutodeskMessagebox.AutodeskMessageboxImages.Question,
                    new List<AutodeskMessagebox.AutodeskMessageboxResults>() { AutodeskMessagebox.AutodeskMessageboxResults.Yes, AutodeskMessagebox.AutodeskMessageboxResults.No });

                if (command == AutodeskMessagebox.AutodeskMessageboxResults.Yes) {
                    try {
                        Process.Start(exportOptions.ExportLocation);
                    }
                    catch (Exception ex) {
                        AutodeskMessagebox.Show(MCResources.Application_Title_Short,
                            MCResources.Warning_FailedTitle,
                            string.Format(MCResources.Warning_ExcelOpenFailed, ex.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Reached from the Escape gesture or the cancel button.
        /// </summary>
        void exec_Cancel(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            Close();
        }

        void exec_Help(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            SharedData.ShowHelp();
        }

        private void exec_Expand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            // Only the active result's tree changes; the other file results keep their expansion
            // state.
            _vm.ActiveResult.SetGlobalExpansion(true);
        }

        private void exec_Collapse(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            _vm.ActiveResult.SetGlobalExpansion(false);
        }

        // Command helper
        private void avail_Always(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            // Marking the query handled stops it from routing further, so these commands are
            // always enabled regardless of outer bindings.
            e.CanExecute = true;
            e.Handled = true;
        }

        private void UC_Report_ShowElement(int elemId) {
            // Re-raises the id to subscribers of ShowElement; with no subscriber the
            // null-conditional call does nothing.
            ShowElement?.Invoke(elemId);
        }

        private void MiExpandBranch_Click(object sender, RoutedEventArgs e) {
            // The menu item's DataContext is the tree node it was opened on; senders that are not
            // a FrameworkElement, or nodes that are not a StructureItemBase, are ignored.
            if (!(sender is FrameworkElement item) || !(item.DataContext is StructureItemBase vm))
                return;

            // Only HeadingVM and SectionVM nodes change their branch; other StructureItemBase
            // kinds fall through unchanged.
            if (vm is HeadingVM headingVM) {
                headingVM.SetBranchExpandState(true);
            }
            else if (vm is SectionVM sectionVM) {
                sectionVM.SetBranchExpandState(true);
            }
        }

        private void MiCollapseBranch_Click(object sender, RoutedEventArgs e) {
            // Mirrors MiExpandBranch_Click, but sets the branch to collapsed.
            if (!(sender is FrameworkElement item) || !(item.DataContext is StructureItemBase vm))
                return;

            if (vm is HeadingVM headingVM) {
                headingVM.SetBranchExpandState(false);
            }
            else if (vm is SectionVM sectionVM) {
                sectionVM.SetBranchExpandState(false);
            }
        }

        private void MiExpandAll_Click(object sender, RoutedEventArgs e) {
            // This does the same as the expand command; both paths change only the active result.
            _vm.ActiveResult.SetGlobalExpansion(true);
        }

        private void MiCollapseAll_Click(object sender, RoutedEventArgs e) {
            _vm.ActiveResult.SetGlobalExpansion(false);
        }

        private void TreeView_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e) {
            // Only TreeView senders are handled; for any other sender the event is left untouched.
            var tv = sender as System.Windows.Controls.TreeView;
            if (tv == null) return;

            // Pass the event to the parent UI element
            SharedData.PassScrollingEventToParent(tv, System.Windows.UIElement.MouseWheelEvent, e);
        }
    }
}
