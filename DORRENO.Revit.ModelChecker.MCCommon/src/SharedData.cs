using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using BIT.GraphicElements;
using Lumberjack;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

namespace DORRENO.Revit.ModelChecker.MCCommon
{
    /// <summary>
    /// What the Model Checker's add-in, configurator and views share: the log, the setup, display texts and helpers.
    /// </summary>
    public static class SharedData
    {
        public enum CheckResults
        {
            Pass,
            Fail,
            Error,
            NotRun,
            Report
        }

        /// <summary>
        /// SetupData is created on first read of SetupInfo and reused after that.
        /// </summary>
        private static SetupData _setupInfo;

        /// <summary>The log file writer, set by InitializeLogging</summary>
        public static Logger Log { get; private set; }

        /// <summary>The settings of ModelChecker.ini</summary>
        public static SetupData SetupInfo => _setupInfo ?? (_setupInfo = new SetupData());

        /// <summary>The name of the add-in's ribbon panel</summary>
        public static string NamePanel => string.IsNullOrEmpty(SetupInfo.ProductName) ? MCResources.Application_Title_Short : SetupInfo.ProductName;

        /// <summary>Show lengths in metric units (else imperial)</summary>
        public static bool UseMetric => Properties.Settings.Default.UseMetric;

        /// <summary>The folder the last html report went to in this session</summary>
        public static string HtmlExportLocation { get; set; }

        /// <summary>The workbook the Excel export starts from</summary>
        public static string ExcelTemplatePath => Path.Combine(Path.GetDirectoryName(typeof(SharedData).Assembly.Location) ?? string.Empty, "Resources", "ModelCheckerResults.xlsx");

        /// <summary>The product as the About and update dialogs describe it</summary>
        public static SoftwareDefinition Software => new SoftwareDefinition
        {
            Title = MCResources.Application_Title_Long,
            ShortTitle = MCResources.Application_Title_Short,
            CurrentVersion = typeof(SharedData).Assembly.GetName().Version
        };

        /// <summary>
        /// Starts the log file in the user's local application data.
        /// </summary>
        /// <param name="newLog">true to start an empty log, false to append to the previous one</param>
        public static void InitializeLogging(bool newLog)
        {
            // Logs go to %LOCALAPPDATA%\DORRENO\Model Checker\ModelChecker.log.
            string logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DORRENO", "Model Checker", "ModelChecker.log");
            if (newLog && File.Exists(logFile))
            {
                // If the old log cannot be deleted, logging still starts and appends to it.
                try { File.Delete(logFile); } catch { /* keep the old log */ }
            }
            Log = new Logger(logFile);
            Log.AddLine($"Logging started, version {typeof(SharedData).Assembly.GetName().Version}", "SD");
        }

