using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McStart.RevitPlugin.Settings;
using Dratezo.Shared.Placement;
using Dratezo.Shared.Points;
using Dratezo.Shared.Properties;
using Dratezo.Shared.Utilities;

namespace Dratezo.McStart.RevitPlugin.Placement;

/// <summary>
/// Manual mode: Revit opens no transaction, so model changes need their own.
/// </summary>
[TransactionAttribute(TransactionMode.Manual)]
[RegenerationAttribute(RegenerationOption.Manual)]
public class PlaceInstanceCommand : PlaceCommandBase, IExternalCommand, IExternalCommandAvailability
{
    /// <summary>
    /// The main Execute method (inherited from <see cref="IExternalCommand" />).
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        // Declared outside the try so the catch can pass them to the error handler. Either may
        // still be null there.
        Autodesk.Revit.ApplicationServices.Application? application = null;
        RevitApplication? mouseApplication = null;
        try
        {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Autodesk.Revit.DB.Document doc = uidoc.Document;
            application = uiapp.Application;
            mouseApplication = GetExternalApplication<RevitApplication>(uiapp);
            var settings = new SettingModel(doc, mouseApplication);
            var iniFile = mouseApplication.IniFile;

            // Perform the insertion
            return PlaceInstances(uidoc, settings, Corner.BottomLeft, mouseApplication, iniFile);
        }
        catch (Exception ex)
        {
            // Empty when the failure came before or inside GetExternalApplication, so the message
            // is formatted with no supplier name.
            string supplier = string.Empty;
            if (mouseApplication != null)
            {
                supplier = mouseApplication.Supplier;
            }
            return ErrorHandler.HandleException(application, ex, Resources.PlaceSymbolErrorTitle, string.Format(Resources.PlaceSymbolErrorMessage, supplier));
        }
    }

    #region IExternalCommandAvailability Members

    /// <summary>
    /// Determine if this command is Available, with a use of cache. This logic will be processed every change of selection and view
    /// </summary>
    /// <param name="applicationData"></param>
    /// <param name="selectedCategories"></param>
    /// <returns></returns>
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
        try
        {
            // Use cached result since this is called frequently and the underlying function might be slow
            if (TryGetValue(out var result) == true)
            {
                return result;
            }
            // Cheapest rejection first. A failed unit or version check is cached, so the upgrade
            // test is skipped on later calls.
            if (CheckDocumentUnitAndVersion(applicationData) == false)
            {
                return AddToCache(false);
            }

            // Test that seed file version is correct
            var revitApplicationData = GetExternalApplication<RevitApplication>(applicationData);
            var doc = applicationData.ActiveUIDocument.Document;
            // A document whose seed data needs upgrading never offers the command until it is
            // upgraded.
            if (revitApplicationData.Upgrader.NeedsUpgrade(doc) == true)
            {
                return AddToCache(false);
            }
            // Re-use the predefined command availability check
            return AddToCache(IsCommandAvailable(doc, revitApplicationData));
        }
        catch (Exception)
        {
            // Failures return false without calling AddToCache, so the next call runs the checks
            // again.
            return false;
        }
    }

    #endregion
}
