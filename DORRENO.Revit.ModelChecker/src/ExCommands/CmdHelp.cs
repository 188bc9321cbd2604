/*
 * Opens the help from a Revit command in read-only mode and reports success.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using DORRENO.Revit.ModelChecker.MCCommon;

namespace DORRENO.Revit.ModelChecker.MCCommands.ExCommands
{
    /// <summary>
    /// Opens the Model Checker help.
    /// </summary>
    [Transaction(TransactionMode.ReadOnly)]
    public class CmdHelp : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The command data is not used, so help opens the same way with or without a model.
            SharedData.ShowHelp();
            return Result.Succeeded;
        }
    }
}
