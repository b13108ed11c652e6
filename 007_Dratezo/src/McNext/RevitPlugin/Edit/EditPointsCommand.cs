/*
 * Runs the Edit Points wizard and applies its result to the Revit document inside one transaction.
 * Execute first gathers the document, settings, units and ini file, and reports any failure there
 * as a configuration error. It then builds the view model and window and hooks RequestClose, which
 * fires when the wizard finishes or is cancelled. The handler picks one of two routes. When the
 * target group equals the source group and the group is being edited, AlternativeMethod updates
 * the model's points and refreshes their tags. Otherwise OriginalInnerMethod deletes the source
 * group's instances, may rewrite them, and may drop the source group from the settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McNext.RevitPlugin;
using Dratezo.McNext.RevitPlugin.Commands;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Tags;
using Dratezo.Shared.Utilities;
using Dratezo.Shared.Settings;
using Point = Dratezo.Shared.Points.Point;

namespace Dratezo.McNext.RevitPlugin.Edit;

/// <summary>
/// Command that handles copying, adjusting points and replacing existing point instances with different point groups.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class EditPointsCommand : WizardCommandBase, IExternalCommand, IExternalCommandAvailability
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
        UnitKind drawingUnits;
        McIniFileBase iniFile;
        Settings.SettingModel settingModel;
        RevitApplication? revitApplication = null;

        var application = commandData.Application.Application;

        try
        {
            // If GetExternalApplication throws, revitApplication stays null, so the catch below
            // fills supplier and product name with empty strings.
            revitApplication = CommandBase.GetExternalApplication<RevitApplication>(commandData.Application);
            document = commandData.Application.ActiveUIDocument.Document;
            settingModel = new(document, revitApplication);
            drawingUnits = (UnitKind)settingModel.UnitType;
            iniFile = revitApplication.IniFile;
        }
        catch (Exception exception)
        {
            var supplier = revitApplication != null ? revitApplication.Supplier : string.Empty;
            var productName = revitApplication != null ? revitApplication.ProductName : string.Empty;
            return ErrorHandler.HandleException(application, exception, Dratezo.Shared.Properties.Resources.ConfigFileError, string.Format(Dratezo.Shared.Properties.Resources.ConfigFileErrorMessage, supplier, productName));
        }

        try
        {
            var editPointsViewModel = new EditPointsViewModel(document, settingModel, drawingUnits, revitApplication, iniFile);
            var editPointsModel = editPointsViewModel.Model;
            var editPointsWizardWindow = new EditPointsWizardWindow(editPointsViewModel);

            // The handler runs while the modal dialog is still on the stack. It is raised with
            // Cancel false from SaveCommand and with Cancel true from CloseCommand.
            editPointsViewModel.RequestClose += (object? sender, CancelEventArgs e) =>
            {
                editPointsWizardWindow.Close();

                // A cancelled or empty result ends here unless the delete-group option is
                // selected. In that case the handler goes on to the transaction even after a
                // cancel.
                if (e.Cancel || !editPointsModel.Points.Any())
                {
                    if (!editPointsViewModel.SelectGroup.DeleteGroup)
                    {
                        return;
                    }
                }

                var group = editPointsModel.GroupName;
                var justMovingPoints = editPointsModel.SourceGroup.Name == group; // Used to determine if we are simply editing the points in the group, not switching the points in the group
                var justEditGroup = editPointsViewModel.SelectGroup.EditGroup; // Used to determine if we are changing the point group, or editing the group
                using var transaction = new Transaction(document, Properties.Resources.EditPointsButtonText);

                try
                {
                    // Both flags must hold for the in-place route. Switching to another group, or
                    // not editing, takes the delete-and-rewrite route.
                    if (justMovingPoints && justEditGroup)
                    {
                        AlternativeMethod(transaction, document, drawingUnits, revitApplication, editPointsModel, iniFile, application, settingModel);
                    }
                    else
                    {
                        OriginalInnerMethod(document, drawingUnits, revitApplication, editPointsModel, editPointsViewModel, settingModel, application, iniFile, transaction);
                    }
                }
                catch (Exception exception)
                {
                    // Rolls back whatever either route did before throwing, so a half-applied edit
                    // is not left in the document. The error is then shown to the user instead of
                    // being rethrown.
                    transaction.RollBack();
                    _ = ErrorHandler.HandleException(application, exception, Properties.Resources.EditPointsFailedErrorTitle, string.Format(Properties.Resources.EditPointsFailedErrorMessage, exception.Message, revitApplication.Supplier));
                }
            };

            // Execute returns Succeeded whether the wizard was finished or cancelled. Errors
            // inside the handler are reported there and never reach this method.
            _ = editPointsWizardWindow.ShowDialog();

            return Result.Succeeded;
        }

        catch (Exception exception)
        {
            return ErrorHandler.HandleException(application, exception, Properties.Resources.EditPointsFailedErrorTitle, string.Format(Properties.Resources.EditPointsFailedErrorMessage, exception.Message, revitApplication.Supplier));
        }
    }

    /// <summary>
    /// Changes points without deleting any element. It renumbers, shifts, re-annotates and rotates
    /// each model point, raises the group's StartId, saves the settings and updates the existing
    /// tags. The transaction is started and committed here; the caller rolls it back on exception.
    /// </summary>
    static void AlternativeMethod(Transaction transaction, Document document, UnitKind drawingUnits, RevitApplication revitApplication, EditPointsModel editPointsModel, McIniFileBase iniFile, Autodesk.Revit.ApplicationServices.Application application, Settings.SettingModel settingModel)
    {
        _ = transaction.Start();

        var existingPoints = PointGroup.FromDocument(document, drawingUnits, revitApplication, editPointsModel.SourceGroup.Name);
        editPointsModel.Symbol.GetFromDocument(document);

        List<Point> points = new();

        // If Prefix or ShiftNumber is set then update the number first
        var prefix = editPointsModel.Prefix;
        var shiftnumber = editPointsModel.ShiftNumber;

        foreach (var point in editPointsModel.Points)
        {
            // Renumbering happens only when a shift or a non-blank prefix is set. For example,
            // prefix "A", shift 100 and SortableContiguousInteger 5 give the number "A105".
            if (shiftnumber != 0 || !string.IsNullOrWhiteSpace(prefix))
            {
                var num = point.SortableContiguousInteger + shiftnumber;
                point.Number = $"{prefix}{num}";
            }

            Point newPoint = point;
            newPoint.Description = point.Description;
            newPoint.Number = point.Number;
            newPoint.Corner = editPointsModel.Position;
            newPoint.GroupName = editPointsModel.GroupName;
            newPoint.Rotation = editPointsModel.Rotation;
            newPoint.PointSize = editPointsModel.PointSize;
            newPoint.X = point.X + editPointsModel.ShiftX;
            newPoint.Y = point.Y + editPointsModel.ShiftY;
            // With ShiftZFixed the shift is an absolute height, otherwise an offset. For Z 10 and
            // ShiftZ 2 this gives 2 or 12 respectively.
            newPoint.Z = editPointsModel.ShiftZFixed ? editPointsModel.ShiftZ : point.Z + editPointsModel.ShiftZ;

            // Update runs after all fields are set, so the annotation is built from the new
            // number, position and coordinates in the ini file's order and formats.
            newPoint.Update(editPointsModel.Annotation, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);

            // Rotation is applied only when nonzero, which avoids a call for the default
            // orientation.
            if (editPointsModel.Rotation != 0)
            {
                newPoint.Rotate(application, editPointsModel.Rotation);
            }

            // This list feeds UpdateTagPoints below.
            points.Add(point);
        }
        // Calc ContiguousPoints
        var contiguousPoints = editPointsModel.Points.Max(x => x.SortableContiguousInteger) + 1; // Increment by one
        // Update the start id of the group
        var groupToModify = settingModel.Groups.Single(x => x.Name == editPointsModel.GroupName);
        // StartId never decreases. For points 5, 7 and 9 the candidate is 10: a StartId of 12
        // stays 12, while a StartId of 8 becomes 10. Single throws if GroupName matches no group
        // or more than one.
        groupToModify.StartId = Math.Max(groupToModify.StartId, contiguousPoints);
        settingModel.Save();

        // Add Tags
        if (editPointsModel.Annotation != Annotation.None)
        {
            // Existing tags are updated rather than created, because the point instances were not
            // replaced on this route.
            TagCommandBase.UpdateTagPoints(settingModel, points, document, editPointsModel.Position, editPointsModel.NewPosition, editPointsModel.Annotation);
        }

        _ = transaction.Commit();
    }

    // Original Method for editing points
    void OriginalInnerMethod(Document document, UnitKind drawingUnits, RevitApplication app, EditPointsModel model, EditPointsViewModel viewModel, Settings.SettingModel settingModel, Autodesk.Revit.ApplicationServices.Application application, McIniFileBase iniFile, Transaction transaction)
    {
        _ = transaction.Start();

        // The source group's current instances are loaded from the document so that each one can
        // be deleted before the points are written again.
        var existingGroup = PointGroup.FromDocument(document, drawingUnits, app, model.SourceGroup.Name);

        // Delete existing points...
        string? groupToDelete = null;
        foreach (var instance in existingGroup.Points.Select(x => x.Value))
        {
            _ = document.Delete(instance.Instance.Id);
        }

        // && binds tighter than ||. The source group is marked for removal when the target name
        // differs, or when deletion was requested and more than one group exists, so the last
        // remaining group is never removed by the delete option.
        if (model.SourceGroup.Name != model.GroupName || viewModel.SelectGroup.DeleteGroup && settingModel.Groups.Count > 1)
        {
            groupToDelete = model.SourceGroup.Name;
        }

        // When EditGroup is false, nothing is written back and the group's instances are left
        // deleted.
        if (viewModel.SelectGroup.EditGroup)
        {
            var points = WritePointsToDocument(app, document, application, settingModel, drawingUnits, model, iniFile);
            if (model.Annotation != Annotation.None)
            {
                // New tags are created, since every point instance was just recreated.
                _ = TagCommandBase.TagPoints(settingModel, points, document, model.Position, model.NewPosition, model.Annotation);
            }
        }

        if (groupToDelete != null)
        {
            _ = settingModel.Groups.Remove(model.SourceGroup);

            // If the current group was the one removed, the first remaining group becomes current
            // so that the settings never point at a missing group.
            if (settingModel.Groups.All(x => x.Name != settingModel.Group.Name))
            {
                settingModel.Group = settingModel.Groups.First();
            }

            settingModel.Save();
        }

        _ = transaction.Commit();
    }

    /// <summary>
    /// Returns if the command is available.
    /// </summary>
    /// <param name="applicationData"></param>
    /// <param name="selectedCategories"></param>
    /// <returns></returns>
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
        try
        {
            // A cached answer from the base class short-circuits every check below.
            if (base.TryGetValue(out bool isAvailable))
            {
                return isAvailable;
            }

            // Each negative outcome is cached through AddToCache.
            if (!CheckDocumentUnitAndVersion(applicationData))
            {
                return AddToCache(false);
            }

            var application = CommandBase.GetExternalApplication<RevitApplication>(applicationData);
            var doc = applicationData.ActiveUIDocument.Document;

            // A document that still needs an upgrade disables the command.
            if (application.Upgrader.NeedsUpgrade(doc))
            {
                return AddToCache(false);
            }

            // The command is available only when the point symbol exists in the document.
            return AddToCache(Symbol.ExistInDocument(doc));
        }
        catch
        {
            // An exception returns false without caching, so the next call checks again.
            return false;
        }
    }
}
