using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Settings;

namespace Dratezo.McStart.RevitPlugin.Settings
{
    /// <summary>
    /// McStart's point settings: the design point group with its next number and the point size,
    /// kept as one entity on the project information. The size is stored in feet and held here in
    /// the document's length unit.
    /// </summary>
    public class SettingModel : SettingModelBase
    {
        private static readonly Guid SchemaId = new Guid("EF9F2300-4BB6-4615-B939-6D9EBB9115D2");

        private const string StartIdFieldName = "StartId";
        private const string PointSizeFieldName = "PointSize";

        /// <summary>
        /// 100 mm, used while the document holds no settings.
        /// </summary>
        private const double DefaultPointSizeInFeet = 100 / 304.8;

        /// <summary>
        /// Reads the stored entity, if any. Without one, numbering starts at 1 with the default
        /// size.
        /// </summary>
        public SettingModel(Document document, RevitApplication revitApplication) : base(document)
        {
            Symbol = revitApplication.DesignSymbol;
            Group = new PointGroup(RevitApplication.DesignPointSymbolName, 1);

            double pointSizeInFeet = DefaultPointSizeInFeet;
            Schema schema = CreateSchema();
            Entity entity = document.ProjectInformation.GetEntity(schema);
            if (entity != null && entity.IsValid())
            {
                Group.StartId = entity.Get<int>(schema.GetField(StartIdFieldName));
                pointSizeInFeet = entity.Get<double>(schema.GetField(PointSizeFieldName), UnitTypeId.Feet);
            }

            PointSize = pointSizeInFeet * UnitKind.GetScaleFactor(UnitKind.Feet, UnitType);
        }

        public override string Description { get; set; } = string.Empty;

        public override PointGroup Group { get; set; }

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
                schemaBuilder.SetSchemaName("McStartSettingModel");
                schemaBuilder.AddSimpleField(StartIdFieldName, typeof(int));
                schemaBuilder.AddSimpleField(PointSizeFieldName, typeof(double)).SetSpec(SpecTypeId.Length);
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
            entity.Set(schema.GetField(StartIdFieldName), Group.StartId);
            entity.Set(schema.GetField(PointSizeFieldName), PointSize * UnitKind.GetScaleFactor(UnitType, UnitKind.Feet), UnitTypeId.Feet);
            Document.ProjectInformation.SetEntity(entity);
        }
    }
}
