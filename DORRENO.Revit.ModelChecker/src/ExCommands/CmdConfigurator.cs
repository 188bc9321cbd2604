/*
 * Starts the separate configurator executable from the folder this add-in's assembly was loaded
 * from, then returns at once without waiting for it.
 */
using System.Diagnostics;
using System.IO;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace DORRENO.Revit.ModelChecker.MCCommands.ExCommands
{
    /// <summary>
    /// Starts the Configurator, the checkset editor that ships beside the add-in.
    /// </summary>
    [Transaction(TransactionMode.ReadOnly)]
    public class CmdConfigurator : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // If the assembly has no directory, the empty-string fallback leaves only the bare
            // file name for Process.Start to resolve.
            Process.Start(Path.Combine(Path.GetDirectoryName(typeof(CmdConfigurator).Assembly.Location) ?? string.Empty, "ModelCheckerConfigurator.exe"));
            return Result.Succeeded;
        }
    }
}
