/*
 * Runs the COBie add-in's setup, settings round trip, parameter update, Classification Manager
 * bridge and clear-data steps against a fresh CobieProject, then checks what ends up in the
 * document's parameters and in its COBie storage fields. Each test first calls Start, which points
 * SharedRevit's static storage (MyXS) and parameter map at the new document. Because of that
 * shared static state, the tests run one at a time in the MessageBox collection. Private steps of
 * CmdSetup are reached by name through CobieProject.Call, and message boxes are captured with
 * CobieProject.Messages so that the titles shown can be compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using DORRENO.COBie.Core;
using DORRENO.COBie.Core.Contacts;
using DORRENO.COBie.Core.Localization;
using DORRENO.COBie.Core.Modify;
using DORRENO.COBie.Core.Settings;
using DORRENO.COBie.Revit;
using DORRENO.COBie.Revit.QC;
using DORRENO.COBie.Revit.Shell;
using Xunit;
using static DORRENO.COBie.Core.Enums;

namespace DORRENO.Tests.COBieAddin
{
	/// <summary>
	/// The COBie add-in's jobs on a stand-in project, each from the first step after its window (the windows and
	/// Dlg_Progress are WPF, which does not run here).
	/// </summary>
	[Collection("MessageBox")]
	public class CobieJobTests
	{
		/// <summary>
		/// Reads one named field from whatever document the session's storage (SharedRevit.MyXS)
		/// was last pointed at by Start or SetXsDocument.
		/// </summary>
		static string Stored(string field) => SharedRevit.MyXS.XSMgr.GetFieldData(field, true, "read");

		[Fact]
		public void SetupStoresTheSettingsBindsTheParametersAndSetsTheUnits()
		{
			var p = new CobieProject().Start();
			var settings = SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap).Clone();
			settings.Map = SharedRevit.GetParameterMap(p.Doc, SharedRevit.MyXS);
			settings.Linear = LinearUnit.meter;
			// Wnd_Settings' Save raises SaveSettings, which CmdSetup handles
			settings.SaveSettings += (SettingManager.SaveSettingsDelegate)Delegate.CreateDelegate(typeof(SettingManager.SaveSettingsDelegate), new CmdSetup(), "Vm_SaveSettings");

			// Saving raises SaveSettings, which reaches CmdSetup's Vm_SaveSettings through the
			// delegate bound by name on a new CmdSetup above. The save must show exactly one
			// message box, the success title.
			Assert.Equal(new[] { CobieResources.Label_SuccessTitle }, CobieProject.Messages(settings.SaveSettingsToRevit));
			// The stored field is XML: its root holds a COBieSettings element carrying the chosen
			// unit and a ParameterMap made of MappingGroup elements.
			var stored = XDocument.Parse(Stored("COBieDataStore")).Root;
			Assert.Equal("meter", stored.Element("COBieSettings").Element("Linear").Value);
			Assert.NotEmpty(stored.Element("ParameterMap").Elements("MappingGroup"));

			// SetupActiveModel's steps after Dlg_Progress
			Assert.Equal(string.Empty, p.BindCobieParameters());
			// Binding happens first because both the check and the lookups after it depend on it.
			// CheckCategoryBindings is static (null target). The lookups show where each parameter
			// lands: COBie.CreatedBy on the door instance as text, COBie.Type.Name only on the
			// door type and never on the instance, and COBie.Space.GrossArea on the room as a
			// number.
			Assert.True((bool)CobieProject.Call(typeof(CmdSetup), null, "CheckCategoryBindings", p.UiApp, null));
			Assert.Equal(StorageType.String, p.Doors[0].LookupParameter("COBie.CreatedBy").StorageType);
			Assert.Null(p.Doors[0].LookupParameter("COBie.Type.Name"));
			Assert.NotNull(p.DoorType.LookupParameter("COBie.Type.Name"));
			Assert.Equal(StorageType.Double, p.Room.LookupParameter("COBie.Space.GrossArea").StorageType);

			// The unit labels written to project information follow the saved settings: the linear
			// unit is meters because Linear was set above, and the area unit is still square feet
			// because Area was left alone.
			Assert.True((bool)CobieProject.Call(typeof(CmdSetup), null, "SetUnitParameters", p.UiApp, string.Empty));
			Assert.Equal(LabelUtils.GetLabelForUnit(UnitTypeId.Meters), p.Doc.ProjectInformation.LookupParameter("COBie.Facility.LinearUnits").AsString());
			Assert.Equal(LabelUtils.GetLabelForUnit(UnitTypeId.SquareFeet), p.Doc.ProjectInformation.LookupParameter("COBie.Facility.AreaUnits").AsString());

			// the schedules come from Revit's resource model, which is not shipped: the step says so
			var missing = (Exception)CobieProject.Call(typeof(CmdSetup), null, "ImportSchedules", p.Doc, new List<string>());
			// Call returns the exception as ImportSchedules' result rather than throwing it, so
			// its message can be compared directly.
			Assert.Equal(CobieResources.Warning_ResourceModelMissing, missing.Message);
		}

		[Fact]
		public void SettingsRoundTripThroughTheStoredXml()
		{
			var p = new CobieProject().Start();
			var settings = SharedRevit.MyXS.GetSettingVM(SharedRevit.ParamMap).Clone();
			// Enums are set explicitly and each bool is flipped from its current value, so a field
			// that the XML drops or misreads ends up different from settings in the property loop
			// below.
			settings.IDType = IDStyle.Mapped;
			settings.USTemplate = false;
			settings.Linear = LinearUnit.mm;
			settings.Area = AreaUnit.SqMeter;
			settings.Volume = VolumeUnit.CubicMeter;
			settings.MeasurementStandard = MeasurementStandards.Other;
			settings.MeasurementOverride = "Net internal";
			settings.SystemCategoryOption = SystemCategoryOptions.CMUniclassSs;
			settings.ComponentsAsLines = !settings.ComponentsAsLines;
			settings.ZonesAsLines = !settings.ZonesAsLines;
			settings.ComponentsInSystems = !settings.ComponentsInSystems;
			settings.FirstPriority = PriorityOptions.Keynote;
			settings.SecondPriority = PriorityOptions.UniclassPr;
			settings.ThirdPriority = PriorityOptions.NA;
			settings.UseDescFromTypeProps = !settings.UseDescFromTypeProps;
			settings.FamilyByBoundingBox = !settings.FamilyByBoundingBox;
			settings.SpacesByBoundingBox = !settings.SpacesByBoundingBox;
			settings.Doors = !settings.Doors;
			settings.SwitchSystems = !settings.SwitchSystems;
			settings.NamingSpaces.Separator = "~";
			var doors = settings.CategorySettings.First(x => x.BicName == nameof(BuiltInCategory.OST_Doors));
			doors.AsRoom = !doors.AsRoom;
			// Ticking the first parameter of the door category's first list puts the per-category
			// attribute choices into the round trip too.
			settings.Attributes.First(x => x.BicId == (int)BuiltInCategory.OST_Doors).ParamLists[0].Params[0].IsChecked = true;

			// Only the settings are passed to GetSaveData; the contact and third arguments are
			// null, so the XML carries settings alone.
			var xml = SharedRevit.GetSaveData(null, settings, null, "t", "a", "d", string.Empty, DateTime.Today).OuterXml;
			// back is built from the document's categories and the static map's per-category
			// attributes, so only the XML can bring the changed values over.
			var back = new SettingManager(SharedRevit.GetSettingsCategories(p.Doc)) { Attributes = SharedRevit.GetParamsByCategory(SharedRevit.ParamMap, p.Doc, SharedRevit.MyXS) };
			SharedRevit.SetSettingsFromXml(p.Doc, back, xml);

			// Every public enum, bool and string property of SettingManager except IsDirty is
			// compared by reflection, so a new property of those types is covered without editing
			// the test. The property name is the failure message.
			foreach (var prop in typeof(SettingManager).GetProperties().Where(x => x.Name != nameof(SettingManager.IsDirty) &&
				(x.PropertyType.IsEnum || x.PropertyType == typeof(bool) || x.PropertyType == typeof(string))))
				Assert.True(Equals(prop.GetValue(settings), prop.GetValue(back)), prop.Name);
			// The loop does not reach nested objects, so the separator, the door category's AsRoom
			// and the ticked attribute are checked one by one.
			Assert.Equal("~", back.NamingSpaces.Separator);
			Assert.Equal(doors.AsRoom, back.CategorySettings.First(x => x.BicName == doors.BicName).AsRoom);
			Assert.True(back.Attributes.First(x => x.BicId == (int)BuiltInCategory.OST_Doors).ParamLists[0].Params[0].IsChecked);
		}

		[Fact]
		public void UpdateWritesCreatedByExternalIdAndTypeNameToTheElementAndItsType()
		{
			var p = new CobieProject().Start();
			// UpdateParameters fills parameters that binding creates, so binding has to come
			// first.
			p.BindCobieParameters();
			// This extra door has ToRoom set instead of Room; the last assert requires it to still
			// get the room's space name in COBie.Component.Space.
			var outside = p.Doc.AddElement(new FamilyInstance { TypeId = p.DoorType.Id, LevelId = p.Level.Id, ToRoom = p.Room }, BuiltInCategory.OST_Doors);
			var contact = new Contact("Jane", "jane@dorreno.example", "DORRENO", "1", null, "Jane", "Doe", "", "", "", "", "", "", "", "", "", "");
			// Dlg_Update's state on OK: every field set for all elements, not only the COBie ones
			var vm = new FieldsVM(new[] { contact }, true, true) { COBieElementsOnly = false };

			// The progress callback is ignored. Failures come back in the two out lists, both of
			// which must be empty.
			CmdUpdate.UpdateParameters(p.Doc, vm, (percent, step) => { }, out var catErrors, out var paramErrors);

			Assert.Empty(catErrors);
			Assert.Empty(paramErrors);
			Assert.Equal("jane@dorreno.example", p.Doors[1].LookupParameter("COBie.CreatedBy").AsString());
			Assert.Equal("jane@dorreno.example", p.DoorType.LookupParameter("COBie.Type.CreatedBy").AsString());
			Assert.Equal("jane@dorreno.example", p.Doc.ProjectInformation.LookupParameter("COBie.CreatedBy").AsString());
			// ExternalIdentifier is the element's integer id written as text, for the instance and
			// for the type alike.
			Assert.Equal(p.Doors[0].Id.IntegerValue.ToString(), p.Doors[0].LookupParameter("COBie.ExternalIdentifier").AsString());
			Assert.Equal(p.DoorType.Id.IntegerValue.ToString(), p.DoorType.LookupParameter("COBie.Type.ExternalIdentifier").AsString());
			// The type name joins category and family with an underscore: Doors and Door give
			// Doors_Door, and the type's own name, Single, is not used.
			Assert.Equal("Doors_Door", p.DoorType.LookupParameter("COBie.Type.Name").AsString());
			Assert.Equal(p.Room.LookupParameter("COBie.Space.Name").AsString(), outside.LookupParameter("COBie.Component.Space").AsString());
		}

		[Fact]
		public void BridgeGivesTheClassificationManagerTheMappedParameterAndFindsItsBridge()
		{
			var p = new CobieProject().Start();
			var map = SharedRevit.ParamMap.Mappings;
			// This edits the static ParamMap and then saves it with SaveData before the bridge is
			// asked, with the document as its only source.
			map.First(x => x.RootParameterName == "COBie.Type.Category").Fields[0].Text = "Classification.Type";
			map.First(x => x.RootParameterName == "COBie.Space.Category").Fields.Add(new ParameterMappingField { Text = "Department" });
			SharedRevit.SaveData();

			// COBieBridge.GetCobieParameterName: the type found in COBieApp.dll, its GetParameterName invoked with (root, document, error text)
			string Ask(string root) => (string)typeof(COBieApp).Assembly.GetType("DORRENO.COBie.Revit.CMBridge").GetMethod("GetParameterName").Invoke(null, new object[] { root, p.Doc, string.Empty });
			Assert.Equal("Classification.Type", Ask("COBie.Type.Category"));
			Assert.Equal("COBie.System.Category", Ask("COBie.System.Category"));
			// A root mapped to one field gives that field, an unmapped root (System.Category)
			// gives itself, and a root given a second field (Department) gives an empty string.
			Assert.Equal(string.Empty, Ask("COBie.Space.Category"));

			// and the other way: once the Classification Manager add-in is loaded, COBie finds its bridge
			Assert.Equal("DORRENO.Revit.ClassificationManager.dll", System.IO.Path.GetFileName(typeof(DORRENO.Revit.ClassificationManager.COBieBridge).Assembly.Location));
			Assert.True(CMBridge.HasClassificationManagerConnection);
			Assert.Equal(string.Empty, CMBridge.ConnectionFeedback);
		}

		[Fact]
		public void ClearDataEmptiesTheThreeStorageFieldsAndIsRegisteredInTheManifest()
		{
			var p = new CobieProject().Start();
			SharedRevit.SaveData();
			// Zones are kept by a separate manager (XSMgrZones), so they are filled separately;
			// the report must then mention their reset.
			SharedRevit.MyXS.XSMgrZones.SetFieldData("Zones", "<ZoneList/>", "save", "Set Extensible Storage");
			Assert.NotEmpty(Stored("COBieDataStore"));

			var report = COBieXS.ClearStorage(p.Doc);

			Assert.Contains(CobieResources.Info_ResetZonesSuccess, report);
			// the session's COBie storage is dropped, so the next command reads the cleared storage anew
			Assert.Null(SharedRevit.MyXS);
			// SetXsDocument rebuilds MyXS from the document, so the three reads below come from
			// the cleared storage. Their concatenation is empty only if each one is empty.
			SharedRevit.SetXsDocument(p.Doc);
			Assert.Equal(string.Empty, Stored("COBieDataStore") + Stored("IDList") + SharedRevit.MyXS.XSMgrZones.GetFieldData("Zones", true, "read"));
			// Each AddIn's FullClassName in COBie.addin must resolve to a type in the add-in
			// assembly, in the order COBieApp then CmdClearData. A name that does not resolve
			// gives null and fails the comparison.
			var manifest = XDocument.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "COBie.addin"));
			Assert.Equal(new[] { typeof(COBieApp).FullName, typeof(CmdClearData).FullName },
				manifest.Root.Elements("AddIn").Select(x => typeof(COBieApp).Assembly.GetType(x.Element("FullClassName").Value)?.FullName));
		}
	}
}
