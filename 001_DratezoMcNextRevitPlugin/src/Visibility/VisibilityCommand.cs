/*
 * Shows a modal dialog that lists the document's point, deviation and marker groups with their
 * current visibility in the active view, and turns the user's choices into hide and unhide
 * operations on that view. Execute first gathers the document, settings and view, then builds the
 * groups and the view model. The view model's RequestClose handler closes the window and, unless
 * the close was cancelled, opens one transaction that applies each group's flags to its elements
 * and tags. IsCommandAvailable enables the command from cached, unit, version, upgrade and symbol
 * checks.
 */
namespace Dratezo.McNext.RevitPlugin.Visibility
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.DB;
    using System;
    using System.Linq;
    using Dratezo.Shared.Points;
    using Dratezo.Shared.Properties;
    using Dratezo.Shared.Tags;
    using Application = Autodesk.Revit.ApplicationServices.Application;
    using Dratezo.Shared.Utilities;
    using Dratezo.McNext.RevitPlugin.Deviations;
    using Dratezo.McNext.RevitPlugin.Settings;
    using Dratezo.McNext.RevitPlugin.Markers;
    using Dratezo.McNext.RevitPlugin.Import;
    using Dratezo.McNext.RevitPlugin.ViewModels;

    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for this command, so the close
    /// handler below must start its own before it changes element visibility.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class VisibilityCommand : CommandBase, IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Captured before any try block so that both catch blocks can hand it to ErrorHandler,
            // even when nothing else could be read.
            var application = commandData.Application.Application;

            // Starts as null so the first catch can tell whether GetExternalApplication succeeded
            // before it reads Supplier and ProductName from it.
            RevitApplication revitApplication = null;
            // Declared outside the try so the second block can use them; the catch always returns,
            // so they are assigned whenever execution reaches the second try.
            Document document;
            SettingModel settings;
            View view;
            try
            {
                revitApplication = GetExternalApplication<RevitApplication>(commandData.Application);
                var uidocument = commandData.Application.ActiveUIDocument;
                document = uidocument.Document;
                settings = new SettingModel(document, revitApplication);
                var iniFile = revitApplication.IniFile;
                view = commandData.View;
            }
            catch (Exception exception)
            {
                // When the failure happened before the external application was found, the message
                // is formatted with empty supplier and product names.
                var supplier = revitApplication != null
                    ? revitApplication.Supplier
                    : string.Empty;
                var productName = revitApplication != null ? revitApplication.ProductName : string.Empty;

                return ErrorHandler.HandleException(application, exception,
                    Resources.ConfigFileError,
                    string.Format(Resources.ConfigFileErrorMessage, supplier, productName));
            }

            try
            {
                // Point groups use the settings' unit type and group list, deviation groups use
                // only the unit type, and marker groups are read straight from the document.
                var pointGroups = PointGroup.FromDocument(document, settings.UnitType, revitApplication, settings.Groups);
                var deviationGroups = DeviationGroup.FromDocument(document, settings.UnitType, revitApplication);
                var markerGroups = MarkerGroup.GetFromDocument(document);
                var visibilityWindow = new VisibilityWindow();
                // The view model reads each group's current hidden state in this view, so the
                // dialog opens showing what is visible now.
                var viewModel = new VisibilityViewModel(pointGroups, deviationGroups, markerGroups, view);
                // SaveCommand raises RequestClose with false and CloseCommand with true; the
                // window is closed in both cases, and when e.Cancel is set the handler returns
                // without touching the document.
                viewModel.RequestClose += (sender, e) =>
                {
                    visibilityWindow.Close();
                    if (e.Cancel)
                    {
                        return;
                    }

                    //do transaction and set visibility
                    using (var t = new Transaction(document, "Set visibility"))
                    {
                        t.Start();
                        // Each point group sets the flag on all its points. For example, a group
                        // of three points with one hidden shows unchecked; leaving it unchecked
                        // hides all three, checking it unhides all three.
                        foreach (TagSelectedItemViewModel<PointGroup> pointGroup in viewModel.PointGroups)
                        {
                            var pointElements = new ElementSet();
                            foreach (Dratezo.Shared.Points.Point point in pointGroup.Model.Points.Values)
                            {
                                pointElements.Insert(point.Instance);

                            }
                            // A group with no points makes no hide or unhide call at all.
                            if (!pointElements.IsEmpty)
                            {
                                if (pointGroup.Selected)
                                {
                                    view.UnhideElements(
                                        pointElements.Cast<Element>().Select(x =>
                                        {
                                            return x.Id;
                                        }).ToList<ElementId>());
                                }
                                else
                                {
                                    view.HideElements(
                                        pointElements.Cast<Element>().Select(x =>
                                        {
                                            return x.Id;
                                        }).ToList<ElementId>());
                                }

                            }
                            var tagElements = new ElementSet();
                            // Point tags are matched by the group's name within this view.
                            foreach (var tag in Tag.FromDocument(view, document, pointGroup.Model.Name))
                            {
                                tagElements.Insert(tag.Instance);

                            }
                            if (!tagElements.IsEmpty)
                            {
                                // TagVisible only takes effect when the group has tags; with none,
                                // the flag is ignored.
                                if (pointGroup.TagVisible)
                                {
                                    // Tags are made visible before TagPoints runs on the same
                                    // group's points.
                                    view.UnhideElements(
                                        tagElements.Cast<Element>().Select(x =>
                                        {
                                            return x.Id;
                                        }).ToList<ElementId>());

                                    //update the tag in case the tag type has changed.
                                    TagCommandBase.TagPoints(settings, pointGroup.Model.Points.Values, document, Corner.TopRight, false, Annotation.PointNumber);
                                }
                                else
                                {
                                    view.HideElements(
                                        tagElements.Cast<Element>().Select(x =>
                                        {
                                            return x.Id;
                                        }).ToList<ElementId>());
                                }
                            }
                        }
                        // Deviation groups follow the same pattern as point groups, except their
                        // tags are found by element ids instead of a name.
                        foreach (TagSelectedItemViewModel<DeviationGroup> deviationGroup in viewModel.DeviationGroups)
                        {
                            var deviationElements = new ElementSet();
                            foreach (Deviation d in deviationGroup.Model.Deviations.Values)
                            {
                                deviationElements.Insert(d.Instance);

                            }
                            if (!deviationElements.IsEmpty)
                            {
                                if (deviationGroup.Selected)
                                {
                                    view.UnhideElements(
                                        deviationElements.Cast<Element>().Select(x =>
                                        {
                                            return x.Id;
                                        }).ToList<ElementId>());
                                }
                                else
                                {
                                    view.HideElements(
                                        deviationElements.Cast<Element>().Select(x =>
                                        {
                                            return x.Id;
                                        }).ToList<ElementId>());
                                }
						
                            }
                            var tagElements = new ElementSet();

                            // The ids come from the deviation elements just collected, which
                            // matches how the view model looked up the same tags.
                            foreach (var tag in Tag.FromDocument(view, document, deviationElements.Cast<Element>().Select(x=>x.Id).ToList()))
                            {
                                tagElements.Insert(tag.Instance);

                            }
                            if (!tagElements.IsEmpty)
                            {
                                if (deviationGroup.TagVisible)
                                {
                                    view.UnhideElements(
                                        tagElements.Cast<Element>().Select(x =>
                                        {
                                            return x.Id;
                                        }).ToList<ElementId>());
                                }
                                else
                                {
                                    view.HideElements(
                                        tagElements.Cast<Element>().Select(x =>
                                        {
                                            return x.Id;
                                        }).ToList<ElementId>());
                                }
                            }
                        }

                        // Marker groups carry no tag flag, so only the markers themselves are
                        // hidden or unhidden.
                        foreach (SelectedItemViewModel<MarkerGroup> markerGroup in viewModel.MarkerGroups)
                        {
                            var markerElements = new ElementSet();
                            foreach (Element marker in markerGroup.Model.Markers)
                            {
                                markerElements.Insert(marker);

                            }
                            if (!markerElements.IsEmpty)
                            {
                                if (markerGroup.Selected)
                                {
                                    view.UnhideElements(
                                        markerElements.Cast<Element>().Select(x =>
                                        {
                                            return x.Id;
                                        }).ToList<ElementId>());
                                }
                                else
                                {
                                    view.HideElements(
                                        markerElements.Cast<Element>().Select(x =>
                                        {
                                            return x.Id;
                                        }).ToList<ElementId>());
                                }
                            }
                        }
                        // The commit comes only after all three loops have run.
                        t.Commit();
                    }
                };

                visibilityWindow.DataContext = viewModel;
                // ShowDialog blocks until the window closes, and the RequestClose handler runs
                // during this call, so the transaction is opened and committed inside Execute.
                visibilityWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                // Failures while loading the groups or showing the window are reported with the
                // settings-window message and the supplier name, or an empty one.
                var supplier = string.Empty;
                if (revitApplication != null)
                {
                    supplier = revitApplication.Supplier;
                }

                return ErrorHandler.HandleException(application, ex, Resources.SettingsWindowCreationErrorTitle,
                    string.Format(Resources.SettingsWindowCreationErrorMessage, supplier));
            }

            // Succeeded is returned whether the user applied the changes or cancelled.
            return Result.Succeeded;
        }

        /// <summary>
        /// Returns true only when the last check below passes; any exception from these checks
        /// yields false.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            bool result;
            //Needs to be in a try-catch block. Otherwise Revit will raise errors
            try
            {
                try
                {
                    // A value returned by TryGetValue is used at once, skipping all the document
                    // checks below.
                    if (TryGetValue(out result))
                    {
                        return result;
                    }
                    // Documents that fail the unit and version check disable the command.
                    if (!CheckDocumentUnitAndVersion(applicationData))
                    {
                        return AddToCache(false);
                    }

                    RevitApplication revitApplication = GetExternalApplication<RevitApplication>(applicationData);
                    Document doc = applicationData.ActiveUIDocument.Document;

                    // A document that needs an upgrade disables the command.
                    if (revitApplication.Upgrader.NeedsUpgrade(doc))
                    {
                        return AddToCache(false);
                    }

                    // Otherwise availability depends only on whether the symbol exists in the
                    // active document.
                    return Symbol.ExistInDocument(doc);

                }
                catch
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
