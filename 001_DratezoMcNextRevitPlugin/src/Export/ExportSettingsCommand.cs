using System;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.Shared;
using Dratezo.Shared.Export;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;

namespace Dratezo.McNext.RevitPlugin.Export
{
    /// <summary>
    /// The ribbon's Export Settings button. Manual mode is required because the store saves the
    /// settings in its own Transaction.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExportSettingsCommand : CommandBase, IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// Shows the export settings of the document and stores them on its project information
        /// when the window closes with OK, where the export commands read them.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var application = commandData.Application.Application;

            try
            {
                var revitApplication = GetExternalApplication<RevitApplication>(commandData.Application);

                var document = commandData.Application.ActiveUIDocument.Document;
                var store = new ExportSettingsSchemaStore(document, RevitApplication.ApplicationId);
                var exportSettings = store.Retrieve();
                // The groups the export writes: those of the document and of the settings.
                var pointGroups = PointGroup.FromDocument(document, UnitKind.Meters, revitApplication, new Settings.SettingModel(document, revitApplication).Groups);

                var exportSettingsWindow = new ExportSettingsWindow(exportSettings, pointGroups.Select(x => x.Name));
                if (exportSettingsWindow.ShowDialog() != true)
                {
                    return Result.Cancelled;
                }

                store.Store(exportSettings);
            }
            catch (Exception ex)
            {
                return ErrorHandler.HandleException(application, ex, Dratezo.Shared.Properties.Resources.SettingsWindowCreationErrorTitle,
                                                    Dratezo.Shared.Properties.Resources.SettingsWindowCreationErrorMessage);
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Offered whenever a document is open and the add-in is loaded.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            try
            {
                GetExternalApplication<RevitApplication>(applicationData);
                return CheckDocumentUnitAndVersion(applicationData);
            }
            catch
            {
                return false;
            }
        }
    }
}
