/*
 * Sets a document up against a classification workbook. RunSetup checks extensible storage and
 * lets the user pick a workbook in a modal window. SetupDocument then stores the workbook's path
 * in the document and binds the shared parameters its systems need, in two passes. The first pass
 * uses a temporary definition file built from the workbook's parameter groups, and the second uses
 * the file at SharedItems.SharedParameterFilePath. Revit's shared parameter file setting is
 * switched for the second pass and restored afterwards, and a visible manager window then gets a
 * manager reloaded from the chosen workbook.
 */
namespace DORRENO.Revit.ClassificationManager.Commands;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Common;
using Common.DataModel;
using Common.Enums;
using Common.Localization;
using DORRENO.Revit.ClassificationManager.Common.Services;
using DORRENO.Revit.ClassificationManager.Common.Services.Implementation;
using DORRENO.Revit.ClassificationManager.Services;
using DORRENO.Revit.ClassificationManager.Services.Implementation;
using BIT.GraphicElements;
using XsMgr = DORRENO.Revit.Common.XSMgr;

[Transaction(TransactionMode.Manual)]
public class CmdSetup : IExternalCommand
{
    /// <summary>
    /// Both services are created once and shared by every setup run, whether it comes from this
    /// command or from CmdManager.
    /// </summary>
    private static readonly IParameterDataProvider _parameterProvider = new ParameterDataProvider();
    private static readonly ISharedParameterInterface _spInterface = new SharedParameterInterface();

