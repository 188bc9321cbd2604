/*
 * Links this help panel's five buttons to routed commands. Each command opens a help web page or
 * the About dialog. The constructor binds every command on this control and then assigns it to its
 * button. A command raised by a button routes up the element tree and reaches these bindings. The
 * four link handlers catch any exception from starting the link and show its message in a message
 * box, so no error leaves the WPF event.
 */
using BIT.GraphicElements;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DORRENO.Revit.ModelChecker.MCConfigurator
{
    public partial class UC_HelpContentConfigurator : UserControl
    {
        /// <summary>
        /// Each instance gets its own commands, and they have no input gestures, so only the
        /// buttons below can raise them.
        /// </summary>
        private readonly RoutedCommand _cmdAbout = new RoutedCommand();
        private readonly RoutedCommand _cmdHelp = new RoutedCommand();
        private readonly RoutedCommand _cmdTraining = new RoutedCommand();
        private readonly RoutedCommand _cmdWhatsNew = new RoutedCommand();
        private readonly RoutedCommand _cmdAdditionalResources = new RoutedCommand();

        public UC_HelpContentConfigurator()
        {
            InitializeComponent();
            // Without a matching binding, a button's routed command reports that it cannot execute
            // and WPF disables the button, so every command needs a binding here.
            CommandBinding cbHelp = new CommandBinding(_cmdHelp, Exec_Help);
            CommandBinding cbTraining = new CommandBinding(_cmdTraining, Exec_Training);
            CommandBinding cbWhatsNew = new CommandBinding(_cmdWhatsNew, Exec_WhatsNew);
            CommandBinding cbAbout = new CommandBinding(_cmdAbout, Exec_About);
            CommandBinding cbAdditionalResources = new CommandBinding(_cmdAdditionalResources, Exec_AdditionalResources);
            CommandBindings.Add(cbHelp);
            CommandBindings.Add(cbTraining);
            CommandBindings.Add(cbWhatsNew);
            CommandBindings.Add(cbAbout);
            CommandBindings.Add(cbAdditionalResources);
            // The buttons exist only after InitializeComponent has built the XAML tree, which is
            // why commands are assigned at the end of the constructor.
            BtnAbout.Command = _cmdAbout;
            BtnHelp.Command = _cmdHelp;
            BtnTraining.Command = _cmdTraining;
            BtnWhatsNew.Command = _cmdWhatsNew;
            BtnAdditionalResources.Command = _cmdAdditionalResources;
        }

        /// <summary>
        /// Opens the help collection. Its error box uses the generic error label, while the other
        /// link handlers use the link-start warning label.
        /// </summary>
        private void Exec_Help(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The address passes through Utility.AddLanguageArgument before Process.Start gets
                // it, so the started string may differ from this literal.
                Process.Start(Utility.AddLanguageArgument("https://knowledge.example/community/collection/model-checker-configurator"));
            }
            catch (Exception exception)
            {
                // Only the exception's message is shown. The failure is not rethrown, so the UI
                // stays usable.
                AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Label_Error, exception.Message, AutodeskMessagebox.AutodeskMessageboxImages.Error);
            }
        }

        private void Exec_Training(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Uses the same pattern as Exec_Help: the language step, then Process.Start, with
                // failures reported instead of thrown.
                Process.Start(Utility.AddLanguageArgument("https://www.youtube.com/playlist?list=PL0RZIBv0pCfs3L_P0jVorPrb0yAeUTn9q"));
            }
            catch (Exception exception)
            {
                AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_ErrorStartingLink, exception.Message, AutodeskMessagebox.AutodeskMessageboxImages.Error);
            }
        }

        private void Exec_WhatsNew(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                Process.Start(Utility.AddLanguageArgument("https://knowledge.example/community/article/176186"));
            }
            catch (Exception exception)
            {
                AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_ErrorStartingLink, exception.Message, AutodeskMessagebox.AutodeskMessageboxImages.Error);
            }
        }

        private void Exec_AdditionalResources(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                Process.Start(Utility.AddLanguageArgument("https://www.interop-tools.example/modelcheckerconfigurator.php"));
            }
            catch (Exception exception)
            {
                AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_ErrorStartingLink, exception.Message, AutodeskMessagebox.AutodeskMessageboxImages.Error);
            }
        }

        /// <summary>
        /// Hands off to ConfiguratorShared.ShowAbout without a try/catch, unlike the link handlers.
        /// </summary>
        private void Exec_About(object sender, ExecutedRoutedEventArgs e)
        {
            ConfiguratorShared.ShowAbout();
        }
    }
}
