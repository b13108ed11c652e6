// Plain stand-in for the Revit API, namespace Autodesk.Revit.DB.ExtensibleStorage. Revit is the host and
// is not rebuilt: only the members the built code calls. Schemas are registered by GUID for the life of
// the process; an entity keeps its field values by field name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel
    {
        Public = 1,
        Vendor = 2,
        Application = 3,
    }

    public partial class Field
    {
        internal Field(Schema schema, string fieldName, Type valueType, bool isArray)
        {
            Schema = schema;
            FieldName = fieldName;
            ValueType = valueType;
            IsArray = isArray;
        }

        public Schema Schema { get; }

        public string FieldName { get; }

        public Type ValueType { get; }

        internal bool IsArray { get; }
    }

    public partial class Schema
    {
        private static readonly Dictionary<Guid, Schema> Registered = new Dictionary<Guid, Schema>();
        private readonly List<Field> _fields = new List<Field>();

        internal Schema(SchemaBuilder builder)
        {
            GUID = builder.Guid;
            SchemaName = builder.SchemaName;
            VendorId = builder.VendorId;
            ApplicationGUID = builder.ApplicationGuid;
            ReadAccessLevel = builder.ReadAccessLevel;
            WriteAccessLevel = builder.WriteAccessLevel;
            _fields.AddRange(builder.Fields.Select(f => new Field(this, f.Name, f.Type, f.IsArray)));
        }

        public Guid GUID { get; }

        public string SchemaName { get; }

        public string VendorId { get; }

        public Guid ApplicationGUID { get; }

        public AccessLevel ReadAccessLevel { get; }

        public AccessLevel WriteAccessLevel { get; }

        /// <summary>The schema registered under the GUID, or null.</summary>
        public static Schema Lookup(Guid guid)
        {
            lock (Registered)
            {
                return Registered.TryGetValue(guid, out Schema schema) ? schema : null;
            }
        }

        public Field GetField(string fieldName) => _fields.FirstOrDefault(f => f.FieldName == fieldName);

        public IList<Field> ListFields() => _fields.ToList();

        internal static Schema Register(Schema schema)
        {
            lock (Registered)
            {
                if (Registered.ContainsKey(schema.GUID))
                {
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("A schema with this GUID is already registered.");
                }

                Registered[schema.GUID] = schema;
                return schema;
            }
        }
    }

    public partial class FieldBuilder
    {
        internal FieldBuilder(string name, Type type, bool isArray)
        {
            Name = name;
            Type = type;
            IsArray = isArray;
        }

        internal string Name { get; }

        internal Type Type { get; }

        internal bool IsArray { get; }
    }

    public partial class SchemaBuilder : IDisposable
    {
        internal readonly List<FieldBuilder> Fields = new List<FieldBuilder>();

        public SchemaBuilder(Guid guid)
        {
            Guid = guid;
        }

        internal Guid Guid { get; }
        internal string SchemaName { get; private set; }
        internal string VendorId { get; private set; }
        internal Guid ApplicationGuid { get; private set; }
        internal AccessLevel ReadAccessLevel { get; private set; } = AccessLevel.Public;
        internal AccessLevel WriteAccessLevel { get; private set; } = AccessLevel.Public;

        public SchemaBuilder SetSchemaName(string schemaName)
        {
            SchemaName = schemaName;
            return this;
        }

        public SchemaBuilder SetVendorId(string vendorId)
        {
            VendorId = vendorId;
            return this;
        }

        public SchemaBuilder SetApplicationGUID(Guid applicationGuid)
        {
            ApplicationGuid = applicationGuid;
            return this;
        }

        public SchemaBuilder SetReadAccessLevel(AccessLevel accessLevel)
        {
            ReadAccessLevel = accessLevel;
            return this;
        }

        public SchemaBuilder SetWriteAccessLevel(AccessLevel accessLevel)
        {
            WriteAccessLevel = accessLevel;
            return this;
        }

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType) => AddField(fieldName, fieldType, false);

        public FieldBuilder AddArrayField(string fieldName, Type fieldType) => AddField(fieldName, fieldType, true);

        /// <summary>Registers the schema; a second schema under one GUID is refused.</summary>
        public Schema Finish() => Schema.Register(new Schema(this));

        public void Dispose()
        {
        }

        private FieldBuilder AddField(string fieldName, Type fieldType, bool isArray)
        {
            var field = new FieldBuilder(fieldName, fieldType, isArray);
            Fields.Add(field);
            return field;
        }
    }

    /// <summary>Values stored under one schema. An entity made without a schema is not valid.</summary>
    public partial class Entity
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Entity()
        {
        }

        public Entity(Schema schema)
        {
            Schema = schema;
        }

        internal Entity(Entity source)
        {
            Schema = source.Schema;
            foreach (KeyValuePair<string, object> pair in source._values)
            {
                _values[pair.Key] = pair.Value is System.Collections.IList list ? CopyList(list) : pair.Value;
            }
        }

        public Schema Schema { get; }

        public Guid SchemaGUID => Schema?.GUID ?? Guid.Empty;

        public bool IsValid() => Schema != null;

        public void Set<FieldType>(Field field, FieldType value) => Set(field.FieldName, value);

        public void Set<FieldType>(string fieldName, FieldType value)
        {
            CheckField(fieldName);
            _values[fieldName] = value;
        }

        public FieldType Get<FieldType>(Field field) => Get<FieldType>(field.FieldName);

        /// <summary>The stored value; a field never set gives its type's default (an empty list for an array).</summary>
        public FieldType Get<FieldType>(string fieldName)
        {
            Field field = CheckField(fieldName);
            if (_values.TryGetValue(fieldName, out object value))
            {
                return (FieldType)value;
            }

            return field.IsArray ? (FieldType)CopyList(new object[0], field.ValueType) : default;
        }

        private Field CheckField(string fieldName)
        {
            if (Schema == null)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The entity is not valid.");
            }

            return Schema.GetField(fieldName)
                   ?? throw new Autodesk.Revit.Exceptions.ArgumentException($"The schema has no field named {fieldName}.");
        }

        private static object CopyList(System.Collections.IList list) =>
            CopyList(list, list.GetType().IsGenericType ? list.GetType().GetGenericArguments()[0] : typeof(object));

        private static object CopyList(System.Collections.IEnumerable items, Type itemType)
        {
            var copy = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
            foreach (object item in items)
            {
                copy.Add(item);
            }

            return copy;
        }
    }
}
