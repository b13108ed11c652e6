using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Settings;

namespace Dratezo.McNext.RevitPlugin.Settings
{
    /// <summary>
    /// McNext's point settings: the point groups with their next numbers, the current group, the
    /// symbol, size, rotation, prefix and description, kept as one entity on the project
    /// information. The size is stored in feet and held here in the document's length unit.
    /// </summary>
    public class SettingModel : SettingModelBase
    {
        private static readonly Guid SchemaId = new Guid("7F168573-909F-4843-A557-CF533D063A7F");

        private const string GroupNamesFieldName = "GroupNames";
        private const string StartIdsFieldName = "StartIds";
        private const string GroupFieldName = "Group";
        private const string SymbolFieldName = "Symbol";
        private const string PointSizeFieldName = "PointSize";
        private const string RotationFieldName = "Rotation";
        private const string PrefixFieldName = "Prefix";
        private const string DescriptionFieldName = "Description";

        /// <summary>
        /// 100 mm, used while the document holds no settings.
        /// </summary>
        private const double DefaultPointSizeInFeet = 100 / 304.8;

        /// <summary>
        /// Reads the stored entity, if any. Without one there are no groups, Group and Symbol stay
        /// null and the size is the default. A stored symbol name that is no built-in symbol leaves
        /// Symbol null.
        /// </summary>
        public SettingModel(Document document, RevitApplication revitApplication) : base(document)
        {
            double pointSizeInFeet = DefaultPointSizeInFeet;
            Schema schema = CreateSchema();
            Entity entity = document.ProjectInformation.GetEntity(schema);
            if (entity != null && entity.IsValid())
            {
                IList<string> groupNames = entity.Get<IList<string>>(schema.GetField(GroupNamesFieldName));
                IList<int> startIds = entity.Get<IList<int>>(schema.GetField(StartIdsFieldName));
                Groups.AddRange(groupNames.Select((name, i) => new PointGroup(name, startIds[i])));
                string groupName = entity.Get<string>(schema.GetField(GroupFieldName));
                Group = Groups.SingleOrDefault(x => x.Name == groupName);
                string symbolName = entity.Get<string>(schema.GetField(SymbolFieldName));
                Symbol = revitApplication.BuiltInSymbols.FirstOrDefault(x => x.Name == symbolName);
                pointSizeInFeet = entity.Get<double>(schema.GetField(PointSizeFieldName), UnitTypeId.Feet);
                Rotation = entity.Get<double>(schema.GetField(RotationFieldName), UnitTypeId.Degrees);
                Prefix = entity.Get<string>(schema.GetField(PrefixFieldName));
                Description = entity.Get<string>(schema.GetField(DescriptionFieldName));
            }

            PointSize = pointSizeInFeet * UnitKind.GetScaleFactor(UnitKind.Feet, UnitType);
        }

        public override string Description { get; set; } = string.Empty;

        public override PointGroup Group { get; set; }

        /// <summary>
        /// Every group known to the settings, each with the next number it hands out.
        /// </summary>
        public List<PointGroup> Groups { get; } = new List<PointGroup>();

        public override string Prefix { get; set; } = string.Empty;

        public override double Rotation { get; set; }

        public override Symbol Symbol { get; set; }

        /// <summary>
        /// Returns the registered schema, building it on first use.
        /// </summary>
        public static Schema CreateSchema()
        {
            Schema schema = Schema.Lookup(SchemaId);
            if (schema != null)
            {
                return schema;
            }

            using (var schemaBuilder = new SchemaBuilder(SchemaId))
            {
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
                schemaBuilder.SetVendorId(RevitApplicationBase.VendorId);
                schemaBuilder.SetApplicationGUID(RevitApplication.ApplicationId);
                schemaBuilder.SetSchemaName("McNextSettingModel");
                schemaBuilder.AddArrayField(GroupNamesFieldName, typeof(string));
                schemaBuilder.AddArrayField(StartIdsFieldName, typeof(int));
                schemaBuilder.AddSimpleField(GroupFieldName, typeof(string));
                schemaBuilder.AddSimpleField(SymbolFieldName, typeof(string));
                schemaBuilder.AddSimpleField(PointSizeFieldName, typeof(double)).SetSpec(SpecTypeId.Length);
                schemaBuilder.AddSimpleField(RotationFieldName, typeof(double)).SetSpec(SpecTypeId.Angle);
                schemaBuilder.AddSimpleField(PrefixFieldName, typeof(string));
                schemaBuilder.AddSimpleField(DescriptionFieldName, typeof(string));
                return schemaBuilder.Finish();
            }
        }

        /// <summary>
        /// Replaces the entity on the project information, so it must run inside the caller's
        /// transaction.
        /// </summary>
        public override void Save()
        {
            Schema schema = CreateSchema();
            var entity = new Entity(schema);
            entity.Set<IList<string>>(schema.GetField(GroupNamesFieldName), Groups.Select(x => x.Name).ToList());
            entity.Set<IList<int>>(schema.GetField(StartIdsFieldName), Groups.Select(x => x.StartId).ToList());
            entity.Set(schema.GetField(GroupFieldName), Group?.Name ?? string.Empty);
            entity.Set(schema.GetField(SymbolFieldName), Symbol?.Name ?? string.Empty);
            entity.Set(schema.GetField(PointSizeFieldName), PointSize * UnitKind.GetScaleFactor(UnitType, UnitKind.Feet), UnitTypeId.Feet);
            entity.Set(schema.GetField(RotationFieldName), Rotation, UnitTypeId.Degrees);
            entity.Set(schema.GetField(PrefixFieldName), Prefix);
            entity.Set(schema.GetField(DescriptionFieldName), Description);
            Document.ProjectInformation.SetEntity(entity);
        }
    }
}
