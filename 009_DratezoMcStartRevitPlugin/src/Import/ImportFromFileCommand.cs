/*
 * Imports points from mcsImport.txt in the configured live folder into the active document.
 * Execute builds the document settings and the Design Point and Measurement Point groups, reads
 * the points already in the document, and passes both to ImportFromFile. ImportFromFile matches
 * each imported group to an existing group by name, then adds or updates points inside one
 * transaction. IsCommandAvailable builds the same file path and leaves the decision to the base
 * ImportAvailable check. Every failure is turned into a Result through
 * ErrorHandler.HandleException.
 */
namespace Dratezo.McStart.RevitPlugin.Import
{
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Dratezo.McStart.RevitPlugin.Settings;
    using Dratezo.Shared;
    using Dratezo.Shared.Import;
    using Dratezo.Shared.Points;
    using Dratezo.Shared.Properties;
    using Dratezo.Shared.Settings;
    using Dratezo.Shared.Utilities;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// The command that imports points from file
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ImportFromFileCommand : ImportCommandBase, IExternalCommand, IExternalCommandAvailability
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

                quasarelApplication = this.GetExternalApplication<RevitApplication>(activeUIApplication);
                var settingsModel = new SettingModel(activeDocument, quasarelApplication);

                // Design point numbering starts at the settings group's StartId, while measurement
                // points start at 1. The same array is then passed to FromDocument.
                this.PointProfiles = new[] { new PointGroup("Design Point", settingsModel.Group.StartId), new PointGroup("Measurement Point", 1) };
                // Existing points are read in the unit type stored in the document settings, not a
                // fixed unit.
                var existingPoints = PointGroup.FromDocument(activeDocument, settingsModel.UnitType, quasarelApplication, this.PointProfiles);

                return this.ImportFromFile(activeDocument, existingPoints, settingsModel, quasarelApplication);
            }
            catch (Exception ex)
            {
                // The supplier stays empty if the failure happened before GetExternalApplication
                // returned.
                var supplier = string.Empty;
                if (quasarelApplication != null)
                {
                    supplier = quasarelApplication.Supplier;
                }

                return ErrorHandler.HandleException(application, ex, Resources.ImportPointsFailedErrorTitle, string.Format(Resources.ImportPointsFailedErrorMessage, ex.Message, supplier));
            }
        }

        public override Result ImportFromFile(Document document, IEnumerable<PointGroup> pointGroups, SettingModelBase settings, RevitApplicationBase revitApplication)
        {
            // An empty group sequence counts as failure, the same as null input, and nothing is
            // read from disk.
            if (document == null || pointGroups == null || !pointGroups.Any())
            {
                return Result.Failed;
            }

            var app = document.Application;
            // The document's transformation is passed to ReadFileToPoints together with the
            // settings when the file is parsed.
            var activeDocumentTransformation = revitApplication.GetTransformationMatrix(document);

            string fileName;
            McIniFileBase iniFile;
            // Configuration errors are reported before any transaction starts, so nothing needs
            // rolling back.
            try
            {
                iniFile = revitApplication.IniFile;
                fileName = Path.Combine(iniFile.LiveFolder, "mcsImport.txt");
            }
            catch (Exception ex)
            {
                return ErrorHandler.HandleException(
                    app,
                    ex,
                    Resources.ConfigFileError,
                    string.Format(Resources.ConfigFileErrorMessage, revitApplication.Supplier, revitApplication.ProductName));
            }

            // All additions and updates share one transaction, so a run is either committed whole
            // or rolled back whole.
            using (var transaction = new Transaction(document, Resources.UpdateProjectButtonText))
            {
                try
                {
                    transaction.Start();

                    var pointSize = settings.PointSize;
                    var importPointGroups = base.ReadFileToPoints(fileName, app, settings, activeDocumentTransformation);
                    foreach (var importPointGroup in importPointGroups)
                    {
                        // SingleOrDefault throws if two existing groups share a name, which ends
                        // in rollback. Imported groups with no existing group of that name are
                        // skipped.
                        var pointGroup = pointGroups.SingleOrDefault(x => x.Name == importPointGroup.Name);
                        if (pointGroup != null)
                        {
                            // Single throws unless exactly one built-in symbol has the group's
                            // name. The symbol is looked up once per group, not once per point.
                            var symbol = revitApplication.BuiltInSymbols.Single(x => x.Name == importPointGroup.Name).GetFromDocument(document);

                            // Points are handled in ascending number order. For example, numbers
                            // 5, 2 and 9 in the file are processed as 2, 5, 9.
                            foreach (var point in importPointGroup.Points.OrderBy(x => x.Value.Number).Select(x => x.Value))
                            {
                                // The point number is the key: an unknown number creates a new
                                // element, and a known one is updated in place.
                                if (!pointGroup.Points.ContainsKey(point.Number))
                                {
                                    app.WriteJournalComment(string.Format("Adding point {0} X:{1} Y:{2} Z:{3}", point.Number, point.X, point.Y, point.Z), true);
                                    point.GroupName = pointGroup.Name;
                                    // Only new points take rotation and size from the settings;
                                    // updated points keep their own.
                                    point.Rotation = settings.Rotation;
                                    point.PointSize = pointSize;
                                    point.AddToDocument(document, symbol, Annotation.PointDescriptionToName, revitApplication, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);
                                }
                                else
                                {
                                    app.WriteJournalComment(string.Format("Updating point {0} X:{1} Y:{2} Z:{3}", point.Number, point.X, point.Y, point.Z), true);
                                    // Only description, number and coordinates are overwritten.
                                    // The number is the same value that was used as the lookup
                                    // key.
                                    var existingPoint = pointGroup.Points[point.Number];
                                    existingPoint.Description = point.Description;
                                    existingPoint.Number = point.Number;
                                    existingPoint.X = point.X;
                                    existingPoint.Y = point.Y;
                                    existingPoint.Z = point.Z;
                                    // Update reformats the annotation with the same coordinate
                                    // order and formats used for new points.
                                    existingPoint.Update(Annotation.PointDescriptionToName, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);
                                }
                            }
                        }
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The rollback discards every point already added or updated earlier in this
                    // run.
                    transaction.RollBack();
                    return ErrorHandler.HandleException(app, ex, Resources.ImportPointsFailedErrorTitle, string.Format(Resources.ImportPointsFailedErrorMessage, ex.Message, revitApplication.Supplier));
                }
            }

            // This line is reached only after a successful commit.
            return Result.Succeeded;
        }

        /// <summary>
        /// Checks whether the command is currently available
        /// </summary>
        /// <param name="applicationData">The command data</param>
        /// <param name="selectedCategories">The categories</param>
        /// <returns>Whether the command is currently available</returns>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            try
            {
                // This throws if the external application has not initialised, and the catch below
                // then returns false.
                var application = this.GetExternalApplication<RevitApplication>(applicationData);
                var iniFile = application.IniFile;
                var folder = iniFile.LiveFolder;
                // The path must match the one ImportFromFile reads, so availability reflects the
                // file that would actually be imported.
                var fileName = Path.Combine(folder, "mcsImport.txt");
                return base.ImportAvailable(applicationData, application.BuiltInSymbols, fileName);
            }
            catch (Exception)
            {
                /*
                 * The only exception that could occur is if IsCommandAvailable is called before our application's OnStartup is invoked.
                 * This is not expected, but if it does happen then we have bigger problems so just return false.
                 */
                return false;
            }
        }
    }
}
