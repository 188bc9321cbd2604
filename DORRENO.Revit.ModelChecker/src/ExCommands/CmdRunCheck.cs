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
    /// Runs the checks of the model's checkset on the active model (and the files added to the run), stores the report in the
    /// model and shows it.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdRunCheck : IExternalCommand
    {
        /// <summary>
        /// Manual transaction mode is needed because storing the report writes data into the model.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            SharedRevit.RevitApp = commandData.Application;
            Document doc = commandData.Application.ActiveUIDocument.Document;

            ConfigurationVM cfg = GetRunConfiguration(doc, out Result result);
            // A null configuration means the user was already told why. The result holds the value
            // to return to Revit.
            if (cfg == null)
                return result;

            // the run starts with the active model in the file list
            Dlg_RunOptions dlg = new Dlg_RunOptions(cfg);
            // The active model is always the first entry, so a run without added files checks only
            // this model.
            dlg.MyOptions.CurrentFilePath = doc.PathName;
            dlg.MyOptions.FileList.Add(new FileCheckSetting { FilePath = doc.PathName });
            // Closing or cancelling the dialog returns Cancelled before anything runs, so the
            // stored report stays as it was.
            if (dlg.ShowDialog() != true)
                return Result.Cancelled;

            CheckRunner runner = new CheckRunner(dlg.MyOptions, cfg);
            runner.RunAllChecks();

            // The report is stored before it is shown, so it survives even if the report window
            // fails.
            StoreReport(doc, runner.CheckResults);
            CmdViewReport.ShowReport(runner.CheckResults, doc);

            return Result.Succeeded;
        }

        /// <summary>
        /// The model's checkset for the run; null, with the result to return, when there is none or it cannot be read.
        /// </summary>
        internal static ConfigurationVM GetRunConfiguration(Document doc, out Result result)
        {
            ConfigurationVM cfg = SharedRevit.GetConfigurationWithLocalChecks(doc, out result);
            if (result != Result.Succeeded)
                return null;

            if (cfg == null)
            {
                AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_NoConfigTitle, MCResources.Warning_InvalidConfig, AutodeskMessagebox.AutodeskMessageboxImages.Warning);
                result = Result.Cancelled;
                return null;
            }

            if (!cfg.HasRead)
            {
                AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_ConfigNotLoaded, cfg.ReadException != null ? MCResources.Label_Error + ": " + cfg.ReadException.Message : string.Empty, AutodeskMessagebox.AutodeskMessageboxImages.FatalData);
                result = Result.Cancelled;
                return null;
            }

            return cfg;
        }

        /// <summary>
        /// Stores the report in the model, where View report reads it back.
        /// </summary>
        internal static void StoreReport(Document doc, ReportRunVM report)
        {
            // Each run overwrites the field, so only the latest report is kept.
            new XSManager(doc).SetFieldData(SharedRevit.XsNameLastReport, XmlInterface.GenerateXml(report));
        }
    }
}
