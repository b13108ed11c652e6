namespace Dratezo.McStart.RevitPlugin.Export
{
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Dratezo.McStart.RevitPlugin.Settings;
    using Dratezo.Shared.Export;
    using Dratezo.Shared.Points;
    using Dratezo.Shared.Properties;
    using Dratezo.Shared.Settings;
    using Dratezo.Shared.Utilities;
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// The command that exports points to file
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExportToFileCommand : ExportCommandBase, IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// Entry point for the points-only export; it follows the same steps as the background
        /// export without writing a background file.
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
                // Resolved before the inner try blocks so the outer catch can still report the
                // supplier when a later step throws.
                quasarelApplication = this.GetExternalApplication<RevitApplication>(activeUIApplication);
                
                SettingModel settings;
                McIniFileBase iniFile;
                string liveFolder;
                try
                {
                    // Kept in its own try so a missing or unreadable ini file shows the
                    // config-file message rather than the generic export failure.
                    settings = new SettingModel(activeDocument, quasarelApplication);
                    iniFile = quasarelApplication.IniFile;
                    liveFolder = iniFile.LiveFolder;
                }
                catch (Exception ex)
                {
                    return ErrorHandler.HandleException(
                                    application,
                                    ex,
                                    Resources.ConfigFileError,
                                    string.Format(Resources.ConfigFileErrorMessage, quasarelApplication.Supplier, quasarelApplication.ProductName));
                }

                // Group names must match the built-in symbol names, since points are sorted into
                // groups by name.
                var pointProfiles = new[] { new PointGroup("Design Point", 1), new PointGroup("Measurement Point", 1) };
                IEnumerable<PointGroup> existingPoints;
                try
                {
                    // Meters are fixed for export, independent of the unit stored in the model's
                    // settings.
                    existingPoints = PointGroup.FromDocument(activeDocument, DisplayUnitType.DUT_METERS, quasarelApplication, pointProfiles);
                }
                catch (Exception ex)
                {
                    return ErrorHandler.HandleException(application, ex, Resources.LocateExistingPointsErrorTitle, string.Format(Resources.LocateExistingPointsErrorMessage, quasarelApplication != null ? quasarelApplication.Supplier : string.Empty));
                }

                // write the points file
                var exportFileName = Path.Combine(liveFolder, "mcsExport.txt");
                // The file name is fixed, so each export replaces the previous mcsExport.txt in
                // the live folder.
                return this.ExportPointsToFile(activeDocument, existingPoints, exportFileName, quasarelApplication, settings);
            }
            catch (Exception ex)
            {
                var supplier = string.Empty;
                if (quasarelApplication != null)
                {
                    supplier = quasarelApplication.Supplier;
                }

                return ErrorHandler.HandleException(application, ex, Resources.ExportPointsFailedErrorTitle, string.Format(Resources.ExportPointsFailedErrorMessage, ex.Message, supplier));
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
                // we are calling GetExternalApplication with the generic type of RevitApplication so that the method checks that
                // the current application has initialised as a RevitApplication
                this.GetExternalApplication<RevitApplication>(applicationData);

                // call the base class to check anything else
                return base.IsCommandAvailable(applicationData);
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
