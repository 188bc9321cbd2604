/*
 * Registers a Revit external application. On startup it routes failed assembly loads to the
 * add-in's own folder, initializes logging, and builds a ribbon tab and panel. The panel holds
 * buttons for configuring, running a check, viewing a report, help and about. Each button names a
 * command class in this same assembly by full type name, plus an availability class that decides
 * when the button is enabled. Icons are read from a Resources folder beside the DLL. A second
 * panel holding the configurator button is added only when the shared setup info asks for it.
 */
#region Namespaces

using System;
using System.Windows.Media.Imaging;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using DORRENO.Revit.ModelChecker.MCCommon;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommands.ExCommands;
using DORRENO.Revit.ModelChecker.MCCommands.Availability;
using System.IO;
using System.Reflection;

#endregion

namespace DORRENO.Revit.ModelChecker.MCShell
{
   /// <summary>
   /// Tells Revit not to write command data for this application into its journals.
   /// </summary>
   [Autodesk.Revit.Attributes.Journaling(Autodesk.Revit.Attributes.JournalingMode.NoCommandData)]
   public class MCApp : IExternalApplication
   {
      /// <summary>
      /// Nothing is released here; the assembly resolve handler attached at startup stays
      /// registered for the rest of the session.
      /// </summary>
      public Result OnShutdown(UIControlledApplication application)
      {
         return Result.Succeeded;
      }

      /// <summary>
      /// Executed when Revit starts, add-in configuration, add the ribbon.
      /// </summary>
      public Result OnStartup(UIControlledApplication application)
      {
         // Resolve assemblies
         AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

         // Initialize logging
         SharedData.InitializeLogging(false);

         // The same localized tab name is used for tab creation and for every panel below, so all
         // panels land on one tab.
         string tabName = MCResources.Application_TabName;

         // 'Ribbon tab name is already used, ignore'
         try
         {
            // Creating a tab that already exists throws. The empty catch swallows that and any
            // other failure, and the panel creation that follows relies on the tab being present.
            application.CreateRibbonTab(tabName);
         }
         catch
         {
         }

         Autodesk.Revit.UI.RibbonPanel panel = application.CreateRibbonPanel(tabName, SharedData.NamePanel);

         // Get executing directory paths
         string dllLocation = typeof(MCApp).Assembly.Location;
         // Both the assembly path and its directory are checked before use, since every button and
         // icon path below is built from them.
         string dllDir = Path.GetDirectoryName(dllLocation);
         if (string.IsNullOrEmpty(dllDir) || string.IsNullOrEmpty(dllLocation))
            throw new InvalidOperationException("Failed to get executing directory and dll");

         // All icon files are expected in a Resources subfolder next to the DLL.
         string rscDir = Path.Combine(dllDir, "Resources");

         // Create Config Button
         PushButtonData buttonConfig = new PushButtonData("Setup", MCResources.Ribbon_Config_Title, dllLocation, typeof(CmdConfigure).FullName); 
         // The 16-pixel image is the small icon and the 32-pixel image is the large one shown when
         // the button stands alone on the panel.
         buttonConfig.Image = new BitmapImage(new Uri(Path.Combine(rscDir, "Icon_R_Config_16.png"), UriKind.Absolute));
         buttonConfig.LargeImage = new BitmapImage(new Uri(Path.Combine(rscDir, "Icon_R_Config_32.png"), UriKind.Absolute));
         buttonConfig.ToolTip = MCResources.Ribbon_Config_Tooltip;
         // Revit creates this class by its full name to decide whether the button is enabled.
         buttonConfig.AvailabilityClassName = typeof(AvailConfig).FullName;
         // Config, Run and View share one help URL taken from the setup info.
         buttonConfig.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, SharedData.SetupInfo.HelpFile));

