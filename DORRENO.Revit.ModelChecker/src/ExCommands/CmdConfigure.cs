using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using DORRENO.Revit.ModelChecker.MCCommon;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

namespace DORRENO.Revit.ModelChecker.MCCommands.ExCommands
{
    /// <summary>
    /// Configures the checks of the active model: its checkset with the model's run state, stored back in the model on save.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdConfigure : IExternalCommand
    {
        /// <summary>
        /// Sets the shared application first because the configuration helpers and the window
        /// handlers reach Revit through it.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            SharedRevit.RevitApp = commandData.Application;
            Document doc = commandData.Application.ActiveUIDocument.Document;

            // Any result other than Succeeded is passed back to Revit unchanged and no window
            // opens.
            ConfigurationVM cfg = SharedRevit.GetConfigurationWithLocalChecks(doc, out Result result);
            if (result != Result.Succeeded)
                return result;

            // without a checkset the window starts with the open dialog
            Wnd_Configure wnd = new Wnd_Configure(cfg) { RevitFile = doc.PathName };
            // Both handlers capture this document, so saves and run-state changes always target
            // the model the command started on.
            wnd.SaveConfiguration += args => SaveConfiguration(doc, args);
            wnd.SetRunState += config => RunStateManager.SetRunState(doc, config);
            wnd.ShowDialog();

            return Result.Succeeded;
        }

        /// <summary>
        /// Stores the run state and the checkset path in the model; the window stays open when that fails.
        /// </summary>
        internal static void SaveConfiguration(Document doc, SaveConfigurationArguments args)
        {
            if (!RunStateManager.StoreRunState(doc, args.Configuration))
            {
                args.CancelWindowClose = true;
                return;
            }

            args.Configuration.CleanAll();
        }
    }
}
