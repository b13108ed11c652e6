/*
 * Tags Design Point and Measurement Point markers found via the active view. If both groups
 * contain points, the user picks design, measured or both, and the chosen points are flattened and
 * passed to TagPoints. Availability is decided entirely by the base class.
 */
namespace Dratezo.McStart.RevitPlugin.Tags
{
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Dratezo.McStart.RevitPlugin.Settings;
    using Dratezo.Shared.Points;
    using Dratezo.Shared.Tags;
    using Dratezo.Shared.Properties;
    using Dratezo.Shared.Settings;
    using Dratezo.Shared.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The command that tags points on the sheet
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class TagCommand : TagCommandBase, IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Application application = null;
            RevitApplication quasarelApplication = null;
            try
            {
                UIApplication activeUIApplication = commandData.Application;
                UIDocument activeUIDocument = activeUIApplication.ActiveUIDocument;
                Document activeDocument = activeUIDocument.Document;
                application = activeUIApplication.Application;

                quasarelApplication = GetExternalApplication<RevitApplication>(activeUIApplication);

                SettingModel settings = new SettingModel(activeDocument, quasarelApplication);

                var pointGroups = new List<PointGroup> { new PointGroup("Design Point", 1), new PointGroup("Measurement Point", 1) };
                // The active view is passed to FromDocument, and the result is materialised so
                // groups can be removed by index.
                var existingPointsList = PointGroup.FromDocument(activeDocument, settings.UnitType, quasarelApplication, pointGroups, activeUIDocument.ActiveView).ToList();
                // With two groups, this is true only when both contain points. If just one does,
                // no prompt appears and the empty group adds nothing.
                if (existingPointsList.Where(x => x.Points.Any()).Count() > 1)
                {
                    using (var dialog = new Autodesk.Revit.UI.TaskDialog(Resources.SelectTagTitle))
                    {
                        dialog.MainInstruction = Resources.SelectTagText;
                        dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, Resources.SelectTagDesignButtonText);
                        dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, Resources.SelectTagMeasuredButtonText);
                        dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink3, Resources.SelectTagBothButtonText);
                        // The dialog cannot be cancelled. CommandLink3, "both", falls through and
                        // keeps both groups.
                        dialog.AllowCancellation = false;
                        var tgdResult = dialog.Show();
                        if (tgdResult == TaskDialogResult.CommandLink1)
                        {
                            // This relies on FromDocument keeping the order of the input list, so
                            // index 1 is Measurement Point and index 0 is Design Point.
                            existingPointsList.RemoveAt(1);
                        }
                        else if (tgdResult == TaskDialogResult.CommandLink2)
                        {
                            existingPointsList.RemoveAt(0);
                        }
                    }
                }

                // Points from the remaining groups are merged into one sequence of point values.
                return this.TagPoints(activeDocument, settings, quasarelApplication, existingPointsList.SelectMany(x => x.Points).Select(x => x.Value));
            }
            catch (Exception ex)
            {
                string supplier = string.Empty;
                if (quasarelApplication != null)
                {
                    supplier = quasarelApplication.Supplier;
                }

                return ErrorHandler.HandleException(application, ex, Resources.LocateExistingPointsErrorTitle, string.Format(Resources.LocateExistingPointsErrorMessage, supplier));
            }
        }

        /// <summary>
        /// The explicit interface implementation forwards to the base class's two-argument
        /// availability check.
        /// </summary>
        bool IExternalCommandAvailability.IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return base.IsCommandAvailable(applicationData, selectedCategories);
        }
    }
}
