using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Interop;
using System.Xml;
using BIT.GraphicElements;
using DORRENO.COBie.Core.Localization;
using DORRENO.COBie.Core.Shell;
using Lumberjack;

namespace DORRENO.COBie.Core
{
    /// <summary>
    /// Data and helpers shared by the COBie core and the Revit add-in. The values the add-in knows
    /// (Classification Manager state, contacts, ID style) are refreshed through the events each time they are read.
    /// </summary>
    public static class SharedData
    {
        private static bool _isCmEnabled;
        private static string _cmFeedback = string.Empty;
        private static List<string> _contactOptions = new List<string>();
        private static bool _idIsMapped;

        /// <summary>Raised when IsCmEnabled or CmFeedback is read, so the add-in sets them.</summary>
        public static event Action GetClassificationManagerProperties;

        /// <summary>Raised when ContactOptions is read, so the add-in sets them.</summary>
        public static event Action GetContactOptions;

        /// <summary>Raised when IdIsMapped is read, so the add-in sets it.</summary>
        public static event Action UpdateMappingType;

        public static Logger Log { get; } = new Logger(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DORRENO", "COBie", "COBie.log"));

        public static string ProjectPath { get; set; }

        public static string HelpLink => Utility.AddLanguageArgument("https://www.dorreno.example/cobie/help");

        /// <summary>
        /// Every read raises the event first so the add-in can refresh the value. With no handler
        /// the last value set is returned.
        /// </summary>
        public static bool IsCmEnabled
        {
            get
            {
                GetClassificationManagerProperties?.Invoke();
                return _isCmEnabled;
            }
            set { _isCmEnabled = value; }
        }

        public static string CmFeedback
        {
            get
            {
                GetClassificationManagerProperties?.Invoke();
                return _cmFeedback;
            }
            set { _cmFeedback = value; }
        }

        public static List<string> ContactOptions
        {
            get
            {
                GetContactOptions?.Invoke();
                return _contactOptions;
            }
            // Null is stored as an empty list, so readers never get null from this setter.
            set { _contactOptions = value ?? new List<string>(); }
        }

        public static bool IdIsMapped
        {
            get
            {
                UpdateMappingType?.Invoke();
                return _idIsMapped;
            }
            set { _idIsMapped = value; }
        }

        public static void ShowAbout()
        {
            var software = new SoftwareDefinition { Title = CobieResources.Application_Title_Long, CurrentVersion = typeof(SharedData).Assembly.GetName().Version };
            var dlg = new Dlg_About(new AboutVM(software));
            WindowInteropHelper helper = new WindowInteropHelper(dlg);
            // The host process's main window owns the dialog, so it stays over that window while
            // it is modal.
            helper.Owner = Process.GetCurrentProcess().MainWindowHandle;
            dlg.ShowDialog();
        }

        public static void ShowHelp()
        {
            var dlg = new Dlg_Help(new HelpVM(CobieResources.Application_Title_Long, HelpLink));
            WindowInteropHelper helper = new WindowInteropHelper(dlg);
            helper.Owner = Process.GetCurrentProcess().MainWindowHandle;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Fields of the COBie extensible storage schema (name => documentation).
        /// </summary>
        [Localizable(false)]
        public static Dictionary<string, string> GetFields()
        {
            return new Dictionary<string, string>
            {
                { "COBieDataStore", "COBie contacts, settings and parameter map as XML." },
                { "IDList", "COBie contact references as XML." }
            };
        }

        /// <summary>
        /// Fields of the COBie zones extensible storage schema (name => documentation).
        /// </summary>
        [Localizable(false)]
        public static Dictionary<string, string> GetFieldsZones()
        {
            return new Dictionary<string, string>
            {
                { "Zones", "COBie zones and their spaces as XML." }
            };
        }

        /// <summary>
        /// The non-empty lines of a text file embedded in this assembly.
        /// </summary>
        public static List<string> GetValuesFromEmbeddedText(string manifestName)
        {
            // Lines are trimmed and blank ones dropped. A missing resource throws
            // FileNotFoundException from GetXmlFromEmbeddedFile.
            return GetXmlFromEmbeddedFile(manifestName).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                                                     .Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
        }

        /// <summary>
        /// The text of a file embedded in this assembly.
        /// </summary>
        public static string GetXmlFromEmbeddedFile(string manifestName)
        {
            using (Stream stream = typeof(SharedData).Assembly.GetManifestResourceStream(manifestName))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException(manifestName);
                }

                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// "CamelCase" to "Camel Case".
        /// </summary>
        public static string ExpandByCapitals(string text)
        {
            // Example: "ModelNumber" gives "Model Number" and "IFCType" gives "IFC Type". Null and
            // empty are returned unchanged.
            return string.IsNullOrEmpty(text) ? text : Regex.Replace(text, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
        }

        public static void AddXmlChild(XmlNode parent, string name, string innerText)
        {
            // parent must be a node inside a document, such as an element. An XmlDocument's own
            // OwnerDocument is null.
            XmlElement child = parent.OwnerDocument.CreateElement(name);
            // A null value gives an empty element.
            child.InnerText = innerText ?? string.Empty;
            parent.AppendChild(child);
        }

        public static void AddXmlChild(XmlNode parent, string name, string attributeName, string attributeValue)
        {
            XmlElement child = parent.OwnerDocument.CreateElement(name);
            AddXmlAttribute(child, attributeName, attributeValue);
            parent.AppendChild(child);
        }

        public static void AddXmlAttribute(XmlNode node, string name, string value)
        {
            XmlAttribute attribute = node.OwnerDocument.CreateAttribute(name);
            attribute.Value = value ?? string.Empty;
            // node must be an element. Other node types have no Attributes collection.
            node.Attributes.Append(attribute);
        }
    }
}
