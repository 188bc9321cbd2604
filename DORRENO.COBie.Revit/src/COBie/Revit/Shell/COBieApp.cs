/*
 * Sets up the add-in when Revit starts. It first hooks assembly resolution so that dependent DLLs
 * load from the add-in's own folder. It then builds a ribbon tab and panel whose push buttons each
 * name a command class in this assembly. It wires the SharedData request events to handlers that
 * fill shared values from SharedRevit.MyXS, the storage object for the current document. When that
 * document closes, the DocumentClosing handler drops the cached object so it is not reused for a
 * document that is gone.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using DORRENO.COBie.Core;
using DORRENO.COBie.Core.Contacts;
using DORRENO.COBie.Core.Localization;

namespace DORRENO.COBie.Revit.Shell
{
    /// <summary>
    /// The journaling attribute tells Revit not to record command data for this application in its
    /// journal.
    /// </summary>
    [Autodesk.Revit.Attributes.Journaling(Autodesk.Revit.Attributes.JournalingMode.NoCommandData)]
    public class COBieApp : IExternalApplication
    {

        /// <summary>
        /// Nothing is torn down here; the event handlers added in OnStartup stay attached until the
        /// session ends.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }
        public Result OnStartup(UIControlledApplication application)
        {
            // Hooked before anything else, so assemblies needed later in startup and by the
            // commands can resolve from the add-in folder.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            // CreateRibbonTab throws if a tab with this name already exists, so the exception is
            // logged and startup goes on to add the panel to that tab.
            try
            {
                application.CreateRibbonTab(CobieResources.Application_TabName);
            }
            catch (Exception e)
            {
                SharedData.Log.AddLine(string.Format("Exception creating ribbon tab: {0}",e), true);
            }
            // The panel is titled with the short application title; every button below is added to
            // it.
            var cobieTab = application.CreateRibbonPanel(CobieResources.Application_TabName, CobieResources.Application_Title_Short);

            // The core raises these events when it needs values; each handler reads
            // SharedRevit.MyXS, so a storage object must already be set for the active document
            // when they fire.
            SharedData.GetClassificationManagerProperties += SharedData_GetClassificationManagerProperties;
            SharedData.GetContactOptions += SharedData_GetContactOptions;
            SharedData.UpdateMappingType += SharedData_UpdateMappingType;

            // The full path of this assembly is what each button names as its assembly; Revit
            // loads the command class given by FullName from it.
            var commandClasses = typeof(COBieApp).Assembly.Location;
            var execPath = Path.GetDirectoryName(typeof (COBieApp).Assembly.Location);
            // GetDirectoryName yields null or empty for a root path; startup then fails, but the
            // event hooks above are already in place.
            if (string.IsNullOrEmpty(execPath))
            {
                throw new InvalidOperationException("Failed to get executing directory");
            }
            // Icons are read from a Resources folder next to the add-in DLL, so the images must
            // ship alongside it.
            var resourceDirectory = Path.Combine(execPath, "Resources");

            // Revit asks the class named by AvailabilityClassName whether the button is enabled;
            // most buttons use AvailProjectOnly.
            var btnSetup = new PushButtonData("Setup", CobieResources.Label_SetupProject, commandClasses,
                                              typeof(CmdSetup).FullName)
            {
                Image = new BitmapImage(new Uri(Path.Combine(resourceDirectory, "Icon_R_Setup_16.png"), UriKind.Absolute)),
                LargeImage = new BitmapImage(new Uri(Path.Combine(resourceDirectory, "Icon_R_Setup_32.png"), UriKind.Absolute)),
                ToolTip = CobieResources.Label_SetupTooltip,
                AvailabilityClassName = typeof(AvailProjectOnly).FullName
            };
            // The contextual help opens SharedData.HelpLink as a URL when the user asks for help
            // on this button.
            btnSetup.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, SharedData.HelpLink));

            var btnContact = new PushButtonData("Contacts", CobieResources.Label_Contacts, commandClasses,
                                                typeof(CmdContacts).FullName)
            {
                Image = new BitmapImage(new Uri(Path.Combine(resourceDirectory, "Icon_R_Contacts_16.png"), UriKind.Absolute)),
                LargeImage = new BitmapImage(new Uri(Path.Combine(resourceDirectory, "Icon_R_Contacts_32.png"), UriKind.Absolute)), 
                ToolTip = CobieResources.Label_ContactsTooltip,
                AvailabilityClassName = typeof(AvailProjectOnly).FullName
            };
            btnContact.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, SharedData.HelpLink));

            // Import and Export set only a small image, because they are stacked later and a
            // stacked button shows only its 16-pixel image.
            var btnImport = new PushButtonData("Import", CobieResources.Label_Import, commandClasses,
                                               typeof(CmdImportSettings).FullName)
            {
                Image =
                    new BitmapImage(new Uri(Path.Combine(resourceDirectory, "Icon_R_Import_16.png"),
                                            UriKind.Absolute)),
                ToolTip = CobieResources.Label_Import_Tooltip,
                AvailabilityClassName = typeof(AvailProjectOnly).FullName
            };
            btnImport.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, SharedData.HelpLink));

            var btnExport = new PushButtonData("Export", CobieResources.Label_Export, commandClasses,
                                               typeof(CmdExportSettings).FullName)
            {
                Image = new BitmapImage(new Uri(Path.Combine(resourceDirectory, "Icon_R_Export_16.png"),UriKind.Absolute)),
                ToolTip = CobieResources.Label_ExportTooltip,
                AvailabilityClassName = typeof(AvailProjectOnly).FullName
            };
            btnExport.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, SharedData.HelpLink));

            var btnZones = new PushButtonData("Zones", CobieResources.Label_Zones, commandClasses, typeof(CmdZones).FullName)
            {
                Image = new BitmapImage(new Uri(Path.Combine(resourceDirectory, "Icon_R_Zones_16.png"), UriKind.Absolute)),
                LargeImage = new BitmapImage(new Uri(Path.Combine(resourceDirectory, "Icon_R_Zones_32.png"), UriKind.Absolute)),
                ToolTip = CobieResources.Label_ZonesTooltip,
                AvailabilityClassName = typeof(AvailProjectOnly).FullName
            };
            btnZones.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, SharedData.HelpLink));

            var btnSelect = new PushButtonData("Select", CobieResources.Label_Select, commandClasses, typeof(CmdSelect).FullName)
            {
                Image = new BitmapImage(new Uri(Path.Combine(resourceDirectory, "Icon_R_Select_16.png"), UriKind.Absolute)),
                LargeImage = new BitmapImage(new Uri(Path.Combine(resourceDirectory, "Icon_R_Select_32.png"), UriKind.Absolute)),
                ToolTip = CobieResources.Label_SelectTooltip,
                AvailabilityClassName = typeof(AvailProjectOnly).FullName
            };
            btnSelect.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, SharedData.HelpLink));

            var btnUpdate = new PushButtonData("Update", CobieResources.Label_Update, commandClasses, typeof (CmdUpdate).FullName)
            {
                Image = new BitmapImage(new Uri(Path.Combine(resourceDirectory, "Icon_R_Update_16.png"), UriKind.Absolute)),
                LargeImage = new BitmapImage(new Uri(Path.Combine(resourceDirectory, "Icon_R_Update_32.png"), UriKind.Absolute)),
                ToolTip = CobieResources.Label_UpdateTooltip,
                AvailabilityClassName = typeof(AvailProjectOnly).FullName
            };
            btnUpdate.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, SharedData.HelpLink));

            var btnCreateSpreadsheet = new PushButtonData("CreateSpreadsheet", CobieResources.Label_CreateSpreadsheetRibbon, commandClasses,
                                                          typeof (CmdExport).FullName)
            {
                Image = new BitmapImage(new Uri(Path.Combine(resourceDirectory, "Icon_R_Create_16.png"), UriKind.Absolute)),
                LargeImage = new BitmapImage(new Uri(Path.Combine(resourceDirectory, "Icon_R_Create_32.png"), UriKind.Absolute)),
                ToolTip = CobieResources.Label_CreateSpreadsheetRibbonTooltip,
                AvailabilityClassName = typeof(AvailProjectOnly).FullName
            };
            btnCreateSpreadsheet.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, SharedData.HelpLink));

            // Family setup uses AvailAlways instead of AvailProjectOnly, and it reuses the project
            // setup tooltip.
            var cmdFamilySetup = new PushButtonData("FamilySetup",
                                                    CobieResources.Label_SetupFamiliesRibbon, commandClasses,
                                                    typeof(CmdFamilySetup).FullName)
            {
                Image = new BitmapImage(new Uri(Path.Combine(resourceDirectory, "Icon_R_FamilySetup_16.png"), UriKind.Absolute)),
                LargeImage = new BitmapImage(new Uri(Path.Combine(resourceDirectory, "Icon_R_FamilySetup_32.png"), UriKind.Absolute)),
                ToolTip = CobieResources.Label_SetupTooltip,
                AvailabilityClassName = typeof(AvailAlways).FullName
            };
            cmdFamilySetup.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, SharedData.HelpLink));

            // Help and About have no contextual help set; they are stacked as the last group on
            // the panel.
            var cmdHelp = new PushButtonData("Help", CobieResources.Label_Help_Help, commandClasses, typeof (CmdHelp).FullName)
            {
                Image = new BitmapImage(new Uri(Path.Combine(resourceDirectory, "Icon_R_Help_16.png"), UriKind.Absolute)),
                ToolTip = CobieResources.Label_HelpTooltip,
                AvailabilityClassName = typeof(AvailAlways).FullName
            };

            var cmdAbout = new PushButtonData("About", CobieResources.Label_Help_About, commandClasses, typeof (CmdAbout).FullName)
            {
                Image = new BitmapImage(new Uri(Path.Combine(resourceDirectory, "Icon_R_About_16.png"), UriKind.Absolute)),
                ToolTip = CobieResources.Label_AboutTooltip,
                AvailabilityClassName = typeof(AvailAlways).FullName
            };

            // The order of these calls sets the left-to-right layout, and the separators split it
            // into groups.
            cobieTab.AddItem(cmdFamilySetup);
            cobieTab.AddSeparator();
            cobieTab.AddItem(btnSetup);
            cobieTab.AddItem(btnContact);
            // AddStackedItems puts the two buttons one above the other in a single column.
            cobieTab.AddStackedItems(btnImport, btnExport);
            cobieTab.AddSeparator();
            cobieTab.AddItem(btnZones);
            cobieTab.AddItem(btnSelect);
            cobieTab.AddItem(btnUpdate);
            cobieTab.AddSeparator();
            cobieTab.AddItem(btnCreateSpreadsheet);
            cobieTab.AddSeparator();
            cobieTab.AddStackedItems(cmdHelp, cmdAbout);

            // This subscription lets the cached storage object be cleared when its document
            // closes.
            application.ControlledApplication.DocumentClosing += ControlledApplication_DocumentClosing;

            return Result.Succeeded;
        }

        /// <summary>
        /// Localizable(false) marks the strings in this handler as not meant for translation.
        /// </summary>
        [Localizable(false)]
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            var execPath = Path.GetDirectoryName(typeof(COBieApp).Assembly.Location);
            if (string.IsNullOrEmpty(args.Name) || !args.Name.Contains(","))
            {
                return null;
            }
            // For "Foo.Bar, Version=..." the comma is at index 7, which gives the file name
            // "Foo.Bar.dll".
            var n = args.Name.IndexOf(",", StringComparison.Ordinal);
            // An index of 0 means the name starts with a comma and has no simple name to use.
            if (n <= 0 || string.IsNullOrEmpty(execPath))
            {
                return null;
            }
            var name = args.Name.Substring(0, n) + ".dll";
            var loc = Path.Combine(execPath, name);
            // Returning null lets the runtime go on with its usual failure when the DLL is not
            // beside the add-in.
            if (!File.Exists(loc))
            {
                return null;
            }

            // LoadFrom loads the file from the add-in folder.
            return Assembly.LoadFrom(loc);
        }

        /// <summary>
        /// Sets IdIsMapped to true only when the ID type in the stored settings is Mapped.
        /// </summary>
        void SharedData_UpdateMappingType()
        {
            SharedData.IdIsMapped = SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap).IDType == Core.Enums.IDStyle.Mapped;
        }

        /// <summary>
        /// Replaces ContactOptions with the email text of every stored contact, in stored order.
        /// </summary>
        void SharedData_GetContactOptions()
        {
            SharedData.ContactOptions = SharedRevit.MyXS.GetContactVM(SharedRevit.ParamMap).Contacts.Select(x => x.EmailText).ToList();
        }

        /// <summary>
        /// Copies the current connection state and feedback of CMBridge into the shared values.
        /// </summary>
        void SharedData_GetClassificationManagerProperties()
        {
            SharedData.IsCmEnabled = CMBridge.HasClassificationManagerConnection;
            SharedData.CmFeedback = CMBridge.ConnectionFeedback;
        }

        /// <summary>
        /// The match is by path name, and an unsaved document's PathName is empty, so it matches a
        /// stored path that is also empty.
        /// </summary>
        void ControlledApplication_DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            if (SharedRevit.MyXS != null && SharedRevit.MyXS.DocumentPath == e.Document.PathName)
            {
                SharedRevit.MyXS = null;
            }
        }

    }
}
