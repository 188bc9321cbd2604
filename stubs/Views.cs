// Stand-in for the Revit host (not Autodesk's code): views, their graphics, geometry and units.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class View : Element
    {
        private DisplayStyle displayStyle = DisplayStyle.Wireframe;
        private ElementId viewTemplateId = ElementId.InvalidElementId;
        private ViewDisplayBackground background;
        private HashSet<ElementId> hiddenCategories = new HashSet<ElementId>();
        private HashSet<ElementId> hiddenElements = new HashSet<ElementId>();
        private Dictionary<ElementId, OverrideGraphicSettings> categoryOverrides = new Dictionary<ElementId, OverrideGraphicSettings>();
        private Dictionary<ElementId, OverrideGraphicSettings> elementOverrides = new Dictionary<ElementId, OverrideGraphicSettings>();

        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Views;

        public ViewType ViewType { get; set; } = ViewType.FloorPlan;

        public bool IsTemplate { get; set; }

        public DisplayStyle DisplayStyle
        {
            get => displayStyle;
            set => Track(displayStyle, value, x => displayStyle = x);
        }

        public ElementId ViewTemplateId
        {
            get => viewTemplateId;
            set => Track(viewTemplateId, value, x => viewTemplateId = x);
        }

        public ViewDisplayBackground GetBackground() => background;

        public void SetBackground(ViewDisplayBackground viewBackground) => Track(background, viewBackground, x => background = x);

        public bool GetCategoryHidden(ElementId categoryId) => hiddenCategories.Contains(categoryId);

        /// <summary>
        /// This stub hides any category id it is given, with no check that the category can be
        /// hidden in the view, where Revit throws.
        /// </summary>
        public void SetCategoryHidden(ElementId categoryId, bool hide) =>
            Track(hiddenCategories, new HashSet<ElementId>(hiddenCategories.Where(x => x != categoryId).Concat(hide ? new[] { categoryId } : new ElementId[0])), x => hiddenCategories = x);

        public bool IsElementHidden(ElementId elementId) => hiddenElements.Contains(elementId);

        public void HideElements(ICollection<ElementId> elementIdSet) => Track(hiddenElements, new HashSet<ElementId>(hiddenElements.Union(elementIdSet)), x => hiddenElements = x);

        public void UnhideElements(ICollection<ElementId> elementIdSet) => Track(hiddenElements, new HashSet<ElementId>(hiddenElements.Except(elementIdSet)), x => hiddenElements = x);

        public OverrideGraphicSettings GetCategoryOverrides(ElementId categoryId) => categoryOverrides.TryGetValue(categoryId, out OverrideGraphicSettings o) ? o : new OverrideGraphicSettings();

        public void SetCategoryOverrides(ElementId categoryId, OverrideGraphicSettings overrideGraphicSettings) =>
            Track(categoryOverrides, new Dictionary<ElementId, OverrideGraphicSettings>(categoryOverrides) { [categoryId] = overrideGraphicSettings }, x => categoryOverrides = x);

        public OverrideGraphicSettings GetElementOverrides(ElementId elementId) => elementOverrides.TryGetValue(elementId, out OverrideGraphicSettings o) ? o : new OverrideGraphicSettings();

        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings overrideGraphicSettings) =>
            Track(elementOverrides, new Dictionary<ElementId, OverrideGraphicSettings>(elementOverrides) { [elementId] = overrideGraphicSettings }, x => elementOverrides = x);

        // Whether an element shows in this view (FilteredElementCollector(document, viewId) keeps these).
        internal bool Shows(Element e) => !(e is ElementType) && !(e is View) && e.Category != null && !hiddenElements.Contains(e.Id)
            && !hiddenCategories.Contains(e.Category.Id) && (e.OwnerViewId == ElementId.InvalidElementId || e.OwnerViewId == Id);
    }

    public class View3D : View
    {
        public bool IsLocked { get; set; }

        public void Unlock() => Track(IsLocked, false, x => IsLocked = x);

        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            if (!(document.GetElement(viewFamilyTypeId) is ViewFamilyType vft) || vft.ViewFamily != ViewFamily.ThreeDimensional)
            {
                throw new ArgumentException("The view family type is not a 3D view type.");
            }

            int n = document.AllElements.OfType<View3D>().Count() + 1;
            return document.Add(new View3D { Name = "3D View " + n, TypeId = viewFamilyTypeId, ViewType = ViewType.ThreeD });
        }
    }

    public class ViewPlan : View
    {
    }

    public class ViewSection : View
    {
    }

    public class ViewSheet : View
    {
        // Stand-in: the ids of the views placed on the sheet (a test adds them).
        public HashSet<ElementId> PlacedViews { get; } = new HashSet<ElementId>();

        public ISet<ElementId> GetAllPlacedViews() => new HashSet<ElementId>(PlacedViews);
    }

    public class TableView : View
    {
    }

    public class ViewSchedule : TableView
    {
        public bool IsTitleblockRevisionSchedule { get; set; }
    }

    public class OverrideGraphicSettings
    {
        public bool Halftone { get; private set; }

        public ViewDetailLevel DetailLevel { get; private set; } = ViewDetailLevel.Undefined;

        public int Transparency { get; private set; }

        public OverrideGraphicSettings SetHalftone(bool halftone) => Set(() => Halftone = halftone);

        public OverrideGraphicSettings SetDetailLevel(ViewDetailLevel detailLevel) => Set(() => DetailLevel = detailLevel);

        /// <summary>
        /// Any integer is kept in this stub, whereas Revit throws for a transparency outside 0 to
        /// 100.
        /// </summary>
        public OverrideGraphicSettings SetSurfaceTransparency(int transparency) => Set(() => Transparency = transparency);

        private OverrideGraphicSettings Set(Action set)
        {
            set();
            return this;
        }
    }

    public class ViewDisplayBackground
    {
        private ViewDisplayBackground(Color skyColor, Color horizonColor, Color groundColor)
        {
            SkyColor = skyColor;
            HorizonColor = horizonColor;
            GroundColor = groundColor;
        }

        public Color SkyColor { get; }

        public Color HorizonColor { get; }

        public Color GroundColor { get; }

        public static ViewDisplayBackground CreateGradient(Color skyColor, Color horizonColor, Color groundColor) =>
            new ViewDisplayBackground(skyColor, horizonColor, groundColor);
    }

    public class Color
    {
        public Color(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public byte Red { get; }

        public byte Green { get; }

        public byte Blue { get; }
    }

    public class XYZ
    {
        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static XYZ Zero { get; } = new XYZ(0, 0, 0);

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public double DistanceTo(XYZ source) => Math.Sqrt(Math.Pow(X - source.X, 2) + Math.Pow(Y - source.Y, 2) + Math.Pow(Z - source.Z, 2));

        public bool IsAlmostEqualTo(XYZ source) => DistanceTo(source) < 1e-9;
    }

    public class Transform
    {
        public static Transform Identity => new Transform();
    }

    public abstract class Curve
    {
        public abstract XYZ GetEndPoint(int index);

        // Lines: Equal for the same two end points, Overlap when they meet (in plan, at one height), else Disjoint.
        public SetComparisonResult Intersect(Curve curve)
        {
            XYZ a = GetEndPoint(0), b = GetEndPoint(1), c = curve.GetEndPoint(0), d = curve.GetEndPoint(1);
            if (a.IsAlmostEqualTo(c) && b.IsAlmostEqualTo(d) || a.IsAlmostEqualTo(d) && b.IsAlmostEqualTo(c))
            {
                return SetComparisonResult.Equal;
            }

            if (new[] { b, c, d }.Any(x => Math.Abs(x.Z - a.Z) > 1e-9))
            {
                return SetComparisonResult.Disjoint;
            }

            double Side(XYZ p, XYZ q, XYZ r) => Math.Sign(Math.Round((q.X - p.X) * (r.Y - p.Y) - (q.Y - p.Y) * (r.X - p.X), 9));
            bool Within(XYZ p, XYZ q, XYZ r) => Math.Min(p.X, q.X) - 1e-9 <= r.X && r.X <= Math.Max(p.X, q.X) + 1e-9 && Math.Min(p.Y, q.Y) - 1e-9 <= r.Y && r.Y <= Math.Max(p.Y, q.Y) + 1e-9;
            double s1 = Side(a, b, c), s2 = Side(a, b, d), s3 = Side(c, d, a), s4 = Side(c, d, b);
            bool meet = s1 != s2 && s3 != s4 || s1 == 0 && Within(a, b, c) || s2 == 0 && Within(a, b, d) || s3 == 0 && Within(c, d, a) || s4 == 0 && Within(c, d, b);
            return meet ? SetComparisonResult.Overlap : SetComparisonResult.Disjoint;
        }
    }

    public class Line : Curve
    {
        private readonly XYZ start;
        private readonly XYZ end;

        private Line(XYZ start, XYZ end)
        {
            this.start = start;
            this.end = end;
        }

        /// <summary>
        /// This stub makes a line from any two points, even equal ones, unlike Revit, which throws
        /// when the points are too close for a bound line.
        /// </summary>
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2) => new Line(endpoint1, endpoint2);

        public override XYZ GetEndPoint(int index) => index == 0 ? start : index == 1 ? end : throw new ArgumentOutOfRangeException(nameof(index));
    }

    public class CurveArray : APIObjectSet<Curve>
    {
        public void Append(Curve curve) => Items.Add(curve);
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }

        public XYZ Max { get; set; }
    }

    public abstract class Location
    {
    }

    public class LocationPoint : Location
    {
        // Stand-in: a point location with its rotation.
        public LocationPoint(XYZ point, double rotation = 0)
        {
            Point = point;
            Rotation = rotation;
        }

        public XYZ Point { get; }

        public double Rotation { get; }
    }

    public class LocationCurve : Location
    {
        // Stand-in: a curve location.
        public LocationCurve(Curve curve)
        {
            Curve = curve;
        }

        public Curve Curve { get; }
    }

    public class ForgeTypeId
    {
        public ForgeTypeId() : this(string.Empty)
        {
        }

        public ForgeTypeId(string typeId)
        {
            TypeId = typeId ?? string.Empty;
        }

        public string TypeId { get; }

        public bool Empty() => TypeId.Length == 0;

        public override bool Equals(object obj) => obj is ForgeTypeId f && f.TypeId == TypeId;

        public override int GetHashCode() => TypeId.GetHashCode();
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new ForgeTypeId("autodesk.spec.aec:length");
        public static ForgeTypeId Area { get; } = new ForgeTypeId("autodesk.spec.aec:area");
        public static ForgeTypeId Volume { get; } = new ForgeTypeId("autodesk.spec.aec:volume");
        public static ForgeTypeId Currency { get; } = new ForgeTypeId("autodesk.spec.aec:currency");
    }

    public static class UnitTypeId
    {
        // id, factor from the internal unit, label
        internal static readonly Dictionary<string, Tuple<double, string>> Units = new Dictionary<string, Tuple<double, string>>();

        private static ForgeTypeId Unit(string id, double factor, string label)
        {
            Units["autodesk.unit.unit:" + id] = Tuple.Create(factor, label);
            return new ForgeTypeId("autodesk.unit.unit:" + id);
        }

        public static ForgeTypeId Feet { get; } = Unit("feet", 1, "Feet");
        public static ForgeTypeId Inches { get; } = Unit("inches", 12, "Inches");
        public static ForgeTypeId Meters { get; } = Unit("meters", 0.3048, "Meters");
        public static ForgeTypeId Millimeters { get; } = Unit("millimeters", 304.8, "Millimeters");
        public static ForgeTypeId SquareFeet { get; } = Unit("squareFeet", 1, "Square feet");
        public static ForgeTypeId SquareMeters { get; } = Unit("squareMeters", 0.09290304, "Square meters");
        public static ForgeTypeId CubicFeet { get; } = Unit("cubicFeet", 1, "Cubic feet");
        public static ForgeTypeId CubicMeters { get; } = Unit("cubicMeters", 0.028316846592, "Cubic meters");
        public static ForgeTypeId Currency { get; } = Unit("currency", 1, "Currency");
    }

    public static class SymbolTypeId
    {
        public static ForgeTypeId UsDollar { get; } = new ForgeTypeId("autodesk.unit.symbol:usDollar");
        public static ForgeTypeId EuroPrefix { get; } = new ForgeTypeId("autodesk.unit.symbol:euroPrefix");
    }

    public class FormatOptions
    {
        private readonly ForgeTypeId unitTypeId;
        private readonly ForgeTypeId symbolTypeId;

        public FormatOptions(ForgeTypeId unitTypeId, ForgeTypeId symbolTypeId = null)
        {
            this.unitTypeId = unitTypeId;
            this.symbolTypeId = symbolTypeId ?? new ForgeTypeId();
        }

        public ForgeTypeId GetUnitTypeId() => unitTypeId;

        public ForgeTypeId GetSymbolTypeId() => symbolTypeId;
    }

    public class Units
    {
        private readonly Dictionary<ForgeTypeId, FormatOptions> options = new Dictionary<ForgeTypeId, FormatOptions>
        {
            { SpecTypeId.Length, new FormatOptions(UnitTypeId.Feet) },
            { SpecTypeId.Area, new FormatOptions(UnitTypeId.SquareFeet) },
            { SpecTypeId.Volume, new FormatOptions(UnitTypeId.CubicFeet) },
            { SpecTypeId.Currency, new FormatOptions(UnitTypeId.Currency, SymbolTypeId.UsDollar) },
        };

        /// <summary>
        /// Only length, area, volume and currency have format options in this stub, and any other
        /// spec throws here, whereas Revit document units hold options for every measurable spec.
        /// </summary>
        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId) =>
            options.TryGetValue(specTypeId, out FormatOptions o) ? o : throw new ArgumentException("The spec has no format options.");

        public void SetFormatOptions(ForgeTypeId specTypeId, FormatOptions formatOptions) => options[specTypeId] = formatOptions;
    }

    public static class UnitUtils
    {
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value * Factor(unitTypeId);

        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value / Factor(unitTypeId);

        /// <summary>
        /// Only the nine units that UnitTypeId declares have a factor in this stub, so converting
        /// with any other unit throws, unlike Revit, which converts every unit that fits the
        /// value's spec.
        /// </summary>
        private static double Factor(ForgeTypeId unitTypeId) =>
            UnitTypeId.Units.TryGetValue(unitTypeId.TypeId, out Tuple<double, string> u) ? u.Item1 : throw new ArgumentException("Not a unit: " + unitTypeId.TypeId);
    }

    public static class LabelUtils
    {
        /// <summary>
        /// Labels exist only for the nine units that UnitTypeId declares, so any other unit throws
        /// in this stub, where Revit returns a label.
        /// </summary>
        public static string GetLabelForUnit(ForgeTypeId unitTypeId) =>
            UnitTypeId.Units.TryGetValue(unitTypeId.TypeId, out Tuple<double, string> u) ? u.Item2 : throw new ArgumentException("Not a unit: " + unitTypeId.TypeId);

        /// <summary>
        /// Only the dollar and euro-prefix symbols have labels in this stub and every other symbol
        /// id throws, whereas Revit labels each symbol it defines.
        /// </summary>
        public static string GetLabelForSymbol(ForgeTypeId symbolTypeId) =>
            symbolTypeId.Equals(SymbolTypeId.UsDollar) ? "$" : symbolTypeId.Equals(SymbolTypeId.EuroPrefix) ? "€" : throw new ArgumentException("Not a symbol: " + symbolTypeId.TypeId);
    }
}
