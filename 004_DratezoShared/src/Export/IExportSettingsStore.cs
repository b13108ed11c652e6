/*
 * Contract for loading and saving export settings, implemented by ExportSettingsSchemaStore.
 */
namespace Dratezo.Shared.Export
{
	public interface IExportSettingsStore
	{
		ExportSettingsModel Retrieve();

		void Store(ExportSettingsModel model);
	}
}
