/*
 * Rebuilds the document's extensible storage inside one transaction. It reads the stored workbook
 * path, then erases the schema with the fixed GUID together with every entity that uses it. It
 * then recreates the storage manager and writes the path back. Any failure returns before Commit,
 * so disposing the uncommitted transaction rolls back whatever was done.
 */
namespace DORRENO.Revit.ClassificationManager.Commands;

using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Common;
using Common.Localization;
using BIT.GraphicElements;
using XsMgr = DORRENO.Revit.Common.XSMgr;

[Transaction(TransactionMode.Manual)]
public class CmdRepairSchema : IExternalCommand
{
    #region Implementation of IExternalCommand

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        using (Transaction trans = new Transaction(commandData.Application.ActiveUIDocument.Document, "Repair Extensible Storage"))
        {
            trans.Start();

            // The workbook path has to be read here, before the erase, because erasing the schema
            // removes the entity that holds it.
            XsMgr.XSManager xsMgr = SharedRevit.GetXSManager(commandData.Application.ActiveUIDocument.Document);
            if ((xsMgr == null) || xsMgr.StartupError)
            {
                TaskDialog.Show("Error", "There was an error getting Extensible Storage or it was not found in the model");
                return Result.Failed;
            }

            // Save fields
            var excelPath = SharedRevit.GetExcelPath(xsMgr);

            // Getting rid of schema 
            var schema = Schema.Lookup(new Guid("5609f23c-90ce-4542-afe6-e1316277b752"));
            // Without the schema there is nothing to erase, and the command fails with the
            // transaction rolled back.
            if (schema == null)
            {
                return Result.Failed;
            }
            // remove schema
            commandData.Application.ActiveUIDocument.Document.EraseSchemaAndAllEntities(schema);

            // re-add schema
            xsMgr = SharedRevit.ForceXSManagerRecreate(commandData.Application.ActiveUIDocument.Document);

            // Only the workbook path is carried over from the erased storage into the recreated
            // one.
            if (xsMgr.SetFieldData(
                    SharedItems.FnExcelPath,
                    excelPath,
                    CMResources.TransactionName_SetExcelPath,
                    CMResources.TransactionName_SetExtensible) == false)
            {
                AutodeskMessagebox.Show(
                    CMResources.Application_Title_Short,
                    CMResources.Warning_SaveExcelPathFailedMainText,
                    CMResources.Warning_SaveExcelPathFailed);
                return Result.Failed;
            }

            trans.Commit();
        }

        return Result.Succeeded;
    }

    #endregion
}
