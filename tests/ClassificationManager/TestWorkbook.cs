using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace DORRENO.Tests.ClassificationManager
{
	/// <summary>
	/// Writes small classification workbooks (.xlsx) in the layout the Classification Manager reads: a sheet per system
	/// (B1 title, B4 function, B5/B6 the parameters written, the entry table from row 8) and a "Parameters" sheet with
	/// the headers in row 3. <see cref="Sample"/> is the standard workbook; <see cref="Write"/> writes any other.
	/// </summary>
	public static class TestWorkbook
	{
		public const string ProductsNumber = "Classification.Products.Number";
		public const string ProductsDescription = "Classification.Products.Description";
		public const string ElementsDescription = "Classification.Elements.Description";
		public const string SpaceNumber = "Classification.Spaces.Number";

		/// <summary>Two element systems mapped to each other, a space system (with two headings of one name), instructions and the parameters.</summary>
		public static (string Name, string[][] Rows)[] SampleSheets() => new[]
		{
			("Instructions", new[] { new[] { "How to fill in this workbook" } }),
			("Products", new[]
			{
				new[] { "Title", "Products" }, new[] { "Description", "Products table" }, new[] { "Version", "2024" },
				new[] { "Function", "element" }, new[] { "Number", ProductsNumber }, new[] { "Description", ProductsDescription }, null,
				new[] { "Number", "Description", "Level", "Category", "Elements" },
				new[] { "Pr_20", "Structural products", "1" },
				new[] { "Pr_20_29", "Beams", "2", "-2001320", "EF_20_10" },
				new[] { "Pr_20_29_03", "Steel beams", "3", "-2001320", "EF_20_10" },
				new[] { "Pr_30", "Doors", "1", "-2000023", "EF_25_10; EF_25_30" }
			}),
			("Elements", new[]
			{
				new[] { "Title", "Elements" }, null, null, new[] { "Function", "Element" },
				new[] { "Number", "Type Name" }, new[] { "Description", ElementsDescription }, null,
				new[] { "Number", "Description", "Level" },
				new[] { "EF_20", "Structure", "1" }, new[] { "EF_20_10", "Beams", "2" },
				new[] { "EF_25", "Openings", "1" }, new[] { "EF_25_10", "Doors", "2" }, new[] { "EF_25_30", "Windows", "2" }
			}),
			("Spaces", new[]
			{
				new[] { "Title", "Spaces" }, null, null, new[] { "Function", "space" }, new[] { "Number", SpaceNumber }, null, null,
				new[] { "Number", "Description", "Notes", "Notes" }, new[] { "SL_20", "Rooms" }
			}),
			("Parameters", new[]
			{
				new[] { "*META", "VERSION" }, null,
				new[] { "*PARAM", "GUID", "NAME", "DATATYPE", "DATACATEGORY", "GROUP", "VISIBLE", "DESCRIPTION", "USERMODIFIABLE", "TYPE v INSTANCE" },
				new[] { "PARAM", "0b6a8e2e-1f6c-4a56-9f0e-2a1c3c4d5e01", ProductsNumber, "TEXT", null, "1", "1", "Product number", "0", "type" },
				new[] { "PARAM", "0b6a8e2e-1f6c-4a56-9f0e-2a1c3c4d5e02", SpaceNumber, "TEXT", null, "1", "0", null, null, "instance" },
				new[] { "END" }
			})
		};

		public static string Sample() => Write(SampleSheets());

		/// <summary>
		/// Writes the sheets to a new temporary .xlsx and returns its path. Rows start at row 1 and cells at column A;
		/// a null row or cell stays empty. Numbers are written as numbers, text to the shared strings, as Excel does.
		/// </summary>
		public static string Write(params (string Name, string[][] Rows)[] sheets)
		{
			var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
			using (var doc = SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
			{
				var workbook = doc.AddWorkbookPart();
				workbook.Workbook = new Workbook(new Sheets());
				var strings = new List<string>();
				uint sheetId = 1;
				foreach (var (name, rows) in sheets)
				{
					var data = new SheetData();
					for (var r = 0; r < rows.Length; r++)
					{
						if (rows[r] == null) continue;
						var row = new Row { RowIndex = (uint)(r + 1) };
						for (var c = 0; c < rows[r].Length; c++)
						{
							var text = rows[r][c];
							if (text == null) continue;
							var cell = new Cell { CellReference = (char)('A' + c) + (r + 1).ToString() };
							if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
								cell.CellValue = new CellValue(text);
							else
							{
								if (!strings.Contains(text)) strings.Add(text);
								cell.DataType = CellValues.SharedString;
								cell.CellValue = new CellValue(strings.IndexOf(text).ToString());
							}
							row.Append(cell);
						}
						data.Append(row);
					}
					var part = workbook.AddNewPart<WorksheetPart>();
					part.Worksheet = new Worksheet(data);
					workbook.Workbook.Sheets.Append(new Sheet { Id = workbook.GetIdOfPart(part), SheetId = sheetId++, Name = name });
				}
				workbook.AddNewPart<SharedStringTablePart>().SharedStringTable =
					new SharedStringTable(strings.Select(x => new SharedStringItem(new Text(x))));
			}
			return path;
		}
	}
}
