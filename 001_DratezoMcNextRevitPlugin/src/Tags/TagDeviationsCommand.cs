/*
 * Revit external command that places tags on deviation markers in the active view. It reads all
 * deviation groups and narrows them to the selection if one exists. It then skips markers already
 * tagged with either the above- or below-tolerance symbol, and creates one offset tag for each
 * remaining marker inside a single transaction. IsCommandAvailable disables the button in 3D
 * views, for documents failing the unit and version check, for documents needing an upgrade, and
 * when no deviation exists. It caches those answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McNext.RevitPlugin.Deviations;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared;
using Dratezo.Shared.Tags;
using Dratezo.Shared.Utilities;

namespace Dratezo.McNext.RevitPlugin.Tags
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class TagDeviationsCommand : CommandBase, IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Autodesk.Revit.ApplicationServices.Application application = null;
            RevitApplication revitApplication = null;
            try
            {
                var uiapp = commandData.Application;
                var uidoc = uiapp.ActiveUIDocument;
                var document = uidoc.Document;
                application = uiapp.Application;
                revitApplication = GetExternalApplication<RevitApplication>(uiapp);
                var settingModel = new SettingModel(document, revitApplication);
                var deviations = from g in DeviationGroup.FromDocument(document, (UnitKind)settingModel.UnitType, revitApplication).ToList()
                    from x in g.Deviations select x.Value;
                if (uidoc.Selection.GetElementIds().Any())
                    deviations = from x in uidoc.Selection.GetElementIds().Select(x => document.GetElement(x))
                        join p in deviations on x.Id equals p.Instance.Id
                        select p;
                var deviationAbove = revitApplication.DeviationSymbolAboveTolerance.GetFromDocument(document);
                var deviationBelow = revitApplication.DeviationSymbolBelowTolerance.GetFromDocument(document);
                // Hosts tagged with either tolerance symbol count as already tagged, so rerunning
                // the command adds tags only to untagged markers.
                var existingTags = Tag.FromDocument(uidoc.ActiveView, document, deviationAbove.Name).Select(x => x.Host.Id).ToList();
                existingTags.AddRange(Tag.FromDocument(uidoc.ActiveView, document, deviationBelow.Name).Select(x => x.Host.Id));
                // If an exception occurs before Commit, disposing the uncommitted transaction
                // rolls back every tag created so far.
                using (var transaction = new Transaction(document, Resources.TagDeviationsButtonText))
                {
                    transaction.Start();
                    foreach (var deviation in deviations)
                    {
                        if (existingTags.Contains(deviation.Instance.Id)) continue;
                        var instance = deviation.Instance;
                        var xyz = (instance.Location as LocationPoint).Point;
                        // The deviation size is converted into feet, Revit's internal length unit.
                        // Inches divide by 12, millimetres by 304.8, centimetres by 30.48 and
                        // metres by 0.3048, while any other unit kind is left unchanged. For
                        // example, 152.4 mm becomes 0.5 ft.
                        var tagSize = deviation.DeviationSize;
                        if (settingModel.UnitType == UnitKind.Inches)
                            tagSize /= 12;
                        else if (settingModel.UnitType == UnitKind.FractionalInches)
                            tagSize /= 12;
                        else if (settingModel.UnitType == UnitKind.Millimeters)
                            tagSize /= 304.8;
                        else if (settingModel.UnitType == UnitKind.Centimeters)
                            tagSize /= 30.48;
                        else if (settingModel.UnitType == UnitKind.Meters)
                            tagSize /= .3048;
                        else if (settingModel.UnitType == UnitKind.MetersCentimeters)
                            tagSize /= .3048;
                        var reference = new Reference(instance);
                        // The tag is created with a leader, by category and horizontal, initially
                        // at the marker's location point.
                        var tag = IndependentTag.Create(document, uidoc.ActiveView.Id, reference, true, TagMode.TM_ADDBY_CATEGORY, TagOrientation.Horizontal, xyz);
                        // The tag head is moved 4 sizes right and 1.5 sizes up from the marker. A
                        // 0.5 ft size puts it 2 ft right and 0.75 ft up.
                        tag.TagHeadPosition = new XYZ(xyz.X + tagSize * 4, xyz.Y + tagSize * 1.5, xyz.Z);
                    }
                    // Regeneration before Commit brings the new tags and their head positions up
                    // to date in the document.
                    document.Regenerate();
                    transaction.Commit();
                }
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                var supplier = revitApplication != null ? revitApplication.Supplier : string.Empty;
                return ErrorHandler.HandleException(application, ex, Dratezo.Shared.Properties.Resources.LocateExistingPointsErrorTitle, string.Format(Dratezo.Shared.Properties.Resources.LocateExistingPointsErrorMessage, supplier));
            }
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            try
            {
                // The 3D-view check comes before the cache lookup, so a 3D view never stores a
                // cached answer.
                if (applicationData.ActiveUIDocument.ActiveView is View3D)
                {
                    return false;
                }

                // A cached answer is returned when present. Every later outcome in this block is
                // stored through AddToCache before it is returned.
                if (TryGetValue(out var available)) return available;
                if (!CheckDocumentUnitAndVersion(applicationData)) return AddToCache(false);
                var document = applicationData.ActiveUIDocument.Document;
                var revitApplication = GetExternalApplication<RevitApplication>(applicationData);
                if (revitApplication.Upgrader.NeedsUpgrade(document)) return AddToCache(false);
                // The unit kind passed here only affects how sizes are read; the test is simply
                // whether any group holds at least one deviation.
                if (DeviationGroup.FromDocument(document, UnitKind.FeetFractionalInches, revitApplication).Any(group => group.Deviations.Any()))
                    return AddToCache(true);
                return AddToCache(false);
            }
            catch
            {
                // ignored
            }

            // Any exception during the check makes the command unavailable without caching that
            // result.
            return false;
        }
    }
}
