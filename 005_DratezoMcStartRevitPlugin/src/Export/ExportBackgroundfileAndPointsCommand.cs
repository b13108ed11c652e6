/*
 * Runs the combined export. It resolves the plugin's external application and settings, then
 * collects the Design Point and Measurement Point groups from the active document in meters. It
 * then writes the background file, and after that writes the points to mcsExport.txt in the live
 * folder named by the ini file. Each stage has its own try block, so a failure is reported through
 * ErrorHandler with that stage's message. The points are written only after the background export
 * returns Succeeded.
 */
using System;
using System.IO;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.ApplicationServices;
using Dratezo.Shared.Utilities;
using Dratezo.Shared.Points;
using Dratezo.McStart.RevitPlugin.Settings;
using Dratezo.Shared.Export;
using Dratezo.Shared;

namespace Dratezo.McStart.RevitPlugin.Export
{
    using Properties = Dratezo.Shared.Properties;

    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExportBackgroundfileAndPointsCommand : ExportCommandBase, IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// implementation of Revits IExternalCommand interface.
        /// activates the Export Points and background buttons
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns>Result</returns>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // These are declared outside the try so the outer catch can pass them to ErrorHandler.
            // Either may still be null there, which is why the supplier lookup below checks
            // revitApplication.
            Application application = null;
            RevitApplication revitApplication = null;
            try
            {
                UIApplication uiApplication = commandData.Application;
                application = uiApplication.Application;
                revitApplication = CommandBase.GetExternalApplication<RevitApplication>(uiApplication);
                Document document = uiApplication.ActiveUIDocument.Document;
                SettingModel settings;
                McIniFileBase iniFile;
                string liveFolder;

                // Settings and the ini file are read in their own block. A configuration problem
                // is then reported with the config-file message, naming supplier and product,
                // instead of the generic export failure.
                try
                {
                    settings = new SettingModel(document, revitApplication);
                    iniFile = revitApplication.IniFile;
                    liveFolder = iniFile.LiveFolder;

                }
                catch (Exception e)
                {
                    return ErrorHandler.HandleException(application, e, Properties.Resources.ConfigFileError,
                        string.Format(Properties.Resources.ConfigFileErrorMessage, revitApplication.Supplier, revitApplication.ProductName));
                }

                // Only these two group names are collected, and each gets 1 as its second
                // argument. The import command passes the configured start id in that slot for
                // design points.
                PointGroup[] acceptedPointGroups = [
                    new("Design Point", 1), new("Measurement Point", 1)
                ];

                IEnumerable<PointGroup> pointGroups;
                try
                {
                    // Coordinates are read in meters here whatever the project's unit setting,
                    // unlike the import, which uses the unit type from the settings.
                    pointGroups = PointGroup.FromDocument(document, UnitTypeId.Meters, revitApplication, acceptedPointGroups);
                }
                catch (Exception e)
                {
                    string supplier = revitApplication is not null ? revitApplication.Supplier : string.Empty;
                    return ErrorHandler.HandleException(application, e, Properties.Resources.LocateExistingPointsErrorTitle,
                        string.Format(Properties.Resources.LocateExistingPointsErrorMessage, supplier));
                }

                // Any result other than Succeeded goes straight back to Revit, so the points
                // export below is skipped.
                Result retVal = ExportBackground(document, pointGroups, iniFile, "mcsBackgroundFile.ifc", "mcsBackgroundFile.dwg", "mcsBackgroundFile.dxf", "mcsBackgroundFile.bmp", revitApplication, RevitApplication.ApplicationId);
                if (retVal != Result.Succeeded)
                {
                    return retVal;
                }

                string exportFile = Path.Combine(liveFolder, @"mcsExport.txt");

                // Deviations are off and the last argument is left at its default.
                retVal = ExportPointsToFile(document, pointGroups, exportFile, revitApplication, settings, deviations: false, default);
                return retVal;
            }
            catch (Exception exception)
            {
                string supplier = string.Empty;
                if (revitApplication is not null)
                {
                    supplier = revitApplication.Supplier;
                }
                return ErrorHandler.HandleException(application, exception, Properties.Resources.ExportPointsFailedErrorTitle,
                    string.Format(Properties.Resources.ExportPointsFailedErrorMessage, exception.Message, supplier));
            }
        }

        /// <summary>
        /// Revit 2021 & higher implementation of Revits IExternalCommandAvailability interface.
        /// check if a 2D XY line is available
        /// </summary>
        /// <param name="applicationData"></param>
        /// <param name="selectedCategories"></param>
        /// <returns>bool</returns>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            try
            {
                // The result is discarded; the call matters only because a throw here lands in the
                // catch and returns false.
                _ = CommandBase.GetExternalApplication<RevitApplication>(applicationData);
                return IsCommandAvailable(applicationData);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
