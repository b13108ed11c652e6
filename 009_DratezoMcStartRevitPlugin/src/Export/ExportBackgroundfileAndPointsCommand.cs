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
    /// The command that exports the background file and points to file
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExportBackgroundfileAndPointsCommand : ExportCommandBase, IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// Entry point for the background-and-points export. The background file is written first
        /// and the points file only when that succeeds, so a failed background export never leaves
        /// a fresh points file behind.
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
                // Resolved before anything else so the outer catch can name the supplier; if this
                // call throws, the variable stays null and the supplier text is empty.
                quasarelApplication = this.GetExternalApplication<RevitApplication>(activeUIApplication);
                
                SettingModel settings;
                McIniFileBase iniFile;
                string liveFolder;
                try
                {
                    // Settings and the ini file are read in their own try so a configuration
                    // failure shows the config-file message instead of the generic export failure.
                    settings = new SettingModel(activeDocument, quasarelApplication);
                    iniFile = quasarelApplication.IniFile;
                    liveFolder = iniFile.LiveFolder;
                }
                catch (Exception ex)
                {
                    // This handler reads Supplier and ProductName from quasarelApplication without
                    // a null check, so it relies on GetExternalApplication having returned an
                    // object.
                    return ErrorHandler.HandleException(
                                    application,
                                    ex,
                                    Resources.ConfigFileError,
                                    string.Format(Resources.ConfigFileErrorMessage, quasarelApplication.Supplier, quasarelApplication.ProductName));
                }

                // Both groups start numbering at 1 here; on export the start id only serves to
                // match existing points, unlike import, which takes the design start id from the
                // settings.
                var pointProfiles = new[] { new PointGroup("Design Point", 1), new PointGroup("Measurement Point", 1) };
                IEnumerable<PointGroup> existingPoints;
                try
                {
                    // Coordinates are always read in meters for export, whatever unit the model's
                    // settings hold.
                    existingPoints = PointGroup.FromDocument(activeDocument, DisplayUnitType.DUT_METERS, quasarelApplication, pointProfiles);
                }
                catch (Exception ex)
                {
                    return ErrorHandler.HandleException(application, ex, Resources.LocateExistingPointsErrorTitle, string.Format(Resources.LocateExistingPointsErrorMessage, quasarelApplication != null ? quasarelApplication.Supplier : string.Empty));
                }

                // write the background file
                var backgroundResult = this.ExportBackground(activeDocument, existingPoints, iniFile, "mcsBackgroundFile.dwg", "mcsBackgroundFile.dxf", "mcsBackgroundFile.bmp", quasarelApplication);
                // Any result other than Succeeded, including Cancelled, stops the command before
                // the points file is written.
                if (backgroundResult != Result.Succeeded)
                {
                    return backgroundResult;
                }

                // write the points file
                var exportFileName = Path.Combine(liveFolder, "mcsExport.txt");
                // The points file always goes to mcsExport.txt in the live folder and replaces any
                // earlier export of the same name.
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
            // A failure in either check makes the command unavailable and shows no error.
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
