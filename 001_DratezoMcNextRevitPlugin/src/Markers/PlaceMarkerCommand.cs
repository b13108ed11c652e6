/*
 * Loads the marker family when the marker type is missing, then hands placement to Revit's
 * interactive prompt with that type. The load has its own transaction, committed before the prompt
 * starts, so the prompt runs with no transaction open. Cancelling the prompt ends the command
 * successfully. Any other failure, including a failed load, goes to the error handler as a family
 * load error naming the supplier when it is known.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.Shared.Utilities;
using SharedResources = Dratezo.Shared.Properties.Resources;

namespace Dratezo.McNext.RevitPlugin.Markers
{
    /// <summary>
    /// In a family document: loads the marker family (Markers\2027\Marker.rfa beside the add-in)
    /// when it is missing, then lets the user click the places for markers until Escape.
    /// </summary>
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class PlaceMarkerCommand : CommandBase, IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Kept null until resolved, so the catch can tell whether the supplier name is
            // available.
            RevitApplication revitApplication = null;
            var application = commandData.Application.Application;
            try
            {
                UIDocument uidoc = commandData.Application.ActiveUIDocument;
                Document document = uidoc.Document;
                revitApplication = GetExternalApplication<RevitApplication>(commandData.Application);
                if (!revitApplication.MarkerSymbol.ExistsInDocument(document))
                {
                    // Committed before the prompt below, which runs with no transaction of this
                    // command open.
                    using (var transaction = new Transaction(document, Resources.LoadMarkerTransaction))
                    {
                        transaction.Start();
                        string fileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!,
                            @"Markers\" + RevitVersion.Current, RevitApplication.MarkerFamilyFileName);
                        application.WriteJournalComment("loading marker family " + fileName, true);
                        // Throwing here skips the commit, so disposing the transaction discards
                        // the partial load.
                        if (!document.LoadFamily(fileName, out Family family) || family == null)
                        {
                            throw new InvalidOperationException("Family not loaded correctly");
                        }

                        transaction.Commit();
                    }
                }

                // Looked up after the load so that it finds a type that was just loaded.
                FamilySymbol symbol = revitApplication.MarkerSymbol.GetFromDocument(document);
                try
                {
                    uidoc.PromptForFamilyInstancePlacement(symbol);
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    // Escape ends the placement; the markers placed so far stay.
                }

                return Result.Succeeded;
            }
            catch (Exception e)
            {
                // The supplier stays empty when the failure came before the external application
                // was resolved.
                string supplier = revitApplication != null ? revitApplication.Supplier : string.Empty;
                return ErrorHandler.HandleException(application, e, SharedResources.LoadFamilyErrorTitle,
                    string.Format(SharedResources.LoadFamilyErrorMessage, supplier));
            }
        }

        /// <summary>
        /// Offered in family documents only.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            try
            {
                // The document is read only after the unit and version check passes; any exception
                // counts as unavailable.
                return CheckDocumentUnitAndVersion(applicationData) && applicationData.ActiveUIDocument.Document.IsFamilyDocument;
            }
            catch
            {
                return false;
            }
        }
    }
}
