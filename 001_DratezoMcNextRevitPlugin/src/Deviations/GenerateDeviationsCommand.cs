using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared;
using Dratezo.Shared.Export;
using Dratezo.Shared.Import;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
using SharedResources = Dratezo.Shared.Properties.Resources;

namespace Dratezo.McNext.RevitPlugin.Deviations
{
    /// <summary>
    /// Writes the design points of the document, with their rotation, to the live folder, so the
    /// measuring side can compare its measured points against them. It runs from the ribbon and
    /// when the measured points file appears in the live folder; the deviations come back through
    /// ImportDeviationsCommand.
    /// </summary>
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class GenerateDeviationsCommand : ExportCommandBase, IImportCommand, IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            RevitApplication revitApplication = null;
            Application application = commandData.Application.Application;
            try
            {
                Document document = commandData.Application.ActiveUIDocument.Document;
                revitApplication = GetExternalApplication<RevitApplication>(commandData.Application);
                var settingModel = new SettingModel(document, revitApplication);
                return GenerateDeviations(document, application, revitApplication, settingModel, revitApplication.IniFile.LiveFolder);
            }
            catch (Exception e)
            {
                string supplier = revitApplication != null ? revitApplication.Supplier : string.Empty;
                return ErrorHandler.HandleException(application, e, SharedResources.ExportPointsFailedErrorTitle,
                    string.Format(SharedResources.ExportPointsFailedErrorMessage, e.Message, supplier));
            }
        }

        /// <summary>
        /// The design points file: "tpcDeviations.txt" for TPC, "mcDeviations.txt" otherwise.
        /// </summary>
        public static string DeviationsFileName(DratezoProduct product, string liveFolder)
        {
            return Path.Combine(liveFolder, product == DratezoProduct.Tpc2013 ? "tpcDeviations.txt" : "mcDeviations.txt");
        }

        /// <summary>
        /// Exports every point group of the settings found in the document in the deviation layout
        /// (the point line plus its rotation), in meters like the points export. Groups the export
        /// settings ignore are left out.
        /// </summary>
        public Result GenerateDeviations(Document document, Application application, RevitApplication revitApplication, SettingModel settingModel, string liveFolder)
        {
            application.WriteJournalComment($"Generating deviations file in {liveFolder}", true);
            IEnumerable<PointGroup> pointGroups = PointGroup.FromDocument(document, UnitKind.Meters, revitApplication, settingModel.Groups);
            return ExportPointsToFile(document, pointGroups, DeviationsFileName(revitApplication.Product, liveFolder),
                revitApplication, settingModel, true, RevitApplication.ApplicationId);
        }

        /// <summary>
        /// Offered while a project document with placed points is open and needs no upgrade.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            try
            {
                if (TryGetValue(out bool available)) return available;
                if (!CheckDocumentUnitAndVersion(applicationData)) return AddToCache(false);
                Document document = applicationData.ActiveUIDocument.Document;
                var revitApplication = GetExternalApplication<RevitApplication>(applicationData);
                if (revitApplication.Upgrader.NeedsUpgrade(document)) return AddToCache(false);
                return AddToCache(Symbol.ExistInDocument(document));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The live folder's measured points file starts the export once it exists and the point
        /// symbols are in the document. Not cached: the file comes and goes.
        /// </summary>
        public bool ImportAvailable(UIApplication applicationData, IEnumerable<Symbol> builtInSymbols, string importFile)
        {
            try
            {
                if (!CheckDocumentUnitAndVersion(applicationData)) return false;
                Document document = applicationData.ActiveUIDocument.Document;
                var revitApplication = GetExternalApplication<RevitApplication>(applicationData);
                if (revitApplication.Upgrader.NeedsUpgrade(document)) return false;
                if (!File.Exists(importFile)) return false;
                return builtInSymbols.Any() && builtInSymbols.All(symbol => symbol.ExistsInDocument(document));
            }
            catch
            {
                return false;
            }
        }
    }
}
