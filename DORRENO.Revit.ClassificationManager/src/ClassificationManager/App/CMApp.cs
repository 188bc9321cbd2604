/*
 * Registers the add-in with Revit at startup. It hooks assembly resolution, idling and document
 * lifecycle events, creates the external event used for assignment, and builds a ribbon tab with
 * Setup, Assign, Help and About buttons plus an optional debug panel. The manager window held in
 * SharedItems is driven from here. It is hidden when a close leaves no active document. It is
 * shown again on open or create if it was visible at that close. On idle it is refreshed or
 * hidden, depending on whether the active document has a registered manager. Idling also fills the
 * category id map once and clears the pending apply manager ten seconds after the last apply.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using DORRENO.Revit.ClassificationManager.Commands;
using DORRENO.Revit.ClassificationManager.Common;
using DORRENO.Revit.ClassificationManager.Common.Localization;
using Res = DORRENO.Revit.ClassificationManager.Common.Localization.CMResources;

namespace DORRENO.Revit.ClassificationManager.App
{
    /// <summary>
    /// Revit writes no command data to its journal for this application.
    /// </summary>
    [Journaling(JournalingMode.NoCommandData)]
    public class CMApp : IExternalApplication
    {
        /// <summary>
        /// Created once in OnStartup and kept for the session; static so code outside this class
        /// can raise it, which runs ExtEventAssign where Revit allows model changes.
        /// </summary>
        public static ExternalEvent EventAssign { get; private set; }
        /// <summary>
        /// Records whether the manager window was visible when the last document closed; the open
        /// and create handlers reshow the window only when this is true.
        /// </summary>
        private static bool _uiOpenOnDocumentClose;

        // Gets called when Revit ends, accepting or cancelling a proposed application quit.
        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        // Gets called when Revit starts up, before any document is opened.
        public Result OnStartup(UIControlledApplication application)
        {
            // For some reason it doesn't pick the correct ClassificationManager.dll otherwise
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            // Add idling
            application.Idling += Application_Idling;

            // These four handlers keep the manager window in step with documents: closing drops
            // the document's manager, closed hides the window, and opened and created show it
            // again.
            application.ControlledApplication.DocumentClosed += ControlledApplication_DocumentClosed;
            application.ControlledApplication.DocumentOpened += ControlledApplication_DocumentOpened;
            application.ControlledApplication.DocumentCreated += ControlledApplication_DocumentCreated;
            application.ControlledApplication.DocumentClosing += ControlledApplication_DocumentClosing;

            // ExternalEvent.Create needs a valid API context, which OnStartup provides.
            EventAssign = ExternalEvent.Create(new ExtEventAssign());

            // Add a new ribbon panel
            string tabName = Res.Ribbon_TabName;
            // CreateRibbonTab throws when a tab with this name already exists; the exception is
            // ignored so the panel is still added to that tab.
            try
            {
                application.CreateRibbonTab(tabName);
            }
            catch { }

            RibbonPanel ribbonPanel = application.CreateRibbonPanel(tabName, Res.Application_Title_Short);

            // Get this assembly
            // This gets the assembly that this class is loaded from
            string assemblyFile = typeof(CMApp).Assembly.Location;
            // GetDirectoryName gives null for a root or empty path, and Location is empty for an
            // assembly loaded from bytes; either case stops startup because no command or icon
            // path could be built.
            string folder = Path.GetDirectoryName(assemblyFile);
            if (string.IsNullOrEmpty(assemblyFile) || string.IsNullOrEmpty(folder))
            {
                throw new InvalidOperationException("Failed to get executing directory.");
            }

            // setup
            PushButtonData btnSetup = new PushButtonData("Setup", Res.Ribbon_CommandName_Setup, assemblyFile, typeof(CmdSetup).FullName)
            {
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(Path.Combine(folder, "Resources", "Icon_R_Setup_16.png"))),
                LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(Path.Combine(folder, "Resources", "Icon_R_Setup_32.png"))),
                ToolTip = Res.Ribbon_CommandTooltip_Setup,
                AvailabilityClassName = typeof(AvailSetup).FullName,
            };

            // Add contextual help
            btnSetup.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, SharedItems.HelpUrl));

            // manage
            PushButtonData btnManage = new PushButtonData("Assign", Res.Ribbon_CommandName_Assign, assemblyFile, typeof(CmdManager).FullName)
            {
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(Path.Combine(folder, "Resources", "Icon_R_Manager_16.png"))),
                LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(Path.Combine(folder, "Resources", "Icon_R_Manager_32.png"))),
                ToolTip = Res.Ribbon_CommandTooltip_Assign,
                AvailabilityClassName = typeof(AvailManager).FullName,
            };

            // Add contextual help
            btnManage.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, SharedItems.HelpUrl));            

            // help
            PushButtonData btnHelp = new PushButtonData("Help", Res.Ribbon_CommandName_Help, assemblyFile, typeof(CmdHelp).FullName)
            {
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(Path.Combine(folder, "Resources", "Icon_R_Help_16.png"))),
                ToolTip = Res.Ribbon_CommandTooltip_Help
            };

            // about
            PushButtonData btnAbout = new PushButtonData("About", Res.Ribbon_CommandName_About, assemblyFile, typeof(CmdAbout).FullName)
            {
                Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(Path.Combine(folder, "Resources", "Icon_R_About_16.png"))),
                ToolTip = Res.Ribbon_CommandTooltip_About
            };

            // Add contextual help
            btnAbout.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, SharedItems.HelpUrl));

            // Add commands to panel
            ribbonPanel.AddItem(btnSetup);
            ribbonPanel.AddItem(btnManage);
            // Help and About are stacked one above the other in a single slot beside the two large
            // buttons.
            ribbonPanel.AddStackedItems(btnHelp, btnAbout);

            // The debug panel with the schema repair command is added only when this shared flag
            // is set.
            if (SharedItems.ShowDebuggingTools)
            {
                // Add a new ribbon panel
                RibbonPanel ribbonPanelDebugging = application.CreateRibbonPanel(tabName, "CM Debug");

                // schema repair
                PushButtonData btnRepairSchema = new PushButtonData("RemoveSchema", "Repair\nSchema", assemblyFile, typeof(CmdRepairSchema).FullName)
                {
                    Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(Path.Combine(folder, "Resources", "Icon_R_Setup_16.png"))),
                    LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(Path.Combine(folder, "Resources", "Icon_R_Setup_32.png"))),
                    ToolTip = "Attempt to get data from an existing schema in the project, remove the schema, and set up the same data in a new schema.  This should be done on the first model open in the Revit session and with all links unloaded."
                };

                ribbonPanelDebugging.AddItem(btnRepairSchema);
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Runs while the document still exists, so its PathName can still serve as the key for
        /// dropping its manager.
        /// </summary>
        private void ControlledApplication_DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            SharedItems.RemoveManager(e.Document.PathName);
        }

        /// <summary>
        /// Reshows the window only if one exists and it was visible when the last document closed;
        /// otherwise a new document leaves the manager hidden.
        /// </summary>
        private void ControlledApplication_DocumentCreated(object sender, DocumentCreatedEventArgs e)
        {
            // Is the UI Manager Active?
            if (SharedItems.ActiveManagerWindow == null || !_uiOpenOnDocumentClose)
            {
                return;
            }

            SharedItems.ActiveManagerWindow.Show();
            SharedRevit.UpdateManager(e.Document);
        }

        /// <summary>
        /// Same rule as for created documents: a window that was visible comes back and is
        /// refreshed for the document just opened.
        /// </summary>
        private void ControlledApplication_DocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            // Is the UI Manager Active?
            if (SharedItems.ActiveManagerWindow == null || !_uiOpenOnDocumentClose)
            {
                return;
            }

            SharedItems.ActiveManagerWindow.Show();
            SharedRevit.UpdateManager(e.Document);
        }

        /// <summary>
        /// The sender may be the application rather than a UIApplication, so a UIApplication is
        /// wrapped around it when needed.
        /// </summary>
        private void ControlledApplication_DocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            // We need to cast sender to a UI application if possible
            UIApplication uiApp = sender as UIApplication ?? new UIApplication(sender as Autodesk.Revit.ApplicationServices.Application);

            // If we don't have any actual windows, we don't need to hide it
            if (uiApp.ActiveUIDocument != null || SharedItems.ActiveManagerWindow == null)
            {
                // Another document is still active, or there is no window to hide.
                return;
            }

            // Visibility is saved before hiding so the open and create handlers know whether to
            // bring the window back.
            _uiOpenOnDocumentClose = SharedItems.ActiveManagerWindow.Visibility == System.Windows.Visibility.Visible;
            SharedItems.ActiveManagerWindow.Hide();
        }

        /// <summary>
        /// Revit calls this repeatedly while idle, so each step is guarded and does work only when
        /// its condition holds.
        /// </summary>
        private void Application_Idling(object sender, IdlingEventArgs e)
        {
            // We need to cast sender to a UI application if possible
            UIApplication uiApp = sender as UIApplication ?? new UIApplication(sender as Autodesk.Revit.ApplicationServices.Application);

            // The map is filled once per session, from the first active document seen while the
            // map is empty; later documents reuse it.
            if (SharedItems.CategoryIdMap.Count == 0 && uiApp.ActiveUIDocument != null)
            {
                // try each and store to CategoryIdMap because we'll need it later
                foreach (Category c in uiApp.ActiveUIDocument.Document.Settings.Categories)
                {
                    SharedItems.CategoryIdMap.Add(c.Id.IntegerValue, c.Name);
                }

                // Now, try to manually add in the conduit category too
                if (!SharedItems.CategoryIdMap.ContainsKey((int)BuiltInCategory.OST_Conduit))
                {
                    // So, we haven't added this from the Settings, let's try to find and add it
                    Category cat = uiApp.ActiveUIDocument.Document.Settings.Categories.get_Item(BuiltInCategory.OST_Conduit);
                    // The null check covers a document where the conduit category cannot be found.
                    if (cat != null)
                    {
                        SharedItems.CategoryIdMap.Add(cat.Id.IntegerValue, cat.Name);
                    }
                }
            }

            // Check Manager
            if (SharedItems.ActiveManagerWindow != null && SharedItems.ActiveManagerWindow.Visibility == System.Windows.Visibility.Visible && uiApp.ActiveUIDocument != null)
            {
                // Managers are looked up by document path; switching to a document without one
                // hides the window instead of refreshing it.
                if (SharedItems.GetManager(uiApp.ActiveUIDocument.Document.PathName) != null)
                {
                    SharedRevit.UpdateManager(uiApp.ActiveUIDocument.Document);
                }
                else
                {
                    // No windows on this document, hide the manager
                    SharedItems.ActiveManagerWindow.Hide();
                }
            }

            // Check Assignment timer, but only if we have one
            if (ExtEventAssign.LastApplyTime != DateTime.MinValue && (DateTime.Now - ExtEventAssign.LastApplyTime).TotalSeconds > 10 &&
                ExtEventAssign.ApplyManager != null)
            {
                // Clears the manager held for applying once more than ten seconds have passed
                // since the last apply: an apply at t = 0 s is cleared on the first idle at t =
                // 10.5 s. A LastApplyTime of MinValue means nothing has been applied.
                ExtEventAssign.ApplyManager = null;
            }
        }

        /// <summary>
        /// Marks the literal strings in this method as not meant for translation.
        /// </summary>
        [Localizable(false)]
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Dependencies are looked up only in the folder that holds this add-in's own assembly.
            string folder = Path.GetDirectoryName(typeof(CMApp).Assembly.Location);

            // Needs a full display name such as "ClassificationManager, Version=…,
            // Culture=neutral"; a bare name without a comma is left to the runtime.
            if (string.IsNullOrEmpty(args.Name) || !args.Name.Contains(","))
            {
                // Returning null hands the request back to the runtime's normal resolution
                // failure.
                return null;
            }

            int index = args.Name.IndexOf(",", StringComparison.Ordinal);
            // An index of 0 would leave an empty simple name.
            if (index <= 0 || string.IsNullOrEmpty(folder))
            {
                return null;
            }

            // For the example name, the text before the first comma gives
            // "ClassificationManager.dll".
            string filename = args.Name.Substring(0, index) + ".dll";

            string path = Path.Combine(folder, filename);
            if (!File.Exists(path))
            {
                return null;
            }

            // The requested version and culture are not compared; the file found in the add-in
            // folder is loaded as is.
            return Assembly.LoadFrom(path);
        }

    }
}