         // Create Run Button         
         PushButtonData buttonRun = new PushButtonData("Run", MCResources.Ribboon_Run_Title, dllLocation, typeof(CmdRunCheck).FullName);
         buttonRun.Image = new BitmapImage(new Uri(Path.Combine(rscDir, "Icon_R_Run_16.png"), UriKind.Absolute));
         buttonRun.LargeImage = new BitmapImage(new Uri(Path.Combine(rscDir, "Icon_R_Run_32.png"), UriKind.Absolute));
         buttonRun.ToolTip = MCResources.Ribbon_Run_Tooltip;
         buttonRun.AvailabilityClassName = typeof(AvailRun).FullName;
         buttonRun.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, SharedData.SetupInfo.HelpFile));

         // Create View Button 
         PushButtonData buttonView = new PushButtonData("ViewReport", MCResources.Ribbon_View_Title, dllLocation, typeof(CmdViewReport).FullName);
         buttonView.Image = new BitmapImage(new Uri(Path.Combine(rscDir, "Icon_R_Report_16.png"), UriKind.Absolute));
         buttonView.LargeImage = new BitmapImage(new Uri(Path.Combine(rscDir, "Icon_R_Report_32.png"), UriKind.Absolute));
         buttonView.ToolTip = MCResources.Ribbon_View_Tooltip;
         buttonView.AvailabilityClassName = typeof(AvailView).FullName;
         buttonView.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, SharedData.SetupInfo.HelpFile));

         // Help and About get only small images because they are shown stacked, and both use the
         // same availability class.
         PushButtonData buttonHelp = new PushButtonData("Help", MCResources.Ribbon_Help_Title, dllLocation, typeof(CmdHelp).FullName);
         buttonHelp.Image = new BitmapImage(new Uri(Path.Combine(rscDir, "Icon_R_Help_16.png"), UriKind.Absolute));
         buttonHelp.ToolTip = MCResources.Ribbon_Help_Tooltip;
         buttonHelp.AvailabilityClassName = typeof(AvailAbout).FullName;

         PushButtonData buttonAbout = new PushButtonData("AboutMC", MCResources.Ribbon_About_Title, dllLocation, typeof(CmdAbout).FullName);
         buttonAbout.Image = new BitmapImage(new Uri(Path.Combine(rscDir, "Icon_R_About_16.png"), UriKind.Absolute));
         buttonAbout.ToolTip = MCResources.Ribbon_About_Tooltip;
         buttonAbout.AvailabilityClassName = typeof(AvailAbout).FullName;

         // Create Configurator Button
         PushButtonData buttonCFG = new PushButtonData("Configurator", MCResources.Ribbon_Configurator_Title, dllLocation, typeof(CmdConfigurator).FullName);
         buttonCFG.Image = new BitmapImage(new Uri(Path.Combine(rscDir, "Icon_R_Configurator_16.png"), UriKind.Absolute));
         buttonCFG.LargeImage = new BitmapImage(new Uri(Path.Combine(rscDir, "Icon_R_Configurator_32.png"), UriKind.Absolute));
         buttonCFG.ToolTip = MCResources.Ribbon_Configurator_Tooltip;
         buttonCFG.AvailabilityClassName = typeof(AvailConfigurator).FullName;

         // Add Buttons To Panel
         panel.AddItem(buttonConfig);
         panel.AddItem(buttonRun);
         panel.AddSeparator();
         panel.AddItem(buttonView);
         panel.AddSeparator();
         // The two buttons are stacked vertically in one panel slot.
         panel.AddStackedItems(buttonHelp, buttonAbout);

         // The configurator button is always built, but only gets its own panel when the setup
         // info enables it.
         if (SharedData.SetupInfo.ShowConfigurator)
         {
            RibbonPanel toolConfigrator = application.CreateRibbonPanel(tabName, MCResources.Ribbon_Configurator_PanelTitle);
            toolConfigrator.AddItem(buttonCFG);
         }
         return Result.Succeeded;
      }

      // Try to resolve assemblies (apart from the initial startup assemblies)
      private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
      {
         string dllDir = Path.GetDirectoryName(typeof(MCApp).Assembly.Location);

         // Returning null leaves the load to other handlers or lets it fail as usual; a name
         // without a comma is not treated as a full assembly name.
         if (string.IsNullOrEmpty(args.Name) || !args.Name.Contains(","))
            return null;

         int iComma = args.Name.IndexOf(",", StringComparison.Ordinal);
         // A comma at index 0 would give an empty simple name, so it is rejected.
         if (iComma <= 0 || string.IsNullOrEmpty(dllDir))
            return null;

         string fileName = args.Name.Substring(0, iComma) + ".dll";
         string path = Path.Combine(dllDir, fileName);

         // Only files that actually exist in the add-in directory are loaded; any other request is
         // declined.
         if (!File.Exists(path))
            return null;

         return Assembly.LoadFrom(path);
      }
   }
}
