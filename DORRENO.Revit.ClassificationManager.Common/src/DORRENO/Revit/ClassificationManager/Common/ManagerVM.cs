/*
 * Holds the state behind a classification picker window. It reads a workbook into one tab group
 * per system function, decides which tabs are enabled for the current document or selection, and
 * raises ApplyValue or CloseDialog when the user applies a value. LoadExcelFile fills SystemGroups
 * and sets the database that Reload and CanReload depend on. SetTabEnable records the document
 * flags that Reload replays after reloading. SelectedMainTab is the one piece of selection state,
 * and SelectedGroup, SelectedSystem, CmdApply and ApplyCurrent all derive from it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using JetBrains.Annotations;
using BIT.GraphicElements;
using DORRENO.Revit.ClassificationManager.Common.Localization;
using DORRENO.Revit.ClassificationManager.Common.XlConnector;

namespace DORRENO.Revit.ClassificationManager.Common
{
    public class ManagerVM : NotifyBase
    {
        #region Constructors

        /// <summary>
        /// showCoBieOptions is fixed for the life of the instance. Apply either raises
        /// CloseDialog(true) when CloseWithApply is set, or applies the selected value in place.
        /// Reload re-caches the database unless a Ctrl key is held at the moment the command runs.
        /// </summary>
        public ManagerVM(bool showCoBieOptions)
        {
            SystemGroups = new ObservableCollection<SystemGroup>();
            LoadErrors = new List<Exception>();
            ShowCOBieOptions = showCoBieOptions;
            // The generic tabs come first in the composite, so the options tab precedes the system
            // groups in MainTabsView. Wrapping the observable SystemGroups in a
            // CollectionContainer lets the view follow later additions and the Clear done by
            // Reload.
            var newCollection = new CompositeCollection
            {
                new CollectionContainer { Collection = _genericTabs },
                new CollectionContainer { Collection = SystemGroups }
            };
            _mainTabsSource = new CollectionViewSource { Source = newCollection };
            CmdApply = new RelayCommand(param =>
                {
                    if (CloseWithApply) { CloseDialog?.Invoke(true); }
                    else { ApplyCurrent(); }
                },
                CanApply);
            // Holding either Ctrl key passes false, so the reload reads the existing local cache.
            // Without Ctrl the cache is deleted and rebuilt first.
            CmdReload = new RelayCommand(param => Reload(!Keyboard.IsKeyDown(Key.LeftCtrl)
                                                 && !Keyboard.IsKeyDown(Key.RightCtrl)),
                CanReload);
        }

        #endregion


        /// <summary>
        /// Copies the settings of source into a new instance for GetClone. The group and error
        /// lists are new collections, but they hold the same SystemGroup and Exception objects, and
        /// the database is shared, so edits to a group show in both instances. Events are not
        /// copied, so the clone starts with no subscribers.
        /// </summary>
        private ManagerVM([NotNull] ManagerVM source)
        {
            if (source == null) { throw new ArgumentNullException("source"); }
            SystemGroups = new ObservableCollection<SystemGroup>(source.SystemGroups);
            LoadErrors = new List<Exception>(source.LoadErrors);
            ShowCOBieOptions = source.ShowCOBieOptions;
            CloseWithApply = source.CloseWithApply;
            ApplyAll = source.ApplyAll;
            BlankOnly = source.BlankOnly;
            IsProjectDocument = source.IsProjectDocument;
            SelectedMainTab = source.SelectedMainTab;
            _db = source._db;

            // The composite and the commands are rebuilt rather than copied, so that they point at
            // this instance's own SystemGroups and selection.
            var newCollection = new CompositeCollection
            {
                new CollectionContainer {Collection = _genericTabs},
                new CollectionContainer { Collection = SystemGroups }
            };
            _mainTabsSource = new CollectionViewSource { Source = newCollection };
            CmdApply = new RelayCommand(param =>
                {
                    if (CloseWithApply) { CloseDialog?.Invoke(true); }
                    else { ApplyCurrent(); }
                },
                CanApply);
            CmdReload = new RelayCommand(param => Reload(!Keyboard.IsKeyDown(Key.LeftCtrl)
                                                 && !Keyboard.IsKeyDown(Key.RightCtrl)),
                CanReload);
        }

        #region Event Declarations

        /// <summary>
        /// Raised by ApplyCurrent with the selected entry when Apply is used without
        /// CloseWithApply.
        /// </summary>
        public event ApplyValueDelegate ApplyValue;
        /// <summary>
        /// Raised with true by Apply while CloseWithApply is set, instead of applying the value
        /// here.
        /// </summary>
        public event CloseDialogDelegate CloseDialog;

        #endregion

        #region Properties

        /// <summary>
        /// Chooses between the two Apply behaviours. It raises no change notification.
        /// </summary>
        public bool CloseWithApply { get; set; }

        private bool _applyAll = true;
        public bool ApplyAll
        {
            get { return _applyAll; }
            set
            {
                if (_applyAll == value) { return; }
                _applyAll = value;
                OnPropertyChanged(nameof(ApplyAll));
            }
        }

        private bool _blankOnly = true;
        public bool BlankOnly
        {
            get { return _blankOnly; }
            set
            {
                if (_blankOnly == value) { return; }
                _blankOnly = value;
                OnPropertyChanged(nameof(BlankOnly));
            }
        }



        private bool _isProject = true;
        public bool IsProjectDocument
        {
            get { return _isProject; }
            set
            {
                if (_isProject == value) { return; }
                _isProject = value;
                OnPropertyChanged(nameof(IsProjectDocument));
            }
        }




        /// <summary>
        /// Null until a LoadExcelFile call gets past opening the workbook. CanReload and Reload
        /// rely on it.
        /// </summary>
        public ClassificationDatabase Database => _db;

        public ObservableCollection<SystemGroup> SystemGroups { get; }



        /// <summary>
        /// Fixed tabs placed before the system groups in MainTabsView. SelectedMainTab may hold one
        /// of these, and SetTabEnable then leaves the selection alone.
        /// </summary>
        private readonly ObservableCollection<GenericTab> _genericTabs = new ObservableCollection<GenericTab>
        {
            new GenericTabOptions(),
        };

        public ICollectionView MainTabsView => _mainTabsSource.View;


        public bool ShowCOBieOptions { get; }

        private bool _setCobie;
        public bool SetCOBieParameters
        {
            get { return _setCobie; }
            set
            {
                if (_setCobie == value) { return; }
                _setCobie = value;
                OnPropertyChanged(nameof(SetCOBieParameters));
            }
        }

        public List<Exception> LoadErrors { get; }

        /// <summary>
        /// Null when the selection is a generic tab or nothing at all.
        /// </summary>
        [CanBeNull]
        public SystemGroup SelectedGroup => SelectedMainTab as SystemGroup;

        /// <summary>
        /// Setting this also raises change notifications for SelectedGroup and SelectedSystem,
        /// because both are computed from it and have no setter of their own.
        /// </summary>
        public object SelectedMainTab
        {
            get { return _selectedTab; }
            set
            {
                if (_selectedTab == value) { return; }
                _selectedTab = value;
                OnPropertyChanged(nameof(SelectedMainTab));
                OnPropertyChanged(nameof(SelectedGroup));
                OnPropertyChanged(nameof(SelectedSystem));
            }
        }

        /// <summary>
        /// Read through the group each time. Nothing here notifies when only the group's own
        /// selected system changes.
        /// </summary>
        public ClassificationSystem SelectedSystem => SelectedGroup?.SelectedSystem;

        public ICommand CmdApply { get; }
        public ICommand CmdReload { get; }

        /// <summary>
        /// Flags from the last SetTabEnable call, kept so that Reload can apply the same enable
        /// rules to the freshly loaded groups.
        /// </summary>
        private bool _hasSpaces;
        private bool _hasProducts;
        private bool _hasCobie;
        private bool _isFamily;
        private bool _isContacts;
        private object _selectedTab;
        private ClassificationDatabase _db;
        private readonly CollectionViewSource _mainTabsSource;

        #endregion


        public delegate void ApplyValueDelegate(ManagerVM sender, ValueEntry applyValue);

        public delegate void CloseDialogDelegate(bool dialogResult);


        /// <summary>
        /// Reads the workbook at db.LocalPath and appends one group per system function to
        /// SystemGroups. It does not clear SystemGroups first, which is why Reload clears it before
        /// calling. Problems are gathered in LoadErrors rather than thrown: a workbook that fails
        /// to open returns false at once and leaves Database unchanged, while bad sheets are
        /// skipped and the load goes on. The result is true only when LoadErrors ends up empty.
        /// </summary>
        public bool LoadExcelFile(ClassificationDatabase db)
        {
            // Errors from any earlier load are dropped, so the return value reflects this load
            // only.
            LoadErrors.Clear();
            var progress = new Dlg_Progress();
            double progressPercent = 0;
            progress.UpdateProgress(progressPercent, CMResources.ProgressSteps_Loading);
            progress.Show();

            var xlFile = new XlFile(db.LocalPath, false);
            if (xlFile.LoadError != null)
            {
                string loadErrorText;
                // Create and load failures get localized text. Any other error type falls back to
                // the text carried by the error itself.
                switch (xlFile.LoadError.EType)
                {
                    case XlError.ErType.FileCreateFailed:
                        loadErrorText = CMResources.Warning_ExcelCreateFailed;
                        break;
                    case XlError.ErType.FileLoadFailed:
                        loadErrorText = CMResources.Warning_ExcelLoadFailed;
                        break;
                    default:
                        loadErrorText = xlFile.LoadError.UIText;
                        break;
                }
                LoadErrors.Add(new Exception(string.Format(CMResources.Warning_LoadFailed, loadErrorText),
                    xlFile.LoadError.Ex));
                // The progress window is closed on this early exit as well, and _db keeps its
                // earlier value.
                progress.Close();
                return false;
            }

            progressPercent = 10;
            progress.UpdateProgress(progressPercent, CMResources.ProgressSteps_Reading);

            var systemPairs = new Dictionary<XlSheet, ClassificationSystem>();

            // Sheets named Instructions or Parameters, in any letter case, are not systems and are
            // skipped.
            var allSheets = xlFile.Sheets.Where(
                x => !string.Equals(x.SheetName, "Instructions", StringComparison.CurrentCultureIgnoreCase) &&
                     !string.Equals(x.SheetName, "Parameters", StringComparison.CurrentCultureIgnoreCase));

            foreach (var sheet in allSheets)
            {
                // Cell B4 names the function and is compared case-insensitively. A blank cell
                // reads as an empty string and falls to Invalid. For example "Space" maps to
                // Space, while "Room" records an error naming the sheet and the sheet is left out.
                var funcString = sheet.GetCellValue("B", 4, true) ?? string.Empty;
                var func = Enums.SystemFunctions.Invalid;
                switch (funcString.ToLower())
                {
                    case "contact":
                        func = Enums.SystemFunctions.Contact;
                        break;
                    case "facility":
                        func = Enums.SystemFunctions.Facility;
                        break;
                    case "element":
                        func = Enums.SystemFunctions.Element;
                        break;
                    case "space":
                        func = Enums.SystemFunctions.Space;
                        break;
                }
                if (func == Enums.SystemFunctions.Invalid)
                {
                    LoadErrors.Add(new Exception(string.Format(CMResources.Warning_ClassificationNoFunction,
                        sheet.SheetName)));
                    continue;
                }

                // Cell B1 supplies the title. The keys are distinct sheets, so Add cannot hit a
                // duplicate.
                var sysTitle = sheet.GetCellValue("B", 1, true);
                systemPairs.Add(sheet, new ClassificationSystem
                {
                    Title = sysTitle,
                    Function = func
                });
            }

            progressPercent = 15;
            progress.UpdateProgress(progressPercent, CMResources.ProgressSteps_Populating);

            // The last 85 percent is split evenly across the systems. With 5 systems each adds 17,
            // so the bar reads 15, 32, 49, 66 and 83 before each one. With no systems the division
            // gives infinity, but the loop below then never runs.
            var perSheetProgress = 85d / systemPairs.Count;
            // Every system receives the full list of systems read from this workbook, and that
            // list is built before any sheet is populated.
            var allSystems = systemPairs.Select(x => x.Value).ToList();
            foreach (var systemPair in systemPairs)
            {
                progress.UpdateProgress(progressPercent,
                    CMResources.ProgressSteps_PopulatingSystem + systemPair.Value.Title);
                // A sheet that fails to populate still keeps its system in the result. Only its
                // exceptions are added to LoadErrors.
                if (!systemPair.Value.LoadFromSheet(systemPair.Key, allSystems))
                {
                    LoadErrors.AddRange(systemPair.Value.LoadExceptions);
                }
                progressPercent += perSheetProgress;
            }

            var unsortedGroups = new List<SystemGroup>();
            // Systems are grouped by function, and the first system of each group is preselected.
            foreach (var sysGroup in systemPairs.Select(x => x.Value).GroupBy(x => x.Function).OrderBy(x => (int)x.Key))
            {
                var newGroup = new SystemGroup(sysGroup.Key);
                foreach (var item in sysGroup) { newGroup.ClassificationSystems.Add(item); }
                unsortedGroups.Add(newGroup);
                newGroup.SelectedSystem = newGroup.ClassificationSystems.FirstOrDefault();
            }

            // Each function other than Invalid that no sheet supplied still gets an empty group,
            // so every function has a tab. Distinct guards against enum values that appear more
            // than once.
            var noLoaded = ((Enums.SystemFunctions[])Enum.GetValues(typeof(Enums.SystemFunctions)))
                .Where(x => x != Enums.SystemFunctions.Invalid && unsortedGroups.All(y => y.Function != x)).Distinct();
            foreach (var noneLoaded in noLoaded)
            {
                unsortedGroups.Add(new SystemGroup(noneLoaded));
            }

            // The final tab order comes from each group's SortOrder, not from the function values
            // used while grouping.
            foreach (var sorted in unsortedGroups.OrderBy(x => x.SortOrder))
            {
                SystemGroups.Add(sorted);
            }

            progressPercent = 100;
            progress.UpdateProgress(progressPercent, CMResources.ProgressSteps_Complete);
            progress.Close();

            xlFile.Close();

            // Database is set whenever the workbook opened, even if some sheets failed, so Reload
            // can later reopen the same source.
            _db = db;
            OnPropertyChanged(nameof(Database));

            return LoadErrors.Count == 0;
        }

        /// <summary>
        /// Looks up the database for filePath, validates its local path, and then runs the full
        /// load above.
        /// </summary>
        public bool LoadExcelFile(string filePath)
        {
            var db = SharedItems.GetClassificationDatabase(filePath);
            db.ValidateLocalPath();
            return LoadExcelFile(db);
        }

        /// <summary>
        /// Enables each group according to the document's contents and moves the selection to an
        /// enabled tab when needed. Family mode and contacts mode each enable only Element or only
        /// Contact and select that group, even when this yields null. Otherwise Contact and Invalid
        /// are disabled, Facility is enabled, Space follows hasSpaces and Element follows
        /// hasProducts. Any other function value throws.
        /// </summary>
        public void SetTabEnable(bool hasSpaces, bool hasProducts, bool hasCoBie, bool isFamily, bool isContacts, bool isSelectionChange = false)
        {
            // Stored for Reload, which calls this method again with the same flags.
            _hasSpaces = hasSpaces;
            _hasProducts = hasProducts;
            _hasCobie = hasCoBie;
            _isContacts = isContacts;
            _isFamily = isFamily;

            // Family mode wins over contacts mode when both flags are true, since it returns
            // first.
            if (isFamily)
            {
                foreach (var group in SystemGroups) { group.IsEnabled = group.Function == Enums.SystemFunctions.Element; }
                SelectedMainTab = SystemGroups.FirstOrDefault(x => x.Function == Enums.SystemFunctions.Element);
                return;
            }

            if (isContacts)
            {
                foreach (var group in SystemGroups) { group.IsEnabled = group.Function == Enums.SystemFunctions.Contact; }
                SelectedMainTab = SystemGroups.FirstOrDefault(x => x.Function == Enums.SystemFunctions.Contact);
                return;
            }

            foreach (var group in SystemGroups)
            {
                switch (group.Function)
                {
                    case Enums.SystemFunctions.Contact:
                        group.IsEnabled = false;
                        break;
                    case Enums.SystemFunctions.Facility:
                        group.IsEnabled = true;
                        break;
                    case Enums.SystemFunctions.Space:
                        group.IsEnabled = hasSpaces;
                        break;
                    case Enums.SystemFunctions.Element:
                        group.IsEnabled = hasProducts;
                        break;
                    case Enums.SystemFunctions.Invalid:
                        group.IsEnabled = false;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // These should only occur when the selection changes:
            if ((SelectedGroup?.Function == Enums.SystemFunctions.Facility) && isSelectionChange)
            {
                // Fix facility tab moves
                if (hasSpaces)
                {
                    // On a selection change away from Facility, the Space group is preferred when
                    // hasSpaces. Otherwise the Element group is tried when hasProducts, and each
                    // move happens only if such a group exists.
                    var spaceGrp = SystemGroups.FirstOrDefault(x => x.Function == Enums.SystemFunctions.Space);
                    if (spaceGrp != null) { SelectedMainTab = spaceGrp; }
                }
                else if (hasProducts)
                {
                    var prodGrp = SystemGroups.FirstOrDefault(x => x.Function == Enums.SystemFunctions.Element);
                    if (prodGrp != null) { SelectedMainTab = prodGrp; }
                }
            }

            // A selection that is still enabled, or a generic tab, is kept as it is.
            if ((SelectedGroup != null && SelectedGroup.IsEnabled) || SelectedMainTab is GenericTab) { return; }

            // Otherwise the enabled Space group is preferred. With only products, an enabled group
            // of the current selection's function is preferred, or Element when nothing was
            // selected.
            if (hasSpaces)
            {
                SelectedMainTab = SystemGroups.FirstOrDefault(x => x.IsEnabled && x.Function == Enums.SystemFunctions.Space);
            }
            else if (hasProducts)
            {
                var gpPreselect = SelectedGroup;
                SelectedMainTab = SystemGroups.FirstOrDefault(x => x.IsEnabled &&
                        (gpPreselect == null
                        ? x.Function == Enums.SystemFunctions.Element
                        : x.Function == gpPreselect.Function));
            }

            // If the preferred group was missing or disabled, the first enabled group is used. If
            // none is enabled, the selection becomes null.
            if (SelectedGroup != null && SelectedGroup.IsEnabled) { return; }

            SelectedMainTab = SystemGroups.FirstOrDefault(x => x.IsEnabled);
        }



        /// <summary>
        /// Returns a copy that shares its groups and database with this instance; see the private
        /// constructor.
        /// </summary>
        public ManagerVM GetClone()
        {
            return new ManagerVM(this);
        }


        /// <summary>
        /// GetInvocationList returns a snapshot array, so removing each delegate while looping over
        /// it is allowed, and ApplyValue ends up null.
        /// </summary>
        public void RemoveAllApplyEventHandlers()
        {
            if (ApplyValue == null) { return; }
            foreach (var invocation in ApplyValue.GetInvocationList())
            {
                ApplyValue -= (ApplyValueDelegate)invocation;
            }
        }



        /// <summary>
        /// Does nothing when no value is selected. CanApply checks the same chain, so the command
        /// reports it cannot run in that case.
        /// </summary>
        private void ApplyCurrent()
        {
            var entry = SelectedGroup?.SelectedSystem?.SelectedValue;
            if (entry == null) { return; }
            ApplyValue?.Invoke(this, entry);
        }

        /// <summary>
        /// Reloads the database while keeping the user's context. The selected function and each
        /// system's category filter are captured first, then restored after the groups are rebuilt.
        /// </summary>
        private void Reload(bool forceReCache)
        {
            // Invalid stands for a generic tab or no selection. It matches no group below, so the
            // first enabled group is chosen instead.
            var currentFunction = SelectedGroup?.Function ?? Enums.SystemFunctions.Invalid;
            // Only systems that show a category filter with an id other than -1 are remembered.
            // Grouping by title keeps the first system for each title, so ToDictionary never sees
            // a duplicate key.
            var builtInOptions = SystemGroups
                .SelectMany(x => x.ClassificationSystems)
                .Where(x => x.ShowCategoryFilter && x.CategoryFilterId != -1)
                .GroupBy(x => x.Title)
                .Select(x => x.First());
            var filters = builtInOptions
                .ToDictionary(sys => sys.Title,
                sys => sys.CategoryFilter);

            // SystemGroups must be emptied here because LoadExcelFile only appends.
            SystemGroups.Clear();
            // forceReCache is true when no Ctrl key was held. In that case the local cache is
            // deleted and the path validated again before reading.
            if (forceReCache)
            {
                _db.DeleteLocalCache();
                _db.ValidateLocalPath();
            }
            // The steps below run whatever the load returns. With no groups loaded, the selection
            // becomes null.
            LoadExcelFile(_db);
            {
                SetTabEnable(_hasSpaces, _hasProducts, _hasCobie, _isFamily, _isContacts, false);
                var targetGrp = SystemGroups.FirstOrDefault(x => x.IsEnabled && x.Function == currentFunction);
                if (targetGrp == null) { targetGrp = SystemGroups.FirstOrDefault(x => x.IsEnabled); }
                SelectedMainTab = targetGrp;
                // Filters are matched back by system title, so a system whose title changed in the
                // workbook does not get its old filter back.
                SystemGroups.SelectMany(x => x.ClassificationSystems)
                    .Where(x => filters.ContainsKey(x.Title))
                    .ToList()
                    .ForEach(x => x.CategoryFilter = filters[x.Title]);
            }
        }


        /// <summary>
        /// Apply needs a value selected in the current system of the current group.
        /// </summary>
        private bool CanApply(object argument)
        {
            return SelectedGroup?.SelectedSystem?.SelectedValue != null;
        }

        /// <summary>
        /// Reload needs a loaded database whose local file still exists on disk.
        /// </summary>
        private bool CanReload(object argument)
        {
            return _db != null && System.IO.File.Exists(_db.LocalPath);
        }


        /// <summary>
        /// Builds in-memory sample data and reads nothing from disk. It holds one group of six
        /// systems, each with four top-level entries and two category options. The group takes the
        /// Function of the first system, which is never set here.
        /// </summary>
        [Localizable(false)]
        public static ManagerVM CreateSample()
        {
            var managerVM = new ManagerVM(true)
            {
                IsProjectDocument = true
            };
            var system1 = new ClassificationSystem
            {
                Title = "OmniClass Table 21",
                Description = "\"Elements\"",
                PublishVersion = "May 2012",
            };
            system1.TopLevelEntries.Add(new ValueEntry(system1, "A") { Description = "The first thing" });
            system1.TopLevelEntries.Add(new ValueEntry(system1, "A20") { Description = "The Second thing" });
            system1.TopLevelEntries.Add(new ValueEntry(system1, "B") { Description = "The first thing" });
            system1.TopLevelEntries.Add(new ValueEntry(system1, "B25") { Description = "The first thing" });
            system1.CategoryOptions.Add("<Any>");
            system1.CategoryOptions.Add("A Category");

            var system2 = new ClassificationSystem
            {
                Title = "OmniClass Table 22",
                Description = "\"Work Results\"",
                PublishVersion = "May 2012",
            };
            system2.TopLevelEntries.Add(new ValueEntry(system2, "A") { Description = "The first thing" });
            system2.TopLevelEntries.Add(new ValueEntry(system2, "A20") { Description = "The Second thing" });
            system2.TopLevelEntries.Add(new ValueEntry(system2, "B") { Description = "The first thing" });
            system2.TopLevelEntries.Add(new ValueEntry(system2, "B25") { Description = "The first thing" });
            system2.CategoryOptions.Add("<Any>");
            system2.CategoryOptions.Add("A Category");

            var system3 = new ClassificationSystem
            {
                Title = "OmniClass Table 23",
                Description = "\"Products\"",
                PublishVersion = "May 2012",
            };
            system3.TopLevelEntries.Add(new ValueEntry(system3, "A") { Description = "The first thing" });
            system3.TopLevelEntries.Add(new ValueEntry(system3, "A20") { Description = "The Second thing" });
            system3.TopLevelEntries.Add(new ValueEntry(system3, "B") { Description = "The first thing" });
            system3.TopLevelEntries.Add(new ValueEntry(system3, "B25") { Description = "The first thing" });
            system3.CategoryOptions.Add("<Any>");
            system3.CategoryOptions.Add("A Category");

            var system4 = new ClassificationSystem
            {
                Title = "Masterformat",
                Description = "\"Work Results\"",
                PublishVersion = "2010",
            };
            system4.TopLevelEntries.Add(new ValueEntry(system4, "A") { Description = "The first thing" });
            system4.TopLevelEntries.Add(new ValueEntry(system4, "A20") { Description = "The Second thing" });
            system4.TopLevelEntries.Add(new ValueEntry(system4, "B") { Description = "The first thing" });
            system4.TopLevelEntries.Add(new ValueEntry(system4, "B25") { Description = "The first thing" });
            system4.CategoryOptions.Add("<Any>");
            system4.CategoryOptions.Add("A Category");

            var sys5 = new ClassificationSystem
            {
                Title = "Uniformat",
                Description = "\"Construction Systems and Assemblies\"",
                PublishVersion = "2010",
            };
            sys5.TopLevelEntries.Add(new ValueEntry(sys5, "A") { Description = "The first thing" });
            sys5.TopLevelEntries.Add(new ValueEntry(sys5, "A20") { Description = "The Second thing" });
            sys5.TopLevelEntries.Add(new ValueEntry(sys5, "B") { Description = "The first thing" });
            sys5.TopLevelEntries.Add(new ValueEntry(sys5, "B25") { Description = "The first thing" });
            sys5.CategoryOptions.Add("<Any>");
            sys5.CategoryOptions.Add("A Category");

            var custom = new ClassificationSystem
            {
                Title = "Custom"
            };
            custom.TopLevelEntries.Add(new ValueEntry(custom, "A") { Description = "The first thing" });
            custom.TopLevelEntries.Add(new ValueEntry(custom, "A20") { Description = "The Second thing" });
            custom.TopLevelEntries.Add(new ValueEntry(custom, "B") { Description = "The first thing" });
            custom.TopLevelEntries.Add(new ValueEntry(custom, "B25") { Description = "The first thing" });
            custom.CategoryOptions.Add("<Any>");
            custom.CategoryOptions.Add("A Category");

            var group = new SystemGroup(system1.Function);
            group.ClassificationSystems.Add(system1);
            group.ClassificationSystems.Add(system2);
            group.ClassificationSystems.Add(system3);
            group.ClassificationSystems.Add(system4);
            group.ClassificationSystems.Add(sys5);
            group.ClassificationSystems.Add(custom);
            managerVM.SystemGroups.Add(group);
            return managerVM;
        }

        /// <summary>
        /// Builds a manager holding a single system read from a text file at a fixed path, placed
        /// in a group for that system's function.
        /// </summary>
        [Localizable(false)]
        public static ManagerVM ReadOmni()
        {
            var managerVM = new ManagerVM(true)
            {
                IsProjectDocument = true
            };
            var system1 = new ClassificationSystem
            {
                Title = "OmniClass Table 21",
                Description = "\"Elements\"",
                PublishVersion = "May 2012",
            };
            system1.LoadFromTxt(@"C:\Users\exampleuser\AppData\Roaming\Autodesk\Revit\Autodesk Revit 2015\OmniClassTaxonomy.txt");
            var group = new SystemGroup(system1.Function);
            group.ClassificationSystems.Add(system1);
            managerVM.SystemGroups.Add(group);
            return managerVM;
        }
    }
}
