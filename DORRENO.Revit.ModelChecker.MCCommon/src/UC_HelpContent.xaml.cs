/*
 * Wires the help panel's five buttons to private routed commands whose bindings live on this same
 * control. About and Help delegate to SharedData. Training, What's New and Additional Resources
 * each pass a fixed web address through Utility.AddLanguageArgument and then open it with
 * Process.Start. A failure to open a link is reported in a warning box carrying the exception
 * message rather than propagating. No command has an availability handler.
 */
using BIT.GraphicElements;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DORRENO.Revit.ModelChecker.MCCommon {
    /// <summary>
    /// Interaction logic for UC_HelpContent.xaml
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<pending>")]
    public partial class UC_HelpContent : UserControl {

        public UC_HelpContent() {
            InitializeComponent();

            // The bindings must be registered on this control, because the buttons assigned below
            // raise the commands and routing goes upward from them to find a handler.
            CommandBinding cb_Help = new CommandBinding(_cmdHelp, Exec_Help);
            CommandBinding cb_Training = new CommandBinding(_cmdTraining, Exec_Training);
            CommandBinding cb_WhatsNew = new CommandBinding(_cmdWhatsNew, Exec_WhatsNew);
            CommandBinding cb_About = new CommandBinding(_cmdAbout, Exec_About);
            CommandBinding cb_AdditionalResources = new CommandBinding(_cmdAdditionalResources, Exec_AdditionalResources);

            CommandBindings.Add(cb_Help);
            CommandBindings.Add(cb_Training);
            CommandBindings.Add(cb_WhatsNew);
            CommandBindings.Add(cb_About);
            CommandBindings.Add(cb_AdditionalResources);

            // Buttons are wired here in code, so the XAML needs no command references for them.
            BtnAbout.Command = _cmdAbout;
            BtnHelp.Command = _cmdHelp;
            BtnTraining.Command = _cmdTraining;
            BtnWhatsNew.Command = _cmdWhatsNew;
            BtnAdditionalResources.Command = _cmdAdditionalResources;
        }


        readonly RoutedCommand _cmdAbout = new RoutedCommand();
        readonly RoutedCommand _cmdHelp = new RoutedCommand();
        readonly RoutedCommand _cmdTraining = new RoutedCommand();
        readonly RoutedCommand _cmdWhatsNew = new RoutedCommand();
        readonly RoutedCommand _cmdAdditionalResources = new RoutedCommand();


        private void Exec_Help(object sender, ExecutedRoutedEventArgs e) {
            SharedData.ShowHelp();
        }


        private void Exec_Training(object sender, ExecutedRoutedEventArgs e) {
            try {
                // The address is adjusted by Utility.AddLanguageArgument before it is launched.
                // Process.Start can throw, for instance when no program is registered for the
                // address.
                Process.Start(Utility.AddLanguageArgument("https://www.youtube.com/playlist?list=PL0RZIBv0pCftzo9ntWSwTfVbUE3d96etu"));
            } catch (Exception ex) {
                // Any exception becomes a warning box whose detail text is ex.Message, and the
                // handler then ends.
                AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_ErrorStartingLink, ex.Message, AutodeskMessagebox.AutodeskMessageboxImages.Warning, null, AutodeskMessagebox.AutodeskMessageboxResults.Yes);
                return;
            }
        }

        private void Exec_WhatsNew(object sender, ExecutedRoutedEventArgs e) {
            try {
                // Follows the same pattern as the training link, using a different fixed address.
                Process.Start(Utility.AddLanguageArgument("https://knowledge.autodesk.com/community/article/176181"));
            } catch (Exception ex) {
                AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_ErrorStartingLink, ex.Message, AutodeskMessagebox.AutodeskMessageboxImages.Warning, null, AutodeskMessagebox.AutodeskMessageboxResults.Yes);
                return;
            }
        }

        private void Exec_AdditionalResources(object sender, ExecutedRoutedEventArgs e) {
            try {
                // Uses the same launch-and-report pattern as the two handlers above.
                Process.Start(Utility.AddLanguageArgument("https://www.checker-site.example/modelchecker.php"));
            } catch (Exception ex) {
                AutodeskMessagebox.Show(MCResources.Application_Title_Short, MCResources.Warning_ErrorStartingLink, ex.Message, AutodeskMessagebox.AutodeskMessageboxImages.Warning, null, AutodeskMessagebox.AutodeskMessageboxResults.Yes);
                return;
            }
        }


        private void Exec_About(object sender, ExecutedRoutedEventArgs e) {
            SharedData.ShowAbout();
        }
    }
}
