/*
 * Holds the target path and the list option for an Excel export of a report run. The constructor
 * proposes a default file next to the configuration file, and Browse lets the user pick another
 * one through a save dialog.
 */
using System;
using BIT.GraphicElements;
using Microsoft.Win32;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;

namespace DORRENO.Revit.ModelChecker.MCCommon.ViewModel
{
    public class ExcelExportOptionsVM : NotifyBase
    {
        private string _exportLocation;
        private bool _exportLists;

        public string ExportLocation
        {
            get => _exportLocation;
            set
            {
                if (_exportLocation == value) return;
                _exportLocation = value;
                OnPropertyChanged(nameof(ExportLocation));
            }
        }

        public bool ExportLists
        {
            get => _exportLists;
            set
            {
                if (_exportLists == value) return;
                _exportLists = value;
                OnPropertyChanged(nameof(ExportLists));
            }
        }

        public ExcelExportOptionsVM(ReportRunVM vm)
        {
            // Without a configuration file path, ExportLocation stays null and Browse opens the
            // dialog with no preset.
            if (string.IsNullOrEmpty(vm.Config?.FilePath)) return;
            var parentDir = Path.GetDirectoryName(vm.Config.FilePath);
            if (!Directory.Exists(parentDir))
            {
                // Falls back to the user's documents folder when the configuration's folder does
                // not exist.
                parentDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            // Produces "<config file name> Results yyyy_MM_dd.xlsx" with the run date filled in,
            // placed in that folder.
            ExportLocation = Path.Combine(parentDir,
                Path.GetFileNameWithoutExtension(vm.Config.FilePath) + " Results " + vm.RunDate.ToString("yyyy_MM_dd") +
                ".xlsx");

        }

        public void Browse()
        {
            // If the template file is not on disk, a warning is shown and no dialog opens.
            if (!File.Exists(SharedData.ExcelTemplatePath))
            {
                AutodeskMessagebox.Show(MCResources.Application_Title_Short,
                    MCResources.Warning_FailedTitle, MCResources.Warning_ExcelTemplateMissing,
                    AutodeskMessagebox.AutodeskMessageboxImages.Warning);
                return;
            }

            var dlg = new SaveFileDialog()
            {
                AddExtension = true,
                CheckPathExists = true,
                DefaultExt = ".xlsx",
                Filter = MCResources.Label_DialogFilter_ExcelFiles,
                OverwritePrompt = true,
                Title = MCResources.Label_SaveExcelTitle
            };

            if (!string.IsNullOrEmpty(ExportLocation))
            {
                // Path errors from a malformed ExportLocation are ignored, so the dialog still
                // opens, just without a preset.
                try
                {
                    var dir = Path.GetDirectoryName(ExportLocation);
                    if (!string.IsNullOrEmpty(dir))
                    {
                        dlg.InitialDirectory = dir;

                    }
                    // Only the bare name is preset; DefaultExt and AddExtension add ".xlsx" back
                    // when the user saves.
                    dlg.FileName = Path.GetFileNameWithoutExtension(ExportLocation);
                }
                catch
                {
                    // ignored
                }
            }

            // Cancelling leaves ExportLocation unchanged.
            if (dlg.ShowDialog() != true) return;
            ExportLocation = dlg.FileName;
        }
    }
}
