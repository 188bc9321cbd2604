/*
 * Adds the COBie type parameters to one or more family documents and fills in the name, category
 * and description of each type. Execute asks whether to process the active family or a folder,
 * then runs SetupFamilies while a modeless progress window is shown. SetupFamilies points Revit's
 * shared parameter file at the add-in's bundled file and loads its definitions. It then opens each
 * family, or uses the active one, runs SetupFamily on it, and saves and closes the families it
 * opened. SetupFamily rebinds the static SharedRevit storage and ParamMap to each family, and
 * SetTypeValue reads that same ParamMap. Error texts from all families are collected in one list
 * and shown together at the end.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIT.GraphicElements;
using DORRENO.COBie.Core;
using DORRENO.COBie.Core.Localization;
using DORRENO.COBie.Core.Settings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace DORRENO.COBie.Revit.Shell
{
    /// <summary>
    /// Adds the COBie type parameters to the current family or to the families of a folder and sets, for every family type,
    /// the COBie type name, category and description from the settings in the family's COBie storage.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdFamilySetup : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // ActiveUIDocument is null when no document is open; in that case only the folder
            // option is enabled.
            Document doc = commandData.Application.ActiveUIDocument?.Document;
            // ChooseFamilies returns a null folder when the active family was chosen.
            if (!ChooseFamilies(doc != null && doc.IsFamilyDocument, out string folder))
            {
                return Result.Cancelled;
            }

            Dlg_Progress dlg = new Dlg_Progress();
            WindowInteropHelper helper = new WindowInteropHelper(dlg);
            // Giving Revit's main window as owner keeps the progress window above Revit.
            helper.Owner = Process.GetCurrentProcess().MainWindowHandle;
            // Show is non-modal, so SetupFamilies runs on this thread while the window stays open.
            dlg.Show();
            SetupFamilies(commandData.Application, folder, dlg.UpdateProgress);
            dlg.Close();
            return Result.Succeeded;
        }

        /// <summary>
        /// The families to update: the current family (folder null) or the families of a chosen folder; false when cancelled.
        /// </summary>
        private static bool ChooseFamilies(bool isFamilyDocument, out string folder)
        {
            // There are three outcomes: null means cancelled (Cancel or the window was closed), an
            // empty string means the current family, and a path means a folder.
            string chosen = null;
            Window wnd = new Window
            {
                Title = CobieResources.Label_SetupFamiliesRibbon,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false
            };
            StackPanel root = new StackPanel { Margin = new Thickness(12) };
            root.Children.Add(new TextBlock { Text = CobieResources.Label_FamilySetupDescription });
            root.Children.Add(new TextBlock { Text = CobieResources.Label_FamiliesToUpdate, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 8, 0, 0) });
            // Processing only the current family makes sense when the active document is a family.
            BitButton current = new BitButton { Content = CobieResources.Label_CurrentFamilyOnly, IsEnabled = isFamilyDocument, Margin = new Thickness(0, 8, 0, 0) };
            current.Click += (s, e) =>
            {
                chosen = string.Empty;
                wnd.Close();
            };
            BitButton directory = new BitButton { Content = CobieResources.Label_FamilyDirectory, Margin = new Thickness(0, 8, 0, 0) };
            directory.Click += (s, e) =>
            {
                var browse = new System.Windows.Forms.FolderBrowserDialog { Description = CobieResources.Label_FamilyFolderBrowseTitle };
                // If the folder browser is cancelled, the choice window stays open so the user can
                // pick again.
                if (browse.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    chosen = browse.SelectedPath;
                    wnd.Close();
                }
            };
            root.Children.Add(current);
            root.Children.Add(directory);
            // IsCancel lets this button, or Esc, close the window without setting chosen, which
            // yields a cancel.
            root.Children.Add(new BitButton { Content = CobieResources.Label_Cancel, IsCancel = true, Margin = new Thickness(0, 8, 0, 0) });
            wnd.Content = root;
            WindowInteropHelper helper = new WindowInteropHelper(wnd);
            helper.Owner = Process.GetCurrentProcess().MainWindowHandle;
            wnd.ShowDialog();
            // The empty-string marker for the current family becomes the null folder that
            // SetupFamilies expects.
            folder = string.IsNullOrEmpty(chosen) ? null : chosen;
            return chosen != null;
        }

        /// <summary>
        /// Sets up the active family (folder null) or every family of the folder, which is saved and closed, and reports the
        /// result. progress takes the step's percentage and text and the overall percentage and text.
        /// </summary>
        internal static void SetupFamilies(UIApplication app, string folder, Action<double, string, double, string> progress)
        {
            // The check applies only in folder mode; a null folder means the active family.
            if (folder != null && !Directory.Exists(folder))
            {
                AutodeskMessagebox.Show(CobieResources.Application_Title_Short, CobieResources.Warning_InvalidPathTitle, CobieResources.Warning_InvalidPathFamilies,
                    AutodeskMessagebox.AutodeskMessageboxImages.Warning);
                return;
            }

            // A single null entry stands for the active document, so one loop handles both modes.
            // GetFiles searches only the top folder, and an empty folder gives no iterations and
            // then the success message.
            List<string> paths = folder == null ? new List<string> { null } : Directory.GetFiles(folder, "*.rfa").ToList();
            // The user's own shared parameter file path is kept so it can be put back after the
            // bundled file has been read.
            string origSharedParamFile = app.Application.SharedParametersFilename;
            List<ExternalDefinition> definitions;
            try
            {
                // The bundled file lives in a Resources folder next to the add-in assembly. A null
                // directory throws, and the catch turns that into the message below.
                app.Application.SharedParametersFilename = Path.Combine(Path.GetDirectoryName(typeof(CmdFamilySetup).Assembly.Location) ?? throw new InvalidOperationException("Failed to get executing directory"), "Resources", "COBie Extension Shared Parameters.txt");
                // The definitions of all groups are flattened into one list, which SetupFamily
                // searches by name.
                definitions = app.Application.OpenSharedParameterFile().Groups.SelectMany(x => x.Definitions).Cast<ExternalDefinition>().ToList();
            }
            catch (Exception e)
            {
                // The original path is restored here as well, because this path returns before the
                // restore at the end.
                app.Application.SharedParametersFilename = origSharedParamFile;
                AutodeskMessagebox.Show(CobieResources.Application_Title_Short, CobieResources.Warning_FailedTitle, string.Format(CobieResources.Warning_SharedParameterFileFailed, e.Message),
                    AutodeskMessagebox.AutodeskMessageboxImages.Error);
                return;
            }

            List<string> errors = new List<string>();
            for (int i = 0; i < paths.Count; i++)
            {
                string name = paths[i] == null ? app.ActiveUIDocument.Document.Title : Path.GetFileNameWithoutExtension(paths[i]);
                // The step bar is reset for each family, and the overall bar shows finished
                // families; with 4 files and i = 1 it shows 25.
                progress(0, CobieResources.ProgressSteps_ProcessingFamily + ": " + name, 100d * i / paths.Count, CobieResources.ProgressSteps_ProcessingFamilies);
                Document famDoc;
                try
                {
                    // In current-family mode the active document is used and is never closed.
                    famDoc = paths[i] == null ? app.ActiveUIDocument.Document : app.Application.OpenDocumentFile(paths[i]);
                }
                catch (Exception e)
                {
                    errors.Add(name + ": " + CobieResources.Warning_FamilyOpenFailed + " " + e.Message);
                    // A family that failed to open is skipped, so nothing is closed for it.
                    continue;
                }

                try
                {
                    // An exception here leaves SetupFamily's using block, which disposes the
                    // uncommitted transaction so Revit rolls it back; the family is still closed
                    // below.
                    SetupFamily(famDoc, definitions, name, errors, progress);
                }
                catch (Exception e)
                {
                    errors.Add(name + ": " + e.Message);
                }

                if (paths[i] != null)
                {
                    // Close(true) saves the family, including changes from a successful
                    // SetupFamily, before closing it.
                    famDoc.Close(true);
                }
            }

            app.Application.SharedParametersFilename = origSharedParamFile;
            progress(100, CobieResources.ProgressSteps_Finalizing, 100, CobieResources.ProgressSteps_ProcessingFamilies);
            if (errors.Count == 0)
            {
                AutodeskMessagebox.Show(CobieResources.Application_Title_Short, CobieResources.Label_SuccessTitle, CobieResources.Label_FamilyUpdateSuccess);
                return;
            }

            // Each error has its own line and is prefixed with the family name.
            AutodeskMessagebox.Show(CobieResources.Application_Title_Short, CobieResources.Warning_FamilyProcessErrors, string.Join("\r\n", errors),
                AutodeskMessagebox.AutodeskMessageboxImages.Warning);
        }

        /// <summary>
        /// Adds the COBie type parameters the family lacks and sets the COBie type name, category and description of each type,
        /// with the settings and parameter map of the family's own COBie storage.
        /// </summary>
        private static void SetupFamily(Document famDoc, List<ExternalDefinition> definitions, string name, List<string> errors, Action<double, string, double, string> progress)
        {
            // As in the other commands, the storage is bound before the map is read. The static
            // ParamMap is replaced for each family, so SetTypeValue sees this family's mappings.
            SharedRevit.SetXsDocument(famDoc);
            SharedRevit.ParamMap = SharedRevit.GetParameterMap(famDoc, SharedRevit.MyXS);
            SettingManager settings = SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap);
            FamilyManager fm = famDoc.FamilyManager;
            // Adding parameters and setting values through FamilyManager needs an open
            // transaction; everything for one family is committed together.
            using (Transaction t = new Transaction(famDoc, CobieResources.TransactionName_SetParameters))
            {
                t.Start();
                // Only type mappings without a custom mapping are created, and each is looked up
                // by its root parameter name.
                foreach (ParameterMapping pMap in SharedRevit.ParamMap.Mappings.Where(x => !x.IsInstance && !x.HasCustomMapping))
                {
                    if (fm.get_Parameter(pMap.RootParameterName) != null)
                    {
                        // Parameters the family already has are left as they are.
                        continue;
                    }

                    ExternalDefinition def = definitions.FirstOrDefault(x => x.Name == pMap.RootParameterName);
                    if (def == null)
                    {
                        errors.Add(name + ": " + pMap.RootParameterName + ": " + CobieResources.Warning_SharedParameterNotFound);
                        continue;
                    }

                    try
                    {
                        // Each parameter is added as a type parameter (isInstance false) in the
                        // Data group. A failure is recorded, and the loop goes on with the next
                        // mapping.
                        fm.AddParameter(def, BuiltInParameterGroup.PG_DATA, false);
                    }
                    catch (Exception e)
                    {
                        errors.Add(name + ": " + pMap.RootParameterName + ": " + CobieResources.Warning_ParameterAddFailedFamily + " " + e.Message);
                    }
                }

                progress(50, CobieResources.ProgressSteps_SettingTypes, -1, null);
                // A family may lack the built-in description parameter, in which case this is
                // null.
                FamilyParameter description = fm.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION);
                // An unsaved family has an empty PathName, so a placeholder text is used in the
                // default description.
                string familyName = string.IsNullOrEmpty(famDoc.PathName) ? CobieResources.DefaultText_UnsavedFile : Path.GetFileNameWithoutExtension(famDoc.PathName);
                // FamilyManager.Set writes to the current type, so the loop switches types; the
                // original type is saved here and restored after the loop.
                FamilyType currentType = fm.CurrentType;
                foreach (FamilyType type in fm.Types)
                {
                    fm.CurrentType = type;
                    SetTypeValue(fm, "COBie.Type.Name", SharedRevit.ConstructName(type, settings.NamingType, settings, famDoc), name, errors);
                    SetTypeValue(fm, "COBie.Type.Category", SharedRevit.GetExportCategory(type, settings, famDoc), name, errors);
                    // The default description joins the family and type names, so family "Door"
                    // with type "900x2100" gives "Door_900x2100".
                    string typeDescription = familyName + @"_" + type.Name;
                    if (settings.UseDescFromTypeProps)
                    {
                        // With UseDescFromTypeProps the type's own raw description value is used
                        // instead, or an empty string if the family has no description parameter.
                        typeDescription = description != null ? SharedRevit.GetParameterRawValue(description, type) : string.Empty;
                    }

                    SetTypeValue(fm, "COBie.Type.Description", typeDescription, name, errors);
                }

                fm.CurrentType = currentType;
                t.Commit();
            }
        }

        /// <summary>
        /// Sets the family parameter a root parameter is mapped to on the current type; a parameter that cannot hold text, or a
        /// mapping of several parameters (as Update refuses it: its first parameter would be overwritten), is reported.
        /// </summary>
        private static void SetTypeValue(FamilyManager fm, string rootParameterName, string value, string name, List<string> errors)
        {
            // The check covers mappings with more than one parameter field. A missing mapping
            // makes the comparison null > 1, which is false, so execution falls through to the
            // lookup.
            if (SharedRevit.ParamMap.Mappings.FirstOrDefault(x => x.RootParameterName == rootParameterName)?.Fields.Count(x => x.IsParameter) > 1)
            {
                string multi = name + ": " + rootParameterName + ": " + CobieResources.Warning_MulitpleMappingsNotSupported;
                // SetTypeValue runs once per type, so without this check the same message would
                // repeat for every type.
                if (!errors.Contains(multi))
                {
                    errors.Add(multi);
                }

                return;
            }

            // GetSingleParamName resolves the root name to the mapped family parameter. If that
            // parameter does not exist, for example because adding it failed and was already
            // reported, nothing is set.
            FamilyParameter p = fm.get_Parameter(SharedRevit.ParamMap.GetSingleParamName(rootParameterName));
            if (p == null)
            {
                return;
            }

            string err;
            switch (p.StorageType)
            {
                case StorageType.String:
                    // A null value is stored as an empty string.
                    fm.Set(p, value ?? string.Empty);
                    return;

                case StorageType.Double:
                    err = name + ": " + p.Definition.Name + ": " + CobieResources.Warning_FamilyParameterMismatchDouble;
                    break;

                default:
                    err = name + ": " + p.Definition.Name + ": " + CobieResources.Warning_FamilyParameterStorageType;
                    break;
            }

            // Mismatch messages are also kept to one per family and parameter, although each type
            // reaches this point.
            if (!errors.Contains(err))
            {
                errors.Add(err);
            }
        }
    }
}
