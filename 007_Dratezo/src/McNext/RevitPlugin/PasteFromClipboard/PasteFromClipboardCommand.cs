/*
 * Pastes points from the Windows clipboard into the active Revit document through a wizard.
 * Execute reads the document settings and passes them to ProcessClipboard, which turns each
 * clipboard line into a point, scales it to drawing units and adds it to a group. The wizard
 * window is then opened on a view model built around that group. When the wizard closes without
 * cancelling, the model's points are written inside one Revit transaction. IsCommandAvailable
 * enables the command only when the clipboard holds text, a document is open and that document
 * needs no upgrade.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McNext.RevitPlugin.Commands;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
using System.Collections.Generic;
using System.Security;
using System.Text.RegularExpressions;
using System;
using System.Windows;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared.Settings;
using System.Linq;
using Autodesk.Revit.ApplicationServices;

namespace Dratezo.McNext.RevitPlugin.PasteFromClipboard
{
    /// <summary>
    /// Manual transaction mode lets Execute open its own Transaction, which it does only after the
    /// user finishes the wizard.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class PasteFromClipboardCommand : WizardCommandBase, IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// Parsing runs before the window opens, so the wizard starts with the clipboard points
        /// already in the group. ShowDialog blocks until the wizard closes, and all writing happens
        /// in the RequestClose handler. A failure before or while building the window returns the
        /// ErrorHandler result. A failure while writing is reported, but Execute still returns
        /// Succeeded.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            RevitApplication? application = default!;
            // Taken before the try so that both catch paths can pass it to ErrorHandler even when
            // getting the plugin application fails.
            Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;
            try
            {
                application = CommandBase.GetExternalApplication<RevitApplication>(commandData.Application);
                Document document = commandData.Application.ActiveUIDocument.Document;

                // Get settings
                SettingModel settingModel = new(document, application!);
                // The stored unit type is cast to UnitKind; ProcessClipboard uses it as the target
                // unit when scaling coordinates.
                UnitKind drawingUnits = (UnitKind) settingModel.UnitType;

                // Get the starting group
                PointGroup sourceGroup = settingModel.Group;
                List<PointGroup> pointGroups = settingModel.Groups;

                // sourceGroup is passed by ref and is replaced when the clipboard's first line
                // names a group.
                McIniFileBase iniFile = ProcessClipboard(application!, document, settingModel, drawingUnits, ref sourceGroup, pointGroups);

                var viewModel = new PasteFromClipboardViewModel(document, settingModel, application!, sourceGroup, iniFile);
                PasteFromClipboardWizardWindow window = new(viewModel);
                // The window is closed first. A cancelled close returns here without touching the
                // document.
                viewModel.RequestClose += (sender, e) =>
                {
                    window.Close();
                    if (e.Cancel)
                    {
                        return;
                    }

                    try
                    {
                        using Transaction transaction = new(document, Resources.InsertPointsFromClipboardButtonText);
                        // If WritePointsToDocument throws, the transaction is disposed by the
                        // using without Commit, so its changes are not kept.
                        transaction.Start();
                        WritePointsToDocument(application!, document, app, settingModel, drawingUnits, viewModel.Model, iniFile);
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.HandleException(app, ex, Resources.PastePointsFailedErrorTitle, string.Format(Resources.PastePointsFailedErrorMessage, ex.Message, application!.Supplier));
                    }
                };
                window.ShowDialog();
                return Result.Succeeded;
            }
            catch (Exception e)
            {
                // application stays null when GetExternalApplication fails, so the message falls
                // back to an empty supplier.
                string supplier = application is not null ? application.Supplier : string.Empty;
                return ErrorHandler.HandleException(app, e, Resources.PastePointsFailedErrorTitle, string.Format(Resources.PastePointsFailedErrorMessage, e.Message, supplier));
            }
        }

        /// <summary>
        /// Revit calls this to enable the command. It returns true only when the clipboard has
        /// text, an active document exists and the upgrader reports no pending upgrade. Any
        /// exception yields false.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            try
            {
                if (!System.Windows.Clipboard.ContainsText())
                {
                    return false;
                }

                if (applicationData.ActiveUIDocument is null || applicationData.ActiveUIDocument.Document is null)
                {
                    return false;
                }

                var application = applicationData.GetExternalApplication<RevitApplication>();
                var doc = applicationData.ActiveUIDocument.Document;
                if (application!.Upgrader.NeedsUpgrade(doc))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The clipboard text is split on Environment.NewLine with empty entries removed, so blank
        /// lines are dropped before the first-line test. Only the first remaining line may be a
        /// [GroupName] header; every other line, bracketed or not, goes to the point parser. Parsed
        /// points are added to sourceGroup, and the application's ini file is returned so the
        /// caller can hand its formatting options to the wizard.
        /// </summary>
        internal static McIniFileBase ProcessClipboard(RevitApplication revitApplication, Document document, SettingModel settingModel, UnitKind drawingUnits, ref PointGroup sourceGroup, List<PointGroup> pointGroups)
        {
            // Matches a whole trimmed line wrapped in square brackets and captures what lies
            // between them, e.g. "[Site A]" yields "Site A".
            Regex rGroupName = new(@"^\[(.*?)\]$", RegexOptions.Compiled);
            // The application's transform is passed to every Point constructor together with the
            // settings' unit kind.
            Autodesk.Revit.DB.Transform flipRotationStationingTransform = revitApplication.GetTransformationMatrix(document);
            McIniFileBase iniFile = revitApplication.IniFile;
            string clipboardText = System.Windows.Clipboard.GetText();
            bool isFirstLine = true;
            string[] lines = clipboardText.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                Match match = rGroupName.Match(line.Trim());
                if (match.Success && isFirstLine)
                {
                    string groupName = match.Groups[1].Value;
                    // An existing group with that name is reused; otherwise a new group is
                    // created. SingleOrDefault throws if two groups share the name, and because
                    // this branch is outside the inner try, Execute's catch reports it.
                    sourceGroup = pointGroups.SingleOrDefault(x => x.Name == groupName)
                        ?? new PointGroup(groupName, 1);
                }
                else
                {
                    try
                    {
                        var raw = line.Trim();
                        var pt = new Dratezo.Shared.Points.Point(raw, (UnitKind)settingModel.UnitType, false, flipRotationStationingTransform);
                        // When the ini file's CoordinateOrder flag is set, the parsed X and Y are
                        // swapped before scaling.
                        if (iniFile.CoordinateOrder)
                        {
                            (pt.X, pt.Y) = (pt.Y, pt.X);
                        }

                        // The factor is chosen from the ini file's units and the drawing units.
                        // For example, 2.5 m pasted into a millimeter drawing gives 2.5 × 1000 =
                        // 2500, and 10 ft into a meter drawing gives 10 × 0.3048 = 3.048. A
                        // drawing unit kind not listed below leaves the factor at 0.0.
                        double conversionFactor = 0.0;

                        if (iniFile.Units == UnitKind.Meters)
                        {
                            if (drawingUnits == UnitKind.Meters)
                            {
                                conversionFactor = 1.0;
                            }
                            else if (drawingUnits == UnitKind.MetersCentimeters)
                            {
                                conversionFactor = 1.0;
                            }
                            else if (drawingUnits == UnitKind.Centimeters)
                            {
                                conversionFactor = 100.0;
                            }
                            else if (drawingUnits == UnitKind.Millimeters)
                            {
                                conversionFactor = 1000.0;
                            }
                            else if (drawingUnits == UnitKind.FeetFractionalInches)
                            {
                                // Meters to feet and to inches divide by the exact lengths of a
                                // foot (0.3048 m) and an inch (0.0254 m).
                                conversionFactor = 1 / 0.3048;
                            }
                            else if (drawingUnits == UnitKind.Feet)
                            {
                                conversionFactor = 1 / 0.3048;
                            }
                            else if (drawingUnits == UnitKind.Inches)
                            {
                                conversionFactor = 1 / 0.02540;
                            }
                            else if (drawingUnits == UnitKind.FractionalInches)
                            {
                                conversionFactor = 1 / 0.02540;
                            }
                        }
                        else
                        {
                            // Every ini unit other than Meters is handled as feet in this branch.
                            if (drawingUnits == UnitKind.Meters)
                            {
                                conversionFactor = 0.3048;
                            }
                            else if (drawingUnits == UnitKind.MetersCentimeters)
                            {
                                conversionFactor = 0.3048;
                            }
                            else if (drawingUnits == UnitKind.Centimeters)
                            {
                                conversionFactor = 30.48;
                            }
                            else if (drawingUnits == UnitKind.Millimeters)
                            {
                                conversionFactor = 304.8;
                            }
                            else if (drawingUnits == UnitKind.FeetFractionalInches)
                            {
                                conversionFactor = 1;
                            }
                            else if (drawingUnits == UnitKind.Feet)
                            {
                                conversionFactor = 1;
                            }
                            else if (drawingUnits == UnitKind.Inches)
                            {
                                conversionFactor = 12;
                            }
                            else if (drawingUnits == UnitKind.FractionalInches)
                            {
                                conversionFactor = 12;
                            }
                        }
                        // X, Y and Z are all scaled by the same factor.
                        pt.X *= conversionFactor;
                        pt.Y *= conversionFactor;
                        pt.Z *= conversionFactor;
                        // Points are keyed by point number. An exception here or from the parser
                        // drops only this line through the empty catch, and the loop goes on.
                        sourceGroup.Points.Add(pt.Number, pt);
                    }
                    catch
                    {

                    }
                }
                // Cleared after every line, so a header is recognized only on the first non-empty
                // line.
                isFirstLine = false;
            }

            return iniFile;
        }
    }
}
