/*
 * Runs the COBie export on a project set up in memory with a contact, a flagged level, room, doors
 * and door type, then reads the written workbook back with XlConnector. It checks the sheet list,
 * the headers, the rows on each sheet and the validation messages that Export returns. The second
 * test first writes a small workbook holding only a Component sheet, then exports in append mode.
 * It checks that the new rows go under the old ones in the file's own columns, and that missing
 * columns and a missing sheet are reported.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using DORRENO.COBie.Core.Contacts;
using DORRENO.COBie.Core.Localization;
using DORRENO.COBie.Revit;
using DORRENO.COBie.Revit.Shell;
using DORRENO.Revit.ClassificationManager.Common.XlConnector;
using DORRENO.Tests.COBieAddin;
using Xunit;
using static DORRENO.COBie.Core.Enums;

namespace DORRENO.Tests.COBieExport
{
	/// <summary>
	/// Create Spreadsheet from the first step after its file dialog: CmdExport.Export on the stand-in project, read back with XlConnector.
	/// </summary>
	[Collection("MessageBox")]
	public class CobieExportTests
	{
		/// <summary>
		/// Serves both as the contact's email and as every CreatedBy value, so each sheet can be
		/// checked against one string.
		/// </summary>
		const string Email = "jane@dorreno.example";

		/// <summary>The stand-in project set up for COBie, with a contact; the level, the room, the doors and their type are flagged for COBie, the space is not.</summary>
		static CobieProject FlaggedProject()
		{
			var p = new CobieProject().Start();
			p.BindCobieParameters();
			// The export's Contact sheet comes from this list; the first test expects exactly this
			// one contact row.
			SharedRevit.MyXS.GetContactVM(SharedRevit.ParamMap).Contacts.Add(new Contact(Email, Email, "DORRENO", "1", null, "Jane", "Doe", "", "", "", "", "", "", "", "", "", ""));
			// Revit allows parameter values to be set only inside an open transaction, so all the
			// flags are set and committed together.
			using var t = new Transaction(p.Doc, "flags");
			t.Start();
			foreach (Element e in new Element[] { p.Level, p.Room, p.Doors[0], p.Doors[1] })
			{
				e.LookupParameter("COBie").Set(1);
				e.LookupParameter("COBie.CreatedBy").Set(Email);
			}
			// Project information gets a CreatedBy of its own, so the Facility row has one; the
			// check that Facility is not reported for CreatedBy depends on it.
			p.Doc.ProjectInformation.LookupParameter("COBie.CreatedBy").Set(Email);
			// Flagging and naming the door type gives the single Type row, and both Component rows
			// take their TypeName from this name.
			p.DoorType.LookupParameter("COBie.Type").Set(1);
			p.DoorType.LookupParameter("COBie.Type.Name").Set("Door : Single");
			t.Commit();
			return p;
		}

		static List<string> Export(CobieProject p, string path, bool append)
		{
			List<string> errors = null;
			// Messages collects whatever would be shown to the user during the call, so an empty
			// result means the export raised no message box; the progress callback does nothing.
			Assert.Empty(CobieProject.Messages(() => errors = CmdExport.Export(p.Doc, path, append, (value, step) => { })));
			return errors;
		}

		/// <summary>The rows under the header row, each as header → value.</summary>
		static List<Dictionary<string, string>> Rows(XlFile file, string tab)
		{
			XlSheet sheet = file.GetSheet(tab);
			Dictionary<string, string> headers = sheet.GetCellDataForRow(1);
			// The last used row is the largest over all header columns, since one column can run
			// further down than another.
			int last = headers.Values.Max(x => (int)sheet.GetLastUsedCell(x));
			// Range(2, last - 1) covers rows 2 through last: a last row of 4 gives rows 2, 3 and
			// 4, and a sheet with only headers gives no rows. Empty cells become empty strings, so
			// every dictionary holds every header.
			return Enumerable.Range(2, last - 1).Select(r => headers.ToDictionary(h => h.Key, h => sheet.GetCellValue(h.Value, r) ?? "")).ToList();
		}

		[Fact]
		public void ExportWritesEverySheetWithItsHeadersAndTheRowsOfTheExportedElements()
		{
			var p = FlaggedProject();
			string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
			List<string> errors = Export(p, path, false);

			var file = new XlFile(path, false);
			try
			{
				Assert.Null(file.LoadError);
				// The sheets must appear in this exact order.
				Assert.Equal(new[] { "Contact", "Facility", "Floor", "Space", "Zone", "Type", "Component", "System", "Attribute", "Coordinate" }, file.Sheets.Select(x => x.SheetName));
				foreach (XlSheet sheet in file.Sheets)
				{
					var headers = sheet.GetCellDataForRow(1).Keys.ToList();
					Assert.Contains("CreatedBy", headers);
					// Every header must resolve to a known column type.
					Assert.All(headers, h => Assert.NotNull(GetColumnType(h)));
				}
				Assert.Contains("ExternalSystem", file.GetSheet("Facility").GetCellDataForRow(1).Keys);

				var contact = Assert.Single(Rows(file, "Contact"));
				Assert.Equal(Email, contact["Email"]);
				Assert.Equal(Email, contact["CreatedBy"]);
				Assert.Equal(Email, Assert.Single(Rows(file, "Facility"))["CreatedBy"]);
				Assert.Equal(p.Level.UniqueId, Assert.Single(Rows(file, "Floor"))["ExtIdentifier"]);
				// the space is not flagged for COBie: only the room is a Space row
				var space = Assert.Single(Rows(file, "Space"));
				Assert.Equal(p.Room.UniqueId, space["ExtIdentifier"]);
				Assert.Equal(Email, space["CreatedBy"]);
				Assert.Equal("Door : Single", Assert.Single(Rows(file, "Type"))["Name"]);
				var components = Rows(file, "Component");
				// The Component rows follow the order of the doors in the project.
				Assert.Equal(p.Doors.Select(x => x.UniqueId), components.Select(x => x["ExtIdentifier"]));
				Assert.All(components, c => Assert.Equal("Door : Single", c["TypeName"]));
				Assert.All(components, c => Assert.Equal(Email, c["CreatedBy"]));
				// No row on any sheet may hold the space's unique id, because the space was never
				// flagged.
				Assert.DoesNotContain(file.Sheets.SelectMany(x => Rows(file, x.SheetName)), r => r.ContainsValue(p.Space.UniqueId));
			}
			finally
			{
				file.Close();
			}

			// the rows have no CreatedOn yet (Update sets it): the validation says so
			Assert.Contains($"Component: {CobieResources.Validation_Export_RequiredParameterNotSet} (CreatedOn)", errors);
			// The Facility row has a CreatedBy from project information, so it must not be
			// reported as missing one.
			Assert.DoesNotContain($"Facility: {CobieResources.Validation_Export_RequiredParameterNotSet} (CreatedBy)", errors);
		}

		[Fact]
		public void AppendAddsTheRowsUnderThoseOfTheFileInTheColumnsItsHeadersName()
		{
			var p = FlaggedProject();
			string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
			var existing = new XlFile(path, "Component");
			// The existing file has only a Component sheet, with TypeName and Name headers and one
			// old row below them.
			existing.Sheets[0].SetCellValue("A", 1, "TypeName", false);
			existing.Sheets[0].SetCellValue("B", 1, "Name", false);
			existing.Sheets[0].SetCellValue("B", 2, "Old door", false);
			existing.Close();

			List<string> errors = Export(p, path, true);

			var file = new XlFile(path, false);
			try
			{
				var components = Rows(file, "Component");
				// The old row comes first with an empty TypeName, and the two doors follow it.
				Assert.Equal(new[] { "", "Door : Single", "Door : Single" }, components.Select(x => x["TypeName"]));
				Assert.Equal("Old door", components[0]["Name"]);
				// Floor, which the file lacked, is still written with its one row; the missing
				// sheet is reported among the errors checked below.
				Assert.Single(Rows(file, "Floor"));
			}
			finally
			{
				file.Close();
			}

			// The columns that the file's headers lack are listed after the message, so only the
			// start of the list is compared.
			Assert.Contains(errors, e => e.StartsWith($"Component: {CobieResources.Validation_Export_MissingColumns} (CreatedBy, CreatedOn, Space"));
			Assert.Contains($"Floor: {CobieResources.Warning_SheetNotFound}", errors);
		}
	}
}
