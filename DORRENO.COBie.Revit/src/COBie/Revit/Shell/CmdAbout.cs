/*
 * Ribbon command that shows the About display through SharedData.ShowAbout and reports success; it
 * runs in read-only transaction mode.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using DORRENO.COBie.Core;

namespace DORRENO.COBie.Revit.Shell
{
    [TransactionAttribute(TransactionMode.ReadOnly)]
    public class CmdAbout : IExternalCommand
    {

        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            SharedData.ShowAbout();
            return Result.Succeeded;
        }

    }
}
