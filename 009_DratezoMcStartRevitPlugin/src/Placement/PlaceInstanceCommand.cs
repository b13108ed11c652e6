namespace Dratezo.McStart.RevitPlugin.Placement
{
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Dratezo.McStart.RevitPlugin.Settings;
    using Dratezo.Shared.Placement;
    using Dratezo.Shared.Points;
    using Dratezo.Shared.Properties;
    using Dratezo.Shared.Settings;
    using Dratezo.Shared.Utilities;
    using System;

    /// <summary>
    /// The command that places a symbol instance on the sheet
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class PlaceInstanceCommand : PlaceCommandBase, IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// Places symbol instances anchored at the bottom-left corner, using the model's settings
        /// and the ini file.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Application application = null;
            RevitApplication quasarelApplication = null;
            try
            {
                UIApplication activeUIApplication = commandData.Application;
                UIDocument activeUIDocument = activeUIApplication.ActiveUIDocument;
                Document activeDocument = activeUIDocument.Document;
                application = activeUIApplication.Application;

                quasarelApplication = this.GetExternalApplication<RevitApplication>(activeUIApplication);
                SettingModel settings = new SettingModel(activeDocument, quasarelApplication);

                var iniFile = quasarelApplication.IniFile;

                return this.PlaceInstances(activeUIDocument, settings, Corner.BottomLeft, quasarelApplication, iniFile);
            }
            catch (Exception ex)
            {
                string supplier = string.Empty;
                if (quasarelApplication != null)
                {
                    supplier = quasarelApplication.Supplier;
                }

                return ErrorHandler.HandleException(application, ex, Resources.PlaceSymbolErrorTitle, string.Format(Resources.PlaceSymbolErrorMessage, supplier));
            }
        }

        /// <summary>
        /// Checks whether the command is currently available
        /// </summary>
        /// <param name="applicationData">The command data</param>
        /// <param name="selectedCategories">The categories</param>
        /// <returns>Whether the command is currently available</returns>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            try
            {
                // Answers are cached because availability is checked often; each failed check
                // stores false so later calls skip the document checks.
                bool cachedEntry;
                if (this.TryGetValue(out cachedEntry))
                {
                    return cachedEntry;
                }

                // Documents with the wrong unit or version are ruled out before anything is read
                // from their stored settings.
                if (!this.CheckDocumentUnitAndVersion(applicationData))
                {
                    return this.AddToCache(false);
                }

                var document = applicationData.ActiveUIDocument.Document;
                var application = this.GetExternalApplication<RevitApplication>(applicationData);
                // Placement stays disabled until the stored settings have been upgraded, so old
                // data is never read with the current schema.
                if (application.Upgrader.NeedsUpgrade(document))
                {
                    return this.AddToCache(false);
                }

                // The base check's result is cached like the refusals above.
                return this.AddToCache(base.IsCommandAvailable(document, application));
            }
            catch (Exception)
            {
                /*
                 * The only exception that could occur is if IsCommandAvailable is called before our application's OnStartup is invoked.
                 * This is not expected, but if it does happen then we have bigger problems so just return false.
                 */
                return false;
            }
        }
    }
}
