/*
 * Revit external command that tags survey points. It collects the points of the groups known to
 * the settings in the active view, narrows them to the current selection when there is one, and
 * hands them to the base class's TagPoints. Availability is forwarded to the base class's check.
 * Any exception goes to ErrorHandler together with the supplier name.
 */
using System;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Tags;
using Dratezo.Shared.Utilities;
using Point = Dratezo.Shared.Points.Point;

namespace Dratezo.McNext.RevitPlugin.Tags
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class TagCommand : TagCommandBase, IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Autodesk.Revit.ApplicationServices.Application application = null;
            RevitApplication revitApplication = null;
            try
            {
                var uiapp = commandData.Application;
                var uidoc = uiapp.ActiveUIDocument;
                var document = uidoc.Document;
                application = uiapp.Application;
                revitApplication = GetExternalApplication<RevitApplication>(uiapp);
                var settingModel = new SettingModel(document, revitApplication);
                // ToList reads the groups immediately. The flattening into points, and the
                // selection join below, run lazily when TagPoints enumerates the result.
                var allPoints = from g in PointGroup.FromDocument(document, (UnitKind)settingModel.UnitType, revitApplication, settingModel.Groups, uidoc.ActiveView).ToList()
                    from x in g.Points select x.Value;
                // With a selection, only points whose instance id is selected remain, and selected
                // elements that are not points drop out. With no selection, every collected point
                // is tagged.
                if (uidoc.Selection.GetElementIds().Any())
                    allPoints = from x in uidoc.Selection.GetElementIds().Select(x => document.GetElement(x))
                        join p in allPoints on x.Id equals p.Instance.Id
                        select p;
                return TagPoints(document, settingModel, revitApplication, allPoints);
            }
            catch (Exception ex)
            {
                // revitApplication is still null if the failure came before it was obtained, so
                // the message then gets an empty supplier.
                var supplier = revitApplication != null ? revitApplication.Supplier : string.Empty;
                return ErrorHandler.HandleException(application, ex, Dratezo.Shared.Properties.Resources.LocateExistingPointsErrorTitle, string.Format(Dratezo.Shared.Properties.Resources.LocateExistingPointsErrorMessage, supplier));
            }
        }

        bool IExternalCommandAvailability.IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return IsCommandAvailable(applicationData, selectedCategories);
        }
    }
}
