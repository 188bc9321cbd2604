/*
 * Validates the active project, binds the shared COBie storage to it, rebuilds the parameter map,
 * asks for an XML target path and then serializes the contacts, settings and map, showing a
 * message box for success or failure. ExportSettings reads the static SharedRevit.MyXS and
 * ParamMap, so those must already be set for the right document, as Execute does first.
 */
using System;
using System.Diagnostics;
using System.IO;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIT.GraphicElements;
using DORRENO.COBie.Core;
using DORRENO.COBie.Core.Localization;
using Microsoft.Win32;

namespace DORRENO.COBie.Revit.Shell
{
    /// <summary>
    /// Writes the project's COBie contacts, settings and parameter map to a settings file that CmdImportSettings reads.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdExportSettings : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document revDoc = commandData.Application.ActiveUIDocument.Document;
            if (!SharedRevit.ValidateDocument(revDoc))
            {
                return Result.Failed;
            }

            // The storage must be bound before the map is built, since GetParameterMap reads it
            // through MyXS.
            SharedRevit.SetXsDocument(revDoc);
            // ExportSettings reads this static map, so it is refreshed for this document rather
            // than reusing one left by another command.
            SharedRevit.ParamMap = SharedRevit.GetParameterMap(revDoc, SharedRevit.MyXS);
            // The suggested file name is the project's file name without extension; for an unsaved
            // project PathName is empty and so is the suggestion.
            SaveFileDialog dlg = new SaveFileDialog
            {
                Title = CobieResources.Label_SaveSettingsTitle,
                Filter = "XML (*.xml)|*.xml",
                DefaultExt = ".xml",
                FileName = Path.GetFileNameWithoutExtension(revDoc.PathName)
            };
            // ShowDialog returns a nullable bool, so both false and null count as a cancel.
            if (dlg.ShowDialog() != true)
            {
                return Result.Cancelled;
            }

            return ExportSettings(dlg.FileName) ? Result.Succeeded : Result.Failed;
        }

        internal static bool ExportSettings(string filePath)
        {
            try
            {
                // The contact and setting view models are built from the same map that is saved
                // with them, and any exception from building or saving lands in the catch below.
                SharedRevit.GetSaveData(SharedRevit.MyXS.GetContactVM(SharedRevit.ParamMap), SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap), SharedRevit.ParamMap,
                    string.Empty, string.Empty, string.Empty, string.Empty, DateTime.Now).Save(filePath);
            }
            catch (Exception e)
            {
                // The log gets the full exception text, while the message box shows only
                // e.Message.
                SharedData.Log.AddLine("Exception in settings export:\r\n" + e, "SD", true);
                AutodeskMessagebox.Show(CobieResources.Application_Title_Short, CobieResources.Warning_FailedTitle, CobieResources.Warning_SaveFileFailed + "\r\n\r\n" + e.Message,
                    AutodeskMessagebox.AutodeskMessageboxImages.Error, null, AutodeskMessagebox.AutodeskMessageboxResults.Cancel, AutodeskMessagebox.AutodeskMessageboxResults.Cancel);
                return false;
            }

            AutodeskMessagebox.Show(CobieResources.Application_Title_Short, CobieResources.Label_SuccessTitle, CobieResources.Info_SettingsExport_Success,
                AutodeskMessagebox.AutodeskMessageboxImages.Info, null, AutodeskMessagebox.AutodeskMessageboxResults.OK, AutodeskMessagebox.AutodeskMessageboxResults.OK);
            return true;
        }
    }
}
