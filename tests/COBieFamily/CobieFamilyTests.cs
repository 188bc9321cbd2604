using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIT.GraphicElements;
using DORRENO.COBie.Core;
using DORRENO.COBie.Core.Localization;
using DORRENO.COBie.Revit;
using DORRENO.COBie.Revit.Shell;
using Xunit;
using static DORRENO.COBie.Core.Enums;

namespace DORRENO.Tests.COBieFamily
{
	/// <summary>
	/// Family setup from the first step after its dialog (CmdFamilySetup.SetupFamilies), on stand-in family documents.
	/// </summary>
	[Collection("MessageBox")]
	public class CobieFamilyTests
	{
		/// <summary>A family document saved as name.rfa in the folder, in the given application.</summary>
		static Document NewFamily(string folder, string name, Application app)
		{
			var path = Path.Combine(folder, name + ".rfa");
			// The file is written empty first so that the .rfa is on disk under the folder, where
			// the folder run in the second test finds it next to Broken.rfa.
			File.WriteAllText(path, string.Empty);
			return new Document(path, app, true);
		}

		/// <summary>Runs the family setup, answering its message boxes with OK; returns each message's main instruction and content.</summary>
		static List<(string Main, string Content)> Run(UIApplication app, string folder)
		{
			var shown = new List<(string, string)>();
			// The presenter is static and shared by every test that shows a message box. It is put
			// back in the finally block so that a failing setup does not leave later tests
			// answering through this lambda.
			var saved = AutodeskMessagebox.Presenter;
			// Every box is answered OK and recorded in the order shown. The title, image and
			// buttons are dropped.
			AutodeskMessagebox.Presenter = (title, main, content, image, buttons, def, cancel) => { shown.Add((main, content)); return AutodeskMessagebox.AutodeskMessageboxResults.OK; };
			// The progress callback does nothing, so only the message boxes are observed.
			try { CmdFamilySetup.SetupFamilies(app, folder, (step, stepText, overall, overallText) => { }); }
			finally { AutodeskMessagebox.Presenter = saved; }
			return shown;
		}

		/// <summary>
		/// First throws if no type has that name. The value is the type's string for the named
		/// parameter.
		/// </summary>
		static string Value(Document doc, string type, string parameter) =>
			doc.FamilyManager.Types.First(x => x.Name == type).AsString(doc.FamilyManager.get_Parameter(parameter));

		[Fact]
		public void CurrentFamilyGetsTheTypeParametersAndEachTypeTheNameCategoryAndDescriptionOfItsStoredSettings()
		{
			var doc = NewFamily(Directory.CreateTempSubdirectory().FullName, "Chair", new Application());
			var fm = doc.FamilyManager;
			doc.OwnerFamily.Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Furniture);
			using (var t = new Transaction(doc, "types"))
			{
				t.Start();
				var mark = fm.AddBuiltInParameter(BuiltInParameter.ALL_MODEL_TYPE_MARK, "Type Mark", StorageType.String);
				var keynote = fm.AddBuiltInParameter(BuiltInParameter.KEYNOTE_PARAM, "Keynote", StorageType.String);
				var description = fm.AddBuiltInParameter(BuiltInParameter.ALL_MODEL_DESCRIPTION, "Description", StorageType.String);
				fm.RenameCurrentType("Small");
				foreach (var n in new[] { 1, 2 })
				{
					if (n == 2) fm.NewType("Large");
					fm.Set(mark, "C" + n);
					fm.Set(keynote, "K" + n);
					fm.Set(description, "Chair " + n);
				}
				t.Commit();
			}

			// settings stored in the family's own COBie storage, read back by the command
			SharedRevit.SetXsDocument(doc);
			// The settings are changed and saved to the document. MyXS is then cleared, so the
			// command has to load them again rather than reuse the cached instance.
			SharedRevit.ParamMap = SharedRevit.GetParameterMap(doc, SharedRevit.MyXS);
			var settings = SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap);
			settings.FirstPriority = PriorityOptions.Keynote;
			settings.UseDescFromTypeProps = true;
			SharedRevit.SaveData();
			SharedRevit.MyXS = null;

			// A null folder makes the run take the active family document only.
			var shown = Run(new UIApplication(doc.Application) { ActiveUIDocument = new UIDocument(doc) }, null);

