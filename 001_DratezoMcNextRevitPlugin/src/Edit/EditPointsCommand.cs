/*
 * Runs the Revit edit-points wizard and applies what the user chose to the document inside one
 * transaction. Execute first loads the external application, the settings, the drawing units and
 * the ini file. If any of these fails, it returns a configuration error before any window opens.
 * It then builds the view model, model and window, and hooks RequestClose so that the chosen edit
 * runs while the modal dialog is still open. That edit takes one of two paths: UpdatePointsInPlace
 * when the group keeps its name and is being edited, or DeleteAndRewritePoints otherwise.
 * IsCommandAvailable stores its answers through the base class cache.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McNext.RevitPlugin.Commands;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Tags;
using Dratezo.Shared.Utilities;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Point = Dratezo.Shared.Points.Point;

namespace Dratezo.McNext.RevitPlugin.Edit
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class EditPointsCommand : WizardCommandBase, IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Nullable and declared outside the try, so the catch block can still read Supplier
            // and ProductName when the lookup itself failed.
            RevitApplication? revitApplication = null;
            Application application = commandData.Application.Application;

            Document document;
            SettingModel settingModel;
            UnitKind drawingUnits;
            McIniFileBase iniFile;

            // Everything the wizard needs is gathered here. A failure returns the
            // configuration-file error result and the wizard is never shown.
            try
            {
                revitApplication = CommandBase.GetExternalApplication<RevitApplication>(commandData.Application);

                document = commandData.Application.ActiveUIDocument.Document;
                    
                settingModel = new(document, revitApplication);

                drawingUnits = (UnitKind)settingModel.UnitType;

                iniFile = revitApplication.IniFile;
            }
            catch (Exception exception)
            {
                // The null-conditional access covers an exception thrown before revitApplication
                // was assigned; the message format then receives nulls.
                string? supplier    = revitApplication?.Supplier;
                string? productName = revitApplication?.ProductName;

                return ErrorHandler.HandleException(application,
                                                    exception,
                                                    Dratezo.Shared.Properties.Resources.ConfigFileError,
                                                    string.Format(Dratezo.Shared.Properties.Resources.ConfigFileErrorMessage, supplier, productName));
            }

            try
            {
                EditPointsViewModel viewModel = new(document, settingModel, drawingUnits, revitApplication, iniFile);
                
                EditPointsModel model = viewModel.Model;

                EditPointsWizardWindow window = new(viewModel);

                // The view model raises this from both its save and close commands. The window is
                // closed first, and any document change is made afterwards.
                viewModel.RequestClose += (_, e) =>
                {
                    window.Close();

                    // && binds tighter than ||, so this reads (not cancelled and at least one
                    // point) or DeleteGroup. For example, Cancel true with DeleteGroup true still
                    // enters, and so does an empty point list with DeleteGroup.
                    if (!e.Cancel && model.Points.Any() || (viewModel.SelectGroup.DeleteGroup))
                    {
                        string sourceGroupName = model.GroupName;

                        // This compares the group being edited with the destination name chosen in
                        // the wizard.
                        bool isNameEqual     = model.SourceGroup.Name == sourceGroupName;
                        bool isGroupModified = viewModel.SelectGroup.EditGroup;

                        using Transaction transaction = new(document, Properties.Resources.EditPointsButtonText);

                        try
                        {
                            // An in-place update happens only when the name is kept and the user
                            // chose to edit. A rename, or a delete-only run, goes through
                            // delete-and-rewrite.
                            if (isNameEqual && isGroupModified)
                            {
                                UpdatePointsInPlace(transaction, document, drawingUnits, revitApplication, model, iniFile, application, settingModel);

                                return;
                            }

                            DeleteAndRewritePoints(document, drawingUnits, revitApplication, model, viewModel, settingModel, application, iniFile, transaction);
                        }
                        catch (Exception exception)
                        {
                            // Undoes whatever the helper changed before failing. The error is
                            // reported but not rethrown, so Execute still returns Succeeded.
                            transaction.RollBack();

                            ErrorHandler.HandleException(application,
                                                         exception,
                                                         Properties.Resources.EditPointsFailedErrorTitle,
                                                         string.Format(Properties.Resources.EditPointsFailedErrorMessage,
                                                                       exception.Message,
                                                                       revitApplication.Supplier));
                        }
                    }
                };

                // ShowDialog blocks, and the RequestClose handler runs during it, so every
                // document change is finished before Execute returns.
                window.ShowDialog();

                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                return ErrorHandler.HandleException(application,
                                                    exception,
                                                    Properties.Resources.EditPointsFailedErrorTitle,
                                                    string.Format(Properties.Resources.EditPointsFailedErrorMessage,
                                                                  exception.Message,
                                                                  revitApplication.Supplier));
            }
        }

        /// <summary>
        /// Changes the existing points without deleting elements. It renumbers and shifts each
        /// model point, applies rotation and annotation, raises the group's StartId and then
        /// refreshes tags. It starts and commits the transaction itself.
        /// </summary>
        private static void UpdatePointsInPlace(Transaction transaction,
                                                Document document,
                                                UnitKind drawingUnits,
                                                RevitApplication revitApplication,
                                                EditPointsModel model,
                                                McIniFileBase iniFile,
                                                Application application,
                                                SettingModel settingModel)
        {
            transaction.Start();

            PointGroup pointGroup = PointGroup.FromDocument(document, drawingUnits, revitApplication, model.SourceGroup.Name, model.SourceGroup.StartId);

            model.Symbol.GetFromDocument(document);

            string prefix    = model.Prefix;
            int    shift     = model.ShiftNumber;
            List<Point> points = new();
            foreach (var source in model.Points)
            {
                // Renumbering happens only when there is a shift or a non-blank prefix. For
                // example, prefix "P", shift 10 and sortable integer 5 give "P15".
                if (shift != 0 || !string.IsNullOrWhiteSpace(prefix))
                {
                    int          newShiftNumber = source.SortableContiguousInteger + shift;
                    source.Number = $"{prefix}{newShiftNumber}";
                }

                Point newPoint = source;
                newPoint.Description = source.Description;
                newPoint.Number      = source.Number;
                newPoint.Corner      = model.Position;
                newPoint.GroupName   = model.GroupName;
                newPoint.Rotation    = model.Rotation;
                newPoint.PointSize   = model.PointSize;
                newPoint.X           = source.X + model.ShiftX;
                newPoint.Y           = source.Y + model.ShiftY;
                // When ShiftZFixed is set, ShiftZ becomes the absolute height; otherwise it is an
                // offset. For example, source Z 10 and ShiftZ 2 give 2 or 12.
                newPoint.Z           = model.ShiftZFixed ? model.ShiftZ : source.Z + model.ShiftZ;
                // Runs after every field above has been assigned, so it sees the final number,
                // position and coordinates.
                newPoint.Update(model.Annotation,
                                iniFile.CoordinateOrder,
                                iniFile.FormatCoordinates,
                                iniFile.FormatHeights);

                // A zero rotation skips the Rotate call completely.
                if (model.Rotation != 0)
                {
                    newPoint.Rotate(application, model.Rotation);
                }
                points.Add(source);
            }

            // The next free number is one past the highest sortable integer, so values 3, 7 and 12
            // give 13. Max throws on an empty list; the caller's catch then rolls back.
            int maxNumber = model.Points.Max(x => x.SortableContiguousInteger) + 1;

            // Single throws when no group, or more than one group, has this name.
            PointGroup group = settingModel.Groups.Single(x => x.Name == model.GroupName);

            // StartId only grows, so numbers already issued are never handed out again.
            group.StartId = Math.Max(group.StartId, maxNumber);

            settingModel.Save();

            // Tags are refreshed only when some annotation is chosen.
            if (model.Annotation != Annotation.None)
            {
                TagCommandBase.UpdateTagPoints(settingModel, points, document, model.Position, model.NewPosition, model.Annotation);
            }

            transaction.Commit();
        }
        
        /// <summary>
        /// Deletes every element of the source group, then, if editing, writes the model's points
        /// as new elements and tags them. When the group was renamed or deleted, it also drops the
        /// source group from the settings. It starts and commits the transaction itself.
        /// </summary>
        private void DeleteAndRewritePoints(Document document,
                                            UnitKind drawingUnits,
                                            RevitApplication revitApplication,
                                            EditPointsModel model,
                                            EditPointsViewModel viewModel,
                                            SettingModel settingModel,
                                            Application application,
                                            McIniFileBase iniFile,
                                            Transaction transaction)
        {
            transaction.Start();

            PointGroup pointGroup = PointGroup.FromDocument(document, drawingUnits, revitApplication, model.SourceGroup.Name, model.SourceGroup.StartId);

            string? toDelete = null;

            // Each point is removed by the element id of its instance, whatever path follows.
            foreach (Point point in pointGroup.Points.Select(x => x.Value))
            {
                document.Delete(point.Instance.Id);
            }

            // The source group is marked for removal when it was renamed, or when deletion was
            // asked and it is not the only group. For example, with a single group and DeleteGroup
            // set, its points are deleted but the group stays.
            if (model.SourceGroup.Name != model.GroupName || (viewModel.SelectGroup.DeleteGroup && settingModel.Groups.Count > 1))
            {
                toDelete = model.SourceGroup.Name; 
            }

            // A delete-only run skips this, so the group's elements are removed and nothing is
            // written back.
            if (viewModel.SelectGroup.EditGroup)
            {
                // Returns the points it wrote so they can be tagged in the same transaction.
                List<Point> points = WritePointsToDocument(revitApplication,
                                              document,
                                              application,
                                              settingModel,
                                              drawingUnits,
                                              model,
                                              iniFile);

                if (model.Annotation != Annotation.None)
                {
                    TagCommandBase.TagPoints(settingModel, points, document, model.Position, model.NewPosition, model.Annotation);
                }
            }

            if (toDelete is not null)
            {
                // Removes the source group object itself, not a group matched by name.
                settingModel.Groups.Remove(model.SourceGroup);

                // If the currently selected group was the one just removed, the first remaining
                // group is selected.
                if (settingModel.Groups.All(x => x.Name != settingModel.Group.Name))
                {
                    settingModel.Group = settingModel.Groups.First();
                }

                settingModel.Save();
            }

            transaction.Commit();
        }

        /// <summary>
        /// A cached answer is returned first. Otherwise the document's unit and version are
        /// checked, then whether it needs an upgrade, then whether the point symbol exists, and
        /// each result is cached. An exception returns false without caching.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            try
            {
                if (TryGetValue(out bool isAvailable))
                {
                    return isAvailable;
                }

                if (!CheckDocumentUnitAndVersion(applicationData))
                {
                    return AddToCache(false);
                }

                RevitApplication externalApplication = CommandBase.GetExternalApplication<RevitApplication>(applicationData);

                Document currentDocument = applicationData.ActiveUIDocument.Document;

                if (externalApplication.Upgrader.NeedsUpgrade(currentDocument))
                {
                    return AddToCache(false);
                }

                return AddToCache(Symbol.ExistInDocument(currentDocument));
            }
            catch
            {
                return false;
            }
        }
    }
}
