/*
 * Revit command that shows the shared About window and returns Succeeded; the read-only
 * transaction mode means it never edits the model.
 */
namespace DORRENO.Revit.ClassificationManager.Commands;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Common;
using BIT.GraphicElements;

[Transaction(TransactionMode.ReadOnly)]
public class CmdAbout : IExternalCommand
{
    #region Implementation of IExternalCommand

    public Result Execute(
        ExternalCommandData commandData,
        ref string message,
        ElementSet elements)
    {
        SharedItems.ShowAbout();
        return Result.Succeeded;
    }

    #endregion
}
