/*
 * Revit command that calls COBieXS.ClearStorage on the active document, shows the message it
 * returns in a feedback dialog, and reports success whatever that message says.
 */
using Autodesk.Revit;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;

namespace DORRENO.COBie.Revit.QC
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CmdClearData : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
           var msg= COBieXS.ClearStorage(commandData.Application.ActiveUIDocument.Document);
           var cc = new Core.QC.dlg_Feedback(msg);
           cc.ShowDialog();
            return Result.Succeeded;
        }
    }
}
