/*
 * Runs the Model Checker add-in's commands and its check runner against a Revit document that the
 * constructor builds: two walls of one type, one of them with an empty Mark, a room, a level, two
 * floor plans of which only one is placed on a sheet, and one posted warning. xUnit makes a new
 * instance for each test, so the document, the temporary directory and the message-box hook all
 * belong to one test, and Dispose undoes the hook and deletes the directory. Single checks run
 * through CheckRunner's non-public RunCheck, called by reflection. Message boxes go through the
 * static Presenter, which the tests replace to record each box and return a set answer. The
 * "MessageBox" collection keeps these tests from running in parallel with others that replace the
 * same hook.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using BIT.GraphicElements;
using DORRENO.Revit.ModelChecker.MCCommands;
using DORRENO.Revit.ModelChecker.MCCommands.Availability;
using DORRENO.Revit.ModelChecker.MCCommands.ExCommands;
using DORRENO.Revit.ModelChecker.MCCommon;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommon.PrebuiltConfig;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;
using DORRENO.Revit.ModelChecker.MCShell;
using DORRENO.Tests.ModelChecker;
using Xunit;
using static BIT.GraphicElements.AutodeskMessagebox;

namespace DORRENO.Tests.ModelCheckerAddin
{
    /// <summary>
    /// The Model Checker add-in's jobs from the first step after each window, on a stand-in model: walls (one without
    /// mark), a room, a level, a view on a sheet and one not, a warning.
    /// </summary>
    [Collection("MessageBox")]
    public class ModelCheckerAddinTests : IDisposable
    {
        /// <summary>
        /// Looked up once for all tests and invoked with the arguments (check, document). If the
        /// method is renamed or its binding changes, GetMethod returns null and every Invoke throws
        /// NullReferenceException.
        /// </summary>
        static readonly MethodInfo RunCheck = typeof(CheckRunner).GetMethod("RunCheck", BindingFlags.NonPublic | BindingFlags.Instance);
        /// <summary>
        /// Holds this test's model path and any checkset copies. Dispose deletes it recursively.
        /// </summary>
        readonly string _dir = Directory.CreateTempSubdirectory("mcaddin").FullName;
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the presenter in
        /// use before the hook below replaces it. Dispose puts it back.
        /// </summary>
        readonly Func<string, string, string, AutodeskMessageboxImages, IList<AutodeskMessageboxResults>, AutodeskMessageboxResults, AutodeskMessageboxResults, AutodeskMessageboxResults> _saved = Presenter;
        /// <summary>
        /// Main-instruction text of each message box the code under test shows, in the order shown.
        /// Tests compare it to the resource strings they expect.
        /// </summary>
        readonly List<string> _shown = new List<string>();
        /// <summary>
        /// Every hooked box returns this answer. Tests that need the refusal branch set it, for
        /// example to No.
        /// </summary>
        AutodeskMessageboxResults _answer = AutodeskMessageboxResults.OK;
        readonly Document _doc;
        readonly Wall _unmarked;
        readonly View _notPlaced;

        public ModelCheckerAddinTests()
        {
            SharedData.InitializeLogging(false);
            // Only the main instruction is recorded. Title, content, image and buttons are
            // ignored, and the reply is read from _answer when each box is shown.
            Presenter = (title, main, content, image, buttons, def, cancel) => { _shown.Add(main); return _answer; };

            // The file is named under _dir, and its PathName serves as the file key in reports and
            // in the assertions.
            _doc = new Document(Path.Combine(_dir, "Tower.rvt"));
            var level = _doc.AddElement(new Level { Name = "Level 1" });
            var wallType = _doc.AddElement(new WallType { Name = "Generic 200" });
            // Only this wall gets a real Mark ("W1"), so the other wall is the single failure
            // expected from "Walls without mark".
            _doc.AddElement(new Wall { Name = "Wall", TypeId = wallType.Id, LevelId = level.Id }).AddParameter("Mark", "W1");
            _unmarked = _doc.AddElement(new Wall { Name = "Wall", TypeId = wallType.Id, LevelId = level.Id });
            // The parameter exists but is empty. The walls check must treat an empty Mark as
            // missing, or AssertResults would find no failure.
            _unmarked.AddParameter("Mark", "");
            // The room also has an empty Mark, yet AssertResults expects only the wall, so the
            // walls check must not list rooms.
            _doc.AddElement(new Room { Name = "Office", LevelId = level.Id }).AddParameter("Mark", "");
            var placed = _doc.AddElement(new ViewPlan { Name = "Level 1" });
            _notPlaced = _doc.AddElement(new ViewPlan { Name = "Level 1 - Furniture" });
            // Only the "Level 1" plan goes onto the sheet. That leaves _notPlaced as the one view
            // that "Views not on sheets" should list.
            _doc.AddElement(new ViewSheet { Name = "A101", ViewType = ViewType.DrawingSheet }).PlacedViews.Add(placed.Id);
            // The failure is posted inside a committed transaction, and its text becomes the
            // single item of the "Warnings" check.
            using var t = new Transaction(_doc, "Warn");
            t.Start();
            _doc.PostFailure(new FailureMessage("Walls overlap."));
            t.Commit();
        }

        public void Dispose()
        {
            Presenter = _saved;
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Single throws when the name is missing or appears twice, so these lookups depend on
        /// check names being unique in the fixture.
        /// </summary>
        static CheckVM Check(ConfigurationVM cfg, string name) => cfg.GetFlattenedStructure().OfType<CheckVM>().Single(x => x.Name == name);

        static CheckVM Check(FileReportVM file, string name) => file.GetAllChecks().Single(x => x.Name == name);

        // The fixture checkset with its "Model" section switched on (Warnings) and a second prebuilt check added to it.
        static ConfigurationVM Checkset()
        {
            // ModelCheckerTests.Fixture is a checkset file path. Later tests expect it back as
            // ConfigurationVM.FilePath.
            var cfg = new ConfigurationVM(ModelCheckerTests.Fixture);
            // The section is found by the Name "2" under the "General" heading, not by its display
            // text. Single fails if the fixture changes either one.
            var model = cfg.Headings.Single(x => x.HeaderValue == "General").Sections.Single(x => x.Name == "2");
            model.IsChecked = true;
            // The added check is marked checked, so it takes part in the run next to the fixture's
            // checks in that section.
            model.AddCheck(new CheckVM(cfg) { Name = "Views not on sheets", CheckType = CheckVM.CheckTypes.ViewsNotOnSheets, IsChecked = true });
            return cfg;
        }

        // What CheckRunner.RunAllChecks does for the active model, without its progress window.
        static ReportRunVM Run(ConfigurationVM cfg, Document doc)
        {
            // The runner gets its ReportRunVM up front, with Config set to the same checkset. The
            // returned report therefore carries both the run date and the configuration.
            var runner = new CheckRunner(new BatchVM(doc.PathName), cfg) { CheckResults = new ReportRunVM { RunDate = DateTime.Now, Config = cfg } };
            // The report for this file is built from the checkset. The CheckVMs it returns are the
            // objects that RunCheck fills, so their results end up in the report.
            var file = new FileReportVM(cfg, doc.PathName);
            // Only checks whose RunCheck flag is set are executed. The rest stay without a result
            // marked as run.
            foreach (var ck in file.GetAllChecks().Where(x => x.RunCheck))
            {
                RunCheck.Invoke(runner, new object[] { ck, doc });
                ck.CheckResult.CheckWasRun = true;
            }
            runner.CheckResults.FileResults.Add(file);
            return runner.CheckResults;
        }

        /// <summary>
        /// Used both for a direct run and for a report read back from the document, so the stored
        /// form must keep result kind, ids, names and the file path.
        /// </summary>
        static void AssertResults(FileReportVM file, Document doc, int unmarked, View notPlaced)
        {
            var walls = Check(file, "Walls without mark").CheckResult;
            Assert.Equal(SharedData.CheckResults.Fail, walls.Result);
            Assert.Equal(new[] { unmarked }, walls.ListItems.Select(x => x.ID));
            // No doors exist in the base model, and the Doors check still yields a Report result
            // instead of Pass or Fail.
            Assert.Equal(SharedData.CheckResults.Report, Check(file, "Doors").CheckResult.Result);
            Assert.Equal(new[] { "Walls overlap." }, Check(file, "Warnings").CheckResult.ListItems.Select(x => x.Name));
            // Ids are compared as integers, so the report keeps ElementId.IntegerValue in
            // ListItems.ID.
            Assert.Equal(new[] { notPlaced.Id.IntegerValue }, Check(file, "Views not on sheets").CheckResult.ListItems.Select(x => x.ID));
            Assert.Equal(doc.PathName, file.RevitFile);
        }

        [Fact]
        public void Run_ReportListsTheFailingElementsAndThePrebuiltResults()
        {
            var report = Run(Checkset(), _doc);

            var file = report.FileResults.Single();
            AssertResults(file, _doc, _unmarked.Id.IntegerValue, _notPlaced);
            // The listed name joins the view type label and the view name: "Floor Plan" + " - " +
            // "Level 1 - Furniture".
            Assert.Equal("Floor Plan - Level 1 - Furniture", Check(file, "Views not on sheets").CheckResult.ListItems.Single().Name);
            // The walls check is the single Fail and nothing passes. The 3 counts the checks that
            // only report, such as Doors, Warnings and Views not on sheets.
            Assert.Equal((1, 0, 3), (file.FailCount, file.PassCount, file.ReportCount));
        }

        [Fact]
        public void Run_RoomPlacedFilterAsTheWizardWritesIt_KeepsTheDoorsOutsideRooms()
        {
            var room = new FilteredElementCollector(_doc).OfClass(typeof(Room)).Cast<Room>().Single();
            // This door lies in the room, and the next door has no room, so the room filter has
            // one match and one non-match.
            _doc.AddElement(new FamilyInstance { Name = "Door", Room = room }, BuiltInCategory.OST_Doors);
            var outside = _doc.AddElement(new FamilyInstance { Name = "Door" }, BuiltInCategory.OST_Doors);
            // The check has no configuration and FailMatchingElements, so ListItems holds exactly
            // the elements that pass every filter.
            var ck = new CheckVM(null) { CheckType = CheckVM.CheckTypes.Custom, ResultCondition = CheckVM.ResultConditions.FailMatchingElements };
            ck.Filters.Add(new FilterVM(ck, "") { Property = "OST_Doors", Condition = FilterVM.Conditions.Included, Value = MCResources.Label_True });
            // RoomPlaced with Defined = False keeps only elements whose room is unset. The door in
            // the office drops out.
            ck.Filters.Add(new FilterVM(ck, "") { Category = FilterVM.Categories.RoomPlaced, Property = MCResources.Label_Defined, Value = MCResources.Label_False });

            // A runner with an empty batch and a null configuration is enough to run one
            // standalone check.
            RunCheck.Invoke(new CheckRunner(new BatchVM(), null), new object[] { ck, _doc });

            Assert.Equal(new[] { outside.Id.IntegerValue }, ck.CheckResult.ListItems.Select(x => x.ID));
        }

        [Fact]
        public void Run_TypeNameDesignOptionLevelAndApiFilters_KeepTheMatchingWalls()
        {
            // The walls below use "Generic 300". The name filters can then separate them from the
            // constructor's "Generic 200" walls.
            var otherType = _doc.AddElement(new WallType { Name = "Generic 300" });
            // Each call adds a separate DesignOption, both named "Option 1". The two new walls
            // have no level.
            var inOptions = new[] { "Option 1", "Option 1" }.Select(x => _doc.AddElement(new Wall
            {
                Name = "Wall", TypeId = otherType.Id, DesignOption = _doc.AddElement(new DesignOption { Name = x })
            }).Id.IntegerValue).ToArray();
            // This query is lazy, so it runs at the assertion. By then it sees only the
            // constructor's two walls, because the option walls have no LevelId.
            var onLevel = new FilteredElementCollector(_doc).OfClass(typeof(Wall)).Where(x => x.LevelId != ElementId.InvalidElementId).Select(x => x.Id.IntegerValue);
            int[] Walls(FilterVM.Categories category, string property, FilterVM.Conditions condition, string value)
            {
                // A new check each time, so each filter combination starts without earlier
                // results.
                var ck = new CheckVM(null) { CheckType = CheckVM.CheckTypes.Custom, ResultCondition = CheckVM.ResultConditions.FailMatchingElements };
                ck.Filters.Add(new FilterVM(ck, "") { Property = "OST_Walls", Condition = FilterVM.Conditions.Included, Value = MCResources.Label_True });
                ck.Filters.Add(new FilterVM(ck, "") { Category = category, Property = property, Condition = condition, Value = value, CaseInsensitive = true });
                RunCheck.Invoke(new CheckRunner(new BatchVM(), null), new object[] { ck, _doc });
                Assert.Null(ck.CheckResult.ErrorMessage);
                return ck.CheckResult.ListItems.Select(x => x.ID).OrderBy(x => x).ToArray();
            }

            // Type name not equal to "Generic 200" keeps just the two "Generic 300" walls.
            Assert.Equal(inOptions, Walls(FilterVM.Categories.TypeProperties, MCResources.Label_Name, FilterVM.Conditions.NotEqual, "Generic 200"));
            // "Generic 300" does not contain "200", so the same two walls remain.
            Assert.Equal(inOptions, Walls(FilterVM.Categories.TypeProperties, MCResources.Label_Name, FilterVM.Conditions.DoesNotContain, "200"));
            // an option of the same name in each option set
            Assert.Equal(inOptions, Walls(FilterVM.Categories.DesignOption, MCResources.Label_Name, FilterVM.Conditions.Equal, "Option 1"));
            // Level filters read the name of the element's level. Walls without a level cannot
            // match.
            Assert.Equal(onLevel, Walls(FilterVM.Categories.Level, MCResources.Label_Name, FilterVM.Conditions.Contains, "LEVEL"));
            // the walls outside design options have no DesignOption to read
            Assert.Equal(inOptions, Walls(FilterVM.Categories.ApiParameters, "DesignOption", FilterVM.Conditions.HasValue, MCResources.Label_True));
        }

        [Fact]
        public void Run_LocationRedundancyFilter_KeepsTheUnplacedRoomsOfOneLevel()
        {
            var office = new FilteredElementCollector(_doc).OfClass(typeof(Room)).Single();
            // Store and the office both lack a boundary on one level, so their locations coincide.
            var store = _doc.AddElement(new Room { Name = "Store", LevelId = office.LevelId });
            // Hall gets a boundary loop and is therefore placed, so it is not redundant with the
            // other two.
            _doc.AddElement(new Room { Name = "Hall", LevelId = office.LevelId }).AddBoundaryLoop(new XYZ(0, 0, 0), new XYZ(10, 0, 0), new XYZ(10, 10, 0));
            var ck = new CheckVM(null) { CheckType = CheckVM.CheckTypes.Custom, ResultCondition = CheckVM.ResultConditions.FailMatchingElements };
            ck.Filters.Add(new FilterVM(ck, "") { Property = "OST_Rooms", Condition = FilterVM.Conditions.Included, Value = MCResources.Label_True });
            // A Redundant filter on Location with True keeps the elements whose location another
            // element on the same level shares.
            ck.Filters.Add(new FilterVM(ck, "") { Category = FilterVM.Categories.Redundant, Property = MCResources.Label_Location, Value = MCResources.Label_True });

            RunCheck.Invoke(new CheckRunner(new BatchVM(), null), new object[] { ck, _doc });

            Assert.Null(ck.CheckResult.ErrorMessage);
            Assert.Equal(new[] { office.Id.IntegerValue, store.Id.IntegerValue }, ck.CheckResult.ListItems.Select(x => x.ID).OrderBy(x => x));
            // two walls on one line are one location, also in a hash-based set
            var line = Line.CreateBound(new XYZ(0, 0, 0), new XYZ(10, 0, 0));
            var walls = new[] { new Wall { Location = new LocationCurve(line) }, new Wall { Location = new LocationCurve(line) } };
            // Distinct with a comparer uses GetHashCode before Equals, so equal line locations
            // must also hash equally to collapse into one.
            Assert.Single(walls.Select(x => _doc.AddElement(x)).Distinct(new ElementComparerLocation()));
        }

        [Fact]
        public void ViewReport_ReadsBackTheReportTheRunStored_AndTellsWhenNoneIs()
        {
            // Nothing is stored yet. The lookup returns null and shows exactly one box, the "not
            // run" notice.
            Assert.Null(CmdViewReport.GetLastReport(_doc));
            Assert.Equal(new[] { MCResources.Label_NotRun }, _shown);

            // The report of a full run is written into the document, where GetLastReport reads it
            // from.
            CmdRunCheck.StoreReport(_doc, Run(Checkset(), _doc));

            var back = CmdViewReport.GetLastReport(_doc);
            AssertResults(back.FileResults.Single(), _doc, _unmarked.Id.IntegerValue, _notPlaced);
            // Reading a stored report shows no box, so the only recorded box is still the first.
            Assert.Single(_shown);
        }

        [Fact]
        public void Configure_StoredRunState_IsRestoredOnTheNextLoad()
        {
            var cfg = new ConfigurationVM(ModelCheckerTests.Fixture);
            // These two edits are the local run state that must survive a save and reload of the
            // checkset.
            Check(cfg, "Doors").IsChecked = false;
            // The walls check has exactly one user-defined filter, and its value is replaced with
            // "False".
            Check(cfg, "Walls without mark").UserDefinedFilters.Single().Value = "False";
            var args = new SaveConfigurationArguments { Configuration = cfg };

            CmdConfigure.SaveConfiguration(_doc, args);

            Assert.False(args.CancelWindowClose);
            // A save clears the dirty flags, and the reloaded configuration below is not dirty
            // either.
            Assert.False(cfg.AreAnyDirty());
            // Loads the stored path and applies the saved local states to it. The result reports
            // whether loading went ahead.
            var next = SharedRevit.GetConfigurationWithLocalChecks(_doc, out var result);
            Assert.Equal(Result.Succeeded, result);
            Assert.Equal(ModelCheckerTests.Fixture, next.FilePath);
            Assert.False(Check(next, "Doors").IsChecked);
            Assert.True(Check(next, "Walls without mark").IsChecked);
            Assert.Equal("False", Check(next, "Walls without mark").UserDefinedFilters.Single().Value);
            Assert.False(next.AreAnyDirty());
            Assert.Empty(_shown);
        }

        [Fact]
        public void Configure_ChecksetPathTheOldVersionStored_IsReadAlsoInTheSecondModelOfTheSession()
        {
            // Another document is handled first, so the lookup on _doc runs after a different
            // model has been processed in this session.
            new XSManager(new Document(Path.Combine(_dir, "First.rvt")));
            // A schema with ConfigPath and LastReport string fields is built and written straight
            // onto project information, without XSManager.
            var builder = new SchemaBuilder(new Guid("57b85df3-1346-4183-8d82-c0dc6d29f443"));
            builder.AddSimpleField("ConfigPath", typeof(string));
            builder.AddSimpleField("LastReport", typeof(string));
            var entity = new Entity(builder.Finish());
            entity.Set("ConfigPath", ModelCheckerTests.Fixture);
            entity.Set("LastReport", string.Empty);
            using (var t = new Transaction(_doc, "Old version"))
            {
                t.Start();
                _doc.ProjectInformation.SetEntity(entity);
                t.Commit();
            }

            // The path written by the raw entity is still found and loaded.
            Assert.Equal(ModelCheckerTests.Fixture, SharedRevit.GetConfigurationWithLocalChecks(_doc, out var result).FilePath);
            Assert.Equal(Result.Succeeded, result);
        }

        [Fact]
        public void Configure_WhenTheStoredChecksetIsGone_AsksAndStopsOnNo()
        {
            var path = Path.Combine(_dir, "Gone.xml");
            File.Copy(ModelCheckerTests.Fixture, path);
            // The stored path points to a copy, which is deleted right after, so the next load
            // finds the file missing.
            CmdConfigure.SaveConfiguration(_doc, new SaveConfigurationArguments { Configuration = new ConfigurationVM(path) });
            File.Delete(path);
            _answer = AutodeskMessageboxResults.No;

            // With No as the answer to the missing-checkset prompt, loading stops and returns
            // null.
            Assert.Null(SharedRevit.GetConfigurationWithLocalChecks(_doc, out var result));

            Assert.Equal(Result.Cancelled, result);
            Assert.Equal(new[] { MCResources.Warning_NoConfigTitle }, _shown);
        }

        [Fact]
        public void Run_WhenTheStoredChecksetIsNotXml_RefusesAndStoresNothing()
        {
            var path = Path.Combine(_dir, "NotAChecks.xml");
            File.WriteAllText(path, "not a checkset");
            // The path is stored directly, so the file's content is only checked when a run asks
            // for the configuration.
            new XSManager(_doc).SetFieldData("ConfigPath", path);

            Assert.Null(CmdRunCheck.GetRunConfiguration(_doc, out var result));

            Assert.Equal(Result.Cancelled, result);
            Assert.Equal(new[] { MCResources.Warning_ConfigNotLoaded }, _shown);
            // A refused run leaves the LastReport field empty. No partial report is written.
            Assert.True(string.IsNullOrEmpty(new XSManager(_doc).GetFieldData(SharedRevit.XsNameLastReport)));
        }

        [Fact]
        public void Availability_ModelCommandsNeedAnOpenModel_HelpAboutAndConfiguratorDoNot()
        {
            var none = new UIApplication(new Application());
            var open = new UIApplication(_doc.Application) { ActiveUIDocument = new UIDocument(_doc) };
            // This order matches the expected booleans below: three model commands, then About and
            // the configurator.
            var classes = new IExternalCommandAvailability[] { new AvailConfig(), new AvailRun(), new AvailView(), new AvailAbout(), new AvailConfigurator() };

            // Without an active document only About and the configurator are available.
            Assert.Equal(new[] { false, false, false, true, true }, classes.Select(x => x.IsCommandAvailable(none, new CategorySet())));
            Assert.All(classes, x => Assert.True(x.IsCommandAvailable(open, new CategorySet())));
        }

        [Fact]
        public void Manifest_RegistersMCApp_BesideTheRibbonIcons()
        {
            var dir = Path.GetDirectoryName(typeof(MCApp).Assembly.Location);
            // The manifest is read from the assembly's output folder, where Revit looks for the
            // add-in next to the DLL.
            var addIn = XDocument.Load(Path.Combine(dir, "ModelChecker.addin")).Root.Element("AddIn");

            // The manifest names the assembly by file name alone, so it and the DLL must stay in
            // the same folder.
            Assert.Equal(Path.GetFileName(typeof(MCApp).Assembly.Location), addIn.Element("Assembly").Value);
            // FullClassName must resolve in that assembly to a type that implements
            // IExternalApplication.
            Assert.True(typeof(IExternalApplication).IsAssignableFrom(typeof(MCApp).Assembly.GetType(addIn.Element("FullClassName").Value)));
            Assert.True(File.Exists(Path.Combine(dir, "Resources", "Icon_R_Configurator_32.png")));
        }

        [Fact]
        public void PrebuiltChecks_WorksetPlacementCountsAndHiddenElements()
        {
            _doc.Worksets.Add(new Workset(1, "Shared Levels and Grids"));
            _doc.Worksets.Add(new Workset(2, "Architecture"));
            _doc.Worksets.Add(new Workset(3, "Links"));
            // Every non-type element built so far moves to workset 2, "Architecture", which gives
            // the counts checked below.
            foreach (var e in new FilteredElementCollector(_doc).WhereElementIsNotElementType())
                e.WorksetId = new WorksetId(2);
            var level = new FilteredElementCollector(_doc).OfClass(typeof(Level)).Single();
            // Level 2 is alone on workset 1, and the link is alone on workset 3.
            var datum = _doc.AddElement(new Level { Name = "Level 2", WorksetId = new WorksetId(1) });
            var link = _doc.AddElement(new RevitLinkInstance { Name = "Structure.rvt", WorksetId = new WorksetId(3) });
            var runner = new CheckRunner(new BatchVM(), null);
            CheckVM Run(CheckVM.CheckTypes type, IPrebuiltOptions options = null)
            {
                var ck = new CheckVM(null) { CheckType = type, PrebuiltOptions = options };
                RunCheck.Invoke(runner, new object[] { ck, _doc });
                Assert.Null(ck.CheckResult.ErrorMessage);
                return ck;
            }

            // the level shares its workset with walls; the other level and the link are alone on theirs, until they share one
            var placement = Run(CheckVM.CheckTypes.WorksetPlacement).CheckResult.ListItems;
            // Only the level that shares "Architecture" with walls and rooms is flagged, and its
            // workset name is the Value.
            Assert.Equal(new[] { (level.Id.IntegerValue, "Architecture") }, placement.Select(x => (x.ID, x.Value)));
            // Moving Level 2 onto the link's workset makes that workset mixed as well, so all
            // three elements are flagged.
            datum.WorksetId = new WorksetId(3);
            Assert.Equal(new[] { level.Id, datum.Id, link.Id }.Select(x => x.IntegerValue), Run(CheckVM.CheckTypes.WorksetPlacement).CheckResult.ListItems.Select(x => x.ID).OrderBy(x => x));

            var worksets = Run(CheckVM.CheckTypes.Worksets, new OptionsWorksets { ShowCounts = true }).CheckResult;
            Assert.True(worksets.ShowCountColumn);
            // After that move workset 1 is empty, and "Links" holds the link plus Level 2, giving
            // the counts 0 and 2.
            Assert.Equal(new[] { ("Shared Levels and Grids", 0), ("Architecture", 8), ("Links", 2) }, worksets.ListItems.Select(x => (x.Name, x.ItemsCount)));

            using (var t = new Transaction(_doc, "Hide"))
            {
                t.Start();
                // Two elements are hidden in the same view, so the view is listed once with
                // ItemsCount 2.
                _notPlaced.HideElements(new[] { _unmarked.Id, level.Id });
                t.Commit();
            }
            var hidden = Run(CheckVM.CheckTypes.ViewsWithHiddenElements).CheckResult.ListItems.Single();
            Assert.Equal((_notPlaced.Id.IntegerValue, 2), (hidden.ID, hidden.ItemsCount));
        }
    }
}
