/*
 * Exports the Design Point and Measurement Point groups of the active document, read in meters, to
 * mcsExport.txt in the live folder named by the plugin's ini file, with no background export.
 * Configuration, point collection and the export itself are each guarded, so a failure is reported
 * through ErrorHandler with its own title and message. The outer catch reports anything else with
 * the exception text and supplier. The command is offered only when the external application can
 * be resolved and the base availability check returns true.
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
using Dratezo.Shared;
using Dratezo.Shared.Export;

namespace Dratezo.McStart.RevitPlugin.Export
{
    using Properties = Dratezo.Shared.Properties;

    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExportToFileCommand : ExportCommandBase, IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// implementation of Revits IExternalCommand interface.
        /// activates the Export Points to file button
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns>Result</returns>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // These are kept outside the try so the outer catch can hand them to ErrorHandler. The
            // active document is read before application is assigned, so a missing active UI
            // document reaches the outer catch with application still null.
            Application application = null;
            RevitApplication revitApplication = null;
            try
            {
                UIApplication uiApplication = commandData.Application;
                Document document = uiApplication.ActiveUIDocument.Document;
                application = uiApplication.Application;
                revitApplication = CommandBase.GetExternalApplication<RevitApplication>(uiApplication);
                SettingModel settings;
                string liveFolder;

                // A failure building the settings or reading the live folder is reported as a
                // config-file error naming supplier and product.
                try
                {
                    settings = new SettingModel(document, revitApplication);
                    liveFolder = revitApplication.IniFile.LiveFolder;

                }
                catch (Exception e)
                {
                    return ErrorHandler.HandleException(application, e, Properties.Resources.ConfigFileError,
                        string.Format(Properties.Resources.ConfigFileErrorMessage, revitApplication.Supplier, revitApplication.ProductName));
                }

                // Both groups get 1 as their second argument here, whereas the import command
                // starts design points at the configured start id.
                PointGroup[] acceptedPointGroups = [
                    new("Design Point", 1), new("Measurement Point", 1)
                ];

                IEnumerable<PointGroup> pointGroups;
                try
                {
                    pointGroups = PointGroup.FromDocument(document, UnitTypeId.Meters, revitApplication, acceptedPointGroups);
                }
                catch (Exception e)
                {
                    string supplier = revitApplication is not null ? revitApplication.Supplier : string.Empty;
                    return ErrorHandler.HandleException(application, e, Properties.Resources.LocateExistingPointsErrorTitle,
                        string.Format(Properties.Resources.LocateExistingPointsErrorMessage, supplier));
                }

                // This is the same live folder where the import command looks for mcsImport.txt.
                string exportFile = Path.Combine(liveFolder, @"mcsExport.txt");
                // Deviations are false and the final argument takes its default; the Result is
                // returned to Revit unchanged.
                return ExportPointsToFile(document, pointGroups, exportFile, revitApplication, settings, deviations: false, default);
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
                // The resolved application is discarded. A throw here is caught and turns into
                // false, so the command is unavailable when the external application cannot be
                // resolved.
                _ = CommandBase.GetExternalApplication<RevitApplication>(applicationData);
                return base.IsCommandAvailable(applicationData);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
