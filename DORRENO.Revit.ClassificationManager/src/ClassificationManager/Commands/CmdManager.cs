/*
 * Opens the modeless classification manager for the active document, or hides it if it is already
 * showing. It checks the document's extensible storage and runs Setup when no workbook path is
 * stored. It then reuses or loads the manager that SharedItems keeps under the document's path.
 * One window is shared through SharedItems.ActiveManagerWindow, and values applied in it are
 * handed to an external event.
 */
namespace DORRENO.Revit.ClassificationManager.Commands;

using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Common;
using Common.Localization;
using BIT.GraphicElements;
using XsMgr = DORRENO.Revit.Common.XSMgr;

[Transaction(TransactionMode.Manual)]
public class CmdManager : IExternalCommand
{
    #region Implementation of IExternalCommand

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        // Running the command while the window is visible acts as a toggle: it hides the window
        // and reloads nothing.
        if ((SharedItems.ActiveManagerWindow != null) &&
            (SharedItems.ActiveManagerWindow.Visibility == System.Windows.Visibility.Visible))
        {
            SharedItems.ActiveManagerWindow.Hide();
            return Result.Succeeded;
        }

        Document doc = commandData.Application.ActiveUIDocument.Document;

        XsMgr.XSManager xsMgr = SharedRevit.GetXSManager(doc);
        if (xsMgr.StartupError)
        {
            AutodeskMessagebox.Show(
                CMResources.Application_Title_Short,
                CMResources.Warning_SetupFailedMainText,
                CMResources.Warning_SetupFailed);

            return Result.Failed;
        }

        string excelPath = SharedRevit.GetExcelPath(xsMgr);
        if (string.IsNullOrEmpty(excelPath))
        {
            // Setup's result, including Cancelled when its dialog is dismissed, is passed back
            // unchanged; on success the path is read again because Setup has just stored it.
            var result = CmdSetup.RunSetup(commandData.Application);
            if (result != Result.Succeeded)
            {
                return result;
            }

            excelPath = SharedRevit.GetExcelPath(xsMgr);
        }

        var manager = SharedItems.GetManager(doc.PathName);
        // A cached manager is reused only while its database still points at the stored workbook;
        // after Setup picks another workbook the paths differ and the manager is reloaded.
        if ((manager == null) || (manager.Database?.FilePath != excelPath))
        {
            manager = SharedItems.LoadManager(excelPath, COBieBridge.IsCobieInstalled());
            if (manager == null)
            {
                return Result.Failed;
            }
            SharedItems.SetManager(doc.PathName, manager);
            manager.ApplyValue += Manager_ApplyValue;
        }

        SharedRevit.UpdateManager(doc);

        var wnd = SharedItems.ActiveManagerWindow ?? new Wnd_Manager(manager);

        if (wnd.DataContext != manager)
        {
            wnd.DataContext = manager;
        }

        var hlpr = new System.Windows.Interop.WindowInteropHelper(wnd);
        // Making Revit's main window the owner keeps the modeless window tied to Revit rather than
        // floating as a separate top-level window.
        hlpr.Owner = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
        SharedItems.ActiveManagerWindow = wnd;

        wnd.Show();
        wnd.Closed += Wnd_Closed;
        return Result.Succeeded;
    }

    private void Wnd_Closed(object sender, EventArgs e)
    {
        SharedItems.ActiveManagerWindow = null;
    }

    public static void Manager_ApplyValue(ManagerVM sender, ValueEntry applyValue)
    {
        ExtEventAssign.ApplyManager = sender;
        ExtEventAssign.LastApplyTime = DateTime.Now;
        // The sender and time are stored before raising so that the handler, which Revit runs
        // later in a valid API context, knows which manager to apply values from.
        App.CMApp.EventAssign.Raise();
    }

    #endregion
}
