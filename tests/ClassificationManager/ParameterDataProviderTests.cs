/*
 * Tests the parameter data provider against workbooks written on the fly. The sample's Parameters
 * sheet must yield one group whose parameters carry the values of its rows. The system sheets must
 * yield the parameters that each system function writes. A theory overwrites single cells of the
 * sample to check that each bad value throws InvalidOperationException with its resource message.
 * A path with no file behind it checks that the failure is reported with its reason.
 */
using System;
using System.IO;
using System.Linq;
using DORRENO.Revit.ClassificationManager.Common;
using DORRENO.Revit.ClassificationManager.Common.Enums;
using DORRENO.Revit.ClassificationManager.Common.Localization;
using DORRENO.Revit.ClassificationManager.Common.Services;
using DORRENO.Revit.ClassificationManager.Common.Services.Implementation;
using Xunit;

namespace DORRENO.Tests.ClassificationManager
{
	/// <summary>What Setup reads of the workbook, through the interface CmdSetup calls.</summary>
	public class ParameterDataProviderTests
	{
		/// <summary>
		/// xUnit creates a new class instance for each test, so each test gets its own provider.
		/// </summary>
		readonly IParameterDataProvider _provider = new ParameterDataProvider();

		[Fact]
		public void ReadsTheParametersSheetAndTheParametersEachFunctionWrites()
		{
			var db = SharedItems.GetClassificationDatabase(TestWorkbook.Sample());

			var group = _provider.GetParameters(db).Single();
			Assert.Equal((1, "Classification Manager"), (group.ID, group.Name));
			var number = group.Parameters[0];
			Assert.Equal((new Guid("0b6a8e2e-1f6c-4a56-9f0e-2a1c3c4d5e01"), TestWorkbook.ProductsNumber, "TEXT", true, "Product number", false, (bool?)false),
				(number.ID, number.Name, number.DataType, number.Visible, number.Description, number.UserModifiable, number.Instance));
			var space = group.Parameters[1];
			// Empty DESCRIPTION and USERMODIFIABLE cells read as an empty string and as true,
			// VISIBLE "0" reads as false, and "instance" sets Instance.
			Assert.Equal((TestWorkbook.SpaceNumber, false, string.Empty, true, (bool?)true),
				(space.Name, space.Visible, space.Description, space.UserModifiable, space.Instance));

			var required = _provider.GetParametersRequiredBySystems(db);
			// The keys are sorted before they are compared, so the dictionary's own order does not
			// matter.
			Assert.Equal(new[] { SystemFunctions.Space, SystemFunctions.Element }, required.Keys.OrderBy(x => x));
			// The Elements sheet names "Type Name" as its number parameter, so TypeNameParameter
			// sits between the Products pair and the Elements description.
			Assert.Equal(new[] { TestWorkbook.ProductsNumber, TestWorkbook.ProductsDescription, ClassificationSystem.TypeNameParameter, TestWorkbook.ElementsDescription },
				required[SystemFunctions.Element]);
			Assert.Equal(new[] { TestWorkbook.SpaceNumber }, required[SystemFunctions.Zones]);
		}

		[Theory]
		[InlineData(4, 1, "not-a-guid", "Error_InvalidParameter_IdInvalid")]
		[InlineData(4, 1, "0b6a8e2e-1f6c-4a56-9f0e-2a1c3c4d5e01", "Error_InvalidParameter_IdDuplicate")]
		[InlineData(4, 6, "2", "Error_InvalidParameter_VisibleOutOfRange")]
		[InlineData(4, 8, "yes", "Error_InvalidParameter_UserModifiableNotInt")]
		[InlineData(2, 6, "SHOWN", "Error_InvalidParameterHeaders")]
		public void ABadParameterRowIsReportedWithItsRow(int row, int column, string value, string expectedKey)
		{
			var sheets = TestWorkbook.SampleSheets();
			// Rows and columns are zero-based indexes into the sheet array. Row 4 is the second
			// PARAM row and row 2 the header row; column 1 is GUID, 6 is VISIBLE and 8 is
			// USERMODIFIABLE. The duplicate case copies the first row's GUID.
			sheets.Single(x => x.Name == "Parameters").Rows[row][column] = value;
			var db = SharedItems.GetClassificationDatabase(TestWorkbook.Write(sheets));

			var error = Assert.Throws<InvalidOperationException>(() => _provider.GetParameters(db));

			var expected = CMResources.ResourceManager.GetString(expectedKey);
			// Row errors carry the general message with the one-based sheet row, so index 4 is
			// reported as row 5; the header error from index 2 has no row in it.
			if (row > 2) expected = string.Format(expected, string.Format(CMResources.Error_InvalidParameter_General, row + 1));
			Assert.Equal(expected, error.Message);
		}

		[Fact]
		public void AWorkbookThatCannotBeReachedIsReportedWithTheReason()
		{
			// A random path that was never written, so the workbook cannot be reached.
			var db = SharedItems.GetClassificationDatabase(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx"));

			var error = Assert.Throws<InvalidOperationException>(() => _provider.GetParametersRequiredBySystems(db));

			Assert.Equal(CMResources.Warning_ParameterLoadFailedTitle, error.Message);
			// The format is filled with an empty string so that only the text before the reason is
			// compared.
			Assert.StartsWith(string.Format(CMResources.Warning_ParameterLoadFailedText, string.Empty), error.InnerException.Message);
		}
	}
}