        #region Display texts
        /// <summary>Puts a space before each word of a Pascal-cased name: "FloorPlan" gives "Floor Plan"</summary>
        public static string ExpandByCapitals(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            // Splits between a lower-case letter or digit and a capital, and before the last
            // capital of an acronym: "APIType" gives "API Type", "XMLFile" gives "XML File".
            return Regex.Replace(text, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
        }

        public static string GetCategoryDisplay(FilterVM.Categories category)
        {
            switch (category)
            {
                case FilterVM.Categories.Category:
                    return MCResources.Label_Category;
                case FilterVM.Categories.Family:
                    return MCResources.Label_Family;
                case FilterVM.Categories.APIType:
                    return MCResources.Label_ClassName;
                // Any other category shows its enum name split into words.
                default:
                    return ExpandByCapitals(category.ToString());
            }
        }

        /// <summary>The condition as it reads between a property and a value</summary>
        public static string GetConditionDisplay(FilterVM.Conditions condition)
        {
            switch (condition)
            {
                case FilterVM.Conditions.Equal: return "=";
                case FilterVM.Conditions.NotEqual: return "\u2260";
                case FilterVM.Conditions.GreaterThan: return ">";
                case FilterVM.Conditions.LessThan: return "<";
                case FilterVM.Conditions.GreaterOrEqual: return "\u2265";
                case FilterVM.Conditions.LessOrEqual: return "\u2264";
                // Conditions without a symbol read as words, such as HasNoValue giving "has no
                // value".
                default: return ExpandByCapitals(condition.ToString()).ToLower();
            }
        }

        /// <summary>The condition as a sentence part, as the wizard offers it</summary>
        /// <param name="condition">The condition</param>
        /// <param name="hostParameter">The parameter is compared with a parameter of the hosted element</param>
        public static string GetConditionDisplayLong(FilterVM.Conditions condition, bool hostParameter)
        {
            switch (condition)
            {
                case FilterVM.Conditions.Equal: return "is equal to";
                case FilterVM.Conditions.NotEqual: return "is not equal to";
                case FilterVM.Conditions.GreaterThan: return "is greater than";
                case FilterVM.Conditions.LessThan: return "is less than";
                case FilterVM.Conditions.GreaterOrEqual: return "is greater than or equal to";
                case FilterVM.Conditions.LessOrEqual: return "is less than or equal to";
                case FilterVM.Conditions.Defined: return "is defined";
                case FilterVM.Conditions.Undefined: return "is not defined";
                case FilterVM.Conditions.HasNoValue: return "has no value";
                case FilterVM.Conditions.MatchesParameter: return hostParameter ? "matches the value of the hosted element's parameter" : "matches the value of the parameter";
                case FilterVM.Conditions.DoesNotMatchParameter: return hostParameter ? "does not match the value of the hosted element's parameter" : "does not match the value of the parameter";
                default: return ExpandByCapitals(condition.ToString()).ToLower();
            }
        }

        public static string GetOperatorDisplay(FilterVM.Operators op)
        {
            switch (op)
            {
                case FilterVM.Operators.And: return MCResources.Label_Condition_And;
                case FilterVM.Operators.Or: return MCResources.Label_Condition_Or;
                default: return ExpandByCapitals(op.ToString());
            }
        }

        public static string GetValidationTypeDisplay(FilterVM.ValidationTypes validation)
        {
            switch (validation)
            {
                case FilterVM.ValidationTypes.None: return MCResources.Label_Validation_Text;
                case FilterVM.ValidationTypes.Numeric: return MCResources.Label_Validation_Number;
                case FilterVM.ValidationTypes.Boolean: return MCResources.Label_Validation_YesNo;
                default: return ExpandByCapitals(validation.ToString());
            }
        }
        #endregion

        #region Files
        /// <summary>Reads a text file embedded in this assembly (e.g. a report template)</summary>
        public static string GetEmbeddedText(string manifestResourceName)
        {
            using (var stream = typeof(SharedData).Assembly.GetManifestResourceStream(manifestResourceName))
            {
                // A missing resource throws. The HTMLInterface constructor turns this into its
                // load error.
                if (stream == null) throw new FileNotFoundException("Embedded resource not found", manifestResourceName);
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>True if the file lies in the template folder of the setup</summary>
        public static bool IsPathInTemplateFolder(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            try
            {
                // The trailing separator stops a sibling folder with a longer name from matching:
                // "C:\Templates2\a.rvt" is not inside "C:\Templates". The test ignores case, and
                // any path error gives false.
                string folder = Path.GetFullPath(SetupInfo.TemplateFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(folder, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>True if the local file exists or the web address answers</summary>
        public static bool DoesFileExist(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            // Anything starting with "http", in any case, is probed over the network; everything
            // else is tested as a local file.
            if (!path.ToLower().StartsWith("http")) return File.Exists(path);
            try
            {
                var request = WebRequest.Create(path);
                request.Method = "HEAD";
                // Only status 200 counts as existing. Network errors and the WebException thrown
                // for error statuses give false.
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region UI
        /// <summary>Hands a mouse wheel event that a list or tree has not used on to its parent, so the page scrolls</summary>
        public static void PassScrollingEventToParent(UIElement sender, RoutedEvent routedEvent, MouseWheelEventArgs e)
        {
            if (e.Handled) return;
            // Marking the original handled stops the inner control from scrolling too. The copy is
            // raised on the visual parent.
            e.Handled = true;
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = routedEvent, Source = sender };
            (VisualTreeHelper.GetParent(sender) as UIElement)?.RaiseEvent(eventArg);
        }

        public static void ShowHelp()
        {
            try
            {
                Process.Start(SetupInfo.HelpFile);
            }
            catch (Exception ex)
            {
                // Log is null until InitializeLogging runs, so a failure before that is not
                // recorded.
                Log?.AddLine($"Failed to open help: {ex}", "SD", true);
            }
        }

        public static void ShowAbout()
        {
            // The dialog is modal and returns when the user closes it.
            new Dlg_About(new AboutVM(Software)).ShowDialog();
        }
        #endregion
    }
}
