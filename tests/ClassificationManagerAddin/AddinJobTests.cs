/*
 * Runs the Classification Manager commands against documents built in memory. Setup binds the
 * workbook's parameters in a project, twice, and in a family. Assign writes a selected entry and
 * its mapped entry onto an element and its type. Repair Schema rebuilds the storage schema and
 * keeps the stored workbook path. About shows its message, and the setup and manager commands are
 * available only while a document is active.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using BIT.GraphicElements;
using DORRENO.Revit.ClassificationManager;
using DORRENO.Revit.ClassificationManager.Commands;
using DORRENO.Revit.ClassificationManager.Common;
using DORRENO.Revit.ClassificationManager.Common.Enums;
using DORRENO.Revit.ClassificationManager.Common.Localization;
using DORRENO.Tests.ClassificationManager;
using Xunit;

namespace DORRENO.Tests.ClassificationManagerAddin
{
	/// <summary>
	/// The add-in's jobs on a stand-in document, each from the first step after its window. One class, so that the jobs
	/// do not run at once: they share the add-in's statics (the cached XSManager, ExtEventAssign.ApplyManager) and the
	/// session's schema, which Repair Schema erases.
	/// </summary>
	[Collection("MessageBox")]
	public class AddinJobTests
	{
		/// <summary>
		/// Id of the storage schema, looked up before and after the repair to compare the two
		/// objects.
		/// </summary>
		static readonly Guid SchemaGuid = new Guid("5609f23c-90ce-4542-afe6-e1316277b752");

		/// <summary>
		/// Makes the document the active document of a UI application, which is the form the
		/// commands take.
		/// </summary>
		static UIApplication Open(Document doc) => new UIApplication(doc.Application) { ActiveUIDocument = new UIDocument(doc) };

		static string NewPath(string extension) => Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);

		[Fact]
		public void SetupStoresTheWorkbookAndBindsItsParametersOnce()
		{
			var workbook = TestWorkbook.Sample();
			var doc = new Document(NewPath(".rvt"));
			var wallType = doc.AddElement(new WallType { Name = "Generic" }, BuiltInCategory.OST_Walls);
			var room = doc.AddElement(new Autodesk.Revit.DB.Architecture.Room());
			var userFile = NewPath(".txt");
			// An empty user shared parameters file is set, so the test can later check that setup
			// leaves this setting unchanged.
			File.WriteAllText(userFile, string.Empty);
			doc.Application.SharedParametersFilename = userFile;

			var sheets = TestWorkbook.SampleSheets();
			var rows = sheets.Single(x => x.Name == "Parameters").Rows.ToList();
			// Index 5 puts the new row after the two PARAM rows and before END, with a GUID of its
			// own; the cells after VISIBLE stay empty.
			rows.Insert(5, new[] { "PARAM", "0b6a8e2e-1f6c-4a56-9f0e-2a1c3c4d5e03", TestWorkbook.ElementsDescription, "TEXT", null, "1", "1" });
			var edited = TestWorkbook.Write(sheets.Select(x => x.Name == "Parameters" ? (x.Name, rows.ToArray()) : x).ToArray());

			// The second run must read the edited workbook and add only the new parameter, which
			// keeps the binding count at three.
			for (var run = 0; run < 2; run++)
			{
				// Wnd_Setup's choice: the workbook, selected among the recent ones.
				Assert.Equal(Result.Succeeded, CmdSetup.SetupDocument(Open(doc), doc.GetXSManager(), new SetupVM(workbook)));
				// The user edits the workbook: a new row on its Parameters sheet, which the second run reads anew.
				if (run == 0) File.Copy(edited, workbook, true);
			}

			// The storage manager is recreated before reading, so the stored path is read again
			// from the document.
			Assert.Equal(workbook, SharedRevit.ForceXSManagerRecreate(doc).GetExcelPath());
			Assert.Equal(3, doc.ParameterBindings.Size);
			Assert.IsType<TypeBinding>(doc.ParameterBindings.get_Item(wallType.LookupParameter(TestWorkbook.ElementsDescription).Definition));
			var number = Assert.IsType<TypeBinding>(doc.ParameterBindings.get_Item(wallType.LookupParameter(TestWorkbook.ProductsNumber).Definition));
			// The Products number is a type binding whose categories include project information.
			Assert.Contains(doc.Settings.Categories.get_Item(BuiltInCategory.OST_ProjectInformation), number.Categories);
			var space = Assert.IsType<InstanceBinding>(doc.ParameterBindings.get_Item(room.LookupParameter(TestWorkbook.SpaceNumber).Definition));
			Assert.Equal(4, space.Categories.Size);
			// The user's shared parameters file setting must be the same after both runs as before
			// them.
			Assert.Equal(userFile, doc.Application.SharedParametersFilename);
		}

		[Fact]
		public void SetupAddsTheParametersToAFamilyAsTheWorkbookSaysTypeOrInstance()
		{
			// In a family the parameters go through FamilyManager, and type or instance comes from
			// the workbook's TYPE v INSTANCE column.
			var doc = new Document(NewPath(".rfa"), isFamilyDocument: true);

			Assert.Equal(Result.Succeeded, CmdSetup.SetupDocument(Open(doc), doc.GetXSManager(), new SetupVM(TestWorkbook.Sample())));

			// "type" on the Products row gives a type parameter, and "instance" on the Spaces row
			// an instance parameter.
			Assert.False(doc.FamilyManager.get_Parameter(TestWorkbook.ProductsNumber).IsInstance);
			Assert.True(doc.FamilyManager.get_Parameter(TestWorkbook.SpaceNumber).IsInstance);
		}

		[Fact]
		public void AssignWritesTheEntryToTheSelectedElementAndItsTypeAndTheMappedSystemRenamesTheType()
		{
			// Wnd_Manager's state at Apply: the element group of the workbook, Products selected at Pr_20_29, apply to all
			// systems, blank parameters only. ManagerVM's constructor builds a WPF CompositeCollection, so the manager is
			// made without it and given that state through its own setters.
			var systems = ClassificationSystemTests.Load(TestWorkbook.Sample());
			var group = new SystemGroup(SystemFunctions.Element);
			foreach (var system in systems.Take(2))
			{
				system.Function = SystemFunctions.Element;
				group.ClassificationSystems.Add(system);
			}
			var products = group.SelectedSystem = systems[0];
			var beams = products.SelectedValue = products.FindEntry("Pr_20_29");
			// GetUninitializedObject allocates the manager without running any constructor, so its
			// fields start at their defaults and only the properties set below hold state.
			var manager = (ManagerVM)RuntimeHelpers.GetUninitializedObject(typeof(ManagerVM));
			manager.SelectedMainTab = group;
			manager.ApplyAll = true;
			manager.BlankOnly = true;

			var doc = new Document();
			var type = doc.AddElement(new WallType { Name = "Generic" }, BuiltInCategory.OST_Walls);
			// Every target parameter starts empty, so the blank-only rule lets all of them be
			// written.
			type.AddParameter(TestWorkbook.ProductsDescription, string.Empty);
			type.AddParameter(TestWorkbook.ElementsDescription, string.Empty);
			var wall = doc.AddElement(new Wall { Name = "Wall", TypeId = type.Id });
			wall.AddParameter(TestWorkbook.ProductsNumber, string.Empty);
			// Selecting the wall makes it the element that the assign event works on.
			new UIDocument(doc).Selection.SetElementIds(new[] { wall.Id });

			// The event reads the manager from this static; the last assert shows that Execute
			// clears it.
			ExtEventAssign.ApplyManager = manager;
			new ExtEventAssign().Execute(Open(doc));

			Assert.Equal(("Pr_20_29", "Beams"), (wall.LookupParameter(TestWorkbook.ProductsNumber).AsString(), type.LookupParameter(TestWorkbook.ProductsDescription).AsString()));
			// The Elements number is the type name, so Pr_20_29's mapped entry EF_20_10 renames
			// the type, and that entry's description fills the Elements description.
			Assert.Equal(("EF_20_10", "Beams"), (type.Name, type.LookupParameter(TestWorkbook.ElementsDescription).AsString()));
			// AppliedValues lists the systems the entry was carried to: only Elements, the mapped
			// one.
			Assert.Equal(new[] { "Elements" }, beams.AppliedValues);
			Assert.Null(ExtEventAssign.ApplyManager);
		}

		[Fact]
		public void RepairSchemaRebuildsTheSchemaWithTheStoredPath()
		{
			var doc = new Document(NewPath(".rvt"));
			// A path is stored first, so the schema exists before the repair and the path must
			// survive it.
			Assert.True(doc.GetXSManager().SetFieldData(SharedItems.FnExcelPath, "C:\\Classification.xlsx",
				CMResources.TransactionName_SetExcelPath, CMResources.TransactionName_SetExtensible));
			var before = Schema.Lookup(SchemaGuid);
			var message = string.Empty;

			var result = new CmdRepairSchema().Execute(new ExternalCommandData { Application = Open(doc) }, ref message, new ElementSet());

			Assert.Equal(Result.Succeeded, result);
			// NotSame shows that the schema was erased and created again, not kept as it was.
			Assert.NotSame(before, Schema.Lookup(SchemaGuid));
			Assert.Equal("C:\\Classification.xlsx", SharedRevit.ForceXSManagerRecreate(doc).GetExcelPath());
		}

		[Fact]
		public void AboutShowsTheTitleAndTheVersion()
		{
			var shown = new System.Collections.Generic.List<(string, string, string)>();
			// The presenter is swapped for one that records the texts and answers OK, and finally
			// puts the saved one back for the other tests.
			var saved = AutodeskMessagebox.Presenter;
			AutodeskMessagebox.Presenter = (title, main, content, image, buttons, def, cancel) => { shown.Add((title, main, content)); return AutodeskMessagebox.AutodeskMessageboxResults.OK; };
			var message = string.Empty;
			try { Assert.Equal(Result.Succeeded, new CmdAbout().Execute(new ExternalCommandData(), ref message, new ElementSet())); }
			finally { AutodeskMessagebox.Presenter = saved; }

			// The title and the main text are both the short application title, and the content is
			// the version label.
			Assert.Equal((CMResources.Application_Title_Short, CMResources.Application_Title_Short, string.Format(CMResources.Label_Version, "1.0.0.0")), shown.Single());
		}

		[Fact]
		public void SetupAndAssignAreAvailableOnlyWithADocument()
		{
			var app = new Autodesk.Revit.ApplicationServices.Application();
			// Both availability classes must refuse a UI application with no active document and
			// accept one that has an active document.
			IExternalCommandAvailability[] classes = { new AvailSetup(), new AvailManager() };

			Assert.All(classes, x => Assert.False(x.IsCommandAvailable(new UIApplication(app), new CategorySet())));
			Assert.All(classes, x => Assert.True(x.IsCommandAvailable(Open(new Document(string.Empty, app)), new CategorySet())));
		}
	}
}
