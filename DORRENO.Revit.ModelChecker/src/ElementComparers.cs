using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace DORRENO.Revit.ModelChecker.MCCommands
{
	public class ElementComparerID : IEqualityComparer<Element>
	{
		public bool Equals(Element x, Element y)
		{
			int? xID = x?.Id.IntegerValue;
			int? yID = y?.Id.IntegerValue;
			return xID == yID;
		}
		public int GetHashCode(Element obj)
		{
			return obj.Id.IntegerValue;
		}
	}
	public class ElementComparerLocation : IEqualityComparer<Element>
	{
		public bool Equals(Element x, Element y)
		{
			//Both null are equal
			if (x == null && y == null)
			{
				return true;
			}

			//If either is null
			//Then they don't match.
			if (x == null || y == null)
			{
				return false;
			}

			//Check here for Room or Space in the event there is no Level associated to it.
			//If Room is unplaced, the Element.Location will be null.
			//Elements are not associated with a Level if they are Unplaced and many times Placed.
			//Room itself has two variables that identify whether or not its placed.
			//Area will be 0 if Unplaced and Level will be null as well.
			if ((x is Room && y is Room) || (x is Space && y is Space))
			{
				return CheckRoom(x, y);
			}

			//If either Element.Location is missing or the view specific flags differ,
			//We can't evaluate based on geometry locations and return false.
			if (x.Location == null
				|| y.Location == null
				|| x.ViewSpecific != y.ViewSpecific)
			{
				return false;
			}

			//No matter the predecessor Element, Location is one of the following:
			//LocationCurve, or LocationPoint
			if (x.Location is LocationCurve curveX && y.Location is LocationCurve curveY)
			{
				if (curveX.Curve.Intersect(curveY.Curve) == SetComparisonResult.Equal)
				{
					return true;
				}
			}
			else if (x.Location is LocationPoint locationPointX && y.Location is LocationPoint locationPointY)
			{
				if (locationPointX.Point.X == locationPointY.Point.X
					&& locationPointX.Point.Y == locationPointY.Point.Y
					&& locationPointX.Point.Z == locationPointY.Point.Z
					&& locationPointX.Rotation == locationPointY.Rotation)
				{
					if (((x.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralColumns)
						|| (x.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Columns))
						&& (x.LevelId.IntegerValue != y.LevelId.IntegerValue))
					{
						return false;
					}

					else
					{
						return true;
					}
				}
			}
			return false;
		}
		public int GetHashCode(Element obj)
		{
			//Elements at one location have other ids; the hash only tells curve locations from the others, which never match them.
			return obj.Location is LocationCurve ? 1 : 0;
		}

		/// <summary>
		/// Differentiate between two spaces.
		/// Determine if either have an area of 0.
		/// (Not Placed)
		/// If both have an area other than 0, they are placed and do not match.
		/// Otherwise we check their boundaries.
		/// </summary>
		/// <param name="rmX">Spatial Element X</param>
		/// <param name="rmY">Spatial Element Y</param>
		/// <returns>True for a valid match, false for a non-unique and removed match.</returns>
		public static bool CheckRoom(Element rmX, Element rmY)
		{
			if (rmX.Id.IntegerValue == rmY.Id.IntegerValue)
			{
				return false;
			}
			//ensure they are on the same level
			else if (rmX.LevelId.IntegerValue != rmY.LevelId.IntegerValue)
			{
				return false;
			}
			SpatialElement spaceX = (SpatialElement)rmX;
			SpatialElement spaceY = (SpatialElement)rmY;
			//If space.Area == 0 that is the unplaced state.
			if (spaceX.Area != 0 && spaceY.Area != 0)
			{
				return false;
			}
			SpatialElementBoundaryOptions boundaryOptions = new SpatialElementBoundaryOptions();
			IList<BoundarySegment> boundaryA = spaceX.GetBoundarySegments(boundaryOptions).FirstOrDefault() ?? new List<BoundarySegment>();
			IList<BoundarySegment> boundaryB = spaceY.GetBoundarySegments(boundaryOptions).FirstOrDefault() ?? new List<BoundarySegment>();
			//An unplaced space has no boundary: it only matches another one without boundary.
			if (boundaryA.Count == 0)
			{
				return boundaryB.Count == 0;
			}
			foreach (BoundarySegment segA in boundaryA)
			{
				bool hasMatch = boundaryB.Any(segB => segA.GetCurve().Intersect(segB.GetCurve()) == SetComparisonResult.Equal);
				if (!hasMatch)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// There are some elements that need to be matched slightly differently.
		///   - rooms and spaces are matched based on their category and level
		/// </summary>
		/// <param name="e">Element we are getting the location for.</param>
		[Localizable(false)]
		public static string GetLocationHash(Element e)
		{
			if (((e is Room) || (e is Space)) && e.LevelId.IntegerValue != ElementId.InvalidElementId.IntegerValue)
			{
				return e.Category.Id.IntegerValue.ToString() + e.LevelId.IntegerValue.ToString();
			}
			else if (((e is Room) || (e is Space)) && e.LevelId.IntegerValue == ElementId.InvalidElementId.IntegerValue)
			{
				return "Skip";
			}
			
			else if (e.Location is LocationPoint locationPoint)
			{
				string Category = (e.Category?.Id.IntegerValue.ToString()) ?? string.Empty;
				string ViewSpecificHash = e.ViewSpecific ? e.OwnerViewId.IntegerValue.ToString() : string.Empty;
				string LevelOwnerHash = ((e.Category != null) && ((e.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralColumns) || (e.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Columns))) ? e.LevelId.IntegerValue.ToString() : string.Empty;
				string locationHash = ViewSpecificHash + Category + LevelOwnerHash + e.GetTypeId().IntegerValue.ToString();

				if (locationPoint.Point != null)
				{
					locationHash += locationPoint.Point.X.ToString(CultureInfo.InvariantCulture);
					locationHash += locationPoint.Point.Y.ToString(CultureInfo.InvariantCulture);
					locationHash += locationPoint.Point.Z.ToString(CultureInfo.InvariantCulture);
				}

				if (!(e is Group))
				{
					try
					{
						locationHash += locationPoint.Rotation.ToString(CultureInfo.InvariantCulture);
					}
					catch
					{
					}
				}

				if (!(e is FamilyInstance instance))
				{
					return locationHash;
				}

				locationHash += instance.Mirrored ? "1" : "0";
				if (instance.CanFlipFacing)
				{
					locationHash += instance.FacingFlipped ? "1" : "0";
				}
				if (instance.CanFlipHand)
				{
					locationHash += instance.HandFlipped ? "1" : "0";
				}
				if (instance.CanFlipWorkPlane)
				{
					locationHash += instance.IsWorkPlaneFlipped ? "1" : "0";
				}

				return locationHash;
			}
			else if (e.Location is LocationCurve)
			{
				return "Curve Based";							
			}
			//Elements without a point or curve location are skipped
			else
			{
				return "Skip";
			}
		}
	}
}
