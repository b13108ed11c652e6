/*
 * Lets the user place point family instances interactively and then numbers them as survey points.
 * PlaceInstances sets the family's work-plane-based parameter from the placement combo box. It
 * subscribes ApplicationDocumentChanged so that every element added during
 * PromptForFamilyInstancePlacement is recorded in elementIds. It then turns each recorded family
 * instance into a consecutively numbered Point inside one transaction, collects the points in
 * PlacementResult and saves the next start number. IsCommandAvailable is a separate check that
 * every built-in symbol of the application is loaded in the document.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Dratezo.Shared.Extensions;
using Dratezo.Shared.Points;
using Dratezo.Shared.Properties;
using Dratezo.Shared.Settings;
using Dratezo.Shared.Utilities;
using Parameter = Autodesk.Revit.DB.Parameter;
using Point = Dratezo.Shared.Points.Point;

namespace Dratezo.Shared.Placement
{
    public class PlaceCommandBase : CommandBase
    {
        /// <summary>
        /// Filled by ApplicationDocumentChanged while the user places instances; it is cleared only
        /// after the numbering transaction has committed.
        /// </summary>
        private readonly List<ElementId> elementIds = new List<ElementId>();

        /// <summary>
        /// Replaced by a new PointGroup on each PlaceInstances call; its points are keyed by the
        /// full number, including the prefix.
        /// </summary>
        public PointGroup PlacementResult { get; private set; }

        public bool IsCommandAvailable(Document document, RevitApplicationBase revitApplication)
        {
            try
            {
                // Are the symbols loaded in the document?
                var builtInSymbols = revitApplication.BuiltInSymbols;

                // An empty symbol list gives false, because All alone would be true for an empty
                // sequence; any exception while checking also gives false.
                return builtInSymbols.Any() && builtInSymbols.All(symbol => symbol.ExistsInDocument(document));
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected Result PlaceInstances(UIDocument uiDocument,
                                        SettingModelBase settings,
                                        Corner corner,
                                        RevitApplicationBase revitApplication,
                                        McIniFileBase iniFile)
        {
            var document = uiDocument.Document;

            var application = document.Application;

            try
            {
                // Keeps the placement choice from changing while the command runs; the finally
                // block re-enables it on every exit, including the early return after a family
                // lookup error.
                revitApplication.PlacementComboBox.Enabled = false;
                // load family if required and define placement type.
                Autodesk.Revit.DB.FamilySymbol fSym;
                // Only a current combo button whose name equals Resources.PlaceWorkplaneBased
                // selects work-plane placement; any other button selects one-level hosted
                // placement.
                try
                {
                    // Which placement used?
                    var placementType = ((PushButton) revitApplication.PlacementComboBox.Current).Name ==
                                        Resources.PlaceWorkplaneBased
                                            ? PlacementType.WorkPlaneBased
                                            : PlacementType.OneLevelBasedHosted;

                    // The group is created before the family lookup, so a failed lookup still
                    // leaves PlacementResult as a new, empty group.
                    PlacementResult = new PointGroup(settings.Group.Name, settings.Group.StartId);

                    application.WriteJournalComment("Determining whether default point is already loaded into document", true);

                    fSym = settings.Symbol.GetFromDocument(document);

                    using (var tx = new Transaction(document, Resources.Placement))
                    {
                        tx.Start();

                        // The enum value is written as an int, so the PlacementType values have to
                        // be the ones this family parameter accepts.
                        var par = fSym.Family.get_Parameter(BuiltInParameter.FAMILY_WORK_PLANE_BASED);

                        par.Set((int) placementType);

                        tx.Commit();
                    }
                }
                catch (Exception ex)
                {
                    // Returning here happens before DocumentChanged is subscribed, so no handler
                    // is left attached on this path.
                    return ErrorHandler.HandleException(application,
                                                        ex,
                                                        Resources.FindFamilyErrorTitle,
                                                        string.Format(Resources.FindFamilyErrorMessage, revitApplication.Supplier));
                }

                // set starting point number
                var number = settings.Group.StartId;

                // The subscription must be in place before the prompt and must be removed in the
                // finally block; otherwise later edits to any document would keep adding ids to
                // the list.
                application.DocumentChanged += ApplicationDocumentChanged;

                application.WriteJournalComment("Starting placement of instances", true);

                // Placement loop
                try
                {
                    // Returns when the user ends the placement loop; every instance placed
                    // meanwhile raises DocumentChanged, and its id is recorded.
                    uiDocument.PromptForFamilyInstancePlacement(fSym);
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    // Thrown only when user starts loop, then cancels before selecting anything.
                }
                finally
                {
                    application.DocumentChanged -= ApplicationDocumentChanged;
                }

                application.WriteJournalComment($"Starting numbering of {elementIds.Count} instances", true);

                using (var tx = new Transaction(document, Resources.InsertPointsButtonText))
                {
                    tx.Start();

                    var transform = revitApplication.GetTransformationMatrix(document);

                    // Ids that no longer resolve to a FamilyInstance, such as other elements added
                    // in the same changes, are skipped without using up a number.
                    foreach (var elementId in elementIds)
                    {
                        var element = document.GetElement(elementId) as FamilyInstance;
                        if (element == null)
                            continue;

                        application.WriteJournalComment($"Setting instance {elementId} to be point {number}", true);
                        // With Prefix "P" and StartId 10, three placed instances become P10, P11
                        // and P12, and StartId is then saved as 13.
                        var point = new Point(element, settings.UnitType, transform)
                        {
                            Number = $"{settings.Prefix}{number}",
                            PointSize = settings.PointSize,
                            GroupName = settings.Group.Name,
                            Description = settings.Description
                        };

                        point.Update(Annotation.PointNumber, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);

                        // Rotate if required by settings
                        if (settings.Rotation != 0)
                        {
                            point.Rotate(application, settings.Rotation);
                        }

                        PlacementResult.Points.Add(point.Number, point);

                        number++;
                    }

                    // Storing the next free number lets the following placement continue the
                    // sequence instead of restarting at the old StartId.
                    settings.Group.StartId = number;
                    settings.Save();

                    tx.Commit();

                    elementIds.Clear();

                    application.WriteJournalComment("Completed placement of instances", true);

                    return Result.Succeeded;
                }
            }
            catch (Exception ex)
            {
                // Failures in the prompt or in the numbering land here; the using block disposes
                // the uncommitted transaction, and Revit then rolls its changes back.
                application.WriteJournalComment($"Point placement failed with message {ex.Message}", true);
                return ErrorHandler.HandleException(application,
                                                    ex,
                                                    Resources.PlaceSymbolErrorTitle,
                                                    string.Format(Resources.PlaceSymbolErrorMessage, revitApplication.Supplier));
            }
            finally
            {
                // Always reset combo box
                revitApplication.PlacementComboBox.Enabled = true;
            }
        }

        /// <summary>
        /// Records the ids of all elements added in each change, not only point instances; the
        /// numbering loop filters them.
        /// </summary>
        private void ApplicationDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            elementIds.AddRange(e.GetAddedElementIds());
        }
    }
}
