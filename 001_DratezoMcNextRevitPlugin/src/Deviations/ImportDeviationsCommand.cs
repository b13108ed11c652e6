/*
 * Reads the live folder's deviations file into an ImportDeviationsModel, then places every
 * deviation in one transaction as an instance of the above- or below-tolerance type of the
 * deviation family. The deviation family is loaded first. A deviation always goes into the model's
 * all-points group and, when above tolerance, into the above-tolerance group as well. When the
 * model asks for measured points and has both their group and a family type, each design point
 * plus its shift is also written as a point. A read failure returns before the document is
 * touched; a placing failure rolls back everything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared;
using Dratezo.Shared.Import;
using Dratezo.Shared.Points;
using Dratezo.Shared.Settings;
using Dratezo.Shared.Utilities;
using Point = Dratezo.Shared.Points.Point;
using SharedResources = Dratezo.Shared.Properties.Resources;

namespace Dratezo.McNext.RevitPlugin.Deviations
{
    /// <summary>
    /// Imports the deviations file of the live folder (ImportDeviationsModel reads it): places each
    /// deviation as a deviation symbol, above or below tolerance, in the group of all points and,
    /// above tolerance, in the group of those only; with ImportMeasuredPoints it also places the
    /// measured points (design point plus deviation) in their point group.
    /// </summary>
    public class ImportDeviationsCommand : ImportCommandBase
    {
        /// <summary>
        /// "tpcImportDeviations.txt" for TPC, "mcImportDeviations.txt" otherwise.
        /// </summary>
        public static string ImportFileName(DratezoProduct product, McIniFileBase iniFile)
        {
            return Path.Combine(iniFile.LiveFolder, product == DratezoProduct.Tpc2013 ? "tpcImportDeviations.txt" : "mcImportDeviations.txt");
        }

        /// <summary>
        /// A prefix or shift renumbers as the point import does: prefix "P", number 7 and shift 100
        /// give "P107". Without both the number is kept.
        /// </summary>
        public static string MeasuredPointNumber(string number, string prefix, int shiftNumber)
        {
            // Only a zero shift together with a blank prefix keeps the number unchanged, so a
            // number that is not an integer survives only in that case.
            if (shiftNumber == 0 && string.IsNullOrWhiteSpace(prefix))
            {
                return number;
            }

            // Otherwise the number goes through Point.GetIntegerFromNumber; a null prefix formats
            // as nothing, so number 7, no prefix and shift 100 give "107".
            return string.Format("{0}{1}", prefix, Point.GetIntegerFromNumber(number) + shiftNumber);
        }

        public override Result ImportFromFile(Document document, IEnumerable<PointGroup> pointGroups, SettingModelBase settingModel, RevitApplicationBase revitApplicationBase)
        {
            // These casts have no try around them, so a caller passing other concrete types gets
            // an InvalidCastException instead of the error dialog.
            var revitApplication = (RevitApplication)revitApplicationBase;
            var settings = (SettingModel)settingModel;
            Application application = document.Application;
            // Computed once and handed to both the model and ImportMeasuredPoints, so deviations
            // and measured points map coordinates with the same transform.
            Transform transform = revitApplication.GetTransformationMatrix(document);
            ImportDeviationsModel model;
            try
            {
                string importFile = ImportFileName(revitApplication.Product, revitApplication.IniFile);
                application.WriteJournalComment($"Importing deviations from {importFile}", true);
                // FileShare.ReadWrite allows opening while another process still holds the file
                // for writing; true lets the reader detect the encoding from a byte order mark.
                using (var reader = new StreamReader(File.Open(importFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), true))
                {
                    model = new ImportDeviationsModel(reader, document, revitApplication, settings, transform);
                }
            }
            catch (Exception e)
            {
                // A read failure is reported here, before any transaction starts, so the document
                // stays unchanged.
                return ErrorHandler.HandleException(application, e, SharedResources.ImportPointsFailedErrorTitle,
                    string.Format(SharedResources.ImportPointsFailedErrorMessage, e.Message, revitApplication.Supplier));
            }

            using (var transaction = new Transaction(document, Resources.LoadDeviationTransaction))
            {
                try
                {
                    transaction.Start();
                    // Must come before the two symbol lookups, since it may load the family and
                    // duplicate the tolerance types that they look up.
                    DeviationGroup.LoadFamily(document, revitApplication);
                    FamilySymbol above = revitApplication.DeviationSymbolAboveTolerance.GetFromDocument(document);
                    FamilySymbol below = revitApplication.DeviationSymbolBelowTolerance.GetFromDocument(document);
                    foreach (Deviation deviation in model.Deviations)
                    {
                        // Every deviation takes the model's symbol size; AddToDocument converts it
                        // to feet when writing the parameter.
                        deviation.DeviationSize = model.DeviationSymbolSize;
                        // Each group keeps one deviation per number: an earlier one is replaced.
                        foreach (DeviationGroup group in new[] { model.GroupAllPoints, deviation.AboveTolerance ? model.GroupPointsAboveToleranceOnly : null })
                        {
                            // The null entry stands for no second group: deviations within
                            // tolerance, or a model without an above-tolerance group.
                            if (group == null) continue;
                            if (group.Deviations.TryGetValue(deviation.Number, out Deviation existing))
                            {
                                // The map is updated below after each placement, so a number
                                // repeated within the file also replaces the instance placed for
                                // it a moment earlier.
                                document.Delete(existing.Instance.Id);
                            }

                            // Each group gets its own copy because AddToDocument sets Instance and
                            // GroupName on the object it runs on; reusing one object would leave
                            // the first group's entry pointing at the second group's instance.
                            Deviation placed = deviation.Copy();
                            placed.AddToDocument(document, deviation.AboveTolerance ? above : below, group.Name);
                            group.Deviations[placed.Number] = placed;
                        }
                    }

                    // Runs inside the same transaction, so a failure among the measured points
                    // also undoes the deviations.
                    if (model.ImportMeasuredPoints && model.GroupMeasuredPoints != null && model.FamilyType != null)
                    {
                        ImportMeasuredPoints(document, revitApplication, model, transform);
                    }

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    // Undoes the family load, the deletions and the placements together.
                    transaction.RollBack();
                    return ErrorHandler.HandleException(application, e, Resources.LocateExistingDeviationsErrorTitle,
                        string.Format(SharedResources.ImportPointsFailedErrorMessage, e.Message, revitApplication.Supplier));
                }
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// The measured point of each deviation: the design point shifted by the deviation,
        /// renumbered by prefix and shift, added to the measured points group or updated there.
        /// </summary>
        private static void ImportMeasuredPoints(Document document, RevitApplication revitApplication, ImportDeviationsModel model, Transform transform)
        {
            McIniFileBase iniFile = revitApplication.IniFile;
            FamilySymbol symbol = model.FamilyType.GetFromDocument(document);
            PointGroup group = model.GroupMeasuredPoints;
            foreach (Deviation deviation in model.Deviations)
            {
                string number = MeasuredPointNumber(deviation.Number, model.Prefix, model.ShiftNumber);
                // Whether the renumbered point is already in the group decides below between
                // updating that element and adding a new one.
                bool exists = group.Points.TryGetValue(number, out Point point);
                if (!exists)
                {
                    // Only a new point takes the model's unit; an existing one keeps its own.
                    point = new Point(model.Unit, transform);
                }

                point.Number = number;
                point.GroupName = group.Name;
                point.Description = model.PointDescription;
                point.PointSize = model.SymbolSize;
                point.Corner = model.TextPosition;
                point.Rotation = model.UseRotationFromDesignPoint ? deviation.Rotation : model.Rotation;
                // The shift is added to the design point, e.g. X 10.000 with dX 0.012 gives
                // 10.012; Z gets dZ even when the comparison was 2D.
                point.X = deviation.X + deviation.DeltaX;
                point.Y = deviation.Y + deviation.DeltaY;
                point.Z = deviation.Z + deviation.DeltaZ;
                if (exists)
                {
                    point.Update(Annotation.PointNumber, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);
                }
                else
                {
                    point.AddToDocument(document, symbol, Annotation.PointNumber, revitApplication, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);
                    // Registering the new point lets a later deviation with the same measured
                    // number update it instead of adding a second element.
                    group.Points[number] = point;
                }

                // Rotation is applied last, once the instance exists, and is skipped for zero.
                if (point.Rotation != 0)
                {
                    point.Rotate(document.Application, point.Rotation);
                }
            }
        }
    }
}
