/*
 * Lets the user pick elements, configure point generation in the AutoGeometry wizard, and place
 * the previewed points in the Revit document. Execute first resolves the plugin application,
 * document settings and ini file, and reports any failure there as a configuration error. It then
 * takes the current selection, or asks the user to pick elements that have geometry in the active
 * view. It seeds the wizard view model with defaults from the settings and the document's length
 * unit, and shows the wizard. If the user confirms, it adds every preview point in one transaction
 * and saves the next free number on the target group. IsCommandAvailable caches whether the
 * document passes the unit and version check, needs no upgrade, and contains every built-in
 * symbol.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
using Dratezo.McNext.RevitPlugin.Commands;
using Dratezo.McNext.RevitPlugin.Controls;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Wizard.Abstractions;

namespace Dratezo.McNext.RevitPlugin.AutoGeometry
{
    /// <summary>
    /// Manual transaction mode lets Execute open its own transaction, and only once the wizard has
    /// been confirmed.
    /// </summary>
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class AutoGeometryCommand : WizardCommandBase, IExternalCommandAvailability, IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document document;

            RevitApplication? revitApplication = null;
            UIDocument uiDocument;
            Autodesk.Revit.ApplicationServices.Application application = commandData.Application.Application;

            SettingModel settingModel;

            McIniFileBase iniFile;

            // Any failure while resolving the plugin or settings ends the command here as a
            // configuration error, before any selection or dialog appears.
            try
            {
                revitApplication = GetExternalApplication<RevitApplication>(commandData.Application);

                uiDocument = commandData.Application.ActiveUIDocument;
                document = uiDocument.Document;

                settingModel = new SettingModel(document, revitApplication);

                iniFile = revitApplication.IniFile;
            }
            catch (Exception exception)
            {
                // revitApplication is still null if GetExternalApplication threw, so the message
                // falls back to empty supplier and product names.
                var supplier = revitApplication != null ? revitApplication.Supplier : string.Empty;
                var product = revitApplication != null ? revitApplication.ProductName : string.Empty;

                return ErrorHandler.HandleException(application, exception, Dratezo.Shared.Properties.Resources.ConfigFileError, string.Format(Dratezo.Shared.Properties.Resources.ConfigFileErrorMessage, supplier, product));
            }

            try
            {
                IEnumerable<Element> selectedElements;

                GeometryOptions options = application.Create.NewGeometryOptions();

                try
                {
                    // With references computed for the active view, get_Geometry in the pick
                    // filter reflects what is visible in that view.
                    options.ComputeReferences = true;
                    options.View = uiDocument.ActiveView;

                    // Preselected elements are used as they are, without the geometry filter; the
                    // interactive pick only runs when nothing is selected, and cancelling it ends
                    // at the OperationCanceledException handler below.
                    if (uiDocument.Selection.GetElementIds().Any())
                    {
                        // This is a deferred query: the view model constructor and the ToArray
                        // call below each enumerate it again against the document.
                        selectedElements = uiDocument.Selection.GetElementIds().Select(x => document.GetElement(x)).Cast<Element>().Select(e => e);
                    }
                    else
                    {
                        IList<Reference> selectedReferences = uiDocument.Selection.PickObjects(
                            ObjectType.Element,
                            new DelegateFilter(
                                element => element.get_Geometry(options) != null
                            )
                        );

                        selectedElements = selectedReferences.Select(x => document.GetElement(x));
                    }
                }
                finally
                {
                    // The options are only needed by the pick filter, which has already run during
                    // PickObjects, so disposing them here does not affect the elements collected.
                    options.Dispose();
                }

                var displayUnitType = document.GetRevitDisplayUnitOfLength();

                var viewModel = new AutoGeometryViewModel(document, settingModel, revitApplication, selectedElements, iniFile);
                viewModel.DisplayUnitType = displayUnitType;

                viewModel.AutoGeometryInputModel.Elements = selectedElements.ToArray();

                viewModel.PointSettingsModel.SelectedPrefix = settingModel.Prefix;
                viewModel.PointSettingsModel.SymbolSize = settingModel.PointSize;
                viewModel.PointSettingsModel.Rotation = settingModel.Rotation;
                viewModel.PointSettingsModel.ShiftNumber = 0;
                viewModel.PointSettingsModel.FamilyTypes = revitApplication.BuiltInSymbols.Select(x => x.Name).ToList().AsReadOnly();
                // First() needs at least one built-in symbol; IsCommandAvailable only enables the
                // command when the symbol list is non-empty.
                viewModel.PointSettingsModel.SelectedFamilyType = viewModel.PointSettingsModel.FamilyTypes.First();

                // Numbering starts at the highest StartId among all groups, or 0 when there are
                // none; for groups with StartId 5 and 20 the wizard starts at 20.
                viewModel.StartNumber.StartingPointNumber = settingModel.Groups.OrderByDescending(x => x.StartId).FirstOrDefault()?.StartId ?? 0;


                viewModel.GeometryOptions.Lines = true;
                viewModel.GeometryOptions.Arcs = true;
                viewModel.GeometryOptions.Splines = true;

                viewModel.GeometryOptions.Segmentation.UnitKind = displayUnitType;
                // Segmentation is off by default; the segment count and maximum distance below are
                // only preset values for when the user turns it on.
                viewModel.GeometryOptions.Segmentation.SegmentationMode = SegmentationMode.None;
                viewModel.GeometryOptions.Segmentation.AmountOfSegments = 12;

                // The default maximum distance describes the same length in each metric unit: 500
                // mm, 50 cm and 0.5 m are all half a metre, while 12 inches and 1 foot are both
                // one foot; any other unit falls back to 1.
                if (displayUnitType == UnitKind.Millimeters)
                    viewModel.GeometryOptions.Segmentation.MaxDistance = 500d;
                else if (displayUnitType == UnitKind.Centimeters)
                    viewModel.GeometryOptions.Segmentation.MaxDistance = 50d;
                else if (displayUnitType is UnitKind.Meters or UnitKind.MetersCentimeters)
                    viewModel.GeometryOptions.Segmentation.MaxDistance = 0.5d;
                else if (displayUnitType is UnitKind.Inches or UnitKind.FractionalInches or UnitKind.FeetFractionalInches)
                    viewModel.GeometryOptions.Segmentation.MaxDistance = 12d;
                else if (displayUnitType == UnitKind.Feet)
                    viewModel.GeometryOptions.Segmentation.MaxDistance = 1d;
                else
                    viewModel.GeometryOptions.Segmentation.MaxDistance = 1d;

                viewModel.SelectedRouteModel.RoutingOrder = RoutingOrder.ByCreation;

                viewModel.TargetGroup.GroupNames = settingModel.Groups.Select(x => x.Name).ToList().AsReadOnly();
                viewModel.TargetGroup.SelectedGroupName = settingModel.Group.Name;

                var wizard = new AutoGeometryWizardWindow(viewModel);
                wizard.ShowDialog();

                // DialogResult is a nullable bool, so closing or cancelling the wizard leaves the
                // document untouched and still returns Succeeded.
                if (wizard.DialogResult == true)
                {
                    using (var transaction = new Transaction(document, "Place AutoGeometry Points"))
                    {
                        transaction.Start();
                        // family is null when no point symbol has the chosen name, and
                        // SingleOrDefault throws if more than one does.
                        var family = document.GetPointFamilySymbols().SingleOrDefault(x => x.Name == viewModel.PointSettingsModel.SelectedFamilyType);
                        var matrix = revitApplication.GetTransformationMatrix(document);

                        var groupName = string.Empty;

                        if (viewModel.TargetGroup.TargetGroupMethod == TargetGroupMethod.CreateNewGroup)
                        {
                            groupName = viewModel.TargetGroup.NewGroupName;
                            // A new group starts with StartId 1 and is saved at once, so the
                            // Single lookup after the loop can find it by name.
                            settingModel.Groups.Add(new PointGroup(groupName, 1));
                            settingModel.Save();
                        }
                        else
                            groupName = viewModel.TargetGroup.SelectedGroupName;

                        foreach (PreviewPoint point in viewModel.PointPreviewModel.Points)
                        {
                            var xyz = new XYZ(point.X, point.Y, point.Z);

                            // Each preview coordinate is wrapped with the settings' unit type and
                            // the document's transformation matrix before it is added.
                            var settings = new Dratezo.Shared.Points.Point(xyz, (UnitKind)settingModel.UnitType, matrix)
                            {
                                Number = point.Number,
                                Corner = Corner.TopRight,
                                GroupName = groupName,
                                Rotation = viewModel.PointSettingsModel.Rotation,
                                PointSize = viewModel.PointSettingsModel.SymbolSize,
                                Description = point.Description
                            };

                            settings.AddToDocument(document, family, Annotation.Symbol, revitApplication, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);

                            // Rotation is applied only after the point exists in the document, and
                            // it is skipped for the default of zero.
                            if (viewModel.PointSettingsModel.Rotation != 0)
                                settings.Rotate(application, viewModel.PointSettingsModel.Rotation);
                        }

                        // Storing NextNumber on the target group lets the next run continue the
                        // numbering; Single throws if the group name is missing or duplicated,
                        // which disposes the transaction before Commit and so rolls back the
                        // placed points.
                        settingModel.Groups.Single(x => x.Name == groupName).StartId = viewModel.PointPreviewModel.NextNumber;
                        settingModel.Save();

                        transaction.Commit();
                    }
                }

                return Result.Succeeded;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Cancelled;
            }
            catch (Exception exception)
            {
                // revitApplication cannot be null here, because the first try block returned early
                // if resolving it failed.
                return ErrorHandler.HandleException(application, exception, Resources.AutoGeometryFailedErrorTitle, string.Format(Resources.AutoGeometryFailedErrorMessage, exception.Message, revitApplication.Supplier));
            }
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            try
            {
                // A cached answer is returned directly; each check below stores its outcome
                // through AddToCache.
                if (TryGetValue(out bool result))
                    return result;

                if (!CheckDocumentUnitAndVersion(applicationData))
                    return AddToCache(false);

                var revitApplication = GetExternalApplication<RevitApplication>(applicationData);
                var document = applicationData.ActiveUIDocument.Document;

                if (revitApplication.Upgrader.NeedsUpgrade(document))
                    return AddToCache(false);

                var symbols = revitApplication.BuiltInSymbols;
                // Both conditions are required: All alone would be true for an empty symbol list,
                // and Execute relies on at least one symbol existing.
                return AddToCache(symbols.Any() && symbols.All(symbol => symbol.ExistsInDocument(document)));
            }
            catch
            {
                // Exceptions make the command unavailable without caching, so the checks run again
                // on the next query.
                return false;
            }
        }
    }
}
