using System.Linq;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BIT.GraphicElements;
using DORRENO.Revit.ModelChecker.MCCommon;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

namespace DORRENO.Revit.ModelChecker.MCCommands.ExCommands
{
    /// <summary>
    /// Shows the last report stored in the active model.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdViewReport : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            SharedRevit.RevitApp = commandData.Application;
            Document doc = commandData.Application.ActiveUIDocument.Document;

            // Null means no report is stored, and the user has already been told.
            ReportRunVM report = GetLastReport(doc);
            if (report == null)
                return Result.Cancelled;

            ShowReport(report, doc);
            return Result.Succeeded;
        }

        /// <summary>
        /// The report stored in the model by the last run; null, after telling so, when the checks were not run on it.
        /// </summary>
        internal static ReportRunVM GetLastReport(Document doc)
        {
            // The same field name as in CmdRunCheck.StoreReport, so both commands must keep the
            // name in step.
            ReportRunVM report = XmlInterface.ReadXml(new XSManager(doc).GetFieldData(SharedRevit.XsNameLastReport));
            if (report == null)
                AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Label_NotRun, null, AutodeskMessagebox.AutodeskMessageboxImages.Information);

            return report;
        }

        /// <summary>
        /// Shows the report, opened on the result of the model; its elements are shown in the model.
        /// </summary>
        internal static void ShowReport(ReportRunVM report, Document doc)
        {
            report.ActiveResult = report.FileResults.FirstOrDefault(x => x.RevitFile == doc.PathName) ?? report.FileResults.FirstOrDefault();

            Wnd_Report wnd = new Wnd_Report(report);
            // Element selection works only in this document, which is why the handler is wired to
            // the shared Revit helper.
            wnd.ShowElement += SharedRevit.ShowElement;
            wnd.ShowDialog();
        }
    }
}
