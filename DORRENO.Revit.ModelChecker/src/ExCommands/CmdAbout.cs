/*
 * Opens the add-in's about window as a Revit command and reports success.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using DORRENO.Revit.ModelChecker.MCCommon;

namespace DORRENO.Revit.ModelChecker.MCCommands.ExCommands
{
    /// <summary>
    /// Shows the Model Checker's about window.
    /// </summary>
    [Transaction(TransactionMode.ReadOnly)]
    public class CmdAbout : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Nothing from the command data or the model is read, and the read-only transaction
            // mode keeps Revit from expecting changes.
            SharedData.ShowAbout();
            return Result.Succeeded;
        }
    }
}
