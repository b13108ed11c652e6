/*
 * Saves and loads ExportSettingsModel as Revit extensible-storage entities on the document's
 * ProjectInformation element. The constructor looks up or builds two schemas: V1 holds only the
 * ignored-group list, and V2 adds the coordinate system as an int. Store always writes a V2 entity
 * inside its own transaction, and Retrieve tries V2, then V1, then falls back to defaults.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Dratezo.Shared.Export
{
	public class ExportSettingsSchemaStore : IExportSettingsStore
	{
		private const string FieldNameExportIgnorePointGroups = "ExportIgnorePointGroups";
		private const string FieldNameCoordinateSystem = "CoordinateSystem";

		private readonly Document _document;
		private readonly Guid _revitApplicationId;
		private readonly Schema _schemaV1;
		private readonly Schema _schemaV2;

		private static readonly Guid SchemaIdV1 = new Guid("39A6F09D-0958-4AAD-9564-A6C540A19329");
		private static readonly Guid SchemaIdV2 = new Guid("8201E09B-472A-4F52-BD49-75F4A1D5F132");

		public ExportSettingsSchemaStore(Document document, Guid revitApplicationId)
		{
			_document = document;
			_revitApplicationId = revitApplicationId;
			// Schema.Lookup returns null when the schema is not yet registered, so each version is
			// built at most once per session; V1 is kept so that older data can still be read.
			_schemaV1 = Schema.Lookup(SchemaIdV1) ?? CreateSchemaV1();
			_schemaV2 = Schema.Lookup(SchemaIdV2) ?? CreateSchemaV2();
		}

		public void Store(ExportSettingsModel model)
		{
			try
			{
				using (var t = new Transaction(_document, "Save Export Ignore Point Groups"))
				{
					t.Start();
					Schema schema = _schemaV2;
					var entity = new Entity(schema);
					// The array field is set through IList<string>, so the list is passed with
					// that explicit type argument.
					entity.Set<IList<string>>(schema.GetField(FieldNameExportIgnorePointGroups), model.IgnoredGroups.ToList());
					// The enum is stored as its int value, and LoadFromV2 casts it back.
					entity.Set(schema.GetField(FieldNameCoordinateSystem), (int)model.CoordinateSystem);
					// Changing the document needs an open transaction, which is why this write
					// sits between Start and Commit.
					_document.ProjectInformation.SetEntity(entity);
					t.Commit();
				}

			}
			catch (Exception e)
			{
				// Any failure here, including a failed transaction start, comes out as
				// InvalidOperationException with the original error as its inner exception.
				throw new InvalidOperationException("Could not save export ignore point groups.", e);
			}
		}

		public ExportSettingsModel Retrieve()
		{
			// Example: a project that holds only V1 data yields its groups plus
			// UseSurveyPointAsOrigin; if neither entity can be read, a new default model is
			// returned.
			return LoadFromV2() ?? LoadFromV1() ?? new ExportSettingsModel();
		}

		private ExportSettingsModel LoadFromV1()
		{
			try
			{
				var entity = _document.ProjectInformation.GetEntity(_schemaV1);
				return new ExportSettingsModel
				{
					IgnoredGroups = entity.Get<IList<string>>(FieldNameExportIgnorePointGroups).ToList(),
					CoordinateSystem = ExportCoordinateSystem.UseSurveyPointAsOrigin
				};
			}
			catch
			{
				return null;
			}
		}

		private ExportSettingsModel LoadFromV2()
		{
			try
			{
				var entity = _document.ProjectInformation.GetEntity(_schemaV2);
				return new ExportSettingsModel
				{
					IgnoredGroups = entity.Get<IList<string>>(FieldNameExportIgnorePointGroups).ToList(),
					CoordinateSystem = (ExportCoordinateSystem)entity.Get<int>(FieldNameCoordinateSystem)
				};
			}
			catch
			{
				return null;
			}
		}

		private Schema CreateSchemaV1()
		{
			try
			{
				using (var sb = new SchemaBuilder(SchemaIdV1))
				{
					sb.SetReadAccessLevel(AccessLevel.Public);
					sb.SetWriteAccessLevel(AccessLevel.Public);
					sb.SetVendorId(RevitApplicationBase.VendorId);
					sb.SetApplicationGUID(_revitApplicationId);
					sb.SetSchemaName("ExportSettingsModel");
					sb.AddArrayField(FieldNameExportIgnorePointGroups, typeof(string));
					return sb.Finish();
				}
			}
			catch (Exception e)
			{
				throw new InvalidOperationException("Could not create schema to store export settings.", e);
			}
		}

		private Schema CreateSchemaV2()
		{
			try
			{
				using (var sb = new SchemaBuilder(SchemaIdV2))
				{
					sb.SetReadAccessLevel(AccessLevel.Public);
					sb.SetWriteAccessLevel(AccessLevel.Public);
					sb.SetVendorId(RevitApplicationBase.VendorId);
					sb.SetApplicationGUID(_revitApplicationId);
					sb.SetSchemaName("ExportSettingsModel");
					sb.AddArrayField(FieldNameExportIgnorePointGroups, typeof(string));
					// This extra int field is what sets V2 apart from V1; both schemas use the
					// same schema name.
					sb.AddSimpleField(FieldNameCoordinateSystem, typeof(int));
					return sb.Finish();
				}
			}
			catch (Exception e)
			{
				throw new InvalidOperationException("Could not create schema to store export settings.", e);
			}
		}
	}
}
