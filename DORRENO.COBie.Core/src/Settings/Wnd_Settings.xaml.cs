/*
 * Settings window bound to a SettingManager, with Save and Save-and-close routed commands wired to
 * its buttons in code. Saving calls SaveSettingsToRevit, and Save-and-close also sets a true
 * dialog result, which starts closing. On any close, if the view model has unsaved changes, a
 * Yes/No/Cancel prompt appears that saves, discards, or keeps the window open.
 */
using System.Windows;
using System.Windows.Input;
using BIT.GraphicElements;
using DORRENO.COBie.Core.Localization;

namespace DORRENO.COBie.Core.Settings
{
    public partial class Wnd_Settings : Window
    {
        private readonly SettingManager _vm;
        /// <summary>
        /// The commands are static and shared by all windows, but each window adds its own
        /// bindings, so the handlers act on that window's view model.
        /// </summary>
        private static readonly RoutedCommand _cmdSave = new RoutedCommand();
        private static readonly RoutedCommand _cmdSaveClose = new RoutedCommand();

        public Wnd_Settings(SettingManager vm)
        {
            InitializeComponent();

            this._vm = vm;
            DataContext = this._vm;

            var saveCmd = new CommandBinding(_cmdSave, exec_Save, Avail_Always);
            var saveCloseCmd = new CommandBinding(_cmdSaveClose, exec_SaveClose, Avail_Always);
            CommandBindings.Add(saveCmd);
            CommandBindings.Add(saveCloseCmd);
            btn_Save.Command = _cmdSave;
            btn_SaveClose.Command = _cmdSaveClose;
        }

        private void exec_Save(object sender, ExecutedRoutedEventArgs e)
        {
            _vm.SaveSettingsToRevit();
        }
        private void exec_SaveClose(object sender, ExecutedRoutedEventArgs e)
        {
            exec_Save(sender, e);
            DialogResult = true;
        }
        /// <summary>
        /// Both commands are always enabled, and marking the query handled stops it from routing
        /// further.
        /// </summary>
        private void Avail_Always(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_vm.IsDirty)
                return;

            var res = AutodeskMessagebox.Show(CobieResources.Application_Title_Short, CobieResources.Label_SaveChangesTitle, CobieResources.Warning_SettingsUnsavedChanges,
                                              AutodeskMessagebox.AutodeskMessageboxImages.Warning,
                                              new[]{AutodeskMessagebox.AutodeskMessageboxResults.Yes,
                                                    AutodeskMessagebox.AutodeskMessageboxResults.No,
                                                    AutodeskMessagebox.AutodeskMessageboxResults.Cancel});
            switch (res)
            {
                case AutodeskMessagebox.AutodeskMessageboxResults.Yes:
                    // exec_Save ignores its arguments, so passing nulls is enough.
                    exec_Save(null, null);
                    DialogResult = true;
                    break;
                case AutodeskMessagebox.AutodeskMessageboxResults.No:
                    DialogResult = false;
                    break;
                case AutodeskMessagebox.AutodeskMessageboxResults.Cancel:
                    // Cancelling the close event keeps the window open with its edits intact.
                    e.Cancel = true;
                    break;
            }
        }
    }
}
