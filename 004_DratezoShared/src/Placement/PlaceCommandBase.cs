using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.ExternalService;
using Autodesk.Revit.UI;
using Dratezo.Shared.Points;
using Dratezo.Shared.Properties;
using Dratezo.Shared.Settings;
using Dratezo.Shared.Utilities;
using Point = Dratezo.Shared.Points.Point;

namespace Dratezo.Shared.Placement
{
    /// <summary>
    /// Presents a base class to handle UI initialization of mass point placements.
    /// </summary>
    public class PlaceCommandBase : CommandBase
    {
        /// <summary>
        /// Gets the result of a placement.
        /// </summary>
        public PointGroup PlacementResult { get; private set; }

        /// <summary>
        /// Returns whether this command is available.
        /// </summary>
        public bool IsCommandAvailable(Document document, RevitApplicationBase revitApplication)
        {
            try
            {
                var symbols = revitApplication.BuiltInSymbols;

                // An empty symbol list means unavailable. Otherwise every built-in symbol must be
                // loaded.
                return symbols.Any() && symbols.All(symbol => symbol.ExistsInDocument(document));
            }
            catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Handles the actual placement of point instances based on the given <paramref name="settings" />.
        /// </summary>
        protected Result PlaceInstances(UIDocument uiDocument, SettingModelBase settings, Corner corner, RevitApplicationBase revitApplication, McIniFileBase iniFile)
        {
            Document document = uiDocument.Document;
            Application application = document.Application;

            try
            {
                // While placing instances, the user SHOULD NOT be able to switch the format dropdown value.
                revitApplication.PlacementComboBox.Enabled = false;

                // Sets the correct 'PlaceOnWorkplane' value of the symbol, which depends on the actual current value of the format dropdown.
                // This is NOT a form data binding (since it is not representing a form value, but an actual family's parameter)
                // and is therefore set configured in a more typical way for now.
                FamilySymbol defaultPoint;
                try
                {
                    // 1 only when the dropdown shows the workplane-based entry. Any other entry
                    // gives 0.
                    var onWorkPlaneValue = revitApplication.PlacementComboBox.Current.Name == Resources.PlaceWorkplaneBased ? 1 : 0;

                    // Tries to find the official Point Hand toolbox entry.
                    // This returns the same type as the item on toolbox - so its not an instance.
                    PlacementResult = new PointGroup(settings.Group.Name, settings.Group.StartId);

                    application.WriteJournalComment("Determining whether default point is already loaded into document", true);

                    // Throws on a missing or ambiguous type. The catch below then returns before
                    // the user is prompted.
                    defaultPoint = settings.Symbol.GetFromDocument(document);

                    // Changing the family parameter needs its own transaction, committed before
                    // the prompt, which runs outside any open transaction.
                    using(Transaction transaction = new Transaction(document, Resources.Placement))
                    {
                        transaction.Start();

                        defaultPoint.Family.get_Parameter(BuiltInParameter.FAMILY_WORK_PLANE_BASED).Set(onWorkPlaneValue);

                        transaction.Commit();
                    }
                }
                catch(Exception ex)
                {
                    return ErrorHandler.HandleException(application, ex, Resources.FindFamilyErrorTitle, string.Format(Resources.FindFamilyErrorMessage, revitApplication.Supplier));
                }

                int startId = settings.Group.StartId;

                // Subscribe before prompting so every element added while the user places
                // instances is captured in order.
                application.DocumentChanged += ApplicationDocumentChanged;
                application.WriteJournalComment("Starting placement of instances", true);

                try
                {
                    // Pressing Escape ends placement with OperationCanceledException. It is
                    // swallowed so instances already placed are still numbered.
                    uiDocument.PromptForFamilyInstancePlacement(defaultPoint);
                }
                catch(Autodesk.Revit.Exceptions.OperationCanceledException) { }
                finally
                {
                    // Unsubscribe before numbering so changes made by the numbering transaction
                    // are not collected.
                    application.DocumentChanged -= ApplicationDocumentChanged;
                }
                application.WriteJournalComment($"Starting numbering of {elementIds.Count} instances", true);

                // Sets the numbering value to the instance AFTER the family instance was placed.
                // Creates sequential numbers into the family instances.
                using(Transaction transaction = new Transaction(document, Resources.InsertPointsButtonText))
                {
                    transaction.Start();

                    // Calculates the transformation matrix once, because its somewhat expensive operation
                    // protected from creating new elements
                    Transform matrix = revitApplication.GetTransformationMatrix(document);

                    // Ids are in the order they were added, so numbers follow placement order. For
                    // example, prefix "P", start 5 and three instances give P5, P6 and P7, and 8
                    // is saved as the next start.
                    foreach(ElementId elementId in elementIds)
                    {
                        // Added elements that are not family instances are skipped and do not use
                        // up a number.
                        if(document.GetElement(elementId) is FamilyInstance element)
                        {
                            application.WriteJournalComment($"Setting instance {elementId} to be point {startId}", true);

                            Point point = new Point(element, (UnitKind)settings.UnitType, matrix)
                                              {
                                                  Number = $"{settings.Prefix}{startId}",
                                                  PointSize = settings.PointSize,
                                                  GroupName = settings.Group.Name,
                                                  Description = settings.Description
                                              };

                            point.Update(Annotation.PointNumber, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);

                            if(settings.Rotation != 0.0)
                            {
                                point.Rotate(application, settings.Rotation);
                            }

                            PlacementResult.Points.Add(point.Number, point);
                            startId++;
                        }
                    }

                    // Stored so the next placement continues the sequence.
                    settings.Group.StartId = startId;
                    settings.Save();

                    transaction.Commit();

                    // Emptied so a later run on this command instance starts with no ids.
                    elementIds.Clear();

                    application.WriteJournalComment("Completed placement of instances", true);

                    return Result.Succeeded;
                }
            }
            catch(Exception ex)
            {
                application.WriteJournalComment($"Point placement failed with message {ex.Message}", true);

                return ErrorHandler.HandleException(application, ex, Resources.PlaceSymbolErrorTitle, string.Format(Resources.PlaceSymbolErrorMessage, revitApplication.Supplier));
            }
            finally
            {
                // Runs on every exit, including the early return after a failed symbol lookup, so
                // the dropdown is always re-enabled.
                revitApplication.PlacementComboBox.Enabled = true;
            }
        }

        private void ApplicationDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            elementIds.AddRange(e.GetAddedElementIds());
        }

        private readonly List<ElementId> elementIds = new List<ElementId>();
    }
}
