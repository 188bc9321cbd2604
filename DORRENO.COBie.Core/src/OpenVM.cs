using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using DORRENO.COBie.Core.Localization;
using DORRENO.Common.TextTools;
using Microsoft.Win32;

namespace DORRENO.COBie.Core
{
    /// <summary>
    /// The settings files offered by Wnd_Open: the recently used ones, the public library (the Settings folder
    /// beside this assembly) and the company library (LocalLibraryFolder in [Defaults] of COBie.ini beside this assembly).
    /// </summary>
    public class OpenVM : NotifyBase
    {
        /// <summary>
        /// Caps the stored recent list. The eleventh and later entries are dropped when it is
        /// saved.
        /// </summary>
        private const int MaxRecent = 10;

        private SettingsConfiguration _recent;
        private SettingsConfiguration _public;
        private SettingsConfiguration _company;

        public ObservableCollection<SettingsConfiguration> RecentDbs { get; }
        public ObservableCollection<SettingsConfiguration> PublicDbs { get; }
        public ObservableCollection<SettingsConfiguration> CompanyDbs { get; }

        /// <summary>
        /// The three selections are exclusive. A non-null value in one clears the other two, and
        /// setting null leaves the others as they are.
        /// </summary>
        public SettingsConfiguration SelectedRecent
        {
            get => _recent;
            set
            {
                if (_recent == value) return;
                _recent = value;
                if (value != null)
                {
                    _public = null;
                    _company = null;
                }
                // The other fields were cleared without their setters, so all four properties are
                // raised together.
                SelectionChanged();
            }
        }

        public SettingsConfiguration SelectedPublic
        {
            get => _public;
            set
            {
                if (_public == value) return;
                _public = value;
                if (value != null)
                {
                    _recent = null;
                    _company = null;
                }
                SelectionChanged();
            }
        }

        public SettingsConfiguration SelectedCompany
        {
            get => _company;
            set
            {
                if (_company == value) return;
                _company = value;
                if (value != null)
                {
                    _recent = null;
                    _public = null;
                }
                SelectionChanged();
            }
        }

        /// <summary>
        /// At most one of the three is non-null, so this order only matters if that rule is broken.
        /// </summary>
        public SettingsConfiguration SelectedDb => _recent ?? _public ?? _company;

        private static string RecentFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DORRENO", "COBie", "RecentSettings.txt");

        public OpenVM()
        {
            string folder = Path.GetDirectoryName(typeof(OpenVM).Assembly.Location) ?? string.Empty;
            string iniFile = Path.Combine(folder, "COBie.ini");
            // With no ini file, or no LocalLibraryFolder key in [Defaults], this is null and the
            // company list is empty.
            string companyFolder = File.Exists(iniFile)
                ? IniManager.ReadAllSettings(iniFile).FirstOrDefault(x => x.Section == "Defaults" && x.Parameter == "LocalLibraryFolder")?.Value
                : null;

            // Recent paths whose file no longer exists are hidden here. They stay in the stored
            // file until UpdateRecent rewrites it.
            RecentDbs = new ObservableCollection<SettingsConfiguration>(ReadRecent().Where(File.Exists).Select(x => new SettingsConfiguration(x)));
            PublicDbs = new ObservableCollection<SettingsConfiguration>(GetLibrary(Path.Combine(folder, "Settings")));
            CompanyDbs = new ObservableCollection<SettingsConfiguration>(GetLibrary(companyFolder));
        }

        public void Browse()
        {
            var dlg = new OpenFileDialog { Title = CobieResources.Label_LocateSettingsTitle, Filter = "XML (*.xml)|*.xml", CheckFileExists = true };
            if (dlg.ShowDialog() != true) return;

            // Paths are compared case-insensitively, so re-browsing a listed file selects the
            // existing entry instead of adding a duplicate.
            var cfg = RecentDbs.FirstOrDefault(x => string.Equals(x.FilePath, dlg.FileName, StringComparison.OrdinalIgnoreCase));
            if (cfg == null)
            {
                cfg = new SettingsConfiguration(dlg.FileName);
                // The new entry goes to the top of the list only. It is written to disk only by
                // UpdateRecent.
                RecentDbs.Insert(0, cfg);
            }
            SelectedRecent = cfg;
        }

        /// <summary>
        /// Puts the selected file first in the stored list of recent files.
        /// </summary>
        public void UpdateRecent()
        {
            if (SelectedDb == null) return;
            try
            {
                // Example: stored A, B, C with B selected gives B, A, C. Any other spelling of the
                // selected path is removed, and the list is cut to MaxRecent.
                var paths = new[] { SelectedDb.FilePath }.Concat(ReadRecent().Where(x => !string.Equals(x, SelectedDb.FilePath, StringComparison.OrdinalIgnoreCase)))
                                                          .Take(MaxRecent).ToList();
                // The AppData folder may not exist on first use.
                Directory.CreateDirectory(Path.GetDirectoryName(RecentFile));
                File.WriteAllLines(RecentFile, paths);
            }
            catch (Exception ex)
            {
                // Failure to save is only logged. Opening the settings goes on.
                SharedData.Log.AddLine($"Exception saving recent settings files: {ex}", true);
            }
        }

        private void SelectionChanged()
        {
            OnPropertyChanged(nameof(SelectedRecent));
            OnPropertyChanged(nameof(SelectedPublic));
            OnPropertyChanged(nameof(SelectedCompany));
            OnPropertyChanged(nameof(SelectedDb));
        }

        private static List<string> ReadRecent()
        {
            return File.Exists(RecentFile) ? File.ReadAllLines(RecentFile).Where(x => !string.IsNullOrWhiteSpace(x)).ToList() : new List<string>();
        }

        private static IEnumerable<SettingsConfiguration> GetLibrary(string folder)
        {
            // Only *.xml files directly in the folder are listed, sorted by full path. An empty or
            // missing folder gives an empty list.
            return !string.IsNullOrEmpty(folder) && Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.xml").OrderBy(x => x).Select(x => new SettingsConfiguration(x))
                : Enumerable.Empty<SettingsConfiguration>();
        }
    }
}
