// Stand-in for the Revit host (not Autodesk's code): the elements the add-ins read and change.
// Construction (stand-in only): new up an element, set its plain properties, then Document.AddElement(element, category).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    public class Element
    {
        private string name = string.Empty;
        private bool pinned;
        private ElementId createdPhaseId = ElementId.InvalidElementId;
        internal List<Parameter> OwnParameters = new List<Parameter>();
        internal Dictionary<Guid, Entity> Entities = new Dictionary<Guid, Entity>();

        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;

        public string UniqueId { get; internal set; } = string.Empty;

        public Document Document { get; internal set; }

        public virtual string Name
        {
            get => name;
            set => Track(name, value, x => name = x);
        }

        // Stand-in setters for building a model: Category, TypeId, LevelId, GroupId, OwnerViewId, Location, DesignOption,
        // WorksetId, DemolishedPhaseId, MaterialIds.
        public Category Category { get; set; }

        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;

        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;

        public ElementId GroupId { get; set; } = ElementId.InvalidElementId;

        public ElementId OwnerViewId { get; set; } = ElementId.InvalidElementId;

        public bool ViewSpecific => OwnerViewId != ElementId.InvalidElementId;

        public Location Location { get; set; }

        public DesignOption DesignOption { get; set; }

        public WorksetId WorksetId { get; set; } = new WorksetId(0);

        public ElementId DemolishedPhaseId { get; set; } = ElementId.InvalidElementId;

        public List<ElementId> MaterialIds { get; set; } = new List<ElementId>();

        public ElementId CreatedPhaseId
        {
            get => createdPhaseId;
            set => Track(createdPhaseId, value, x => createdPhaseId = x);
        }

        public bool Pinned
        {
            get => pinned;
            set => Track(pinned, value, x => pinned = x);
        }

        internal virtual BuiltInCategory DefaultCategory => BuiltInCategory.INVALID;

        // Sets a value; a change to an element of a document needs an open transaction, which keeps its undo.
        internal void Track<T>(T old, T value, Action<T> assign)
        {
            Document?.Change(() => assign(old));
            assign(value);
        }

        public ElementId GetTypeId() => TypeId;

        // Stand-in: the geometry is not modelled, so no element has a bounding box.
        public BoundingBoxXYZ get_BoundingBox(View view) => null;

        public void ChangeTypeId(ElementId typeId) => Track(TypeId, typeId, x => TypeId = x);

        /// <summary>
        /// With returnPaintMaterials true, this stub always gives an empty list. Revit instead
        /// returns the paint materials applied to the element's faces. With false, the stub gives a
        /// new list copied from MaterialIds.
        /// </summary>
        public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials) => returnPaintMaterials ? new List<ElementId>() : MaterialIds.ToList();

        // Stand-in: adds a parameter with its value (string, int, double or ElementId); a built-in one when builtIn is given.
        public Parameter AddParameter(string parameterName, object value, BuiltInParameter builtIn = BuiltInParameter.INVALID, ParameterType type = ParameterType.Invalid)
        {
            StorageType storage = value is int ? StorageType.Integer : value is double ? StorageType.Double : value is ElementId ? StorageType.ElementId
                : value is string || type == ParameterType.Invalid ? StorageType.String : Definition.StorageOf(type);
            if (type == ParameterType.Invalid)
            {
                type = storage == StorageType.Integer ? ParameterType.Integer : storage == StorageType.Double ? ParameterType.Number
                    : storage == StorageType.String ? ParameterType.Text : ParameterType.Invalid;
            }

            Parameter p = new Parameter(this, new InternalDefinition(parameterName, type, builtIn), storage, value);
            OwnParameters.Add(p);
            return p;
        }

        // The element's own parameters and those the document's bindings give it.
        internal List<Parameter> AllParameters()
        {
            if (Document != null)
            {
                foreach (KeyValuePair<Definition, Binding> b in Document.ParameterBindings.Entries)
                {
                    if (BindingMap.Applies(b.Value, this) && !OwnParameters.Any(x => x.Bound && BindingMap.Same(x.Definition, b.Key)))
                    {
                        OwnParameters.Add(new Parameter(this, b.Key, Definition.StorageOf(b.Key.ParameterType), null) { Bound = true });
                    }
                }
            }

            return OwnParameters.Where(x => !x.Bound || Document.ParameterBindings.Entries.Any(b => BindingMap.Same(x.Definition, b.Key) && BindingMap.Applies(b.Value, this))).ToList();
        }

        public ParameterSet Parameters
        {
            get
            {
                ParameterSet set = new ParameterSet();
                AllParameters().ForEach(x => set.Insert(x));
                return set;
            }
        }

        public Parameter LookupParameter(string name) => AllParameters().FirstOrDefault(x => x.Definition.Name == name);

        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            parameterId == BuiltInParameter.INVALID ? null : AllParameters().FirstOrDefault(x => (x.Definition as InternalDefinition)?.BuiltInParameter == parameterId);

        public Parameter get_Parameter(Definition definition) => AllParameters().FirstOrDefault(x => BindingMap.Same(x.Definition, definition));

        public Parameter get_Parameter(Guid guid) => AllParameters().FirstOrDefault(x => (x.Definition as ExternalDefinition)?.GUID == guid);

        public Entity GetEntity(Schema schema) => Entities.TryGetValue(schema.GUID, out Entity e) ? new Entity(e) : new Entity();

        public void SetEntity(Entity entity)
        {
            if (!entity.IsValid())
            {
                throw new ArgumentException("The entity is not valid.");
            }

            Track(Entities, new Dictionary<Guid, Entity>(Entities) { [entity.Schema.GUID] = new Entity(entity) }, x => Entities = x);
        }

        public bool IsHidden(View view) => view.IsElementHidden(Id);

        public ElementOnPhaseStatus GetPhaseStatus(ElementId phaseId)
        {
            List<ElementId> phases = Document.AllElements.OfType<Phase>().Select(x => x.Id).ToList();
            int created = phases.IndexOf(CreatedPhaseId);
            int demolished = DemolishedPhaseId == ElementId.InvalidElementId ? int.MaxValue : phases.IndexOf(DemolishedPhaseId);
            int phase = phases.IndexOf(phaseId);
            if (created < 0 || phase < 0)
            {
                return ElementOnPhaseStatus.None;
            }

            if (phase < created)
            {
                return ElementOnPhaseStatus.Future;
            }

            if (phase == created)
            {
                return demolished == phase ? ElementOnPhaseStatus.Temporary : ElementOnPhaseStatus.New;
            }

            return phase < demolished ? ElementOnPhaseStatus.Existing : phase == demolished ? ElementOnPhaseStatus.Demolished : ElementOnPhaseStatus.Past;
        }

        // A copy of the element (own parameters and entities too) for Duplicate and CopyElements.
        internal virtual Element Copy()
        {
            Element copy = (Element)MemberwiseClone();
            copy.Document = null;
            copy.Id = ElementId.InvalidElementId;
            copy.OwnParameters = OwnParameters.Where(x => !x.Bound).Select(x => new Parameter(copy, x.Definition, x.StorageType, x.Value)).ToList();
            copy.Entities = Entities.ToDictionary(x => x.Key, x => new Entity(x.Value));
            copy.MaterialIds = MaterialIds.ToList();
            return copy;
        }
    }

    public class ElementType : Element
    {
        private string familyName;

        public virtual string FamilyName
        {
            get => familyName ?? string.Empty;
            set => familyName = value;
        }

        public ElementType Duplicate(string name)
        {
            if (Document.AllElements.Any(x => x.GetType() == GetType() && x.Name == name))
            {
                throw new ArgumentException("The name is already in use for this element type.");
            }

            ElementType copy = (ElementType)Copy();
            copy.Name = name;
            return Document.Add(copy);
        }
    }

    public class Family : Element
    {
        public bool IsInPlace { get; set; }

        public bool IsEditable { get; set; } = true;

        public bool IsUserCreated { get; set; } = true;

        public Category FamilyCategory { get; set; }

        // Stand-in: the family document EditFamily returns (made on the first call when not set).
        public Document FamilyDocument { get; set; }

        public ISet<ElementId> GetFamilySymbolIds() => new HashSet<ElementId>(Document.AllElements.OfType<FamilySymbol>().Where(x => x.Family == this).Select(x => x.Id));
    }

    public class InsertableObject : ElementType
    {
    }

    public class FamilySymbol : InsertableObject
    {
        public Family Family { get; set; }

        public override string FamilyName
        {
            get => Family?.Name ?? base.FamilyName;
            set => base.FamilyName = value;
        }
    }

    public class PanelType : FamilySymbol
    {
    }

    public class Instance : Element
    {
    }

    public class FamilyInstance : Instance
    {
        public FamilySymbol Symbol => Document?.GetElement(TypeId) as FamilySymbol;

        // Stand-in setters: the host, the rooms and space around the instance, its flips and calculation point.
        public Element Host { get; set; }

        public Room Room { get; set; }

        public Room FromRoom { get; set; }

        public Room ToRoom { get; set; }

        public Space Space { get; set; }

        /// <summary>
        /// The phase argument is ignored here, so the single Room property comes back for every
        /// phase. Revit returns the room the instance is in during the given phase. get_FromRoom,
        /// get_ToRoom and get_Space below ignore the phase in the same way.
        /// </summary>
        public Room get_Room(Phase phase) => Room;

        public Room get_FromRoom(Phase phase) => FromRoom;

        public Room get_ToRoom(Phase phase) => ToRoom;

        public Space get_Space(Phase phase) => Space;

        public XYZ SpatialElementCalculationPoint { get; set; }

        public bool HasSpatialElementCalculationPoint => SpatialElementCalculationPoint != null;

        public XYZ GetSpatialElementCalculationPoint() => SpatialElementCalculationPoint ?? throw new InvalidOperationException("The family has no calculation point.");

        public StructuralType StructuralType { get; set; } = StructuralType.NonStructural;

        public bool Mirrored { get; set; }

        public bool CanFlipFacing { get; set; }

        public bool FacingFlipped { get; set; }

        public bool CanFlipHand { get; set; }

        public bool HandFlipped { get; set; }

        public bool CanFlipWorkPlane { get; set; }

        public bool IsWorkPlaneFlipped { get; set; }
    }

    public class RevitLinkInstance : Instance
    {
    }

    public class ImportInstance : Instance
    {
        public bool IsLinked { get; set; }
    }

    public class RevitLinkType : ElementType
    {
        private AttachmentType attachmentType = AttachmentType.Attachment;

        // Stand-in: the path of the linked model.
        public string PathName { get; set; } = string.Empty;

        public AttachmentType AttachmentType
        {
            get => attachmentType;
            set => Track(attachmentType, value, x => attachmentType = x);
        }

        public ExternalResourceReference GetExternalResourceReference(ExternalResourceType resourceType) =>
            new ExternalResourceReference(System.IO.Path.GetFileName(PathName));
    }

    public class CADLinkType : ElementType
    {
    }

    public class ProjectInfo : Element
    {
        public string BuildingName { get; set; } = string.Empty;
    }

    public class Level : Element
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Levels;

        public double Elevation { get; set; }
    }

    public class Phase : Element
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Phases;
    }

    public class DesignOption : Element
    {
    }

    public class AreaScheme : Element
    {
    }

    public class AreaVolumeSettings : Element
    {
        public bool ComputeVolumes { get; set; }

        // Stand-in: the document's settings element, added on first use.
        public static AreaVolumeSettings GetAreaVolumeSettings(Document document) =>
            document.AllElements.OfType<AreaVolumeSettings>().FirstOrDefault() ?? document.AddElement(new AreaVolumeSettings());
    }

    public class BrowserOrganization : Element
    {
        // Stand-in: set for the organization of sheets (the first one of each kind in the document is the current one).
        public bool ForSheets { get; set; }

        public static BrowserOrganization GetCurrentBrowserOrganizationForViews(Document document) =>
            document.AllElements.OfType<BrowserOrganization>().FirstOrDefault(x => !x.ForSheets);

        public static BrowserOrganization GetCurrentBrowserOrganizationForSheets(Document document) =>
            document.AllElements.OfType<BrowserOrganization>().FirstOrDefault(x => x.ForSheets);
    }

    public class ProjectLocation : Element
    {
        // Stand-in: one position for every point (the code asks for the origin's).
        public ProjectPosition Position { get; set; } = new ProjectPosition(0, 0, 0, 0);

        public ProjectPosition GetProjectPosition(XYZ point) => Position;
    }

    public class ProjectPosition
    {
        public ProjectPosition(double eastWest, double northSouth, double elevation, double angle)
        {
            EastWest = eastWest;
            NorthSouth = northSouth;
            Elevation = elevation;
            Angle = angle;
        }

        public double EastWest { get; set; }

        public double NorthSouth { get; set; }

        public double Elevation { get; set; }

        public double Angle { get; set; }
    }

    public class ScheduleSheetInstance : Element
    {
        public ElementId ScheduleId { get; set; } = ElementId.InvalidElementId;
    }

    public class Material : Element
    {
        private Color color = new Color(127, 127, 127);
        private int transparency;

        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Materials;

        public static ElementId Create(Document document, string name)
        {
            if (document.AllElements.OfType<Material>().Any(x => x.Name == name))
            {
                throw new ArgumentException("A material with this name already exists.");
            }

            return document.Add(new Material { Name = name }).Id;
        }

        public Color Color
        {
            get => color;
            set => Track(color, value, x => color = x);
        }

        public int Transparency
        {
            get => transparency;
            set => Track(transparency, value, x => transparency = x);
        }
    }

    public class Group : Element
    {
        public ICollection<ElementId> UngroupMembers()
        {
            List<Element> members = Document.AllElements.Where(x => x.GroupId == Id).ToList();
            Document.Delete(Id);
            members.ForEach(x => Track(x.GroupId, ElementId.InvalidElementId, y => x.GroupId = y));

            return members.Select(x => x.Id).ToList();
        }
    }

    public class GroupType : ElementType
    {
    }

    public class HostObject : Element
    {
    }

    public class Wall : HostObject
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Walls;

        public WallType WallType
        {
            get => Document?.GetElement(TypeId) as WallType;
            set => ChangeTypeId(value.Id);
        }
    }

    public class Floor : HostObject
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Floors;

        // Stand-in: the sketch the floor was made from.
        public CurveArray Profile { get; set; }
    }

    public class Ceiling : HostObject
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Ceilings;
    }

    public class HostObjAttributes : ElementType
    {
        private CompoundStructure structure;

        public CompoundStructure GetCompoundStructure() => structure?.Copy();

        public void SetCompoundStructure(CompoundStructure compoundStructure) => Track(structure, compoundStructure?.Copy(), x => structure = x);
    }

    public class WallType : HostObjAttributes
    {
        public WallKind Kind { get; set; } = WallKind.Basic;
    }

    public class FloorType : HostObjAttributes
    {
    }

    public class RoofType : HostObjAttributes
    {
    }

    public class CeilingType : HostObjAttributes
    {
    }

    public class CompoundStructureLayer
    {
        // Stand-in: a layer of the given width and material.
        public CompoundStructureLayer(double width, ElementId materialId)
        {
            Width = width;
            MaterialId = materialId;
        }

        public double Width { get; set; }

        public ElementId MaterialId { get; set; }
    }

    public class CompoundStructure
    {
        private readonly List<CompoundStructureLayer> layers;

        private CompoundStructure(IEnumerable<CompoundStructureLayer> layers)
        {
            this.layers = layers.Select(x => new CompoundStructureLayer(x.Width, x.MaterialId)).ToList();
        }

        public static CompoundStructure CreateSimpleCompoundStructure(IList<CompoundStructureLayer> layers) => new CompoundStructure(layers);

        internal CompoundStructure Copy() => new CompoundStructure(layers);

        public int LayerCount => layers.Count;

        public IList<CompoundStructureLayer> GetLayers() => Copy().layers;

        public double GetLayerWidth(int layerIdx) => layers[layerIdx].Width;

        public void SetLayerWidth(int layerIdx, double width) => layers[layerIdx].Width = width;

        public void SetMaterialId(int layerIdx, ElementId materialId) => layers[layerIdx].MaterialId = materialId;

        public bool DeleteLayer(int layerIdx)
        {
            if (layerIdx < 0 || layerIdx >= layers.Count || layers.Count == 1)
            {
                return false;
            }

            layers.RemoveAt(layerIdx);
            return true;
        }
    }

    public class SpatialElement : Element
    {
        private string number = string.Empty;

        // Stand-in: the boundary loops (the first is the outer one); see AddBoundaryLoop.
        public List<IList<BoundarySegment>> Boundary { get; } = new List<IList<BoundarySegment>>();

        // Stand-in: adds a closed loop of lines through the given corners.
        public void AddBoundaryLoop(params XYZ[] corners)
        {
            Boundary.Add(corners.Select((x, i) => new BoundarySegment(Line.CreateBound(x, corners[(i + 1) % corners.Length]))).ToList());
        }

        public string Number
        {
            get => number;
            set => Track(number, value, x => number = x);
        }

        // The area inside the boundary (outer loop less the inner ones), in square feet.
        public double Area => Math.Abs(Boundary.Select((loop, i) => (i == 0 ? 1 : -1) * Math.Abs(LoopArea(loop))).Sum());

        private static double LoopArea(IList<BoundarySegment> loop) =>
            loop.Select(x => x.GetCurve()).Sum(c => c.GetEndPoint(0).X * c.GetEndPoint(1).Y - c.GetEndPoint(1).X * c.GetEndPoint(0).Y) / 2;

        /// <summary>
        /// The options are ignored here, so the boundary location they choose in Revit (finish,
        /// center or core) makes no difference. The result is a new list holding the same loop
        /// objects as Boundary.
        /// </summary>
        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options) => Boundary.ToList();

        // Inside the outer loop (not inside an inner one) and between the level and the height above it.
        internal bool Contains(XYZ point, double height)
        {
            double elevation = (Document?.GetElement(LevelId) as Level)?.Elevation ?? 0;
            if (Boundary.Count == 0 || point.Z < elevation - 1e-9 || point.Z > elevation + height + 1e-9)
            {
                return false;
            }

            return Inside(Boundary[0], point) && !Boundary.Skip(1).Any(x => Inside(x, point));
        }

        private static bool Inside(IList<BoundarySegment> loop, XYZ p)
        {
            bool inside = false;
            foreach (Curve c in loop.Select(x => x.GetCurve()))
            {
                XYZ a = c.GetEndPoint(0);
                XYZ b = c.GetEndPoint(1);
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
                {
                    inside = !inside;
                }
            }

            return inside;
        }
    }

    public class SpatialElementBoundaryOptions
    {
    }

    public class BoundarySegment
    {
        private readonly Curve curve;

        // Stand-in: a boundary segment along the curve.
        public BoundarySegment(Curve curve)
        {
            this.curve = curve;
        }

        public Curve GetCurve() => curve;
    }

    public class MEPSystem : Element
    {
        // Stand-in: a test inserts the system's members into these sets.
        public ElementSet Elements { get; } = new ElementSet();
    }

    public class MEPSystemType : ElementType
    {
    }

    public class ViewFamilyType : ElementType
    {
        public ViewFamily ViewFamily { get; set; }
    }

    public class CurveElement : Element
    {
    }

    public class ModelCurve : CurveElement
    {
    }

    public class ModelLine : ModelCurve
    {
    }

    public class ModelArc : ModelCurve
    {
    }

    public class ModelEllipse : ModelCurve
    {
    }

    public class ModelNurbSpline : ModelCurve
    {
    }

    public class Dimension : Element
    {
    }

    public class DimensionType : ElementType
    {
    }

    public class TextNote : Element
    {
    }

    public class TextNoteType : ElementType
    {
    }

    public class FilledRegion : Element
    {
    }

    public class FilledRegionType : ElementType
    {
    }

    public class WallFoundation : Element
    {
    }

    public class WallFoundationType : ElementType
    {
    }

    public class FabricationPartType : ElementType
    {
    }

    public class Workset
    {
        // Stand-in: a user workset (add it to Document.Worksets).
        public Workset(int id, string name)
        {
            Id = new WorksetId(id);
            Name = name;
        }

        public WorksetId Id { get; }

        public string Name { get; }

        public WorksetKind Kind { get; set; } = WorksetKind.UserWorkset;
    }

    public enum WorksetKind { OtherWorkset, UserWorkset, FamilyWorkset, StandardWorkset, ViewWorkset }

    public class WorksetId
    {
        public WorksetId(int id)
        {
            IntegerValue = id;
        }

        public int IntegerValue { get; }

        public static bool operator ==(WorksetId a, WorksetId b) => a?.IntegerValue == b?.IntegerValue;

        public static bool operator !=(WorksetId a, WorksetId b) => !(a == b);

        public override bool Equals(object obj) => obj is WorksetId id && id.IntegerValue == IntegerValue;

        public override int GetHashCode() => IntegerValue;
    }

    public class ExternalResourceType
    {
        internal ExternalResourceType(Guid id)
        {
            TypeId = id;
        }

        internal Guid TypeId { get; }
    }

    public class ExternalResourceTypes
    {
        public class BuiltInExternalResourceTypes
        {
            public static ExternalResourceType RevitLink { get; } = new ExternalResourceType(new Guid("c3d6a9a2-3b2d-4c6f-9a51-5b0d1a0e7c11"));
        }
    }

    public class ExternalResourceReference
    {
        private readonly string name;

        internal ExternalResourceReference(string name)
        {
            this.name = name;
        }

        public string GetResourceShortDisplayName() => name;
    }

    public static class ExternalResourceUtils
    {
        public static ISet<ElementId> GetAllExternalResourceReferences(Document document, ExternalResourceType resourceType) =>
            new HashSet<ElementId>(resourceType == ExternalResourceTypes.BuiltInExternalResourceTypes.RevitLink
                ? document.AllElements.OfType<RevitLinkType>().Select(x => x.Id)
                : Enumerable.Empty<ElementId>());
    }

    public class CopyPasteOptions
    {
        internal IDuplicateTypeNamesHandler Handler { get; private set; }

        public void SetDuplicateTypeNamesHandler(IDuplicateTypeNamesHandler handler) => Handler = handler;
    }

    public interface IDuplicateTypeNamesHandler
    {
        DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args);
    }

    public class DuplicateTypeNamesHandlerArgs
    {
        internal DuplicateTypeNamesHandlerArgs(IList<ElementId> typeIds)
        {
            TypeIds = typeIds;
        }

        public IList<ElementId> TypeIds { get; }
    }

    public enum DuplicateTypeAction { Abort, UseDestinationTypes }

    public static class ElementTransformUtils
    {
        // Copies the elements into the destination document; a type whose name is already used there is left to the
        // handler (UseDestinationTypes keeps the destination's type, Abort cancels the copy).
        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy, Document destinationDocument,
            Transform transform, CopyPasteOptions options)
        {
            // The transform argument is never read in this stub, so the copies are not moved.
            // Revit applies the transform to the copied elements.
            List<Element> sources = elementsToCopy.Select(x => sourceDocument.GetElement(x) ?? throw new ArgumentException("An element to copy does not exist.")).ToList();
            Dictionary<ElementId, ElementType> existing = sources.OfType<ElementType>()
                .Select(x => new { x.Id, Dest = destinationDocument.AllElements.OfType<ElementType>().FirstOrDefault(y => y.GetType() == x.GetType() && y.Name == x.Name) })
                .Where(x => x.Dest != null).ToDictionary(x => x.Id, x => x.Dest);
            if (existing.Count > 0 && options?.Handler?.OnDuplicateTypeNamesFound(new DuplicateTypeNamesHandlerArgs(existing.Keys.ToList())) == DuplicateTypeAction.Abort)
            {
                throw new OperationCanceledException("The copy was cancelled for duplicate type names.");
            }

            Dictionary<ElementId, ElementId> map = existing.ToDictionary(x => x.Key, x => x.Value.Id);
            foreach (Element source in sources.Where(x => !existing.ContainsKey(x.Id)))
            {
                map[source.Id] = destinationDocument.Add(source.Copy(), source.Category == null ? BuiltInCategory.INVALID : (BuiltInCategory)source.Category.Id.IntegerValue).Id;
            }

            foreach (Element copy in map.Values.Select(destinationDocument.GetElement).Where(x => map.ContainsKey(x.TypeId)))
            {
                copy.TypeId = map[copy.TypeId];
            }

            return elementsToCopy.Select(x => map[x]).ToList();
        }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Rooms;

        public double UnboundedHeight { get; set; } = 10;

        public bool IsPointInRoom(XYZ point) => Contains(point, UnboundedHeight);
    }

    public class Stairs : Element
    {
    }

    public class StairsType : ElementType
    {
    }

    public class Railing : Element
    {
    }

    public class RailingType : ElementType
    {
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Space : SpatialElement
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_MEPSpaces;

        public double UnboundedHeight { get; set; } = 10;

        public bool IsPointInSpace(XYZ point) => Contains(point, UnboundedHeight);
    }

    public class Zone : Element
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_HVAC_Zones;
    }

    public class MechanicalSystem : MEPSystem
    {
        public ElementSet DuctNetwork { get; } = new ElementSet();
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public class PipingSystem : MEPSystem
    {
        public ElementSet PipingNetwork { get; } = new ElementSet();
    }

    public class Pipe : Element
    {
    }

    public class PipeType : ElementType
    {
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public class CableTray : Element
    {
    }

    public class CableTrayType : ElementType
    {
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public class Rebar : Element
    {
    }

    public class RebarBarType : ElementType
    {
    }

    public class PathReinforcement : Element
    {
    }

    public class PathReinforcementType : ElementType
    {
    }

    public class AreaReinforcement : Element
    {
    }

    public class AreaReinforcementType : ElementType
    {
    }

    public class FabricArea : Element
    {
    }

    public class FabricAreaType : ElementType
    {
    }
}

namespace Autodesk.Revit.DB.Visual
{
    public enum AssetType { Appearance, Structural, Thermal }

    public class Asset
    {
        public string Name { get; set; }

        public AssetType AssetType { get; set; }
    }
}
