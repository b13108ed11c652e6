/*
 * Writes wizard-produced points into the Revit document and records where the group's numbering
 * continues. WritePointsToDocument first resolves the family symbol and the existing points of the
 * target group. It then adds or updates each model point, applying the wizard's renumbering,
 * offsets, rotation and annotation settings. Next, RemoveEmptyGroupSymbols deletes unused,
 * non-built-in types of that symbol's family. Finally, the setting model's group list and start
 * number are updated and saved. No transaction is opened here, so the document edits rely on one
 * the caller already has open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.McNext.RevitPlugin.Support;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
using Point = Dratezo.Shared.Points.Point;

namespace Dratezo.McNext.RevitPlugin.Commands
{
    public class WizardCommandBase : CommandBase
    {
        protected List<Point> WritePointsToDocument(RevitApplication revitApplication, Document document, Autodesk.Revit.ApplicationServices.Application application, SettingModel settingModel, UnitKind drawingUnits, WizardModelBase model, McIniFileBase iniFile)
        {
            var symbol = model.Symbol.GetFromDocument(document);
            var group = PointGroup.FromDocument(document, drawingUnits, revitApplication, model.GroupName, model.StartNumber, null);
            var points = new List<Point>();
            foreach (var point in model.Points)
            {
                // Renumbering only happens when a shift or prefix is set, and it changes the
                // model's own point objects. For example, prefix "A", sortable integer 12 and
                // shift 100 give number "A112".
                if (model.ShiftNumber != 0 || !string.IsNullOrWhiteSpace(model.Prefix))
                    point.Number = $"{model.Prefix}{point.SortableContiguousInteger + model.ShiftNumber}";
                // The possibly renumbered number decides the branch: a point is created when the
                // group has no point with that number, and otherwise the existing instance is
                // updated in place.
                if (!group.Points.ContainsKey(point.Number))
                {
                    application.WriteJournalComment($@"Adding point {point.Number} X:{point.X} Y:{point.Y} Z:{point.Z}", true);
                    point.Corner = model.Position;
                    point.GroupName = model.GroupName;
                    point.Rotation = model.Rotation;
                    point.PointSize = model.PointSize;
                    point.X += model.ShiftX;
                    point.Y += model.ShiftY;
                    // With ShiftZFixed the elevation is replaced rather than offset. For example,
                    // Z 5 with ShiftZ 2 gives 2 when fixed and 7 otherwise.
                    point.Z = model.ShiftZFixed ? model.ShiftZ : point.Z + model.ShiftZ;
                    point.AddToDocument(document, symbol, model.Annotation, revitApplication, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);
                    // A rotation of zero skips the rotate call entirely.
                    if (model.Rotation != 0)
                        point.Rotate(application, model.Rotation);
                    points.Add(point);
                }
                else
                {
                    application.WriteJournalComment($"Updating point {point.Number} X:{point.X} Y:{point.Y} Z:{point.Z}", true);
                    var existing = group.Points[point.Number];
                    existing.Description = point.Description;
                    existing.Number = point.Number;
                    existing.Corner = model.Position;
                    existing.GroupName = model.GroupName;
                    existing.Rotation = model.Rotation;
                    existing.PointSize = model.PointSize;
                    // The existing point's position is rebuilt from the incoming point plus the
                    // shift, so its previous coordinates are discarded.
                    existing.X = point.X + model.ShiftX;
                    existing.Y = point.Y + model.ShiftY;
                    existing.Z = model.ShiftZFixed ? model.ShiftZ : point.Z + model.ShiftZ;
                    existing.Update(model.Annotation, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);
                    if (model.Rotation != 0)
                        existing.Rotate(application, model.Rotation);
                    points.Add(existing);
                }
            }
            RemoveEmptyGroupSymbols(revitApplication, document, symbol);
            // The next free start is the highest sortable integer in the model points plus one, so
            // points 10 to 15 give 16. Max throws when model.Points is empty.
            var start = model.Points.Max(x => x.SortableContiguousInteger) + 1;
            if (!settingModel.Groups.Any(x => x.Name == model.GroupName))
                settingModel.Groups.Add(new PointGroup(model.GroupName, start));
            var modelGroup = settingModel.Groups.Single(x => x.Name == model.GroupName);
            // Math.Max stops a rerun with lower numbers from moving the group's start backwards.
            modelGroup.StartId = Math.Max(modelGroup.StartId, start);
            // If the currently selected group is not in the list, the selection falls back to the
            // group just written.
            if (!settingModel.Groups.Any(x => x.Name == settingModel.Group.Name))
                settingModel.Group = settingModel.Groups.Single(x => x.Name == model.GroupName);
            settingModel.Save();
            return points;
        }

        /// <summary>
        /// Gathers every type of the family that has no placed instance and whose name matches no
        /// built-in symbol name (compared case-insensitively). It collects them first and deletes
        /// them in a second loop, so the document changes only after enumeration has finished.
        /// </summary>
        private static void RemoveEmptyGroupSymbols(RevitApplication revitApplication, Document document, FamilySymbol familySymbol)
        {
            var toDelete = new List<FamilySymbol>();
            foreach (var symbol in from x in familySymbol.Family.GetFamilySymbolIds() select document.GetElement(x) into x select (FamilySymbol)x)
            {
                var collector = new FilteredElementCollector(document);
                collector.WherePasses(new FamilyInstanceFilter(document, symbol.Id));
                // A type is kept if any instance of it exists or if its name equals a built-in
                // symbol's name.
                if (collector.Any() || !revitApplication.BuiltInSymbols.All(x => x.Name.ToLower() != symbol.Name.ToLower())) continue;
                toDelete.Add(symbol);
            }

            foreach (var symbol in toDelete)
                document.Delete(symbol.Id);
        }
    }
}
