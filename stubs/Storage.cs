// Stand-in for the Revit host (not Autodesk's code): extensible storage (schemas live for the session, entities on elements).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public, Vendor, Application }

    public class Schema
    {
        internal static readonly ConcurrentDictionary<Guid, Schema> Registry = new ConcurrentDictionary<Guid, Schema>();
        private readonly List<Field> fields;

        internal Schema(SchemaBuilder builder)
        {
            GUID = builder.Guid;
            SchemaName = builder.Name;
            Documentation = builder.Documentation;
            VendorId = builder.VendorId;
            ApplicationGUID = builder.ApplicationGuid;
            ReadAccessLevel = builder.ReadAccess;
            WriteAccessLevel = builder.WriteAccess;
            fields = builder.Fields.Select(x => new Field(this, x.Name, x.ValueType, x.Documentation)).ToList();
        }

        public Guid GUID { get; }

        public string SchemaName { get; }

        public string Documentation { get; }

        public string VendorId { get; }

        public Guid ApplicationGUID { get; }

        public AccessLevel ReadAccessLevel { get; }

        public AccessLevel WriteAccessLevel { get; }

        public static Schema Lookup(Guid guid) => Registry.TryGetValue(guid, out Schema s) ? s : null;

        public static IList<Schema> ListSchemas() => Registry.Values.ToList();

        public Field GetField(string fieldName) => fields.FirstOrDefault(x => x.FieldName == fieldName);

        public IList<Field> ListFields() => fields.ToList();
    }

    public class Field
    {
        internal Field(Schema schema, string name, Type valueType, string documentation)
        {
            Schema = schema;
            FieldName = name;
            ValueType = valueType;
            Documentation = documentation;
        }

        public Schema Schema { get; }

        public string FieldName { get; }

        public Type ValueType { get; }

        public string Documentation { get; }
    }

    public class FieldBuilder
    {
        internal FieldBuilder(string name, Type valueType)
        {
            Name = name;
            ValueType = valueType;
        }

        internal string Name { get; }

        internal Type ValueType { get; }

        internal string Documentation { get; private set; } = string.Empty;

        public FieldBuilder SetDocumentation(string documentation)
        {
            Documentation = documentation;
            return this;
        }
    }

    public class SchemaBuilder
    {
        internal readonly List<FieldBuilder> Fields = new List<FieldBuilder>();

        public SchemaBuilder(Guid guid)
        {
            Guid = guid;
        }

        internal Guid Guid { get; }

        internal string Name { get; private set; } = string.Empty;

        internal string Documentation { get; private set; } = string.Empty;

        internal string VendorId { get; private set; } = string.Empty;

        internal Guid ApplicationGuid { get; private set; }

        internal AccessLevel ReadAccess { get; private set; }

        internal AccessLevel WriteAccess { get; private set; }

        public SchemaBuilder SetSchemaName(string schemaName) => Set(() => Name = schemaName);

        public SchemaBuilder SetDocumentation(string documentation) => Set(() => Documentation = documentation);

        public SchemaBuilder SetVendorId(string vendorId) => Set(() => VendorId = vendorId);

        public SchemaBuilder SetApplicationGUID(Guid applicationGUID) => Set(() => ApplicationGuid = applicationGUID);

        public SchemaBuilder SetReadAccessLevel(AccessLevel readAccessLevel) => Set(() => ReadAccess = readAccessLevel);

        public SchemaBuilder SetWriteAccessLevel(AccessLevel writeAccessLevel) => Set(() => WriteAccess = writeAccessLevel);

        private SchemaBuilder Set(Action set)
        {
            set();
            return this;
        }

        /// <summary>
        /// A double field needs no spec in this stub, unlike Revit, where a floating-point field
        /// must be given a spec before the schema can be finished.
        /// </summary>
        public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
        {
            if (Fields.Any(x => x.Name == fieldName))
            {
                throw new ArgumentException("The schema already has a field with this name.");
            }

            FieldBuilder field = new FieldBuilder(fieldName, fieldType);
            Fields.Add(field);
            return field;
        }

        // Registers the schema for the session; a schema already registered under this GUID stays as it is.
        public Schema Finish() => Schema.Registry.GetOrAdd(Guid, x => new Schema(this));
    }

    public class Entity
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Entity()
        {
        }

        public Entity(Schema schema)
        {
            Schema = schema;
        }

        internal Entity(Entity other)
        {
            Schema = other.Schema;
            values = new Dictionary<string, object>(other.values);
        }

        public Schema Schema { get; }

        public bool IsValid() => Schema != null;

        public T Get<T>(Field field)
        {
            Check(field, typeof(T));
            return values.TryGetValue(field.FieldName, out object v) ? (T)v : typeof(T) == typeof(string) ? (T)(object)string.Empty : default(T);
        }

        public T Get<T>(string fieldName) => Get<T>(Schema?.GetField(fieldName));

        public void Set<T>(Field field, T value)
        {
            Check(field, typeof(T));
            values[field.FieldName] = value;
        }

        public void Set<T>(string fieldName, T value) => Set(Schema?.GetField(fieldName), value);

        /// <summary>
        /// The read and write access levels are stored but never checked by Get or Set in this
        /// stub, unlike Revit, which refuses access to a Vendor or Application schema from another
        /// add-in.
        /// </summary>
        private void Check(Field field, Type type)
        {
            if (!IsValid() || field == null || field.Schema.GUID != Schema.GUID || field.ValueType != type)
            {
                throw new ArgumentException("The field does not belong to the entity's schema or has another value type.");
            }
        }
    }

    public class DataStorage : Element
    {
        public static DataStorage Create(Document document) => document.Add(new DataStorage());
    }
}
