using System;
using System.Collections.Generic;
using System.Linq;
using DORRENO.Revit.ClassificationManager.Common;
using DORRENO.Revit.ClassificationManager.Common.Localization;
using DORRENO.Revit.ClassificationManager.Common.XlConnector;
using Xunit;

namespace DORRENO.Tests.ClassificationManager
{
	/// <summary>
	/// The workbook as the manager loads it. ManagerVM itself is a WPF view model (its constructor builds a
	/// CompositeCollection, its load opens Dlg_Progress), so these tests take the steps of ManagerVM.LoadExcelFile
	/// after the window: the workbook's local copy opened with XlFile, a ClassificationSystem per system sheet titled
	/// from B1, and each system loaded from its sheet with all the systems.
	/// </summary>
	public class ClassificationSystemTests
	{
		internal static List<ClassificationSystem> Load(string workbook, bool expectLoaded = true)
		{
			var db = SharedItems.GetClassificationDatabase(workbook);
			db.ValidateLocalPath();
			var file = new XlFile(db.LocalPath, false);
			try
			{
				// Instructions and Parameters are never systems. Every other sheet is one.
				var pairs = file.Sheets.Where(x => x.SheetName != "Instructions" && x.SheetName != "Parameters")
					.Select(x => (Sheet: x, System: new ClassificationSystem { Title = x.GetCellValue("B", 1, true) })).ToList();
				// Each system gets the full list, so its mappings can resolve into a system that
				// is loaded after it (Products maps into Elements).
				var all = pairs.Select(x => x.System).ToList();
				// A workbook with errors is expected to fail on every sheet, and is passed false.
				Assert.All(pairs, x => Assert.Equal(expectLoaded, x.System.LoadFromSheet(x.Sheet, all)));
				return all;
			}
			finally
			{
				// The local copy is closed even when an assertion inside fails.
				file.Close();
			}
		}

		[Fact]
		public void LoadsTheEntryTreeAndResolvesMappedValuesInTheOtherSystem()
		{
			var systems = Load(TestWorkbook.Sample());

			Assert.Equal(new[] { "Products", "Elements", "Spaces" }, systems.Select(x => x.Title));
			var products = systems[0];
			var elements = systems[1];
			Assert.Equal(("Products table", "2024", TestWorkbook.ProductsNumber, TestWorkbook.ProductsDescription),
				(products.Description, products.PublishVersion, products.ParameterNameNumber, products.ParameterNameDescription));
			// The Elements sheet names "Type Name" as its number parameter, so its number is the
			// type name.
			Assert.Equal((false, false, true, false),
				(products.NumberIsTypeName, products.DescriptionIsTypeName, elements.NumberIsTypeName, elements.DescriptionIsTypeName));

			Assert.Equal(new[] { "Pr_20", "Pr_30" }, products.TopLevelEntries.Select(x => x.Key));
			var steel = products.TopLevelEntries[0].Children.Single().Children.Single();
			Assert.Equal(("Pr_20_29_03", "Steel beams"), (steel.Key, steel.Description));
			Assert.Same(steel, products.FindEntry("Pr_20_29_03"));

			// As ExtEventAssign applies an entry to the other systems of its tab.
			var mapping = steel.MappedValues.Single();
			Assert.Same(elements, mapping.MappedSystem);
			Assert.False(mapping.MultipleMapping);
			Assert.Equal("Beams", elements.FindEntry(mapping.Value).Description);
			// Pr_30 maps to "EF_25_10; EF_25_30", two values, so it is a multiple mapping.
			Assert.True(products.FindEntry("Pr_30").MappedValues.Single().MultipleMapping);
			// Mappings go one way only: the Elements sheet has no mapping column.
			Assert.Empty(elements.FindEntry("EF_20_10").MappedValues);
		}

		[Fact]
		public void CategoryFilterShowsTheEntriesOfTheCategoryWithTheirParentsAndChildren()
		{
			// The ids stand for themselves here: SharedItems.CategoryIdMap, which names them, is filled in Revit.
			var systems = Load(TestWorkbook.Sample());
			var products = systems[0];
			IEnumerable<string> Visible() => new[] { "Pr_20", "Pr_20_29", "Pr_20_29_03", "Pr_30" }.Where(x => products.FindEntry(x).IsVisible);

			Assert.True(products.ShowCategoryFilter);
			Assert.False(systems[1].ShowCategoryFilter);
			// AnyCategory comes first, then the distinct ids. Their order differs from the
			// sheet's, where -2001320 appears first.
			Assert.Equal(new[] { ClassificationSystem.AnyCategory, "-2000023", "-2001320" }, products.CategoryOptions);

			products.CategoryFilter = "-2001320";
			Assert.Equal(-2001320, products.CategoryFilterId);
			// Pr_20 has no category but stays visible as the parent of matching entries. Pr_30 is
			// the only one hidden.
			Assert.Equal(new[] { "Pr_20", "Pr_20_29", "Pr_20_29_03" }, Visible());

			products.CategoryFilter = ClassificationSystem.AnyCategory;
			// AnyCategory maps to the id -1, and all four entries show.
			Assert.Equal(-1, products.CategoryFilterId);
			Assert.Equal(4, Visible().Count());
		}

		[Fact]
		public void ReportsRowsWithABadLevelAndSheetsWithoutEntryTable()
		{
			var systems = Load(TestWorkbook.Write(
				("Bad", new[]
				{
					new[] { "Title", "Bad" }, null, null, new[] { "Function", "element" }, null, null, null,
					new[] { "Number", "Description", "Level" }, new[] { "A", "First", "1" }, new[] { "B", "Second", "one" }
				}),
				("Empty", new[] { new[] { "Title", "Empty" } })), false);

			// Row 10 is the tenth array row ("B", "Second", "one"). Its level is not a number, so
			// only that row is dropped and A still loads.
			Assert.Equal(string.Format(CMResources.Warning_ClassificationInvalidLevel, "Bad", 10, "one"),
				systems[0].LoadExceptions.Single().Message);
			Assert.Equal("A", systems[0].TopLevelEntries.Single().Key);
			// A sheet with only its title has no entry table.
			Assert.Equal(string.Format(CMResources.Warning_ClassificationNoEntries, "Empty"), systems[1].LoadExceptions.Single().Message);
		}
	}
}
