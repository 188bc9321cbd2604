/*
 * Reads optional startup settings from an ini file stored next to the assembly. The file is read
 * once, on the first property access, into a cached list. Every property then looks up a section
 * and parameter name in that list. A missing file or entry reads as an empty string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using DORRENO.Common.TextTools;

namespace DORRENO.Revit.ClassificationManager.Common
{
    internal static class SetupData
    {
        public static bool ShowPublicDbs {
            get
            {
                var setting = GetSetting("Defaults", "ShowPublicDbs");
                // True unless the entry parses as false. A missing, empty or unparsable value all
                // lead to showing public databases.
                return string.IsNullOrEmpty(setting) || !bool.TryParse(setting, out var showPublic) || showPublic;
            }
        }
        public static string LocalDbFolder => GetSetting("Defaults", "LocalDbFolder");
        /// <summary>
        /// Unlike ShowPublicDbs, this defaults to false and is true only when the entry parses as
        /// true.
        /// </summary>
        public static bool ShowDebuggingTools => bool.TryParse(GetSetting("Defaults", "ShowDebuggingTools"), out var show) && show;

        private static void Initialize()
        {
            // GetDirectoryName can return null, and that case is turned into an exception rather
            // than a null path.
            var fileLocation = Path.Combine(
                                   Path.GetDirectoryName(typeof(SetupData).Assembly.Location)
                                   ?? throw new InvalidOperationException("Failed to get executing path"),
                                   "ClassificationManager.ini");
            _allSettings = File.Exists(fileLocation)
                              ? IniManager.ReadAllSettings(fileLocation)
                              : new List<Setting>();
            _initialized = true;
        }

        private static string GetSetting([Localizable(false)] string sectName, [Localizable(false)] string paramName)
        {
            // Lazy one-time load. The file is not read again after this, so later edits to it are
            // not seen.
            if (!_initialized) { Initialize(); }
            var match = _allSettings.FirstOrDefault(x => x.Section == sectName && x.Parameter == paramName);
            // When a section and parameter pair appears more than once, the first match wins.
            return match != null ? match.Value : string.Empty;
        }

        private static bool _initialized;
        private static List<Setting> _allSettings;
    }
}
