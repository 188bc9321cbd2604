/*
 * Builds the three lists of workbooks a user can pick from and keeps a single choice across them.
 * The constructor reads recent paths from a text file under application data, scans the public and
 * company folders for .xlsx files and, given the document's current path, preselects it in the
 * public list, else the company list, else the recent list. Browse and New add a file to the
 * recent list and select it there. UpdateRecentFiles writes the chosen path first in the recent
 * file, keeping at most ten paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace DORRENO.Revit.ClassificationManager.Common
{
    /// <summary>
    ///     The choice of a classification workbook: the recently used ones, the public ones installed with the
    ///     product (folder "Databases" beside this assembly, shown unless ShowPublicDbs=false) and the company's
    ///     (the folder LocalDbFolder of ClassificationManager.ini).
    /// </summary>
    [Localizable(false)]
    public class SetupVM : NotifyBase
    {
        /// <summary>
        /// Caps only the saved file; RecentDbs itself can grow past it within one session.
        /// </summary>
        private const int MaxRecentFiles = 10;
        private const string WorkbookFilter = "Excel workbook (*.xlsx)|*.xlsx";

        public SetupVM(string currentExcelPath)
        {
            // Stored paths are not checked for existence here; ReadRecentFiles only drops blank
            // lines.
            RecentDbs = new ObservableCollection<ClassificationDatabase>(ReadRecentFiles().Select(x => new ClassificationDatabase(x)));
            PublicDbs = new ObservableCollection<ClassificationDatabase>(
                SetupData.ShowPublicDbs ? Workbooks(Path.Combine(Path.GetDirectoryName(typeof(SetupVM).Assembly.Location) ?? string.Empty, "Databases")) : Enumerable.Empty<ClassificationDatabase>());
            CompanyDbs = new ObservableCollection<ClassificationDatabase>(Workbooks(SetupData.LocalDbFolder));

            // Without a current path nothing is preselected.
            if (string.IsNullOrEmpty(currentExcelPath)) { return; }
            SelectedPublic = PublicDbs.FirstOrDefault(x => SamePath(x.FilePath, currentExcelPath));
            // The company list is only searched when no public workbook matches, so a path found
            // in both selects the public one.
            SelectedCompany = SelectedPublic == null ? CompanyDbs.FirstOrDefault(x => SamePath(x.FilePath, currentExcelPath)) : null;
            // A path in neither folder is put at the head of RecentDbs, unless already listed, and
            // selected there.
            if (SelectedDb == null) { SelectedRecent = AddRecent(currentExcelPath); }
        }

        #region Properties

        /// <summary>
        ///     Where the recently used workbooks are listed, one path a line, the latest first.
        /// </summary>
        private static string RecentFilesPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "DORRENO", "ClassificationManager", "RecentFiles.txt");

        public ObservableCollection<ClassificationDatabase> RecentDbs { get; }
        public ObservableCollection<ClassificationDatabase> PublicDbs { get; }
        public ObservableCollection<ClassificationDatabase> CompanyDbs { get; }

        private ClassificationDatabase _selectedRecent;
        public ClassificationDatabase SelectedRecent
        {
            get { return _selectedRecent; }
            set { Select(ref _selectedRecent, value, nameof(SelectedRecent)); }
        }

        private ClassificationDatabase _selectedPublic;
        public ClassificationDatabase SelectedPublic
        {
            get { return _selectedPublic; }
            set { Select(ref _selectedPublic, value, nameof(SelectedPublic)); }
        }

        private ClassificationDatabase _selectedCompany;
        public ClassificationDatabase SelectedCompany
        {
            get { return _selectedCompany; }
            set { Select(ref _selectedCompany, value, nameof(SelectedCompany)); }
        }

        /// <summary>
        ///     The workbook chosen in any of the lists.
        /// </summary>
        public ClassificationDatabase SelectedDb => SelectedRecent ?? SelectedPublic ?? SelectedCompany;

        #endregion

        /// <summary>
        ///     Lets the user pick a workbook file and selects it among the recent ones.
        /// </summary>
        public void Browse()
        {
            // CheckFileExists stops the dialog from returning a name of a file that is not there.
            var dialog = new OpenFileDialog { Filter = WorkbookFilter, CheckFileExists = true };
            // ShowDialog returns a nullable bool; cancelling gives false and nothing changes.
            if (dialog.ShowDialog() != true) { return; }
            SelectedRecent = AddRecent(dialog.FileName);
        }

        /// <summary>
        ///     Saves a copy of a public workbook where the user chooses and selects the copy among the recent ones.
        /// </summary>
        public void New(ClassificationDatabase template)
        {
            // The save dialog proposes the template's own file name.
            var dialog = new SaveFileDialog { Filter = WorkbookFilter, FileName = Path.GetFileName(template.FilePath) };
            if (dialog.ShowDialog() != true) { return; }
            // The copy reads from the template's LocalPath, with ValidateLocalPath called on it
            // first; an existing file at the chosen name is overwritten.
            template.ValidateLocalPath();
            File.Copy(template.LocalPath, dialog.FileName, true);
            SelectedRecent = AddRecent(dialog.FileName);
        }

        public bool CanFinish()
        {
            // Finishing needs a workbook chosen in one of the three lists.
            return SelectedDb != null;
        }

        /// <summary>
        ///     Puts the chosen workbook first in the list of recent workbooks.
        /// </summary>
        public void UpdateRecentFiles()
        {
            // Example: with stored lines B, A, C and A chosen, the file becomes A, B, C; the
            // comparison ignores case, so a differently cased A is dropped too.
            if (SelectedDb == null) { return; }
            var paths = new[] { SelectedDb.FilePath }
                .Concat(ReadRecentFiles().Where(x => !SamePath(x, SelectedDb.FilePath)))
                .Take(MaxRecentFiles);
            // WriteAllLines does not create folders, so the folder is made first.
            Directory.CreateDirectory(Path.GetDirectoryName(RecentFilesPath));
            File.WriteAllLines(RecentFilesPath, paths);
        }

        private void Select(ref ClassificationDatabase field, ClassificationDatabase value, string propertyName)
        {
            // Reassigning the same object does nothing; this also ends the recursion when the
            // cleared setters find their field already null.
            if (field == value) { return; }
            field = value;
            OnPropertyChanged(propertyName);
            // Clearing a selection with null never clears the others, so a clear set off by
            // another list stops after one level.
            if (value != null)
            {
                // One choice across the three lists.
                if (propertyName != nameof(SelectedRecent)) { SelectedRecent = null; }
                if (propertyName != nameof(SelectedPublic)) { SelectedPublic = null; }
                if (propertyName != nameof(SelectedCompany)) { SelectedCompany = null; }
            }
            // Raised on every real change, clears included, so bindings to the combined choice
            // update.
            OnPropertyChanged(nameof(SelectedDb));
        }

        private ClassificationDatabase AddRecent(string filePath)
        {
            // Matching by path ignoring case makes picking a listed workbook again reuse its entry
            // instead of adding a duplicate; new ones go first, as in the newest-first file.
            var db = RecentDbs.FirstOrDefault(x => SamePath(x.FilePath, filePath));
            if (db == null)
            {
                db = new ClassificationDatabase(filePath);
                RecentDbs.Insert(0, db);
            }
            return db;
        }

        private static IEnumerable<string> ReadRecentFiles()
        {
            // A missing file gives an empty list; blank lines, such as a trailing newline, are
            // skipped.
            return File.Exists(RecentFilesPath)
                ? File.ReadAllLines(RecentFilesPath).Where(x => !string.IsNullOrWhiteSpace(x))
                : Enumerable.Empty<string>();
        }

        private static IEnumerable<ClassificationDatabase> Workbooks(string folder)
        {
            // A null, empty or missing folder yields nothing; only the folder itself is searched
            // and files are ordered by full path.
            return !string.IsNullOrEmpty(folder) && Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.xlsx").OrderBy(x => x).Select(x => new ClassificationDatabase(x))
                : Enumerable.Empty<ClassificationDatabase>();
        }

        private static bool SamePath(string a, string b)
        {
            // Whole strings compared ignoring case, with no normalisation: a relative and an
            // absolute form of one file count as different.
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
