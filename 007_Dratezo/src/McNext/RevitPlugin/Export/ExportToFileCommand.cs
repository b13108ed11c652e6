using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
using Dratezo.Shared.Export;

namespace Dratezo.McNext.RevitPlugin.Export;

/// <summary>
/// Exports points from existing groups.
/// </summary>
[Transaction(TransactionMode.ReadOnly)]
[Regeneration(RegenerationOption.Manual)]
public class ExportToFileCommand : ExportCommandBase, IExternalCommand, IExternalCommandAvailability
{
    /// <summary>
    /// Executes the command.
    /// </summary>
    /// <param name="commandData">An ExternalCommandData object which contains reference to Application and View needed by external command.</param>
    /// <param name="message">A message that can be set by the external application which will be displayed if a failure or cancellation is returned by the external command.</param>
    /// <param name="elements">A set of elements to which the external application can add elements that are to be highlighted in case of failure or cancellation.</param>
    /// <returns>The external command's return code.</returns>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        Document document;
        var application = commandData.Application.Application;
        RevitApplication? revitApplication = null;
        Settings.SettingModel settingModel;
        string liveFolder;

        // The export always reads points in meters, unlike the edit command, which takes the units
        // from the project settings.
        var units = UnitKind.Meters;

        IEnumerable<PointGroup>? groups;

        // Any failure while resolving the document, the add-in or its settings is reported as a
        // configuration error.
        try
        {
            document = commandData.Application.ActiveUIDocument.Document;
            revitApplication = CommandBase.GetExternalApplication<RevitApplication>(commandData.Application);
            settingModel = new Settings.SettingModel(document, revitApplication);
            liveFolder = revitApplication.IniFile.LiveFolder;
        }
        catch (Exception exception)
        {
            // revitApplication is still null here if the add-in could not be resolved, so the
            // supplier and product name fall back to empty text.
            var supplier = revitApplication != null ? revitApplication.Supplier : string.Empty;
            var productName = revitApplication != null ? revitApplication.ProductName : string.Empty;
            return ErrorHandler.HandleException(application, exception, Dratezo.Shared.Properties.Resources.ConfigFileError, string.Format(Dratezo.Shared.Properties.Resources.ConfigFileErrorMessage, supplier, productName));
        }

        try
        {
            // Only the groups listed in the settings are collected.
            groups = PointGroup.FromDocument(document, units, revitApplication, settingModel.Groups);
        }
        catch (Exception exception)
        {
            var supplier = revitApplication != null ? revitApplication.Supplier : string.Empty;
            return ErrorHandler.HandleException(application, exception, Dratezo.Shared.Properties.Resources.LocateExistingPointsErrorTitle, string.Format(Dratezo.Shared.Properties.Resources.LocateExistingPointsErrorMessage, supplier));
        }

        string? filepath = null;

        // Each product writes to its own file name inside the live folder.
        switch (revitApplication.Product)
        {
            case DratezoProduct.Tpc2013:
                filepath = Path.Combine(liveFolder, "tpcExport.txt");
                break;

            case DratezoProduct.McNext2013:
                filepath = Path.Combine(liveFolder, "mcExport.txt");
                break;
        }

        return ExportPointsToFile(document, groups, filepath, revitApplication, settingModel, false, RevitApplication.ApplicationId);
    }

    /// <summary>
    /// Returns if the command is available.
    /// </summary>
    /// <param name="applicationData"></param>
    /// <param name="selectedCategories"></param>
    /// <returns></returns>
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
        // The command is disabled whenever the add-in cannot be resolved. Exceptions are swallowed
        // so that the availability check never fails inside Revit.
        try
        {
            CommandBase.GetExternalApplication<RevitApplication>(applicationData);
            return base.IsCommandAvailable(applicationData);
        }
        catch
        {
            return false;
        }
    }
}
