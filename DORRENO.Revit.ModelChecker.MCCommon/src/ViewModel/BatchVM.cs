/*
 * Holds the files a batch run will check, which are filled in once when the object is constructed,
 * plus the configuration, title and image that the batch dialog shows.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Media;

namespace DORRENO.Revit.ModelChecker.MCCommon.ViewModel
{
    [DebuggerDisplay("{DialogTitle}")]
    public class BatchVM : NotifyBase
    {
        public BatchVM(string currentFile = null, List<string> preSelectFiles = null)
        {
            // Bake this when the window opens to make sure that we don't have issues when the current file changes.
            FileList = new System.Collections.ObjectModel.ObservableCollection<FileCheckSetting>();

            // The current file goes first when it is given, followed by the preselected files in
            // their given order. Duplicates are kept, and CurrentFilePath is not set here.
            var currentFilePath = currentFile;
            if (!string.IsNullOrEmpty(currentFilePath))
            {
                FileList.Add(new FileCheckSetting { FilePath = currentFilePath});
            }

            if (preSelectFiles == null) return;
            foreach (var file in preSelectFiles)
            {
                FileList.Add(new FileCheckSetting {FilePath = file});
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<FileCheckSetting> FileList { get; set; }

        public ConfigurationVM Configuration { get; set; }

        public string CurrentFilePath { get; set; }
        public string DialogTitle { get; set; }

        public ImageSource MainImage { get; set; }
    }
}
