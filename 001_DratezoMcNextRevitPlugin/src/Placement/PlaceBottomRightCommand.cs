using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McNext.RevitPlugin.State;
using Dratezo.Shared;
using Dratezo.Shared.Placement;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
using static Dratezo.Shared.Properties.Resources;

namespace Dratezo.McNext.RevitPlugin.Placement
{
    /// <summary>
    ///   Defines the command to place instances at the bottom right corner.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class PlaceBottomRightCommand : PlaceCommandBase, IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        ///   Defines actions taken when the command is executed.
        /// </summary>
        /// <param name="commandData">
        ///   The <see cref="ExternalCommandData" />.
        /// </param>
        /// <param name="message">
        ///   Information to be displayed to the user.
        /// </param>
        /// <param name="elements">
        ///   Elements to be displayed by the user.
        /// </param>
        /// <returns>
        ///   Returns the <see cref="Result" />.
        /// </returns>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var application = commandData.Application;

            var revitApplicationServices = application.Application;
            // Declared outside the try so the catch can read the supplier. It stays null when
            // looking up the external application throws.
            RevitApplication revitApplication = null;

            try
            {
                var uiDocument = application.ActiveUIDocument;
                var document = uiDocument.Document;

                revitApplication = CommandBase.GetExternalApplication<RevitApplication>(application);

                var settings = new Settings.SettingModel(document, revitApplication);
                var iniFile = revitApplication.IniFile;

                // The corner is the only argument that differs between the four placement
                // commands.
                return PlaceInstances(uiDocument, settings, Corner.BottomRight, revitApplication, iniFile);
            }
            catch (Exception ex)
            {
                // The failure is recorded in the Revit journal before the error is shown to the
                // user.
                revitApplicationServices.WriteJournalComment(
                  $"Point placement failed with message {ex.Message}",
                  true);

                // The supplier is empty when the failure happened before the external application
                // was found.
                var supplier = revitApplication != null ? revitApplication.Supplier : string.Empty;

                return ErrorHandler.HandleException(
                  revitApplicationServices,
                  ex,
                  PlaceSymbolErrorTitle,
                  string.Format(PlaceSymbolErrorMessage, supplier));
            }
        }

        /// <summary>
        ///   Defines whether this command should be available to the user within the Revit user interface.
        /// </summary>
        /// <param name="applicationData">
        ///   The <see cref="UIApplication" />.
        /// </param>
        /// <param name="selectedCategories">
        ///   The selected <see cref="CategorySet" />.
        /// </param>
        /// <returns>
        ///   Returns whether this command should be available.
        /// </returns>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            try
            {
                // Revit asks for availability often, so a cached answer skips all of the document
                // checks below.
                if (TryGetValue(out var availability)) return availability;
                // Unit and version are checked before the active document is read. A failed check
                // is cached as unavailable.
                if (!CheckDocumentUnitAndVersion(applicationData)) return AddToCache(false);

                var document = applicationData.ActiveUIDocument.Document;

                var revitApplication = CommandBase.GetExternalApplication<RevitApplication>(applicationData);

                // A document that still needs upgrading never enables placement, and that answer
                // is cached.
                if (revitApplication.Upgrader.NeedsUpgrade(document)) return AddToCache(false);

                return AddToCache(
                  IsCommandAvailable(
                    document,
                    revitApplication));
            }
            catch
            {
                // An exception returns false without caching it, so the next query runs the checks
                // again.
                return false;
            }
        }
    }
}