			Assert.Equal((CobieResources.Label_SuccessTitle, CobieResources.Label_FamilyUpdateSuccess), shown.Single());
			// Only the type mappings are checked for being shared parameters.
			Assert.All(SharedRevit.ParamMap.Mappings.Where(x => !x.IsInstance), x => Assert.True(fm.get_Parameter(x.RootParameterName).IsShared));
			Assert.Null(fm.get_Parameter("COBie.CreatedBy"));
			// Name is the category, family and Type Mark joined by underscores
			// (Furniture_Chair_C1). Category comes from the Keynote, because FirstPriority is
			// Keynote. Description comes from the type's own Description, because
			// UseDescFromTypeProps is set.
			Assert.Equal(new[] { "Furniture_Chair_C1", "K1", "Chair 1" }, new[] { "Name", "Category", "Description" }.Select(x => Value(doc, "Small", "COBie.Type." + x)));
			Assert.Equal(new[] { "Furniture_Chair_C2", "K2", "Chair 2" }, new[] { "Name", "Category", "Description" }.Select(x => Value(doc, "Large", "COBie.Type." + x)));
		}

		[Fact]
		public void FolderFamiliesAreSetUpAndClosedAndParametersThatCannotHoldTextOrFilesThatDoNotOpenAreReported()
		{
			var folder = Directory.CreateTempSubdirectory().FullName;
			var app = new Application();
			var table = NewFamily(folder, "Table", app);
			var lamp = NewFamily(folder, "Lamp", app);
			using (var t = new Transaction(lamp, "parameters"))
			{
				t.Start();
				// COBie parameters already present as Double and Integer cannot take text, and
				// each is reported with its own message.
				lamp.FamilyManager.AddBuiltInParameter(BuiltInParameter.INVALID, "COBie.Type.Name", StorageType.Double);
				lamp.FamilyManager.AddBuiltInParameter(BuiltInParameter.INVALID, "COBie.Type.Category", StorageType.Integer);
				lamp.FamilyManager.Set(lamp.FamilyManager.AddBuiltInParameter(BuiltInParameter.ALL_MODEL_DESCRIPTION, "Description", StorageType.String), "Desk lamp");
				t.Commit();
			}
			// the lamp's stored map makes its COBie description of two parameters, the first its own Description
			SharedRevit.SetXsDocument(lamp);
			SharedRevit.ParamMap = SharedRevit.GetParameterMap(lamp, SharedRevit.MyXS);
			// A description built from two fields is reported as not supported. The lamp's own
			// Description keeps "Desk lamp".
			var description = SharedRevit.ParamMap.Mappings.First(x => x.RootParameterName == "COBie.Type.Description").Fields;
			description[0].Text = "Description";
			description.Add(new ParameterMappingField { Text = "Keynote" });
			SharedRevit.SaveData();
			SharedRevit.MyXS = null;
			// An empty .rfa that cannot be opened as a family. It is matched with StartsWith
			// because the failure reason follows the message.
			File.WriteAllText(Path.Combine(folder, "Broken.rfa"), string.Empty);

			var shown = Run(new UIApplication(app), folder).Single();

			Assert.Equal(CobieResources.Warning_FamilyProcessErrors, shown.Main);
			var lines = shown.Content.Split("\r\n");
			// Four lines: one for Broken and three for Lamp. The Table produces none.
			Assert.Equal(4, lines.Length);
			Assert.Contains(lines, x => x.StartsWith("Broken: " + CobieResources.Warning_FamilyOpenFailed));
			Assert.Contains("Lamp: COBie.Type.Category: " + CobieResources.Warning_FamilyParameterStorageType, lines);
			Assert.Contains("Lamp: COBie.Type.Name: " + CobieResources.Warning_FamilyParameterMismatchDouble, lines);
			Assert.Contains("Lamp: COBie.Type.Description: " + CobieResources.Warning_MulitpleMappingsNotSupported, lines);
			// The Table had no stored settings and no parameters of its own, yet its description
			// is still written.
			Assert.Equal("Table_Table", Value(table, "Table", "COBie.Type.Description"));
			Assert.Equal("Desk lamp", Value(lamp, "Lamp", "Description"));
			// Both families are closed after processing, so neither document stays valid.
			Assert.False(table.IsValidObject || lamp.IsValidObject);
		}
	}
}
