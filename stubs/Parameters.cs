// Stand-in for the Revit host (not Autodesk's code): parameters, shared parameter files, bindings and the family manager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Autodesk.Revit.DB
{
    public class Parameter
    {
        internal bool Bound;

        internal Parameter(Element element, Definition definition, StorageType storageType, object value)
        {
            Element = element;
            Definition = definition;
            StorageType = storageType;
            Value = value;
        }

        internal object Value { get; private set; }

        public Element Element { get; }

        public Definition Definition { get; }

        public StorageType StorageType { get; }

        /// <summary>
        /// Only a built-in parameter gets an id in this stub; a shared or project parameter gives
        /// InvalidElementId, unlike Revit, where such a parameter carries the id of its
        /// ParameterElement.
        /// </summary>
        public ElementId Id => Definition is InternalDefinition d && d.BuiltInParameter != BuiltInParameter.INVALID ? new ElementId(d.BuiltInParameter) : ElementId.InvalidElementId;

        public bool IsShared => Definition is ExternalDefinition;

        public Guid GUID => (Definition as ExternalDefinition)?.GUID ?? throw new InvalidOperationException("The parameter is not shared.");

        public bool HasValue => Value != null;

        public string AsString() => StorageType == StorageType.String ? (string)Value : null;

        public int AsInteger() => StorageType == StorageType.Integer && Value != null ? (int)Value : 0;

        public double AsDouble() => StorageType == StorageType.Double && Value != null ? (double)Value : 0;

        public ElementId AsElementId() => StorageType == StorageType.ElementId && Value != null ? (ElementId)Value : ElementId.InvalidElementId;

        public string AsValueString()
        {
            switch (StorageType)
            {
                case StorageType.Integer when Definition.ParameterType == ParameterType.YesNo:
                    return Value == null ? null : AsInteger() != 0 ? "Yes" : "No";
                case StorageType.Integer:
                    return Value == null ? null : AsInteger().ToString(CultureInfo.InvariantCulture);
                // A double is given as its stored number with up to three decimals in the
                // invariant culture, so a stored 2.5 gives "2.5" with no unit, unlike Revit, which
                // formats the value in the document's display units.
                case StorageType.Double:
                    return Value == null ? null : AsDouble().ToString("0.###", CultureInfo.InvariantCulture);
                case StorageType.ElementId:
                    return Element?.Document?.GetElement(AsElementId())?.Name;
                default:
                    return AsString();
            }
        }

        public bool Set(string value) => Store(StorageType.String, value);

        public bool Set(int value) => Store(StorageType.Integer, value);

        public bool Set(double value) => Store(StorageType.Double, value);

        public bool Set(ElementId value) => Store(StorageType.ElementId, value);

        /// <summary>
        /// Only the storage type is checked in this stub; there is no read-only check, unlike
        /// Revit, which throws when a read-only parameter is set.
        /// </summary>
        private bool Store(StorageType type, object value)
        {
            if (type != StorageType)
            {
                return false;
            }

            Element.Track(Value, value, x => Value = x);
            return true;
        }
    }

    public abstract class Definition
    {
        protected Definition(string name, ParameterType parameterType)
        {
            Name = name;
            ParameterType = parameterType;
        }

        public string Name { get; }

        public ParameterType ParameterType { get; }

        public ForgeTypeId GetSpecTypeId()
        {
            switch (ParameterType)
            {
                case ParameterType.Length: return SpecTypeId.Length;
                case ParameterType.Area: return SpecTypeId.Area;
                case ParameterType.Volume: return SpecTypeId.Volume;
                case ParameterType.Currency: return SpecTypeId.Currency;
                default: return new ForgeTypeId("autodesk.spec:" + ParameterType.ToString().ToLowerInvariant());
            }
        }

        internal static StorageType StorageOf(ParameterType type)
        {
            switch (type)
            {
                case ParameterType.Invalid: return StorageType.None;
                case ParameterType.Text:
                case ParameterType.MultilineText:
                case ParameterType.URL: return StorageType.String;
                case ParameterType.Integer:
                case ParameterType.YesNo: return StorageType.Integer;
                case ParameterType.Material:
                case ParameterType.FamilyType:
                case ParameterType.Image: return StorageType.ElementId;
                default: return StorageType.Double;
            }
        }
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, ParameterType parameterType, BuiltInParameter builtInParameter) : base(name, parameterType)
        {
            BuiltInParameter = builtInParameter;
        }

        public BuiltInParameter BuiltInParameter { get; }
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, ParameterType parameterType, DefinitionGroup ownerGroup) : base(name, parameterType)
        {
            OwnerGroup = ownerGroup;
        }

        public Guid GUID { get; internal set; }

        public string Description { get; internal set; } = string.Empty;

        public bool Visible { get; internal set; } = true;

        public bool UserModifiable { get; internal set; } = true;

        public DefinitionGroup OwnerGroup { get; }
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ParameterType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; set; }

        public ParameterType Type { get; set; }

        public Guid? GUID { get; set; }

        public string Description { get; set; } = string.Empty;

        public bool Visible { get; set; } = true;

        public bool UserModifiable { get; set; } = true;
    }

    // The plain-text shared parameter file (tab-separated *META / *GROUP / *PARAM sections), written back on each change.
    public class DefinitionFile
    {
        internal DefinitionFile(string filename)
        {
            Filename = filename;
            Groups = new DefinitionGroups(this);
            string[] header = null;
            Dictionary<string, DefinitionGroup> ids = new Dictionary<string, DefinitionGroup>();
            foreach (string[] f in File.ReadAllLines(filename).Select(x => x.Split('\t')))
            {
                string Field(string column) => header != null && Array.IndexOf(header, column) is int i && i > 0 && i < f.Length ? f[i] : string.Empty;
                if (f[0] == "*PARAM")
                {
                    header = f;
                }
                else if (f[0] == "GROUP" && f.Length > 2)
                {
                    ids[f[1]] = Groups.Add(f[2]);
                }
                else if (f[0] == "PARAM" && ids.TryGetValue(Field("GROUP"), out DefinitionGroup group))
                {
                    Enum.TryParse(Field("DATATYPE"), true, out ParameterType type);
                    group.Definitions.Items.Add(new ExternalDefinition(Field("NAME"), type, group)
                    {
                        GUID = Guid.Parse(Field("GUID")),
                        Description = Field("DESCRIPTION"),
                        Visible = Field("VISIBLE") != "0",
                        UserModifiable = Field("USERMODIFIABLE") != "0",
                    });
                }
            }
        }

        public string Filename { get; }

        public DefinitionGroups Groups { get; }

        internal void Save()
        {
            List<DefinitionGroup> groups = Groups.ToList();
            List<string> lines = new List<string> { "# Shared parameters", "*META\tVERSION\tMINVERSION", "META\t2\t1", "*GROUP\tID\tNAME" };
            lines.AddRange(groups.Select((g, i) => "GROUP\t" + (i + 1) + "\t" + g.Name));
            lines.Add("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEWHENNOVALUE");
            lines.AddRange(groups.SelectMany((g, i) => g.Definitions.Cast<ExternalDefinition>().Select(d => string.Join("\t", "PARAM", d.GUID.ToString("D"), d.Name,
                d.ParameterType.ToString().ToUpperInvariant(), string.Empty, i + 1, d.Visible ? 1 : 0, d.Description, d.UserModifiable ? 1 : 0, 0))));
            File.WriteAllLines(Filename, lines);
        }
    }

    public class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        private readonly DefinitionFile file;
        private readonly List<DefinitionGroup> groups = new List<DefinitionGroup>();

        internal DefinitionGroups(DefinitionFile file)
        {
            this.file = file;
        }

        public int Size => groups.Count;

        internal DefinitionGroup Add(string name)
        {
            DefinitionGroup group = new DefinitionGroup(file, name);
            groups.Add(group);
            return group;
        }

        public DefinitionGroup get_Item(string name) => groups.FirstOrDefault(x => x.Name == name);

        public DefinitionGroup Create(string name)
        {
            if (get_Item(name) != null)
            {
                throw new ArgumentException("A group with this name already exists.");
            }

            DefinitionGroup group = Add(name);
            file.Save();
            return group;
        }

        public IEnumerator<DefinitionGroup> GetEnumerator() => groups.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(DefinitionFile file, string name)
        {
            Name = name;
            Definitions = new Definitions(file, this);
        }

        public string Name { get; }

        public Definitions Definitions { get; }
    }

    public class Definitions : APIObjectSet<Definition>
    {
        private readonly DefinitionFile file;
        private readonly DefinitionGroup group;

        internal Definitions(DefinitionFile file, DefinitionGroup group)
        {
            this.file = file;
            this.group = group;
        }

        public Definition get_Item(string name) => Items.FirstOrDefault(x => x.Name == name);

        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (file.Groups.SelectMany(x => x.Definitions).Any(x => x.Name == options.Name && ((ExternalDefinition)x).OwnerGroup == group || options.GUID != null && ((ExternalDefinition)x).GUID == options.GUID))
            {
                throw new ArgumentException("A parameter with this name or GUID already exists.");
            }

            ExternalDefinition d = new ExternalDefinition(options.Name, options.Type, group)
            {
                GUID = options.GUID ?? Guid.NewGuid(),
                Description = options.Description ?? string.Empty,
                Visible = options.Visible,
                UserModifiable = options.UserModifiable,
            };
            Items.Add(d);
            file.Save();
            return d;
        }
    }

    public abstract class Binding
    {
    }

    public abstract class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories)
        {
            Categories = categories ?? new CategorySet();
        }

        public CategorySet Categories { get; set; }
    }

    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding(CategorySet categories) : base(categories)
        {
        }
    }

    public class TypeBinding : ElementBinding
    {
        public TypeBinding(CategorySet categories) : base(categories)
        {
        }
    }

    public class DefinitionBindingMap
    {
        internal List<KeyValuePair<Definition, Binding>> Entries = new List<KeyValuePair<Definition, Binding>>();
        private readonly Document doc;

        internal DefinitionBindingMap(Document doc)
        {
            this.doc = doc;
        }

        // The same parameter: the same shared GUID, else the same name.
        internal static bool Same(Definition a, Definition b) =>
            a == b || (a is ExternalDefinition x && b is ExternalDefinition y ? x.GUID == y.GUID : a?.Name == b?.Name);

        // Instance bindings give the parameter to instances of their categories, type bindings to types.
        internal static bool Applies(Binding binding, Element e) =>
            binding is ElementBinding eb && e.Category != null && eb.Categories.Contains(e.Category) && (binding is TypeBinding) == (e is ElementType);

        public int Size => Entries.Count;

        public bool Contains(Definition key) => Entries.Any(x => Same(x.Key, key));

        // A copy: a change to its categories counts once it is inserted again.
        public Binding get_Item(Definition key) => CopyOf(Entries.FirstOrDefault(x => Same(x.Key, key)).Value);

        [IndexerName("ItemByDefinition")]
        public Binding this[Definition key] => get_Item(key);

        public bool Insert(Definition key, Binding item) => Insert(key, item, BuiltInParameterGroup.PG_DATA);

        /// <summary>
        /// The parameter group is ignored in this stub and is not kept with the binding, unlike
        /// Revit, where it decides under which heading the parameter is shown.
        /// </summary>
        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            Check(key, item);
            if (Contains(key))
            {
                return false;
            }

            Put(key, item);
            return true;
        }

        public bool ReInsert(Definition key, Binding item) => ReInsert(key, item, BuiltInParameterGroup.PG_DATA);

        // Categories that do not allow bound parameters are left out of a re-inserted binding (COBie's setup re-inserts
        // every category of its map and reports only a refused binding).
        public bool ReInsert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            if (item is ElementBinding eb)
            {
                CategorySet allowed = new CategorySet();
                eb.Categories.Where(x => x.AllowsBoundParameters).ToList().ForEach(x => allowed.Insert(x));
                item = eb is TypeBinding ? (Binding)new TypeBinding(allowed) : new InstanceBinding(allowed);
            }

            Check(key, item);
            Put(key, item);
            return true;
        }

        public bool Remove(Definition key)
        {
            if (!Contains(key))
            {
                return false;
            }

            Put(key, null);
            return true;
        }

        private void Check(Definition key, Binding item)
        {
            if (key == null || item == null)
            {
                throw new ArgumentNullException(key == null ? nameof(key) : nameof(item));
            }

            if (item is ElementBinding eb && eb.Categories.Any(x => !x.AllowsBoundParameters))
            {
                throw new ArgumentException("A category of the binding does not allow bound parameters.");
            }
        }

        private void Put(Definition key, Binding item)
        {
            List<KeyValuePair<Definition, Binding>> entries = Entries.Where(x => !Same(x.Key, key)).ToList();
            if (item != null)
            {
                entries.Add(new KeyValuePair<Definition, Binding>(key, CopyOf(item)));
            }

            doc.Track(Entries, entries, x => Entries = x);
        }

        private static Binding CopyOf(Binding binding)
        {
            if (!(binding is ElementBinding eb))
            {
                return binding;
            }

            CategorySet set = new CategorySet();
            eb.Categories.ToList().ForEach(x => set.Insert(x));
            return eb is TypeBinding ? (Binding)new TypeBinding(set) : new InstanceBinding(set);
        }
    }

    public class BindingMap : DefinitionBindingMap
    {
        internal BindingMap(Document doc) : base(doc)
        {
        }
    }

    public class FamilyParameter
    {
        internal FamilyParameter(Definition definition, StorageType storageType, bool isInstance)
        {
            Definition = definition;
            StorageType = storageType;
            IsInstance = isInstance;
        }

        public Definition Definition { get; }

        public StorageType StorageType { get; }

        public bool IsInstance { get; }

        public bool IsShared => Definition is ExternalDefinition;
    }

    public class FamilyType
    {
        internal Dictionary<FamilyParameter, object> Values = new Dictionary<FamilyParameter, object>();

        internal FamilyType(string name)
        {
            Name = name;
        }

        public string Name { get; internal set; }

        public bool HasValue(FamilyParameter familyParameter) => Values.ContainsKey(familyParameter);

        public string AsString(FamilyParameter familyParameter) => Values.TryGetValue(familyParameter, out object v) ? v as string : null;

        public int? AsInteger(FamilyParameter familyParameter) => Values.TryGetValue(familyParameter, out object v) && v is int i ? i : (int?)null;

        public double? AsDouble(FamilyParameter familyParameter) => Values.TryGetValue(familyParameter, out object v) && v is double d ? d : (double?)null;

        public ElementId AsElementId(FamilyParameter familyParameter) => Values.TryGetValue(familyParameter, out object v) ? v as ElementId : null;
    }

    public class FamilyManager
    {
        private readonly Document doc;
        private List<FamilyParameter> parameters = new List<FamilyParameter>();
        private List<FamilyType> types = new List<FamilyType>();
        private FamilyType currentType;

        internal FamilyManager(Document doc)
        {
            this.doc = doc;
            types.Add(currentType = new FamilyType(doc.Title));
        }

        public FamilyTypeSet Types
        {
            get
            {
                FamilyTypeSet set = new FamilyTypeSet();
                types.ForEach(x => set.Insert(x));
                return set;
            }
        }

        public FamilyType CurrentType
        {
            get => currentType;
            set => doc.Track(currentType, value, x => currentType = x);
        }

        public IList<FamilyParameter> GetParameters() => parameters.ToList();

        public FamilyParameter get_Parameter(string name) => parameters.FirstOrDefault(x => x.Definition.Name == name);

        public FamilyParameter get_Parameter(BuiltInParameter parameterId) =>
            parameterId == BuiltInParameter.INVALID ? null : parameters.FirstOrDefault(x => (x.Definition as InternalDefinition)?.BuiltInParameter == parameterId);

        public FamilyParameter get_Parameter(Definition definition) => parameters.FirstOrDefault(x => DefinitionBindingMap.Same(x.Definition, definition));

        public FamilyType NewType(string typeName)
        {
            if (types.Any(x => x.Name == typeName))
            {
                throw new ArgumentException("A type with this name already exists.");
            }

            FamilyType type = new FamilyType(typeName);
            doc.Track(types, types.Concat(new[] { type }).ToList(), x => types = x);
            CurrentType = type;
            return type;
        }

        public void RenameCurrentType(string typeName)
        {
            if (types.Any(x => x.Name == typeName && x != currentType))
            {
                throw new ArgumentException("A type with this name already exists.");
            }

            FamilyType type = currentType;
            doc.Track(type.Name, typeName, x => type.Name = x);
        }

        /// <summary>
        /// The parameter group is ignored here as well, unlike Revit, where it places the family
        /// parameter under that heading.
        /// </summary>
        public FamilyParameter AddParameter(ExternalDefinition familyDefinition, BuiltInParameterGroup parameterGroup, bool isInstance) =>
            Add(familyDefinition, Definition.StorageOf(familyDefinition.ParameterType), isInstance);

        // Stand-in: gives the family a built-in parameter (as a family template would).
        public FamilyParameter AddBuiltInParameter(BuiltInParameter builtIn, string name, StorageType storageType, bool isInstance = false) =>
            Add(new InternalDefinition(name, ParameterType.Invalid, builtIn), storageType, isInstance);

        private FamilyParameter Add(Definition definition, StorageType storageType, bool isInstance)
        {
            if (get_Parameter(definition.Name) != null)
            {
                throw new InvalidOperationException("The family already has a parameter with this name.");
            }

            FamilyParameter p = new FamilyParameter(definition, storageType, isInstance);
            doc.Track(parameters, parameters.Concat(new[] { p }).ToList(), x => parameters = x);
            return p;
        }

        public void Set(FamilyParameter familyParameter, string value) => SetValue(familyParameter, StorageType.String, value);

        public void Set(FamilyParameter familyParameter, int value) => SetValue(familyParameter, StorageType.Integer, value);

        public void Set(FamilyParameter familyParameter, double value) => SetValue(familyParameter, StorageType.Double, value);

        public void Set(FamilyParameter familyParameter, ElementId value) => SetValue(familyParameter, StorageType.ElementId, value);

        private void SetValue(FamilyParameter p, StorageType type, object value)
        {
            if (p.StorageType != type || currentType == null)
            {
                throw new ArgumentException("The value does not fit the parameter's storage type, or the family has no current type.");
            }

            FamilyType t = currentType;
            doc.Track(t.Values, new Dictionary<FamilyParameter, object>(t.Values) { [p] = value }, x => t.Values = x);
        }
    }
}
