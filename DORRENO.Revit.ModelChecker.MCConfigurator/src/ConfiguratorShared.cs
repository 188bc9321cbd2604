/*
 * Shows the configurator's About dialog. The dialog is titled from the localized application and
 * configurator titles, carries this assembly's version, and is shown modally with the
 * application's main window as its owner.
 */
using System.Windows;
using BIT.GraphicElements;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;

namespace DORRENO.Revit.ModelChecker.MCConfigurator
{
    /// <summary>
    /// What the configurator's controls share.
    /// </summary>
    public static class ConfiguratorShared
    {
        public static void ShowAbout()
        {
            var software = new SoftwareDefinition
            {
                Title = MCResources.Application_Title_Short + " " + MCResources.Ribbon_Configurator_Title,
                ShortTitle = MCResources.Ribbon_Configurator_Title,
                CurrentVersion = typeof(ConfiguratorShared).Assembly.GetName().Version
            };
            new Dlg_AboutConfigurator(new AboutVM(software)) { Owner = Application.Current.MainWindow }.ShowDialog();
        }
    }
}
