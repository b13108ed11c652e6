/*
 * Runs a Revit command that adds a new named project location, set from two picked model points
 * and target coordinates typed by the user. The command is available only for an open document
 * that does not need an upgrade. Execute runs a stack-driven loop: the dialog shows, a point
 * button pushes a pick state, and the pick writes the point and its current project position into
 * the shared model before the dialog reopens. Once a dialog closes without a pick request, the
 * inputs are checked, a length mismatch may need the user's consent, and one transaction
 * duplicates the active location and positions the copy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.Shared;
using Dratezo.Shared.Utilities;
using ApplicationServices = Autodesk.Revit.ApplicationServices;

namespace Dratezo.McNext.RevitPlugin.DefineCoordinateSystem
{
    /// <summary>DefineCoordinateSystemCommand defines a Revit command that can be loaded in the client</summary>
    [Transaction(TransactionMode.Manual)]
    public class DefineCoordinateSystemCommand : IExternalCommand, IExternalCommandAvailability
    {
        /// <inheritdoc />
        [SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse", Justification = "This is the safe way to assert preconditions")]
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // Any exception while probing the application or document makes the command
            // unavailable instead of propagating.
            try
            {
                if (applicationData.ActiveUIDocument == null || applicationData.ActiveUIDocument.Document == null)
                {
                    return false;
                }

                // The external application supplies the upgrader, and a document it reports as
                // needing an upgrade disables the command.
                var revitApplication = applicationData.GetExternalApplication<RevitApplication>();
                var document = applicationData.ActiveUIDocument.Document;
                if (revitApplication.Upgrader.NeedsUpgrade(document))
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            RevitApplication revitApplication = null;
            Document document;
            UIDocument uiDocument;
            ApplicationServices.Application application = commandData.Application.Application;
            try
            {
                revitApplication = commandData.Application.GetExternalApplication<RevitApplication>();
                uiDocument = commandData.Application.ActiveUIDocument;
                document = uiDocument.Document;
            }
            catch (Exception ex)
            {
                // revitApplication is still null when GetExternalApplication itself threw, so the
                // supplier and product name fall back to empty strings in the error message.
                var supplier = revitApplication?.Supplier ?? string.Empty;
                var productName = revitApplication?.ProductName ?? string.Empty;
                return ErrorHandler.HandleException(application, ex, Dratezo.Shared.Properties.Resources.ConfigFileError, string.Format(Dratezo.Shared.Properties.Resources.ConfigFileErrorMessage, supplier, productName));
            }

            // The existing location names feed both the model's in-dialog name check and the final
            // duplicate check after the dialog.
            var allNames = document.ProjectLocations.Cast<ProjectLocation>().Select(x => x.Name).ToArray();
            var displayUnitOfLength = document.GetRevitDisplayUnitOfLength();

            // First, allow the user to pick points while updating the UI
            var model = new DefineCoordinateSystemModel
            {
                ExistingNames = Array.AsReadOnly(allNames),
                DisplayUnitOfLength = displayUnitOfLength
            };
            // Assigned here so dialog is definitely set for the DialogResult check after the loop;
            // the ShowDialog state replaces it with a fresh window each time.
            var dialog = new DefineCoordinateSystemDialog { DataContext = model };
            // A last-in, first-out work list: each state handler may push the next state, and the
            // loop ends when a dialog closes without pushing anything.
            var commandStack = new Stack<DefineCoordinateSystemState>();
            commandStack.Push(DefineCoordinateSystemState.ShowDialog);
            try
            {
                while (commandStack.Count != 0)
                {
                    DefineCoordinateSystemState command = commandStack.Pop();
                    switch (command)
                    {
                        case DefineCoordinateSystemState.ShowDialog:
                            // A new window is built each round because a closed WPF window cannot
                            // be shown again. It reuses the same model, so earlier picks and typed
                            // values are kept.
                            dialog = new DefineCoordinateSystemDialog { DataContext = model };
                            // The dialog raises this event before closing itself, so the pushed
                            // pick state runs right after ShowDialog returns.
                            dialog.SelectPointClicked += (_, @event) =>
                            {
                                if (@event.Point == CoordinateSystemPoint.A)
                                {
                                    commandStack.Push(DefineCoordinateSystemState.PickPointA);
                                }

                                if (@event.Point == CoordinateSystemPoint.B)
                                {
                                    commandStack.Push(DefineCoordinateSystemState.PickPointB);
                                }
                            };
                            dialog.ShowDialog();
                            break;
                        case DefineCoordinateSystemState.PickPointA:
                            var pickedPoint = PickPoint(uiDocument, Resources.DCS_PointASelectPrompt);
                            // The picked point is stored with its coordinates in the active
                            // location's project position, which become the model's old A values.
                            var oldPositionA = document.ActiveProjectLocation.GetProjectPosition(pickedPoint);
                            model.PointA = pickedPoint;
                            model.OldAx = oldPositionA.EastWest;
                            model.OldAy = oldPositionA.NorthSouth;
                            model.OldAz = oldPositionA.Elevation;
                            commandStack.Push(DefineCoordinateSystemState.ShowDialog);
                            break;
                        case DefineCoordinateSystemState.PickPointB:
                            var pickedPointB = PickPoint(uiDocument, Resources.DCS_PointBSelectPrompt);
                            var oldPositionB = document.ActiveProjectLocation.GetProjectPosition(pickedPointB);
                            model.PointB = pickedPointB;
                            model.OldBx = oldPositionB.EastWest;
                            model.OldBy = oldPositionB.NorthSouth;
                            model.OldBz = oldPositionB.Elevation;
                            commandStack.Push(DefineCoordinateSystemState.ShowDialog);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from a dialog or a pick ends the command as Failed before any
                // transaction is opened.
                return Result.Failed;
            }

            // dialog holds the last window shown; only Submit sets DialogResult to true, so Cancel
            // or closing the window gives Cancelled.
            if (dialog.DialogResult == false)
            {
                return Result.Cancelled;
            }

            // These checks repeat part of what the model's AllowSubmit tests and stop the command
            // with an exception if one fails.
            if (model.PointA == null)
            {
                throw new Exception("PointA was never set");
            }

            if (model.PointB == null)
            {
                throw new Exception("PointB was never set");
            }

            // If new name missing
            if (string.IsNullOrWhiteSpace(model.NewName))
            {
                throw new Exception("No name was provided");
            }

            // If new name already taken
            if (allNames.Contains(model.NewName))
            {
                throw new Exception("New name is already being used");
            }

            // Factor from the display unit to feet
            var scaleFactor = UnitKind.GetScaleFactor(model.DisplayUnitOfLength, UnitKind.Feet);

            // Convert everything to world coordinate system
            var x1Original = Vec3d.FromXyz(model.PointA);
            var x2Original = Vec3d.FromXyz(model.PointB);
            // The entered coordinates are in the display unit; multiplying by the factor gives
            // feet, the unit of the picked XYZ points.
            var x1New = new Vec3d(model.NewAx * scaleFactor, model.NewAy * scaleFactor, model.NewAz * scaleFactor);
            var x2New = new Vec3d(model.NewBx * scaleFactor, model.NewBy * scaleFactor, model.NewAz * scaleFactor);

            // Give a warning if the lengths differ by more than the precision
            var originalDistance = Vec3d.Distance(x1Original, x2Original);
            var newDistance = Vec3d.Distance(x1New, x2New);
            var diff = Math.Abs(originalDistance - newDistance);
            // The tolerance is 2 mm expressed in feet (about 0.00656 ft), because both distances
            // are in feet.
            var precision = 2 * UnitKind.GetScaleFactor(UnitKind.Millimeters, UnitKind.Feet);
            // Example: picked points 10.000 ft apart and entered points 10.010 ft apart differ by
            // 0.010 ft, about 3.05 mm, which is over 2 mm and raises the warning.
            if (diff > precision)
            {
                // Both the difference and the tolerance are shown in millimetres with two decimals
                // in invariant culture, followed by the unit's short form.
                var diffString = (diff * UnitKind.GetScaleFactor(UnitKind.Feet, UnitKind.Millimeters)).ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + UnitKind.Millimeters.GetShortHand();
                var precisionString = (precision * UnitKind.GetScaleFactor(UnitKind.Feet, UnitKind.Millimeters)).ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + UnitKind.Millimeters.GetShortHand();
                if (MessageBoxResult.No == MessageBox.Show(string.Format(Resources.DCS_ScaleWarning, diffString, precisionString), Dratezo.Shared.Properties.Resources.Title_Warning, MessageBoxButton.YesNo, MessageBoxImage.Warning))
                {
                    return Result.Cancelled;
                }
            }

            using Transaction t = new Transaction(document, "Create new project position");
            // One manual transaction covers the duplicate, the position change and the activation,
            // and it is committed once at the end.
            t.Start();

            double rotation = model.NewAngle;
            // NewAngle is read as 400 units per full turn, then its sign is flipped and a negative
            // result is wrapped into 0 to 2π. Example: 100 gives π/2, negated to -π/2, and stored
            // as 3π/2.
            rotation = rotation / 400.0 * (2 * Math.PI);
            rotation = -rotation;
            if (rotation < 0)
                rotation += Math.PI * 2;

            // The new location is a copy of the active one under the checked name, and the active
            // location itself is left unchanged.
            ProjectLocation nextProjectLocation = document.ActiveProjectLocation.Duplicate(model.NewName);

            ProjectPosition newProjectPosition = new ProjectPosition(model.NewAx * scaleFactor, model.NewAy * scaleFactor, model.NewAz * scaleFactor, rotation);

            // To set the projects position, its first project point is to be moved to the new coordinate. This means that the eawest and northsouth isnt always the position set by the frontend.
            nextProjectLocation.SetProjectPosition(model.PointA, newProjectPosition);

            // The new location becomes the active one only if the user asked for it; otherwise it
            // is only added to the document.
            if (model.UseNewCoordinateSystem)
            {
                document.ActiveProjectLocation = nextProjectLocation;
            }

            t.Commit();

            return Result.Succeeded;
        }

        /// <summary>Enumeration defining the states of the dialog of this command</summary>
        private enum DefineCoordinateSystemState
        {
            /// <summary>Show the <see cref="DefineCoordinateSystemDialog" /></summary>
            ShowDialog,

            /// <summary>Prompt the user to select Point A</summary>
            PickPointA,

            /// <summary>Prompt the user to select Point B</summary>
            PickPointB
        }

        /// <summary>
        /// Asks the user to click a point, shows the given text as the status prompt, and returns
        /// the picked XYZ.
        /// </summary>
        private static XYZ PickPoint(UIDocument uiDocument, string statusPrompt)
        {
            return uiDocument.Selection.PickPoint(statusPrompt);
        }
    }
}
