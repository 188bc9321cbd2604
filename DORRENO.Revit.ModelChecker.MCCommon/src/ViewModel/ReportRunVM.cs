/*
 * ReportRunVM holds one check run: its configuration, its date, one report per checked file, and
 * the report picked for display.
 */
using System;
using System.Collections.ObjectModel;

namespace DORRENO.Revit.ModelChecker.MCCommon.ViewModel
{
    public class ReportRunVM : NotifyBase
    {
        private FileReportVM _activeResult;

        public ReportRunVM()
        {
            FileResults = new ObservableCollection<FileReportVM>();
        }

        public ObservableCollection<FileReportVM> FileResults { get; }
        /// <summary>
        /// A change is announced only when a different report is assigned.
        /// </summary>
        public FileReportVM ActiveResult { get => _activeResult; set { if (_activeResult == value) { return; } _activeResult = value; OnPropertyChanged("ActiveResult"); } }
        public ConfigurationVM Config { get; set; }
        public DateTime RunDate { get; set; }
    }
}
