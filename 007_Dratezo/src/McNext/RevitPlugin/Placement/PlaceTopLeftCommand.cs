/*
 * Revit command that runs the shared PlaceInstances routine with Corner.TopLeft. Execute creates
 * the SettingModel for the active document and passes it, with the application's ini file, to
 * PlaceInstances, then returns that routine's result. IsCommandAvailable first asks TryGetValue
 * and otherwise checks document units and version, upgrade state and the base-class rule.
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
    public class PlaceTopLeftCommand : PlaceCommandBase, IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// Every exception is written to the Revit journal and then passed to ErrorHandler, whose
        /// result is returned to Revit. The supplier is empty if the plugin application could not
        /// be obtained.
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
                return PlaceInstances(uidoc, settings, Corner.TopLeft, application, iniManager);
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
                // When TryGetValue yields a value it is returned at once. Otherwise each computed
                // answer passes through AddToCache; an exception returns false and skips
                // AddToCache.
                if (TryGetValue(out bool result))
                {
                    return result;
                }

                // This check uses only applicationData, so it fails early without fetching the
                // plugin application.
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
                    // Delegates to the base-class overload taking the document and application,
                    // which differs from this interface method.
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