    #region Implementation of IExternalCommand

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        return RunSetup(commandData.Application);
    }

    /// <summary>
    /// Entry point both for this command and for CmdManager, which calls it when no workbook path
    /// is stored; returns Cancelled if the dialog is closed without confirming.
    /// </summary>
    public static Result RunSetup(UIApplication uiApp)
    {
        #region Validate Extensible Storage exists

        XsMgr.XSManager xsMgr = SharedRevit.GetXSManager(uiApp.ActiveUIDocument.Document);
        Document doc = uiApp.ActiveUIDocument.Document;
        if (xsMgr.StartupError)
        {
            AutodeskMessagebox.Show(
                CMResources.Application_Title_Short,
                CMResources.Warning_SetupFailedMainText,
                CMResources.Warning_SetupFailed);

            return Result.Failed;
        }

        #endregion

        #region Get setup values

        // The window starts from the workbook path already stored, so a repeated setup opens on
        // the current choice.
        var setupVm = new SetupVM(SharedRevit.GetExcelPath(xsMgr));

        var wnd = new Wnd_Setup(setupVm);
        var hlpr = new System.Windows.Interop.WindowInteropHelper(wnd);
        hlpr.Owner = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
        // ShowDialog gives null or false when the window closes without accepting, and either one
        // counts as a cancel.
        if (wnd.ShowDialog() != true)
        {
            return Result.Cancelled;
        }

        var result = SetupDocument(uiApp, xsMgr, setupVm);
        // The manager is refreshed only after a successful setup, so a failed setup leaves any
        // open manager on its old workbook.
        return result == Result.Succeeded ? RefreshManager(doc, setupVm) : result;
    }

    /// <summary>
    /// The steps of Setup after its window: stores the chosen workbook in the document and binds its shared parameters.
    /// </summary>
    internal static Result SetupDocument(UIApplication uiApp, XsMgr.XSManager xsMgr, SetupVM setupVm)
    {
        Document doc = uiApp.ActiveUIDocument.Document;
        // The workbook path is written first; if that fails, setup stops before any parameters are
        // touched.
        if (xsMgr.SetFieldData(
                SharedItems.FnExcelPath,
                setupVm.SelectedDb.FilePath,
                CMResources.TransactionName_SetExcelPath,
                CMResources.TransactionName_SetExtensible) == false)
        {
            AutodeskMessagebox.Show(
                CMResources.Application_Title_Short,
                CMResources.Warning_SaveExcelPathFailedMainText,
                CMResources.Warning_SaveExcelPathFailed);

            return Result.Failed;
        }

        #endregion

        // The user's shared parameter file setting is kept here so the finally block can restore
        // it after it is redirected below.
        var sharedParamFile = uiApp.Application.SharedParametersFilename;

        #region Get Parameters

        try
        {
            // Any exception from ValidateLocalPath ends setup and is shown with the
            // download-failed text and the exception message.
            setupVm.SelectedDb.ValidateLocalPath();
        }
        catch (Exception ex)
        {
            AutodeskMessagebox.Show(
                CMResources.Application_Title_Short,
                CMResources.Warning_DownloadFailedTitle,
                string.Format(
                    CMResources.Warning_DownloadFailedText,
                    ex.Message));
            return Result.Failed;
        }

        Dictionary<SystemFunctions, List<string>> sharedParameters;

        try
        {
            // Maps each system function to the names of the parameters it needs; both binding
            // passes use this map, so a failure here ends setup.
            sharedParameters = CmdSetup._parameterProvider.GetParametersRequiredBySystems(setupVm.SelectedDb);
        }
        catch (Exception ex)
        {
            AutodeskMessagebox.Show(
                CMResources.Application_Title_Short,
                ex.Message,
                ex.InnerException?.Message);
            return Result.Failed;
        }

        #endregion

        #region Create SharedParameter file
        List<SharedParameterGroupData> parameterGroups;

        try
        {
            // A failure reading the parameter groups is only reported: parameterGroups becomes
            // null and the first binding pass is skipped.
            parameterGroups = CmdSetup._parameterProvider.GetParameters(setupVm.SelectedDb)?.ToList();
        }
        catch (Exception ex)
        {
            AutodeskMessagebox.Show(
                CMResources.Application_Title_Short,
                CMResources.Error_GetPrametersFailed,
                ex.Message);
            parameterGroups = null;
        }

        if (parameterGroups != null)
        {
            try
            {
                // create the temporary definition file so that we don't ever use the real SharedParameter File
                DefinitionFile tempFile = CmdSetup._spInterface.CreateTempSharedParametersFile(parameterGroups, uiApp.Application);
                // The document, the temporary file and the required names yield definitions
                // grouped by system function; an empty result skips binding.
                Dictionary<SystemFunctions, List<ExternalDefinition>> sharedParamDefsToAdd =
                    CmdSetup._spInterface.GetParametersRequiredToAdd(doc, tempFile, sharedParameters);
                // Collects the distinct names of instance parameters across all groups. For
                // example, groups holding P (instance), Q (type) and P (instance) again give just
                // [P]. Only this first pass gets such a list; the second pass passes an empty one.
                var allFloatingParamNames = parameterGroups.SelectMany(x => x.Parameters).Where(x => x.Instance == true).Select(x => x.Name).Distinct().ToList();
                if (sharedParamDefsToAdd.Any())
                {
                    // Do NOT create Constraints here, let anything which wants to use constraints to do so at the time.
                    // Add the shared Shared Parameters to the Project of our document
                    CmdSetup._spInterface.BindSharedParameters(doc, sharedParamDefsToAdd, 
                        allFloatingParamNames, out var errors, out var invalidTypes);
                    // Unsupported types and bind errors are shown but do not stop setup, which
                    // still goes on to the second pass.
                    if (invalidTypes.Any())
                    {
                        var message = string.Format(
                            CMResources.Warning_UnsupportedParameterTypes,
                            string.Join(Environment.NewLine, invalidTypes));
                        AutodeskMessagebox.Show(
                            CMResources.Application_Title_Short,
                            CMResources.Warning_UnsupportedParameters_MainText,
                            message);
                    }
                    if (errors.Count > 0)
                    {
                        string unsupported = string.Format(CMResources.Warning_BindFailed, String.Join("\r\n", errors));
                        AutodeskMessagebox.Show(
                            CMResources.Application_Title_Short,
                            CMResources.Warning_BindFailedMainText,
                            unsupported);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception anywhere in the first pass is shown and swallowed, so setup
                // continues with the second pass.
                AutodeskMessagebox.Show(
                    CMResources.Application_Title_Short,
                    ex.Message,
                    ex.InnerException?.Message);
            }
        }

        #endregion

        #region Use local temp copy of shared parameter file

        // The finally block puts Revit's shared parameter file setting back, including after the
        // early Failed returns inside.
        try
        {
            DefinitionFile file;

            // Setting the file name or opening the file can throw; either failure, or a null file
            // below, ends setup.
            try
            {
                //this is useful in command scope
                uiApp.Application.SharedParametersFilename = SharedItems.SharedParameterFilePath;

                //this is useful to populate rvt file... but not command scope...
                file = uiApp.Application.OpenSharedParameterFile();
            }
            catch (Exception ex)
            {
                AutodeskMessagebox.Show(
                    CMResources.Application_Title_Short,
                    CMResources.Warning_SharedParameterFailedMainText,
                    string.Format(
                        CMResources.Warning_SharedParameterFailed,
                        ex.Message));
                return Result.Failed;
            }

            // A null file is reported the same way, with empty detail text, and ends setup.
            if (file == null)
            {
                AutodeskMessagebox.Show(
                    CMResources.Application_Title_Short,
                    CMResources.Warning_SharedParameterFailedMainText,
                    string.Format(CMResources.Warning_SharedParameterFailed, string.Empty));
                return Result.Failed;
            }

            try
            {
                // The second pass repeats the lookup against the opened file and binds with no
                // instance-name list; like the first pass, its problems only produce warnings.
                Dictionary<SystemFunctions, List<ExternalDefinition>> sharedParamDefsToAdd = CmdSetup._spInterface.GetParametersRequiredToAdd(doc, file, sharedParameters);

                if (sharedParamDefsToAdd.Any())
                {
                    //Do NOT create Constraints here, let anything which
                    //  wants to use constraints to do so at the time.
                    //add the shared Shared Parameters to the Project of our document
                    CmdSetup._spInterface.BindSharedParameters(doc, sharedParamDefsToAdd, new List<string>(), out var errors, out var invalidTypes);
                    if (invalidTypes.Any())
                    {
                        var message = string.Format(
                            CMResources.Warning_UnsupportedParameterTypes,
                            string.Join(Environment.NewLine, invalidTypes));
                        AutodeskMessagebox.Show(
                            CMResources.Application_Title_Short,
                            CMResources.Warning_UnsupportedParameters_MainText,
                            message);
                    }
                    if (errors.Count > 0)
                    {
                        var message = string.Format(CMResources.Warning_BindFailed, String.Join("\r\n", errors));
                        AutodeskMessagebox.Show(
                            CMResources.Application_Title_Short,
                            CMResources.Warning_BindFailedMainText,
                            message);
                    }
                }
            }
            catch (Exception ex)
            {
                AutodeskMessagebox.Show(
                    CMResources.Application_Title_Short,
                    ex.Message,
                    ex.InnerException?.Message);
            }
        }
        finally
        {
            // Errors while restoring are ignored, so they neither replace the method's result nor
            // hide an exception already leaving the try.
            try
            {
                //put it back, not good to leave shared file pointing to local temp file... in case someone loads persistent parameters later...
                uiApp.Application.SharedParametersFilename = sharedParamFile;
                //let's provide access back to the Revit open-close functionality, just incase someone else opens a file
                uiApp.Application.OpenSharedParameterFile();
            }
            catch
            {
            }
        }

        #endregion

        // Succeeded means the path was stored and the shared parameter file could be opened;
        // binding problems only produce warnings.
        return Result.Succeeded;
    }

    /// <summary>
    /// Only a visible manager window is refreshed here. When the window is hidden or closed and the
    /// workbook has changed, CmdManager later sees that the cached manager's database path differs
    /// from the stored one and reloads it.
    /// </summary>
    private static Result RefreshManager(Document doc, SetupVM setupVm)
    {
        #region refresh manager database (if open)
        if ((SharedItems.ActiveManagerWindow != null) &&
            (SharedItems.ActiveManagerWindow.Visibility == System.Windows.Visibility.Visible))
        {
            // A failed load returns Failed even though the document is already set up, and the
            // previous manager stays in place.
            var newManager = SharedItems.LoadManager(setupVm.SelectedDb.FilePath, COBieBridge.IsCobieInstalled());
            if (newManager == null)
            {
                return Result.Failed;
            }
            SharedItems.SetManager(doc.PathName, newManager);
            // The new manager needs the same ApplyValue subscription that CmdManager adds, so that
            // its applied values reach the external event.
            newManager.ApplyValue += CmdManager.Manager_ApplyValue;
        }
        #endregion

        return Result.Succeeded;
    }

    #endregion
}
