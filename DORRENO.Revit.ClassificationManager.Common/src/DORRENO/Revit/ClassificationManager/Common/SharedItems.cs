using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using BIT.GraphicElements;
using DORRENO.Revit.ClassificationManager.Common.Localization;

namespace DORRENO.Revit.ClassificationManager.Common
{
    /// <summary>
    ///     What the Classification Manager shares across documents and commands: the manager of each open document,
    ///     the manager window, the category names of the session and the product's fixed names and places.
    /// </summary>
    [Localizable(false)]
    public static class SharedItems
    {
        /// <summary>
        ///     The extensible-storage field that holds the workbook path ("path" or "path|template").
        /// </summary>
        public const string FnExcelPath = "ExcelPath";

        /// <summary>
        /// One manager per document, keyed by its path name with case-sensitive comparison.
        /// </summary>
        private static readonly Dictionary<string, ManagerVM> Managers = new Dictionary<string, ManagerVM>();

        public static string HelpUrl => Utility.AddLanguageArgument("https://knowledge.example/community/collection/classification-manager");

        /// <summary>
        ///     Shows the "CM Debug" ribbon panel; set with ShowDebuggingTools=true in [Defaults] of ClassificationManager.ini.
        /// </summary>
        public static bool ShowDebuggingTools => SetupData.ShowDebuggingTools;

        /// <summary>
        ///     The folder of the local copies of the workbooks and of the local shared parameter file.
        /// </summary>
        internal static string CacheFolder => Path.Combine(Path.GetTempPath(), "DORRENO", "ClassificationManager");

        /// <summary>
        ///     The local shared parameter file Setup binds from after the workbook's own parameters; created empty
        ///     when missing (Revit opens an empty file as a shared parameter file).
        /// </summary>
        public static string SharedParameterFilePath
        {
            get
            {
                // Recreated on any read that finds it missing, so deleting it between reads is
                // harmless.
                var path = Path.Combine(CacheFolder, "ClassificationManager_SharedParameters.txt");
                if (!File.Exists(path))
                {
                    // Does nothing when the folder already exists.
                    Directory.CreateDirectory(CacheFolder);
                    File.WriteAllText(path, string.Empty);
                }
                return path;
            }
        }

        /// <summary>
        ///     The one manager window of the session, or null.
        /// </summary>
        public static Wnd_Manager ActiveManagerWindow { get; set; }

        /// <summary>
        ///     Revit category id to the category's name in the session's language, filled by the add-in.
        /// </summary>
        public static Dictionary<int, string> CategoryIdMap { get; } = new Dictionary<int, string>();

        #region Managers by document

        public static ManagerVM GetManager(string docPathName)
        {
            // Returns null when the document has no manager. A null path throws.
            return Managers.TryGetValue(docPathName, out var manager) ? manager : null;
        }

        public static void SetManager(string docPathName, ManagerVM manager)
        {
            // Replaces any earlier manager of the same path.
            Managers[docPathName] = manager;
        }

        public static void RemoveManager(string docPathName)
        {
            // An unknown path is ignored.
            Managers.Remove(docPathName);
        }

        #endregion

        /// <summary>
        ///     Loads a workbook into a new manager and shows the errors found on the way.
        /// </summary>
        /// <returns>The manager, or null when the workbook could not be read.</returns>
        public static ManagerVM LoadManager(string excelPath, bool showCobieOptions = false)
        {
            // Exceptions from loading join the other load errors rather than escaping, so the user
            // sees them all in one dialog.
            var manager = new ManagerVM(showCobieOptions);
            try
            {
                manager.LoadExcelFile(excelPath);
            }
            catch (Exception ex)
            {
                manager.LoadErrors.Add(new Exception(string.Format(CMResources.Warning_LoadFailed, ex.Message), ex));
            }

            if (manager.LoadErrors.Count > 0)
            {
                // Shown even when the workbook loaded, if errors were collected along the way.
                new Wnd_Errors(CMResources.Label_LoadErrors, manager.LoadErrors).ShowDialog();
            }
            // The errors do not decide the result; only whether Database was set.
            return manager.Database != null ? manager : null;
        }

        public static ClassificationDatabase GetClassificationDatabase(string filePath)
        {
            return new ClassificationDatabase(filePath);
        }

        public static void ShowAbout()
        {
            AutodeskMessagebox.Show(CMResources.Application_Title_Short, CMResources.Application_Title_Short,
                string.Format(CMResources.Label_Version, typeof(SharedItems).Assembly.GetName().Version));
        }

        public static void ShowHelp()
        {
            // Opens the help page with the shell's default handler for the address.
            Process.Start(HelpUrl);
        }
    }
}
