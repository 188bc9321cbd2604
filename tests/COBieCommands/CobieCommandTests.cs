/*
 * Most checks go through Reopen, which clears the static MyXS and calls Start again, so values
 * come back from the document's storage and not from objects cached in the session. A value held
 * only in memory therefore fails the check. Person builds contacts that differ only in name and
 * company, and Company reads the company field back for comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using DORRENO.COBie.Core.Contacts;
using DORRENO.COBie.Core.Localization;
using DORRENO.COBie.Core.Settings;
using DORRENO.COBie.Revit;
using DORRENO.COBie.Revit.Shell;
using DORRENO.Tests.COBieAddin;
using Xunit;
using static DORRENO.COBie.Core.Enums;

namespace DORRENO.Tests.COBieCommands
{
	/// <summary>
	/// The Contacts, Import settings, Export settings and Select commands on stand-in projects, each from the first step
	/// after its window.
	/// </summary>
	[Collection("MessageBox")]
	public class CobieCommandTests
	{
		static Contact Person(string name, string company) =>
			new Contact(name + "@dorreno.example", name + "@dorreno.example", company, "1", DateTime.Now, name, "Doe", "", "", "", "", "", "", "", "", "", "Owner");

		/// <summary>
		/// First throws if a contact has no Company field.
		/// </summary>
		static string Company(Contact c) => c.AllFields.First(x => x.DataType == ColumnTypes.Company).Value;

		/// <summary>The document's COBie data as a new session reads it from storage.</summary>
		static COBieXS Reopen(CobieProject p)
		{
			// Start on the same project has the same path, so without clearing MyXS the cached
			// session object could be reused instead of reading storage.
			SharedRevit.MyXS = null;
			p.Start();
			return SharedRevit.MyXS;
		}

		[Fact]
		public void ContactSavedInTheContactsWindowIsReadBackFromStorage()
		{
			var p = new CobieProject().Start();
			var vm = CmdContacts.GetContactVM(p.UiApp);
			vm.Contacts.Add(Person("jane", "DORRENO"));
			Assert.Empty(SharedRevit.MyXS.GetContactVM(SharedRevit.ParamMap).Contacts); // the window edits a copy until saved
			// Wnd_Contacts' Save
			Assert.Empty(CobieProject.Messages(() => Assert.True(vm.SaveCurrent())));

			// Reopen shows that SaveCurrent wrote the contact to storage, and not only to the view
			// model.
			Assert.Equal(new[] { "jane@dorreno.example" }, Reopen(p).GetContactVM(SharedRevit.ParamMap).Contacts.Select(x => x.EmailText));
		}

		[Fact]
		public void ExportedSettingsImportIntoAnotherDocument()
		{
			var a = new CobieProject().Start();
			SharedRevit.MyXS.GetContactVM(SharedRevit.ParamMap).Contacts.Add(Person("jane", "DORRENO"));
			SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap).Linear = LinearUnit.mm;
			SharedRevit.ParamMap.Mappings.First(x => x.RootParameterName == "COBie.Type.Category").Fields[0].Text = "Classification.Type";
			var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
			// Export takes the session's own contacts, settings and map as edited above. It
			// reports success with exactly one message box.
			Assert.Equal(new[] { CobieResources.Label_SuccessTitle }, CobieProject.Messages(() => Assert.True(CmdExportSettings.ExportSettings(file))));

			var b = new CobieProject().Start();
			ImportVM options = null;
			Assert.Empty(CobieProject.Messages(() =>
			{
				// GetImportOptions parses the file into xml and reports which sections it holds.
				// The same options are then passed to ImportSettings for document b without
				// changes.
				options = CmdImportSettings.GetImportOptions(file, out var xml);
				CmdImportSettings.ImportSettings(b.Doc, xml, options);
			}));
			Assert.True(options.HasContacts && options.HasSettings && options.HasParameterMap);

			// The parameter map checked below is the static one that Start reloaded from b's
			// storage.
			var xs = Reopen(b);
			Assert.Equal("jane@dorreno.example", xs.GetContactVM(SharedRevit.ParamMap).Contacts.Single().EmailText);
			Assert.Equal(LinearUnit.mm, xs.GetSettingVM(SharedRevit.ParamMap).Linear);
			Assert.Equal("Classification.Type", SharedRevit.ParamMap.GetSingleParamName("COBie.Type.Category"));

			// a file that is not a COBie settings file is refused
			File.WriteAllText(file, "<Other/>");
			// A root that is not COBie settings gives null options and one invalid-file warning.
			Assert.Equal(new[] { CobieResources.Warning_InvalidFileTitle }, CobieProject.Messages(() => Assert.Null(CmdImportSettings.GetImportOptions(file, out _))));
			File.Delete(file);
		}

		/// <summary>
		/// Stored contacts are jane and ann at company Old, and the file holds jane and joe at New.
		/// Replace keeps only the file's contacts. AddIgnore keeps the existing jane and appends
		/// joe. AddOverwrite takes jane from the file in her old place, keeps ann and appends joe.
		/// </summary>
		[Theory]
		[InlineData(ImportMode.Replace, "jane:New,joe:New")]
		[InlineData(ImportMode.AddIgnore, "jane:Old,ann:Old,joe:New")]
		[InlineData(ImportMode.AddOverwrite, "jane:New,ann:Old,joe:New")]
		public void ImportedContactsMergeByTheirMode(ImportMode mode, string expected)
		{
			var p = new CobieProject().Start();
			var existing = new ContactDialogVM();
			existing.Contacts.Add(Person("jane", "Old"));
			existing.Contacts.Add(Person("ann", "Old"));
			SharedRevit.MyXS.SetContactVM(existing);
			var file = new ContactDialogVM();
			file.Contacts.Add(Person("jane", "New"));
			file.Contacts.Add(Person("joe", "New"));
			var xml = SharedRevit.GetSaveData(file, null, null, "", "", "", "", DateTime.Today).OuterXml;

			// Settings and mapping are switched off, so only the contact merge is exercised.
			CmdImportSettings.ImportSettings(p.Doc, xml, new ImportVM { ImportSettings = false, ImportMapping = false, ContactImportMode = mode });

			var stored = Reopen(p).GetContactVM(SharedRevit.ParamMap).Contacts;
			// Each stored contact is rendered as the part of its email before the @, then a colon,
			// then its company, in stored order.
			Assert.Equal(expected, string.Join(",", stored.Select(x => x.EmailText.Split('@')[0] + ":" + Company(x))));
		}

		[Fact]
		public void SelectSetsTheCheckedAndClearsTheUncheckedInstances()
		{
			var p = new CobieProject().Start();
			// Before binding, one call shows two warnings in this order: the type parameter
			// missing, then the instance parameter not found.
			var ids = new List<string> { "COBie" };
			// not set up: the parameters are missing
			Assert.Equal(new[] { CobieResources.Warning_Select_TypeMissingMainText, CobieResources.Warning_Select_ParameterNotFoundMainText },
				CobieProject.Messages(() => CmdSelect.SetCobieParameters(p.Doc, SharedRevit.GetIdentifyVM(p.Doc, ids))));

			p.BindCobieParameters();
			Group group;
			using (var t = new Transaction(p.Doc, "model"))
			{
				t.Start();
				// The second door is flagged and put into a model group inside a transaction. The
				// view model read afterwards shows checked states taken from the COBie flag:
				// false, then true.
				p.Doors[1].LookupParameter("COBie").Set(1);
				group = p.Doc.AddElement(new Group(), BuiltInCategory.OST_IOSModelGroups);
				p.Doors[1].GroupId = group.Id;
				t.Commit();
			}

			var vm = SharedRevit.GetIdentifyVM(p.Doc, ids);
			var doors = vm.Categories.Single(x => x.BicId == (int)BuiltInCategory.OST_Doors).Types.Single(x => x.ElemID == p.DoorType.Id.IntegerValue).Instances;
			Assert.Equal(new[] { false, true }, doors.Select(x => x.IsChecked));
			doors[0].IsChecked = true;
			doors[1].IsChecked = false;

			Assert.Empty(CobieProject.Messages(() => CmdSelect.SetCobieParameters(p.Doc, vm)));
			Assert.Equal(1, p.Doors[0].LookupParameter("COBie").AsInteger());
			// Setting an instance's flag also sets COBie.Type on its type.
			Assert.Equal(1, p.DoorType.LookupParameter("COBie.Type").AsInteger());
			Assert.Equal(1, p.Doors[1].LookupParameter("COBie").AsInteger()); // grouped: skipped

			// With Ungroup set, the grouped door is taken out of its group (GroupId becomes
			// InvalidElementId) and then cleared.
			vm.Ungroup = true;
			CmdSelect.SetCobieParameters(p.Doc, vm);
			Assert.Equal(0, p.Doors[1].LookupParameter("COBie").AsInteger());
			Assert.Equal(ElementId.InvalidElementId, p.Doors[1].GroupId);
		}
	}
}
