/*
 * Reads survey points from clipboard text, converts them to the drawing's units and lets a wizard
 * decide how they are written into the active Revit document. Execute builds the settings and
 * calls ProcessClipboard to fill a point group. It hands that group and the ini settings to the
 * view model and window, and writes points only from the RequestClose handler, inside one
 * transaction. IsCommandAvailable enables the command only when there is clipboard text, an open
 * document and no pending upgrade. ProcessClipboard treats an optional bracketed first line as the
 * target group name and every other line as one point.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McNext.RevitPlugin.Commands;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
using static Dratezo.McNext.RevitPlugin.Properties.Resources;
using Point = Dratezo.Shared.Points.Point;

namespace Dratezo.McNext.RevitPlugin.PasteFromClipboard
{
    /// <summary>
    ///   Defines the command to paste points from the clipboard.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class PasteFromClipboardCommand : WizardCommandBase, IExternalCommand, IExternalCommandAvailability
    {
        #region Methods

        /// <summary>
        ///   Defines actions taken when the command is executed.
        /// </summary>
        /// <param name="commandData">
        ///   The <see cref="ExternalCommandData"/>.
        /// </param>
        /// <param name="message">
        ///   Information to be displayed to the user.
        /// </param>
        /// <param name="elements">
        ///   Elements to be displayed by the user.
        /// </param>
        /// <returns>
        ///   Returns the <see cref="Result"/>.
        /// </returns>
        public Result Execute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {
            var application = commandData.Application;
            // Kept outside the try so both catch blocks, including the one in the close handler,
            // can report errors through it.
            var revitApplicationServices = application.Application;

            // Declared before the try so the catch can read Supplier when the lookup succeeded; it
            // stays null if GetExternalApplication throws.
            RevitApplication revitApplication = null;

            try
            {
                revitApplication = CommandBase.GetExternalApplication<RevitApplication>(application);
                var document = application.ActiveUIDocument.Document;

                var settingModel = new SettingModel(document, revitApplication);
                // The same unit setting is the target that ProcessClipboard scales every pasted
                // coordinate into.
                var drawingUnits = (UnitKind)settingModel.UnitType;

                // sourceGroup starts as the settings' default group and is passed by ref, so a
                // clipboard header can replace it with a named or new group before the wizard sees
                // it.
                var sourceGroup = settingModel.Group;
                var pointGroups = settingModel.Groups;
                var iniFile = ProcessClipboard(revitApplication, document, settingModel, drawingUnits, ref sourceGroup, pointGroups);

                var viewModel = new PasteFromClipboardViewModel(
                  document,
                  settingModel,
                  revitApplication,
                  sourceGroup,
                  iniFile);

                var window = new PasteFromClipboardWizardWindow(viewModel);

                // Runs when the wizard raises RequestClose; the window is closed first, and a
                // cancelled close writes nothing to the document.
                viewModel.RequestClose +=
                  (sender, e) =>
                  {
                      window.Close();

                      if (e.Cancel)
                          return;

                      try
                      {
                          // All points go in under one transaction named by the resource text; if
                          // WritePointsToDocument throws, Commit is skipped and the error is
                          // reported here with the same title and message format as the outer
                          // catch.
                          using (var transaction = new Transaction(document, InsertPointsFromClipboardButtonText))
                          {
                              transaction.Start();

                              WritePointsToDocument(
                                  revitApplication,
                                  document,
                                  revitApplicationServices,
                                  settingModel,
                                  drawingUnits,
                                  viewModel.Model,
                                  iniFile);

                              transaction.Commit();
                          }
                      }
                      catch (Exception ex)
                      {
                          ErrorHandler.HandleException(
                            revitApplicationServices,
                            ex,
                            PastePointsFailedErrorTitle,
                            string.Format(
                              PastePointsFailedErrorMessage,
                              ex.Message,
                              revitApplication.Supplier));
                      }
                  };

                // Blocks until the window closes; Succeeded is returned whether the user finished,
                // cancelled, or the write failed and was already reported.
                window.ShowDialog();

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // revitApplication is still null when the external application lookup itself
                // threw, so the message falls back to an empty supplier.
                var supplier = revitApplication != null ? revitApplication.Supplier : string.Empty;

                return ErrorHandler.HandleException(
                  revitApplicationServices,
                  ex,
                  PastePointsFailedErrorTitle,
                  string.Format(
                    PastePointsFailedErrorMessage,
                    ex.Message,
                    supplier));
            }
        }

        /// <summary>
        ///   Defines whether this command should be available to the user within the Revit user interface.
        /// </summary>
        /// <param name="applicationData">
        ///   The <see cref="UIApplication"/>.
        /// </param>
        /// <param name="selectedCategories">
        ///   The selected <see cref="CategorySet"/>.
        /// </param>
        /// <returns>
        ///   Returns whether this command should be available.
        /// </returns>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // Any exception, such as a failed application lookup, makes the command unavailable
            // instead of propagating.
            try
            {
                // Check for text in the clipboard.
                if (!Clipboard.ContainsText())
                    return false;

                // Both levels are checked so the document is only read when the UI document and
                // its document exist.
                if (applicationData.ActiveUIDocument == null || applicationData.ActiveUIDocument.Document == null)
                    return false;

                var revitApplication = applicationData.GetExternalApplication<RevitApplication>();
                var document = applicationData.ActiveUIDocument.Document;

                // Documents that the plugin's upgrader still needs to upgrade cannot receive
                // pasted points.
                if (revitApplication.Upgrader.NeedsUpgrade(document))
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Adds each parsed point to sourceGroup and returns the application's ini file;
        /// pointGroups is only searched for a group matching the header name.
        /// </summary>
        internal static McIniFileBase ProcessClipboard(RevitApplication revitApplication, Document document, SettingModel settingModel, UnitKind drawingUnits, ref PointGroup sourceGroup, System.Collections.Generic.List<PointGroup> pointGroups)
        {
            // Matches a whole trimmed line wrapped in square brackets and captures the inside, so
            // "[Survey A]" yields "Survey A".
            var r = new Regex(@"^\[(.*?)\]$", RegexOptions.Compiled);
            var transform = revitApplication.GetTransformationMatrix(document);
            var iniFile = revitApplication.IniFile;

            var clipboardText = Clipboard.GetText();
            // Only the first non-empty line can name the group, because empty entries are removed
            // before the loop; a bracketed line further down goes to the point parser instead.
            var firstLine = true;

            foreach (var line in clipboardText.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
            {
                var match = r.Match(line.Trim());

                if (match.Success && firstLine)
                {
                    var groupName = match.Groups[1].Value;
                    // An existing group with that name is reused, otherwise a new one is made;
                    // SingleOrDefault throws if two groups share the name, which ends processing
                    // and is caught in Execute.
                    sourceGroup = pointGroups.SingleOrDefault(x => x.Name == groupName) ?? new PointGroup(groupName, 1);
                }
                else
                {
                    // Each point line has its own try, so a line whose parse or add throws is
                    // skipped without stopping the remaining lines.
                    try
                    {
                        // The point is built from the trimmed line with the document's
                        // transformation matrix applied.
                        var point = new Point(line.Trim(), (UnitKind)settingModel.UnitType, false, transform);
                        double scaleToDrawingUnits;

                        // When the ini file asks for the other coordinate order, X and Y are
                        // exchanged: parsed X=100, Y=200 becomes X=200, Y=100.
                        if (iniFile.CoordinateOrder)
                        {
                            // NE
                            // (X, Y, Z) -> (Y, X, Z)
                            var tempY = point.X;
                            point.X = point.Y;
                            point.Y = tempY;
                        }

                        // The factor converts from the ini file's units, meters or otherwise feet,
                        // into drawingUnits.
                        scaleToDrawingUnits = 0.0;
                        // Example: ini in meters and drawing in millimeters gives 1000, so 1.5 m
                        // becomes 1500.
                        if (iniFile.Units == UnitKind.Meters)
                        {
                            if (drawingUnits == UnitKind.Meters)
                                scaleToDrawingUnits = 1;
                            else if (drawingUnits == UnitKind.MetersCentimeters)
                                scaleToDrawingUnits = 1;
                            else if (drawingUnits == UnitKind.Centimeters)
                                scaleToDrawingUnits = 100;
                            else if (drawingUnits == UnitKind.Millimeters)
                                scaleToDrawingUnits = 1000;
                            else if (drawingUnits == UnitKind.FeetFractionalInches)
                                scaleToDrawingUnits = 1 / 0.3048;
                            else if (drawingUnits == UnitKind.Feet)
                                scaleToDrawingUnits = 1 / 0.3048;
                            else if (drawingUnits == UnitKind.Inches)
                                scaleToDrawingUnits = 1 / 0.0254;
                            else if (drawingUnits == UnitKind.FractionalInches)
                                scaleToDrawingUnits = 1 / 0.0254;
                        }
                        else
                        {
                            // Any non-meter ini unit is treated as feet: 10 ft becomes 10 × 0.3048
                            // = 3.048 in meters, or 120 in inches.
                            if (drawingUnits == UnitKind.Meters)
                                scaleToDrawingUnits = 0.3048;
                            else if (drawingUnits == UnitKind.MetersCentimeters)
                                scaleToDrawingUnits = 0.3048;
                            else if (drawingUnits == UnitKind.Centimeters)
                                scaleToDrawingUnits = 30.48;
                            else if (drawingUnits == UnitKind.Millimeters)
                                scaleToDrawingUnits = 304.8;
                            else if (drawingUnits == UnitKind.FeetFractionalInches)
                                scaleToDrawingUnits = 1;
                            else if (drawingUnits == UnitKind.Feet)
                                scaleToDrawingUnits = 1;
                            else if (drawingUnits == UnitKind.Inches)
                                scaleToDrawingUnits = 12;
                            else if (drawingUnits == UnitKind.FractionalInches)
                                scaleToDrawingUnits = 12;
                        }

                        // One factor scales all three axes, applied after the swap so the order
                        // change does not affect scaling.
                        point.X *= scaleToDrawingUnits;
                        point.Y *= scaleToDrawingUnits;
                        point.Z *= scaleToDrawingUnits;

                        // Points are stored in the group keyed by their point number.
                        sourceGroup.Points.Add(point.Number, point);
                    }
                    catch  { }
                }

                // Cleared after every line, header or point, so only the first line is ever tested
                // as a header.
                firstLine = false;
            }
        
            // Returned so the caller can pass its coordinate order and formatting options to the
            // wizard summary.
            return iniFile;
        }

        #endregion
    }
}
