/*
 * Revit command that runs the shared PlaceInstances routine with Corner.BottomRight. Execute
 * builds a SettingModel for the active document and passes it, with the application's ini file, to
 * PlaceInstances, then returns that result. IsCommandAvailable takes a value from TryGetValue when
 * available and otherwise checks document units and version, upgrade state and the base-class
 * rule.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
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
    public class PlaceBottomRightCommand : PlaceCommandBase, IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// Any exception is logged to the Revit journal first, then reported through ErrorHandler,
        /// whose result is returned. The supplier text falls back to empty when
        /// GetExternalApplication failed.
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
                return PlaceInstances(uidoc, settings, Corner.BottomRight, application, iniManager);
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
                // A value from TryGetValue short-circuits every check. Each answer computed below
                // passes through AddToCache, while an exception returns false without caching.
                if (TryGetValue(out bool result))
                {
                    return result;
                }

                // Checks units and version from applicationData alone, before the document and
                // plugin application are read.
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
                    // Uses the base-class IsCommandAvailable overload for the document and
                    // application, not this interface method.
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
