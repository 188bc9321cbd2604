using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace DORRENO.COBie.Revit.Shell
{
    /// <summary>
    /// Named by the ribbon; the command's work comes with its own issue.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdImportSettings : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return Result.Succeeded;
        }
    }
}
