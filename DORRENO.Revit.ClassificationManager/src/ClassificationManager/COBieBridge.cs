/*
 * Opens the classification manager window as a modal picker and returns the chosen entry, and
 * separately finds a loaded COBieApp.dll so its parameter-name method can be called by reflection.
 * GetContactClassification makes sure setup has produced an Excel path, reuses the manager
 * registered for the document or loads one from that path, and clears its selections. It then
 * shows the window owned by Revit's main window. IsCobieInstalled and GetCobieParameterName both
 * call CheckForCobie first, which scans the app domain once and caches the assembly, type and
 * method in static fields.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Interop;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIT.GraphicElements;
using JetBrains.Annotations;
using DORRENO.Revit.ClassificationManager.Commands;
using DORRENO.Revit.ClassificationManager.Common;
using DORRENO.Revit.ClassificationManager.Common.Enums;
using DORRENO.Revit.ClassificationManager.Common.Localization;
using DORRENO.Revit.Common.XSMgr;

namespace DORRENO.Revit.ClassificationManager
{
    public static class COBieBridge
    {
        /// <summary>
        /// Set after the first scan whether or not the assembly was found, so later calls never
        /// scan again.
        /// </summary>
        private static bool _cobieChecked;
        private static Assembly _cobie;
        private static Type _bridge;
        /// <summary>
        /// Stays null when the assembly, the type or the method is missing; GetCobieParameterName
        /// then returns an empty string with a not-found error.
        /// </summary>
        private static MethodInfo _getCobieParameter;

        /// <summary>
        /// Tries to open the classification chooser and returns the selected result
        /// </summary>
        /// <param name="uiApp">The UIApplication of Autodesk Revit</param>
        /// <returns>Tries to return the chosen result; If any error occurs or the Dialog is aborted, the returned string is <see cref="string.Empty"/></returns>
        [PublicAPI]
        public static string GetContactClassification(UIApplication uiApp)
        {
            var doc = uiApp.ActiveUIDocument.Document;
            var xs = doc.GetXSManager();
            if (xs.StartupError)
            {
                AutodeskMessagebox.Show(CMResources.Application_Title_Short,
                    CMResources.Warning_SetupFailedMainText, CMResources.Warning_SetupFailed);
                return string.Empty;
            }

            var path = xs.GetExcelPath();
            // Without an Excel path the setup command runs; any result other than Succeeded ends
            // the picker with an empty string, otherwise the path is read again.
            if (string.IsNullOrEmpty(path))
            {
                if (CmdSetup.RunSetup(uiApp) != Result.Succeeded)
                    return string.Empty;

                path = xs.GetExcelPath();
            }

            // The clone of the manager registered for the document path has its apply event
            // handlers removed before the dialog uses it.
            var manager = SharedItems.GetManager(uiApp.ActiveUIDocument.Document.PathName)?.GetClone();
            manager?.RemoveAllApplyEventHandlers();

            // The registered manager is reused only if its database file is the current Excel
            // path; otherwise one is loaded from the path, and a failed load returns empty.
            if (manager == null || manager.Database.FilePath != path)
            {
                manager = SharedItems.LoadManager(path);
                if (manager == null)
                    return string.Empty;
            }

            manager.IsProjectDocument = !doc.IsFamilyDocument;

            foreach (var entry in manager.SystemGroups.SelectMany(x => x.ClassificationSystems))
            {
                foreach (var top in entry.TopLevelEntries)
                    top.IsExpanded = true;

                // Null is assigned until SelectedValue reads back null, so each system starts with
                // no selection.
                while (entry.SelectedValue != null)
                    entry.SelectedValue = null;
            }

            // Only the fifth flag is passed as true.
            manager.SetTabEnable(false, false, false, false, true);
            manager.CloseWithApply = true;

            var wnd = new Wnd_Manager(manager);
            var win32Host = new WindowInteropHelper(wnd);
            // The owner is the current process's main window handle, so the modal dialog is
            // parented to the host window.
            win32Host.Owner = Process.GetCurrentProcess().MainWindowHandle;
            if (wnd.ShowDialog() != true)
                return string.Empty;

            // Only a confirmed dialog reaches here; key "A" with description "B" gives "A : B".
            var selected = wnd.MyVm.SelectedSystem.SelectedValue;
            return selected.Key + " : " + selected.Description;
        }

        /// <summary>
        /// Check if COBie is in the Revit Session.
        /// </summary>
        /// <returns>True if the COBie is loaded.</returns>
        public static bool IsCobieInstalled()
        {
            CheckForCobie();
            return _cobie != null;
        }

        /// <summary>
        /// Tries to return the name of the COBie Parameter.
        /// </summary>
        /// <param name="paramType">The type of COBie you want. So whether you want System, Type, Space, etc.</param>
        /// <param name="doc">The Revit Document in which to set the parameter.</param>
        /// <param name="error">The Error-Object when an error occurs</param>
        /// <returns>The name of the parameter found in the COBie File.</returns>
        public static string GetCobieParameterName(CobieParameterType paramType, Document doc, out Exception error)
        {
            error = null;
            CheckForCobie();

            var result = string.Empty;
            var errorText = string.Empty;
            // When the method was not found, no call is made and result stays empty.
            if (_getCobieParameter != null)
                switch (paramType)
                {
                    case CobieParameterType.System:
                    case CobieParameterType.Category:
                        result = (string)_getCobieParameter.Invoke(null, new object[] { "COBie.System.Category", doc, errorText });
                        break;
                    case CobieParameterType.Type:
                        result = (string)_getCobieParameter.Invoke(null, new object[] { "COBie.Type.Category", doc, errorText });
                        break;
                    case CobieParameterType.Facility:
                    case CobieParameterType.ComponentDescription:
                        result = (string)_getCobieParameter.Invoke(null, new object[] { "COBie.Facility.Category", doc, errorText });
                        break;
                    case CobieParameterType.Space:
                    case CobieParameterType.SystemDescription:
                        result = (string)_getCobieParameter.Invoke(null, new object[] { "COBie.Space.Category", doc, errorText });
                        break;
                }

            // An empty result always sets error: the not-found message when errorText is empty,
            // otherwise the load-error message formatted with errorText.
            if (string.IsNullOrEmpty(result))
                error = string.IsNullOrEmpty(errorText)
                    ? new Exception(CMResources.Warning_CobieNotFound)
                    : new Exception(string.Format(CMResources.Warning_CobieLoadError, errorText));

            return result;
        }

        private static void CheckForCobie()
        {
            if (_cobieChecked)
                return;

            // Assemblies are matched by the file name of their Location; one whose Location throws
            // is skipped by the empty catch.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                try
                {
                    if (Path.GetFileName(assembly.Location) != "COBieApp.dll")
                        continue;

                    _cobie = assembly;
                    break;
                }
                catch
                {
                    // ignored
                }

            if (_cobie != null)
            {
                // The type and method are looked up by name; GetMethod with only a name finds
                // public methods, and Invoke with a null target needs the method to be static.
                _bridge = _cobie.GetType("DORRENO.COBie.Revit.CMBridge");
                if (_bridge != null)
                    _getCobieParameter = _bridge.GetMethod("GetParameterName");
            }

            _cobieChecked = true;
        }
    }
}
