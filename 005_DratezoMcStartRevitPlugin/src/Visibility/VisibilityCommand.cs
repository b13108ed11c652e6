/*
 * Ribbon command that opens the visibility dialog for the active view. It collects the design and
 * measurement point groups from the document and shows them with their current hidden state. On
 * save it hides or unhides each group's points and tags in one transaction, while a cancelled
 * dialog changes nothing. Its availability check enables the button only for a document that
 * passes the unit and version check, needs no settings upgrade and satisfies
 * Symbol.ExistInDocument.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McStart.RevitPlugin.Utilities;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Tags;
using Dratezo.Shared.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratezo.McStart.RevitPlugin.Visibility
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class VisibilityCommand : CommandBase, IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// Works in two stages, each with its own error message. The first gathers the add-in
        /// instance, document, settings and view; the second reads the points and runs the dialog.
        /// ShowDialog blocks, so any changes made by the RequestClose handler happen before Execute
        /// returns Succeeded.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Starts as null so the catch blocks can tell whether the add-in instance was found
            // before the failure.
            RevitApplication revitApplication = null;
            Document document;
            View view;
            Settings.SettingModel settingModel;
            VisibilityWindow visibilityWindow;
            VisibilityViewModel visibilityViewModel;

            var uiApplication = commandData.Application;
            var application = uiApplication.Application;

            try
            {
                revitApplication = GetExternalApplication<RevitApplication>(commandData.Application);

                var activeDocument = uiApplication.ActiveUIDocument;
                document = activeDocument.Document;

                settingModel = new Settings.SettingModel(document, revitApplication);

                view = commandData.View;
            }

            catch (Exception ex)
            {
                var supplier = revitApplication != null ? revitApplication.Supplier : string.Empty;
                var productName = revitApplication != null ? revitApplication.ProductName : string.Empty;

                return ErrorHandler.HandleException(application, ex, Dratezo.Shared.Properties.Resources.ConfigFileError,
                                                    string.Format(Dratezo.Shared.Properties.Resources.ConfigFileErrorMessage, supplier, productName));
            }

            try
            {
                // One group per built-in symbol name; the dialog lists the groups that
                // FromDocument returns for these options.
                var options = new List<PointGroup>()
                              {
                                  new PointGroup(RevitApplication.DesignPointSymbolName, 1),
                                  new PointGroup(RevitApplication.MeasurementPointSymbolName, 1)
                              };

                var list = PointGroup.FromDocument(document, settingModel.UnitType, revitApplication, options).ToList();

                visibilityWindow = new VisibilityWindow();
                visibilityViewModel = new VisibilityViewModel(list, view);

                // The window is closed before the cancel check, so it is dismissed either way;
                // only a close that is not cancelled applies the flags.
                visibilityViewModel.RequestClose += (o, e) =>
                {
                    visibilityWindow.Close();
                    if (e.Cancel)
                    {
                        return;
                    }

                    // Hiding and unhiding elements changes the view, so both need an open
                    // transaction. All groups are applied together and committed once.
                    using var tr = new Transaction(document, "Set visibility");
                    tr.Start();
                    foreach (var pointGroup in visibilityViewModel.PointGroups)
                    {
                        var ids = new List<ElementId>();
                        pointGroup.Model.Points.Values.ToList().ForEach(point => 
                        {
                            ids.Add(point.Instance.Id);
                        });

                        // Groups with no placed points are skipped, so the view never receives an
                        // empty id list.
                        if (ids.Count > 0)
                        {
                            if (pointGroup.Selected)
                            {
                                view.UnhideElements(ids);
                            }
                            else
                            {
                                view.HideElements(ids);
                            }
                        }

                        var tagIds = new List<ElementId>();
                        // Tags are looked up again at save time, by group name in this view, so
                        // the flag applies to the tags present when the dialog closes.
                        Tag.FromDocument(view, document, pointGroup.Model.Name).ToList().ForEach(tag => 
                        {
                            tagIds.Add(tag.Instance.Id);
                        });

                        if (tagIds.Count > 0)
                        {
                            if (pointGroup.TagVisible)
                            {
                                view.UnhideElements(tagIds);
                            }
                            else
                            {
                                view.HideElements(tagIds);
                            }
                        }
                    }
                    tr.Commit();
                };

                visibilityWindow.DataContext = visibilityViewModel;
                visibilityWindow.ShowDialog();
            }

            catch (Exception ex)
            {
                var supplier = string.Empty;
                if (revitApplication != null)
                {
                    supplier = revitApplication.Supplier;
                }

                return ErrorHandler.HandleException(application, ex, Properties.Resources.VisibilityWindowCreationErrorTitle,
                                                    string.Format(Properties.Resources.VisibilityWindowCreationErrorMessage, supplier));
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Returns a cached answer when TryGetValue supplies one. The two negative outcomes are
        /// passed through AddToCache, while the final symbol check is returned directly. Any
        /// exception disables the button.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            try
            {
                if (TryGetValue(out var value))
                {
                    return value;
                }

                if (!CheckDocumentUnitAndVersion(applicationData))
                {
                    return AddToCache(false);
                }

                var revitApplication = GetExternalApplication<RevitApplication>(applicationData);
                var document = applicationData.ActiveUIDocument.Document;

                if (revitApplication.Upgrader.NeedsUpgrade(document))
                {
                    return AddToCache(false);
                }

                // Exists in doc
                var exists = Symbol.ExistInDocument(document);
                return exists;
            }

            catch
            {
                return false;
            }
        }
    }
}
