using System.Windows;
using DORRENO.Revit.ModelChecker.MCCommon;

namespace DORRENO.Revit.ModelChecker.MCConfigurator
{
    /// <summary>
    /// The configurator program: starts the log and opens the main window.
    /// </summary>
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            // Logging starts before the window is built so that the window's startup can already
            // log.
            SharedData.InitializeLogging(false);
            new Wnd_Configurator().Show();
        }
    }
}
