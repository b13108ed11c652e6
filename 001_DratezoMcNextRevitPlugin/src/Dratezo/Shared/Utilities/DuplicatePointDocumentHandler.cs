/*
 * Tracks point family instances in a Revit document and finds those sharing the same key, made
 * from the type name and the "Number" parameter. Document change events and whole-document scans
 * only add notifications to a queue. DetectDuplicatePoints later drains that queue into a
 * known-point list, groups the list by key, and treats every entry after the first in a group as a
 * duplicate. A task dialog then offers renumbering, moving to a new group, or deleting. Dismissing
 * it, or cancelling the group dialog, re-queues the duplicates as added so the next pass reports
 * them again.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared.Dialogs;
using Dratezo.Shared.Points;
using Dratezo.Shared.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using Point = Dratezo.Shared.Points.Point;

namespace Dratezo.Shared.Utilities
{
    /// <summary>
    /// Holds one known-point list and one queue shared by all public methods; neither records which
    /// document an element id came from.
    /// </summary>
    public class DuplicatePointDocumentHandler
    {
        /// <summary>
        /// Supplies the ini file, the identity transformation matrix, the supplier name used in
        /// error messages and the settings for Renumber.
        /// </summary>
        private readonly Dratezo.McNext.RevitPlugin.RevitApplication _application;

        /// <summary>
        /// Holds one entry per element id, because OnElementWasAdded updates an existing entry
        /// instead of adding a second. List order decides which instance of a key counts as the
        /// original.
        /// </summary>
        private readonly List<KnownPoint> _knownPoints = new List<KnownPoint>();

        /// <summary>
        /// Filled by the event handlers, EnqueueDocument, Renumber and AddToQueueAsAdded, and
        /// drained first-in first-out only by DetectDuplicatePoints.
        /// </summary>
        private readonly List<ChangedPointNotification> _queue = new List<ChangedPointNotification>();

        public DuplicatePointDocumentHandler(Dratezo.McNext.RevitPlugin.RevitApplication application)
        {
            _application = application;
        }

        /// <summary>
        /// Applies all queued notifications to the known points, then resolves any duplicates
        /// through the user's choice. Any exception, including from the choice handlers, is
        /// reported through ErrorHandler and not rethrown.
        /// </summary>
        public void DetectDuplicatePoints(UIApplication uiApplication, Document document)
        {
            try
            {
                var application = uiApplication.Application;
                McIniFileBase iniFile = _application.IniFile;
                // Notifications are applied in arrival order, so an id that is added and then
                // deleted ends up absent from the known points.
                while (_queue.Any())
                {
                    var notification = _queue.First();
                    _queue.RemoveAt(0);

                    var elementId = notification.Id;
                    // Null ids carry no element to look up, so they are dropped.
                    if (elementId == null)
                    {
                        continue;
                    }

                    // Operations outside these three cases are consumed without effect.
                    switch (notification.Operation)
                    {
                        case ChangedPointNotification.PointOperation.Added:
                            OnElementWasAdded(document, elementId);
                            break;
                        case ChangedPointNotification.PointOperation.Changed:
                            OnElementWasChanged(document, elementId);
                            break;
                        case ChangedPointNotification.PointOperation.Deleted:
                            OnElementWasDeleted(elementId);
                            break;
                    }
                }

                // GroupBy keeps list order within each group, so Skip(1) spares the first-recorded
                // instance. For example, three points keyed "A_5" yield two duplicates. Each
                // duplicate is wrapped in a Point built with feet-fractional-inches units and the
                // identity matrix.
                var duplicatePoints = _knownPoints
                                          .GroupBy(x => x.Key)
                                          .Where(x => x.Count() > 1)
                                          .SelectMany(x => x.Skip(1).ToArray())
                                          .Select(
                                              x =>
                                                  new Point(GetFamilyInstance(document, x.ElementId),
                                                            UnitKind.FeetFractionalInches,
                                                            _application.GetIdentityTransformationMatrix()))
                                          .ToList();

                // With no duplicates, nothing is journaled and no dialog appears.
                if (!duplicatePoints.Any())
                {
                    return;
                }

                application.WriteJournalComment(
                    string.Format("Found {0} duplicate points. Showing dialog.", duplicatePoints.Count), true);

                // A result other than the three command links, such as closing the dialog, falls
                // through to the default branch.
                var dialogResult = ShowRenumberDialog();
                switch (dialogResult)
                {
                    case TaskDialogResult.CommandLink1:
                        Renumber(document, duplicatePoints, iniFile);
                        break;
                    case TaskDialogResult.CommandLink2:
                        MoveToNewGroup(document, duplicatePoints, uiApplication.ActiveUIDocument.Application);
                        break;
                    case TaskDialogResult.CommandLink3:
                        DeleteDuplicatePoints(document, duplicatePoints);
                        break;
                    default:
                        // Re-queued ids already exist in the known points, so the next pass only
                        // refreshes their keys and reports them again.
                        AddToQueueAsAdded(duplicatePoints);
                        break;
                }
            }
            catch (Exception e)
            {
                // The message combines the exception text with the supplier name.
                ErrorHandler.HandleException(document.Application, e, Resources.DuplicatePointDetectionErrorTitle,
                                             string.Format(Resources.DuplicatePointDetectionErrorMessage, e.Message,
                                                        _application.Supplier));
            }
        }

        /// <summary>
        /// Asks for a new group name and start id, then recreates each duplicate under the new
        /// group with sequential numbers and deletes the old instance. All changes happen inside
        /// one transaction.
        /// </summary>
        private void MoveToNewGroup(Document document, List<Point> duplicatePoints, UIApplication uiApplication)
        {
            Dratezo.McNext.RevitPlugin.RevitApplication extApplication = uiApplication.GetExternalApplication<Dratezo.McNext.RevitPlugin.RevitApplication>();
            var settingModel = new SettingModel(document, extApplication);
            McIniFileBase iniFile = extApplication.IniFile;

            var groupNames = settingModel.Groups.Select(x => x.Name).ToList();
            // Proposes the highest StartId of any existing group. Max throws on an empty group
            // list, and the caller's catch then reports the exception.
            var startId = settingModel.Groups.Max(x => x.StartId).ToString();

            var model = new MoveDuplicatePointsToNewGroupModel
            {
                ExistingGroupNames = groupNames,
                StartId = startId
            };
            var dialog = new MoveDuplicatePointsToNewGroupDialog
            {
                DataContext = model
            };

            // A cancelled or closed dialog leaves the document untouched and re-queues the
            // duplicates.
            if (!dialog.ShowDialog().GetValueOrDefault())
            {
                AddToQueueAsAdded(duplicatePoints);
                return;
            }

            using (var transaction = new Transaction(document, "Moving point to new group"))
            {
                transaction.Start();
                // A start id that is not an integer makes int.Parse throw. The transaction is then
                // disposed without Commit, which rolls it back.
                var id = int.Parse(model.StartId);
                settingModel.Groups.Add(new PointGroup(model.NewGroupName, id));

                // Single throws if the new name matches a group that already existed, because two
                // groups then share it.
                var pointGroup = settingModel.Groups.Single(x => x.Name == model.NewGroupName);
                // Yields null when no point family symbol carries the setting's symbol name.
                var symbol = document.GetPointFamilySymbols().SingleOrDefault(x => x.Name == settingModel.Symbol.Name);
                var transformationMatrix = extApplication.GetTransformationMatrix(document);

                foreach (var point in duplicatePoints)
                {
                    var location = point.Location;
                    // Converts the point size from feet into the document's display unit of length
                    // before it is given to the new point.
                    var scaleFactorToDisplayUnit = UnitKind.GetScaleFactor(UnitKind.Feet,
                                                                           document.GetRevitDisplayUnitOfLength());
                    var convertedPointSize = point.PointSize * scaleFactorToDisplayUnit;
                    // Numbers run on from the start id. For example, start 100 with three
                    // duplicates gives 100, 101 and 102, and the group's StartId becomes 103.
                    var newPoint = new Point(
                        location, settingModel.UnitType, transformationMatrix)
                    {

                        Number = id.ToString(),
                        Corner = Corner.TopRight,
                        GroupName = pointGroup.Name,
                        Rotation = point.Rotation,
                        PointSize = convertedPointSize,
                        Description = point.Description
                    };

                    newPoint.AddToDocument(document, symbol, Annotation.PointNumberHeightCoordinates, extApplication,
                                           iniFile.CoordinateOrder, iniFile.FormatCoordinates,
                                           iniFile.FormatHeights);
                    pointGroup.Points.Add(newPoint.Number, newPoint);
                    id += 1;

                    // The old point leaves its group's dictionary and the document. Deleting the
                    // element raises a document change, and that change queues a deletion for the
                    // next pass.
                    var originalGroupName = point.GroupName;
                    settingModel.Groups.Single(x => x.Name == originalGroupName).Points.Remove(point.Number);
                    document.Delete(point.Instance.Id);
                }
                pointGroup.StartId = id;

                // Saving before Commit keeps the settings change inside the same transaction as
                // the element edits.
                settingModel.Save();

                transaction.Commit();
            }
        }

        /// <summary>
        /// The three command links map to renumber, create group and delete, in the order handled
        /// by DetectDuplicatePoints.
        /// </summary>
        private static TaskDialogResult ShowRenumberDialog()
        {
            using (var dialog = new TaskDialog(Resources.DuplicatePointDialogTitle))
            {
                dialog.MainInstruction = Resources.DuplicatePointDialogTitle;
                dialog.MainContent = Resources.DuplicatePointDialogContent;
                dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1,
                                      Resources.DuplicatePointRenumberPointsChoice);
                dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2,
                                      Resources.DuplicatePointCreateGroupChoice);
                dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink3,
                                      Resources.DuplicatePointDeletePointsChoice);
                return dialog.Show();
            }
        }

        /// <summary>
        /// Starts tracking an element, or refreshes its key if it is already tracked. Elements that
        /// are not family instances of the "Point" family are ignored.
        /// </summary>
        private void OnElementWasAdded(Document document, ElementId elementId)
        {
            var familyInstance = GetFamilyInstance(document, elementId);

            if (familyInstance == null)
            {
                return;
            }

            if (familyInstance.Symbol.Family.Name != "Point")
            {
                return;
            }

            var elementKey = GetKeyOfFamilyInstance(familyInstance);

            if (_knownPoints.Any(x => x.ElementId == elementId))
            {
                _knownPoints.Single(x => x.ElementId == elementId).Key = elementKey;
                return;
            }
            _knownPoints.Add(new KnownPoint
            {
                Key = elementKey,
                ElementId = elementId
            });
        }

        private static FamilyInstance GetFamilyInstance(Document document, ElementId elementId)
        {
            return document.GetElement(elementId) as FamilyInstance;
        }

        /// <summary>
        /// Builds the key as type name, underscore and number. For example, type "A" with number
        /// "12" gives "A_12". Single throws unless exactly one parameter is named "Number".
        /// </summary>
        private static string GetKeyOfFamilyInstance(FamilyInstance familyInstance)
        {
            var typeName = familyInstance.Symbol.Name;

            var number =
                familyInstance.GetOrderedParameters()
                              .Single(x => x.Definition.Name == "Number")
                              .AsString();

            return typeName + "_" + number;
        }

        /// <summary>
        /// Works by id alone, since a deleted element can no longer be fetched from the document.
        /// </summary>
        private void OnElementWasDeleted(ElementId elementId)
        {
            _knownPoints.RemoveAll(x => x.ElementId == elementId);
        }

        /// <summary>
        /// Refreshes the key of an already tracked point. Untracked elements, missing elements and
        /// non-"Point" families leave the list unchanged.
        /// </summary>
        private void OnElementWasChanged(Document document, ElementId elementId)
        {
            var familyInstance = GetFamilyInstance(document, elementId);
            var knownPoint = _knownPoints.SingleOrDefault(x => x.ElementId == elementId);

            if (knownPoint == null)
            {
                return;
            }

            if (familyInstance == null)
            {
                return;
            }

            if (familyInstance.Symbol.Family.Name != "Point")
            {
                return;
            }

            var elementKey = GetKeyOfFamilyInstance(familyInstance);

            knownPoint.Key = elementKey;
        }

        /// <summary>
        /// Queues the duplicates again as additions so the next detection pass re-evaluates them.
        /// </summary>
        private void AddToQueueAsAdded(List<Point> duplicatePoints)
        {
            foreach (var point in duplicatePoints)
            {
                _queue.Add(
                    ChangedPointNotification.CreateAdded(
                        point.Instance.Id));
            }
        }

        /// <summary>
        /// Removes every duplicate element in one transaction named after the delete choice.
        /// </summary>
        private static void DeleteDuplicatePoints(Document document, List<Point> duplicatePoints)
        {
            using (var transaction = new Transaction(document, Resources.DuplicatePointDeletePointsChoice))
            {
                transaction.Start();
                foreach (var point in duplicatePoints)
                {
                    document.Delete(point.Instance.Id);
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Gives each duplicate the next free number in its group. The maximum is found among
        /// instances whose symbol name equals the group name. For example, if group "A" peaks at
        /// 12, point "P5" becomes "P13" and the next duplicate becomes "P14". Group start ids are
        /// then raised past the new maximum.
        /// </summary>
        private void Renumber(Document document, List<Point> duplicatePoints, McIniFileBase iniFile)
        {
            using (var transaction = new Transaction(document, Resources.DuplicatePointRenumberPointsChoice))
            {
                transaction.Start();

                var maxPointIds = new Dictionary<string, int>();

                // A single collector matches instances of every symbol through an OR filter, and
                // it is enumerated again for each new group.
                var filteredElementCollector = new FilteredElementCollector(document);
                var filters = Symbol.GetAllFromDocument(document)
                                    .Select(x => new FamilyInstanceFilter(document, x.Id))
                                    .Cast<ElementFilter>()
                                    .ToList();

                filteredElementCollector.WherePasses(new LogicalOrFilter(filters));

                var revitApplication = _application;
                var settingModel = new SettingModel(document, revitApplication);
                foreach (var point in duplicatePoints)
                {
                    var groupName = point.GroupName;
                    // The maximum is computed once per group and then incremented locally. Max
                    // throws if no instance of that group has a "Number" parameter.
                    if (!maxPointIds.ContainsKey(groupName))
                    {
                        var pointNumbers =
                            filteredElementCollector
                            .Cast<FamilyInstance>()
                            .Select(
                                element =>
                                new
                                {
                                    element,
                                    numberParameter =
                                        element.Parameters.Cast<Parameter>()
                                               .SingleOrDefault(x => x.Definition.Name == "Number")
                                })
                                                .Where(
                                                    x => x.numberParameter != null && x.element.Symbol.Name == point.GroupName)
                                                .Select(x => Point.GetIntegerFromNumber(x.numberParameter.AsString())).ToList();
                        maxPointIds.Add(groupName, pointNumbers.Max());
                    }

                    // Pre-increment stores the new maximum back, so the next duplicate in the same
                    // group gets the following number.
                    point.Number = string.Format("{0}{1}", Point.GetPrefixFromNumber(point.Number), ++maxPointIds[groupName]);
                    point.Update(Annotation.PointNumberHeightCoordinates, iniFile.CoordinateOrder, iniFile.FormatCoordinates,
                                 iniFile.FormatHeights);
                    // Re-queued so the next pass records the new number in the point's key.
                    _queue.Add(
                        ChangedPointNotification.CreateAdded(
                            point.Instance.Id));
                }
                foreach (var maxPointId in maxPointIds)
                {
                    var pointGroup = settingModel.Groups.Single(x => x.Name == maxPointId.Key);
                    // For example, StartId 10 and highest assigned number 14 give a StartId of 15.
                    // A StartId of 20 would instead become 21.
                    var nextGroupId = Math.Max(pointGroup.StartId, maxPointId.Value) + 1;
                    pointGroup.StartId = nextGroupId;
                }
                settingModel.Save();
                transaction.Commit();
            }
        }

        /// <summary>
        /// Queues every "Point" family instance of the document as added, so that a later
        /// DetectDuplicatePoints call can build the known points from scratch. This method does not
        /// run detection itself.
        /// </summary>
        public void EnqueueDocument(Document document)
        {
            try
            {
                var familySymbols = Symbol.GetAllFromDocument(document);

                familySymbols.ToList()
                             .ForEach(
                                 familySymbol =>
                                 {
                                     var filteredElements = new FilteredElementCollector(document);
                                     var filter = new FamilyInstanceFilter(document, familySymbol.Id);
                                     filteredElements.WherePasses(filter);

                                     var familyInstances = filteredElements.Cast<FamilyInstance>();
                                     foreach (var familyInstance in familyInstances)
                                     {
                                         if (familyInstance.Symbol.Family.Name != "Point")
                                         {
                                             continue;
                                         }
                                         _queue.Add(
                                             ChangedPointNotification.CreateAdded(
                                                 familyInstance.Id));
                                     }
                                 });
            }
            catch (Exception e)
            {
                ErrorHandler.HandleException(document.Application, e, Resources.DuplicatePointDetectionErrorTitle,
                                             string.Format(Resources.DuplicatePointDetectionErrorMessage, e.Message,
                                                           _application.Supplier));
            }
        }

        /// <summary>
        /// Only queues notifications, in the order added, modified, deleted. Failures are written
        /// to the journal and swallowed so that the event keeps being handled.
        /// </summary>
        public void HandleDocumentChangedEvent(Application application, DocumentChangedEventArgs eventArgs)
        {
            try
            {
                ProcessAdded(eventArgs);
                ProcessModified(eventArgs);
                ProcessDeleted(eventArgs);
            }
            catch (Exception e)
            {
                application.WriteJournalComment(
                    "Got an exception determining duplicate points: " + e.Message + ". Continue, as this event is fired many times.",
                    true);
                application.WriteJournalComment("Stack trace: " + e.StackTrace, true);
            }
        }

        private void ProcessAdded(DocumentChangedEventArgs eventArgs)
        {
            var additions = eventArgs.GetAddedElementIds()
                                     .Where(ElementNotNull)
                                     .Select(ChangedPointNotification.CreateAdded);

            _queue.AddRange(additions);
        }

        private void ProcessModified(DocumentChangedEventArgs eventArgs)
        {
            var modifications = eventArgs.GetModifiedElementIds()
                                         .Where(ElementNotNull)
                                         .Select(ChangedPointNotification.CreateChanged);
            _queue.AddRange(modifications);
        }

        private void ProcessDeleted(DocumentChangedEventArgs eventArgs)
        {
            var deletions = eventArgs.GetDeletedElementIds()
                                     .Where(ElementNotNull)
                                     .Select(ChangedPointNotification.CreateDeleted);
            _queue.AddRange(deletions);
        }

        /// <summary>
        /// Used as a method-group filter in the three Process methods.
        /// </summary>
        private static bool ElementNotNull(ElementId elementId)
        {
            return elementId != null;
        }

        /// <summary>
        /// Key is mutable so that renumbered or edited points can be re-keyed in place.
        /// </summary>
        private class KnownPoint
        {
            public ElementId ElementId { get; set; }

            public string Key { get; set; }
        }
    }
}
