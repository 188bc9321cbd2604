/*
 * Opens the zone manager dialog for the active document. It first checks the document, points the
 * shared storage at it and rebuilds the parameter map, then records the project folder. The dialog
 * runs inside a transaction group that is rolled back in every case, so model edits made while the
 * dialog is open are discarded. Zone data is written afterwards through MyXS.SaveZones, and a save
 * failure is reported in a warning box.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIT.GraphicElements;
using DORRENO.COBie.Core;
using DORRENO.COBie.Core.Localization;
using DORRENO.COBie.Core.Zone_Manager;
using DORRENO.COBie.Revit.Zone_Manager;

namespace DORRENO.COBie.Revit.Shell
{
    [TransactionAttribute(TransactionMode.Manual)]
    public class CmdZones : IExternalCommand
    {

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // A document that fails validation ends the command with Failed and no message.
            if (!SharedRevit.ValidateDocument(commandData.Application.ActiveUIDocument.Document))
            {
                return Result.Failed;
            }

            var revitDoc = commandData.Application.ActiveUIDocument.Document;
            SharedRevit.SetXsDocument(revitDoc); //Make sure it is pointing to the correct document.
            SharedRevit.ParamMap = SharedRevit.GetParameterMap(revitDoc, SharedRevit.MyXS); //make sure it is properly initialized;
            try
            {
                // GetDirectoryName can throw, for instance on an unsaved document's empty path;
                // the error is logged and the command goes on.
                SharedData.ProjectPath = System.IO.Path.GetDirectoryName(revitDoc.PathName);
            }
            catch (Exception e)
            {
                SharedData.Log.AddLine(string.Format("Exception setting shared project path: {0}", e), true);
            }
            // Manual transaction mode lets the command own this group; the group is never
            // assimilated or committed.
            using (TransactionGroup group = new TransactionGroup(revitDoc, "temp"))
            {
                group.Start();
                var zoneLoader = new ZoneConnector(revitDoc, null);
                var vm = new ZoneManagerVM(zoneLoader, SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap).IDType == Core.Enums.IDStyle.Mapped);
                var wnd = new Wnd_ZoneManager(vm);
                var done = wnd.ShowDialog() == true;
                // The rollback runs whether the dialog was accepted or cancelled, before anything
                // is saved, so only SaveZones writes lasting data.
                group.RollBack();
                Exception e2 = null;
                // If the dialog was accepted, temp data is taken from the view model and saved; if
                // it was cancelled, saving happens only when temp data already exists.
                if (done)
                {
                    vm.SaveTempData();
                    e2 = SharedRevit.MyXS.SaveZones(vm);
                }
                else if (vm.TempSaveData != null)
                {
                    e2 = SharedRevit.MyXS.SaveZones(vm);
                }
                // SaveZones returns an exception instead of throwing it; the exception is shown,
                // but the command still returns Succeeded.
                if (e2 != null)
                {
                    AutodeskMessagebox.Show(CobieResources.Application_Title_Short, CobieResources.Warning_FailedTitle,
                                            string.Format(CobieResources.Warning_SaveZonesFailed, e2), AutodeskMessagebox.AutodeskMessageboxImages.Exclamation);
                }
            }
            return Result.Succeeded;
        }

    }
}
