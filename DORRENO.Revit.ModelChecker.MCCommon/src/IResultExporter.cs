using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

namespace DORRENO.Revit.ModelChecker.MCCommon
{
    /// <summary>
    /// Writes the results of a run to files.
    /// </summary>
    public interface IResultExporter
    {
        /// <summary>
        /// For the Excel exporter saveLocation is the workbook file. For the HTML exporter it is
        /// the folder that receives one page per file.
        /// </summary>
        void ExportReport(ReportRunVM report, string saveLocation, bool exportLists);
    }
}
