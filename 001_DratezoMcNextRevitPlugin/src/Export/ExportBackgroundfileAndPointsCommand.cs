/*
 * Exports the active view's background files and then the point groups named in the document's
 * settings to the configured live folder, in meters. Execute runs three stages in a fixed order:
 * it reads the settings, ini file and live folder, then locates the point groups, then writes the
 * background before the points file. Each early stage has its own catch with its own error
 * message, and any failure ends the command before later files are written. An outer catch reports
 * everything else as a failed export. Availability only requires that the add-in's application can
 * be found, then defers to the base class check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.ApplicationServices;
using Dratezo.Shared.Utilities;
using Dratezo.Shared.Points;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared.Export;
using Dratezo.Shared;

namespace Dratezo.McNext.RevitPlugin.Export
{
    using Properties = Dratezo.Shared.Properties;

    /// <summary>
    /// Exports the background file of the active view and the points of the groups in the
    /// settings to the live folder. Manual mode lets the background export open its own
    /// transaction.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExportBackgroundfileAndPointsCommand : ExportCommandBase, IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// implementation of Revits IExternalCommand interface.
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns>Result</returns>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Declared before the try so the outer catch can still pass them to the error handler;
            // either may be null there if the failure happens early.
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

                // Configuration reads get their own catch, so a bad settings entity or ini file is
                // reported as a config error naming supplier and product, not as a failed export.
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

                IEnumerable<PointGroup> pointGroups;
                // If the groups cannot be located the command ends here, so neither background nor
                // points are written.
                try
                {
                    // As in ExportToFileCommand: the groups of the settings, read in meters.
                    pointGroups = PointGroup.FromDocument(document, UnitKind.Meters, revitApplication, settings.Groups);
                }
                catch (Exception e)
                {
                    string supplier = revitApplication is not null ? revitApplication.Supplier : string.Empty;
                    return ErrorHandler.HandleException(application, e, Properties.Resources.LocateExistingPointsErrorTitle,
                        string.Format(Properties.Resources.LocateExistingPointsErrorMessage, supplier));
                }

                // The background goes first, so points are never written without their background files.
                Result retVal = ExportBackground(document, pointGroups, iniFile, "mcBackgroundFile.ifc", "mcBackgroundFile.dwg", "mcBackgroundFile.dxf", "mcBackgroundFile.bmp", revitApplication, RevitApplication.ApplicationId);
                // Any result other than Succeeded, such as Cancelled or Failed, is passed back
                // unchanged, and the points file is left untouched.
                if (retVal != Result.Succeeded)
                {
                    return retVal;
                }

                // The same points file that ExportToFileCommand writes.
                string exportFile = Path.Combine(liveFolder, "mcExport.txt");

                // Passes false where GenerateDeviationsCommand passes true for its deviation
                // layout.
                return ExportPointsToFile(document, pointGroups, exportFile, revitApplication, settings, false, RevitApplication.ApplicationId);
            }
            catch (Exception exception)
            {
                // Catches anything the inner catches do not, such as a missing active document;
                // the exception message is included in the text shown.
                string supplier = revitApplication is not null ? revitApplication.Supplier : string.Empty;
                return ErrorHandler.HandleException(application, exception, Properties.Resources.ExportPointsFailedErrorTitle,
                    string.Format(Properties.Resources.ExportPointsFailedErrorMessage, exception.Message, supplier));
            }
        }

        /// <summary>
        /// implementation of Revits IExternalCommandAvailability interface.
        /// </summary>
        /// <param name="applicationData"></param>
        /// <param name="selectedCategories"></param>
        /// <returns>bool</returns>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            try
            {
                // The result is discarded: the call only checks that the add-in's application can
                // be found, and if it throws, the command is unavailable.
                _ = CommandBase.GetExternalApplication<RevitApplication>(applicationData);
                return IsCommandAvailable(applicationData);
            }
            catch (Exception)
            {
                // Any exception makes the command unavailable instead of escaping from the
                // availability check.
                return false;
            }
        }
    }
}
