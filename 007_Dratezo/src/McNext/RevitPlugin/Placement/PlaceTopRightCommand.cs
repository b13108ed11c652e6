/*
 * Revit command that runs the shared PlaceInstances routine with Corner.TopRight. Execute builds
 * the active document's SettingModel and passes it, together with the application's ini file, to
 * PlaceInstances, then returns what that routine returns. IsCommandAvailable uses a TryGetValue
 * answer when there is one; otherwise it checks document units and version, upgrade state and the
 * base-class rule.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Dratezo.Shared;
using Dratezo.Shared.Placement;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared.Properties;
using Dratezo.Shared.Settings;

namespace Dratezo.McNext.RevitPlugin.Placement
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class PlaceTopRightCommand : PlaceCommandBase, IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// On failure the exception message goes to the Revit journal and then to ErrorHandler,
        /// whose result Revit receives. The supplier is empty when the plugin application was not
        /// retrieved.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
            RevitApplication? application = default!;
            try
            {
                UIDocument uidoc = uiapp.ActiveUIDocument;
                Document doc = uidoc.Document;

                application = CommandBase.GetExternalApplication<RevitApplication>(uiapp);
                SettingModel settings = new(doc, application!);
                McIniFileBase iniManager = application!.IniFile;
                return PlaceInstances(uidoc, settings, Corner.TopRight, application, iniManager);
            }
            catch (Exception e)
            {
                app.WriteJournalComment($"Point placement failed with message {e.Message}", true);
                string supplier = application is not null ? application.Supplier : string.Empty;
                return ErrorHandler.HandleException(app, e, Resources.PlaceSymbolErrorTitle, string.Format(Resources.PlaceSymbolErrorMessage, supplier));
            }
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            try
            {
                // TryGetValue can answer before any check runs. Answers computed below go through
                // AddToCache, but a thrown exception returns false without caching.
                if (TryGetValue(out bool result))
                {
                    return result;
                }

                // The unit and version test needs only applicationData, so it runs before the
                // document and plugin application are read.
                if (!CheckDocumentUnitAndVersion(applicationData))
                {
                    return AddToCache(false);
                }

                var doc = applicationData.ActiveUIDocument.Document;
                var application = CommandBase.GetExternalApplication<RevitApplication>(applicationData);

                if (application.Upgrader.NeedsUpgrade(doc))
                {
                    return AddToCache(false);
                }
                else
                {
                    // Calls the base-class overload that takes the document and application, not
                    // this interface method.
                    return AddToCache(IsCommandAvailable(doc, application));
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
