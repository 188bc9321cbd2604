/*
 * Builds the three checkset lists that the open window offers and tracks which entry is chosen.
 * Each list is filled once, in the constructor: from the recent-list file, from the sample folder
 * beside the assembly, and from the setup's template folder. Choosing an entry through any
 * Selected property clears the other selections, so SelectedDb names a single checkset.
 * UpdateRecent then moves that checkset's path to the top of the stored recent list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace DORRENO.Revit.ModelChecker.MCCommon.ViewModel
{
    /// <summary>
    /// The checksets offered by Wnd_Open: the recently opened ones, the samples that come with the product (public)
    /// and those in the template folder of the setup (local). Entries are read when one is chosen.
    /// </summary>
    public class OpenVM : NotifyBase
    {
        /// <summary>
        /// Caps the recent list both when it is read and when it is written.
        /// </summary>
        private const int _maxRecent = 10;
        private ConfigurationVM _selectedRecent;
        private ConfigurationVM _selectedPublic;
        private ConfigurationVM _selectedCompany;
        private ConfigurationVM _selectedBrowse;

        public OpenVM()
        {
            RecentChecksets = new ObservableCollection<ConfigurationVM>(ReadRecentList().Select(CreateEntry));
            // Samples are listed only when the setup's ShowSampleTemplates is set; otherwise the
            // list starts empty.
            PublicChecksets = new ObservableCollection<ConfigurationVM>(SharedData.SetupInfo.ShowSampleTemplates ? GetChecksets(SampleFolder).Select(CreateEntry) : Enumerable.Empty<ConfigurationVM>());
            LocalChecksets = new ObservableCollection<ConfigurationVM>(GetChecksets(SharedData.SetupInfo.TemplateFolder).Select(CreateEntry));
        }

        /// <summary>The folder of the sample checksets, beside this assembly</summary>
        public static string SampleFolder => Path.Combine(Path.GetDirectoryName(typeof(OpenVM).Assembly.Location) ?? string.Empty, "Checksets");

        /// <summary>The file that keeps the recently opened checksets, one path a line</summary>
        public static string RecentListPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DORRENO", "Model Checker", "RecentChecksets.txt");

        public ObservableCollection<ConfigurationVM> RecentChecksets { get; }
        public ObservableCollection<ConfigurationVM> PublicChecksets { get; }
        public ObservableCollection<ConfigurationVM> LocalChecksets { get; }

        public ConfigurationVM SelectedRecent { get => _selectedRecent; set => Select(ref _selectedRecent, value); }
        public ConfigurationVM SelectedPublic { get => _selectedPublic; set => Select(ref _selectedPublic, value); }
        public ConfigurationVM SelectedCompany { get => _selectedCompany; set => Select(ref _selectedCompany, value); }
        public ConfigurationVM SelectedBrowse { get => _selectedBrowse; set => Select(ref _selectedBrowse, value); }

        /// <summary>The checkset chosen last, in whichever list</summary>
        public ConfigurationVM SelectedDb => _selectedRecent ?? _selectedPublic ?? _selectedCompany ?? _selectedBrowse;

        /// <summary>Puts the chosen checkset first in the recent list and stores the list</summary>
        public void UpdateRecent()
        {
            var path = SelectedDb?.FilePath;
            // Nothing is stored when no entry is chosen or the chosen entry has no file path.
            if (string.IsNullOrEmpty(path)) return;

            var paths = new List<string> { path };
            // The chosen path goes first and any earlier copy of it, compared without case, is
            // dropped. For example, a list A, B, C with B chosen becomes B, A, C.
            paths.AddRange(ReadRecentList().Where(x => !string.Equals(x, path, StringComparison.OrdinalIgnoreCase)));
            try
            {
                // WriteAllLines needs the folder to exist, so it is created first.
                Directory.CreateDirectory(Path.GetDirectoryName(RecentListPath) ?? string.Empty);
                File.WriteAllLines(RecentListPath, paths.Take(_maxRecent));
            }
            catch (Exception ex)
            {
                // A failed write is logged instead of thrown. Until InitializeLogging has run, Log
                // is null and nothing is written.
                SharedData.Log?.AddLine($"Failed to store the recent checksets: {ex}", "Open", true);
            }
        }

        private void Select(ref ConfigurationVM field, ConfigurationVM value)
        {
            // Only a non-null value clears all four fields, so at most one list holds a selection.
            // Setting null clears just this list's field.
            if (value != null)
            {
                // only one list has a selection
                _selectedRecent = _selectedPublic = _selectedCompany = _selectedBrowse = null;
            }
            // field refers to one of the four fields, so it is assigned after the clearing and
            // keeps the new value.
            field = value;
            // All five properties are raised because the other selections may have been cleared as
            // well.
            OnPropertyChanged(nameof(SelectedRecent));
            OnPropertyChanged(nameof(SelectedPublic));
            OnPropertyChanged(nameof(SelectedCompany));
            OnPropertyChanged(nameof(SelectedBrowse));
            OnPropertyChanged(nameof(SelectedDb));
        }

        private static ConfigurationVM CreateEntry(string path)
        {
            var entry = new ConfigurationVM { FilePath = path, Title = Path.GetFileNameWithoutExtension(path) };
            entry.CleanAll();
            return entry;
        }

        private static IEnumerable<string> GetChecksets(string folder)
        {
            try
            {
                // Only *.xml files directly in the folder are taken, sorted by path. A folder that
                // is absent or null, or any error, gives an empty list.
                return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml").OrderBy(x => x).ToList() : new List<string>();
            }
            catch
            {
                return new List<string>();
            }
        }

        private static List<string> ReadRecentList()
        {
            try
            {
                if (!File.Exists(RecentListPath)) return new List<string>();
                // Blank lines and local files that no longer exist are dropped; web addresses are
                // kept without a check.
                return File.ReadAllLines(RecentListPath)
                    .Where(x => !string.IsNullOrWhiteSpace(x) && (x.ToLower().StartsWith("http") || File.Exists(x)))
                    .Take(_maxRecent).ToList();
            }
            catch
            {
                return new List<string>();
            }
        }
    }
}
