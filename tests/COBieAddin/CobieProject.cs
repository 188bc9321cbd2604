using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using BIT.GraphicElements;
using DORRENO.COBie.Revit;
using DORRENO.COBie.Revit.Shell;

namespace DORRENO.Tests.COBieAddin
{
	/// <summary>
	/// A stand-in project for the COBie add-in's tests: level "Level 1" (elevation 10 ft) holding room 101 "Office" and
	/// space 102 "Plant" (20 x 10 ft each), and door type "Single" of family "Door" (manufacturer "Acme", model "D-1", cost 250)
	/// with two doors in the room, marked "D01" and "D02".
	/// Each project has its own path, so SharedRevit's cached COBie storage (MyXS) is made anew for it.
	/// The add-in keeps its state in statics (SharedRevit.MyXS, ParamMap) and answers through message boxes, so every test
	/// class that uses this belongs to [Collection("MessageBox")].
	/// </summary>
	public class CobieProject
	{
		public Document Doc { get; }
		public UIApplication UiApp { get; }
		public Level Level { get; }
		public Room Room { get; }
		public Space Space { get; }
		public FamilySymbol DoorType { get; }
		public List<FamilyInstance> Doors { get; } = new List<FamilyInstance>();

		public CobieProject()
		{
			// A random name gives every project a distinct path, so SetXsDocument builds a new
			// storage cache instead of reusing the previous test's.
			Doc = new Document(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".rvt"));
			UiApp = new UIApplication(Doc.Application) { ActiveUIDocument = new UIDocument(Doc) };
			// Elevation is in feet and matches the z of 10 used by the boundary points.
			Level = Doc.AddElement(new Level { Name = "Level 1", Elevation = 10 });
			Room = Doc.AddElement(new Room { Name = "Office 101", Number = "101", LevelId = Level.Id });
			// A 20 x 10 ft loop. The space starts at x = 20, where the room ends, so the two share
			// an edge but no area.
			Room.AddBoundaryLoop(new XYZ(0, 0, 10), new XYZ(20, 0, 10), new XYZ(20, 10, 10), new XYZ(0, 10, 10));
			Space = Doc.AddElement(new Space { Name = "Plant 102", Number = "102", LevelId = Level.Id });
			Space.AddBoundaryLoop(new XYZ(20, 0, 10), new XYZ(40, 0, 10), new XYZ(40, 10, 10), new XYZ(20, 10, 10));
			var family = Doc.AddElement(new Family { Name = "Door" }, BuiltInCategory.OST_Doors);
			DoorType = Doc.AddElement(new FamilySymbol { Name = "Single", Family = family }, BuiltInCategory.OST_Doors);
			DoorType.AddParameter("Manufacturer", "Acme", BuiltInParameter.ALL_MODEL_MANUFACTURER, ParameterType.Text);
			DoorType.AddParameter("Model", "D-1", BuiltInParameter.ALL_MODEL_MODEL, ParameterType.Text);
			DoorType.AddParameter("Cost", 250.0, BuiltInParameter.ALL_MODEL_COST, ParameterType.Currency);
			for (var i = 1; i <= 2; i++)
			{
				// These doors get Room set, not ToRoom. CobieJobTests adds a door with only
				// ToRoom.
				Doors.Add(Doc.AddElement(new FamilyInstance { TypeId = DoorType.Id, LevelId = Level.Id, Room = Room }, BuiltInCategory.OST_Doors));
				// i starts at 1, so Doors[i - 1] is the door just added and the marks are "D01"
				// and "D02".
				Doors[i - 1].AddParameter("Mark", "D0" + i, BuiltInParameter.ALL_MODEL_MARK, ParameterType.Text);
			}
		}

		/// <summary>What every COBie command does first: the document's COBie storage and parameter map.</summary>
		public CobieProject Start()
		{
			SharedRevit.SetXsDocument(Doc);
			SharedRevit.ParamMap = SharedRevit.GetParameterMap(Doc, SharedRevit.MyXS);
			return this;
		}

		/// <summary>Setup's binding step: the shipped COBie shared parameters bound to the map's categories. Returns Setup's message.</summary>
		public string BindCobieParameters()
		{
			// The second argument is a by-reference message. Invoke writes it back into args, so
			// it is read from args[1] after the call.
			var args = new object[] { UiApp, string.Empty };
			Call(typeof(CmdSetup), null, "AddExtensionParameters", args);
			return (string)args[1];
		}

		/// <summary>Calls a method of the add-in that the tests cannot reach otherwise (static when target is null); ref arguments come back in args.</summary>
		public static object Call(Type type, object target, string method, params object[] args)
		{
			try
			{
				// Public and non-public, static and instance methods are all searched. GetMethod
				// throws AmbiguousMatchException when a name is overloaded.
				return type.GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				// Rethrowing the inner exception puts the add-in's own exception in the test
				// output, though its stack trace is reset.
				throw e.InnerException;
			}
		}

		/// <summary>Runs an action, answering every message box with OK; returns the main instructions shown.</summary>
		public static List<string> Messages(Action action)
		{
			var shown = new List<string>();
			// The presenter is static. It is restored in finally so a failing action cannot leave
			// later tests answering through this one, which is also why users share the MessageBox
			// collection.
			var saved = AutodeskMessagebox.Presenter;
			// Only the main instruction is recorded. Every box answers OK, so a branch taken on
			// Cancel is never reached.
			AutodeskMessagebox.Presenter = (title, main, content, image, buttons, def, cancel) => { shown.Add(main); return AutodeskMessagebox.AutodeskMessageboxResults.OK; };
			try { action(); }
			finally { AutodeskMessagebox.Presenter = saved; }
			return shown;
		}
	}
}
