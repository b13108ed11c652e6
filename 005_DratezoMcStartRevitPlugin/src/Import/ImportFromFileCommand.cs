/*
 * Imports points from mcsImport.txt in the live folder into the active document. Execute builds
 * the settings and the document's current Design Point and Measurement Point groups, then hands
 * them to ImportFromFile. ImportFromFile reads the file through ReadFileToPoints with the project
 * transform. Inside one Revit transaction it adds points whose numbers are new to a group and
 * updates those already present. Any exception in the transaction rolls back every change from
 * that run before being reported. Availability depends on ImportAvailable accepting the import
 * file and built-in symbols.
 */
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Dratezo.Shared.Utilities;
using Autodesk.Revit.Attributes;
using System.Linq;
using Autodesk.Revit.DB;
using Dratezo.Shared.Points;
using System.IO;
using Dratezo.McStart.RevitPlugin.Settings;
using Dratezo.Shared;
using Dratezo.Shared.Import;
using Dratezo.Shared.Settings;

namespace Dratezo.McStart.RevitPlugin.Import
{
    using Properties = Dratezo.Shared.Properties;

    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ImportFromFileCommand : ImportCommandBase, IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// implementation of Revits IExternalCommand interface.
        /// activates the Import Points from file button
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns>Result</returns>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Application application = null;
            RevitApplication revitApplication = null;
            try
            {
                UIApplication uiApplication = commandData.Application;
                Document document = uiApplication.ActiveUIDocument.Document;
                application = uiApplication.Application;
                revitApplication = CommandBase.GetExternalApplication<RevitApplication>(uiApplication);
                // Unlike in the export commands, the settings are built without a dedicated catch,
                // so a configuration error gets the generic import-failure message.
                SettingModel settings = new(document, revitApplication);
                // Design points start at the configured start id and measurement points at 1.
                PointGroup[] acceptedPointGroups = [
                    new("Design Point", settings.Group.StartId), new("Measurement Point", 1)
                ];
                // Existing points are read in the unit type taken from the settings rather than a
                // fixed unit.
                IEnumerable<PointGroup> pointGroups = PointGroup.FromDocument(document, settings.UnitType, revitApplication, acceptedPointGroups);

                return ImportFromFile(document, pointGroups, settings, revitApplication);
            }
            catch (Exception exception)
            {
                string supplier = string.Empty;
                if (revitApplication is not null)
                {
                    supplier = revitApplication.Supplier;
                }
                return ErrorHandler.HandleException(application, exception,
                    Properties.Resources.ImportPointsFailedErrorTitle, string.Format(Properties.Resources.ImportPointsFailedErrorMessage, exception.Message, supplier));
            }
        }

        /// <summary>
        /// Revit 2021 & higher implementation of Revits IExternalCommandAvailability interface.
        /// checks if there is a pointgroup on an output file (importFile).
        /// </summary>
        /// <param name="applicationData"></param>
        /// <param name="selectedCategories"></param>
        /// <returns>bool</returns>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            try
            {
                // Any failure resolving the application, reading the live folder or checking the
                // file makes the command unavailable rather than throwing into Revit.
                var revitApplication = CommandBase.GetExternalApplication<RevitApplication>(applicationData);
                string importFile = Path.Combine(revitApplication.IniFile.LiveFolder, @"mcsImport.txt");
                return ImportAvailable(applicationData, revitApplication.BuiltInSymbols, importFile);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Imports Points from <paramref name="pointGroups"/> 
        /// </summary>
        /// <param name="document"></param>
        /// <param name="pointGroups"></param>
        /// <param name="settings"></param>
        /// <param name="revitApplication"></param>
        /// <returns>Result</returns>
        public override Result ImportFromFile(Document document, IEnumerable<PointGroup> pointGroups,
            SettingModelBase settings, RevitApplicationBase revitApplication)
        {
            // A null document, a null group sequence or an empty one ends the import with Failed
            // before the file is read.
            if (document is null || pointGroups is null || !pointGroups.Any())
            {
                return Result.Failed;
            }

            Application application = document.Application;

            // The transform is obtained before the transaction and passed to ReadFileToPoints
            // together with the settings.
            Transform transformationMatrix = revitApplication.GetTransformationMatrix(document);

            string importFile;
            McIniFileBase iniFile;
            try
            {
                iniFile = revitApplication.IniFile;
                importFile = Path.Combine(iniFile.LiveFolder, @"mcsImport.txt");
            }
            catch (Exception exception)
            {
                return ErrorHandler.HandleException(application, exception, Properties.Resources.ConfigFileError,
                    string.Format(Properties.Resources.ConfigFileErrorMessage, revitApplication.Supplier, revitApplication.ProductName));
            }

            // All adds and updates share this single transaction, so on any exception none of the
            // file's changes remain.
            using (Transaction t = new(document, Properties.Resources.UpdateProjectButtonText))
            {
                try
                {
                    t.Start();

                    double pointSize = settings.PointSize;
                    // Imported groups whose name matches no document group are skipped.
                    // SingleOrDefault throws if two document groups share the name, which rolls
                    // the import back.
                    foreach (var importPointGroup in ReadFileToPoints(importFile, application, settings, transformationMatrix))
                    {
                        var pointGroup = pointGroups.SingleOrDefault(x => x.Name == importPointGroup.Name);
                        if (pointGroup is not null)
                        {
                            // Single throws when no built-in symbol, or more than one, has the
                            // group's name, which also rolls back the whole import.
                            var symbol = revitApplication.BuiltInSymbols.Single(x => x.Name == importPointGroup.Name).GetFromDocument(document);
                            // Points are handled in ascending number order and matched by number.
                            // For example, a document group holding 1 and 2 and a file holding 2
                            // and 3 updates 2 and adds 3.
                            foreach (var point in importPointGroup.Points.OrderBy(x => x.Value.Number).Select(x => x.Value))
                            {
                                if (!pointGroup.Points.ContainsKey(point.Number))
                                {
                                    application.WriteJournalComment(string.Format("Adding point {0} X:{1} Y:{2} Z:{3}", point.Number, point.X, point.Y, point.Z), true);
                                    // A new point takes the document group's name and the
                                    // settings' rotation and point size. It is then placed with
                                    // the group's symbol and the ini file's coordinate order and
                                    // formats.
                                    point.GroupName = pointGroup.Name;
                                    point.Rotation = settings.Rotation;
                                    point.PointSize = pointSize;
                                    point.AddToDocument(document, symbol, Annotation.PointNumber, revitApplication, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);
                                }
                                else
                                {
                                    application.WriteJournalComment(string.Format("Updating point {0} X:{1} Y:{2} Z:{3}", point.Number, point.X, point.Y, point.Z), true);
                                    // An existing point is edited in place rather than re-added.
                                    // Its description, number and coordinates are overwritten,
                                    // then Update refreshes its point-number annotation with the
                                    // ini formats.
                                    var pt = pointGroup.Points[point.Number];
                                    pt.Description = point.Description;
                                    pt.Number = point.Number;
                                    pt.X = point.X;
                                    pt.Y = point.Y;
                                    pt.Z = point.Z;
                                    pt.Update(Annotation.PointNumber, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);
                                }
                            }
                        }
                    }
                    t.Commit();
                }
                catch (Exception exception)
                {
                    // Rolls back every point added or updated so far in this run before the error
                    // is shown.
                    t.RollBack();
                    return ErrorHandler.HandleException(application, exception, Properties.Resources.ImportPointsFailedErrorTitle,
                        string.Format(Properties.Resources.ImportPointsFailedErrorMessage, exception.Message, revitApplication.Supplier));
                }
            }
            // This is also reached when the file yields no matching group, in which case the
            // commit applied no changes.
            return Result.Succeeded;
        }
    }
}
