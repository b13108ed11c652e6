/*
 * Runs the auto-geometry wizard on a set of elements and, when the wizard closes without
 * cancelling and with at least one point, writes those points into the document inside a
 * transaction of its own. Execute first resolves the hosting RevitApplication, the active
 * document, the settings and the ini file, and reports a configuration error if any of these steps
 * throws. It then uses the current selection, or asks the user to pick elements, and hands the
 * elements to AutoGeometryViewModel. The view model's RequestClose event triggers the write.
 * IsCommandAvailable enables the command only after checks on the document, its upgrade state and
 * the built-in symbols.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using Dratezo.McNext.RevitPlugin.Commands;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Properties;
using Dratezo.Shared.Utilities;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratezo.McNext.RevitPlugin.AutoGeometry
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class AutoGeometryCommand : WizardCommandBase, IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Set to null before the try so the catch can tell whether the external application
            // was found; if it was not, supplier and product name fall back to empty strings.
            RevitApplication revitApplication = null;
            var uiApplication = commandData.Application;
            var application = uiApplication.Application;
            UIDocument uiDocument;
            Document document;
            SettingModel settings;
            McIniFileBase iniFile;
            try
            {
                revitApplication = GetExternalApplication<RevitApplication>(uiApplication);
                uiDocument = uiApplication.ActiveUIDocument;
                document = uiDocument.Document;
                settings = new SettingModel(document, revitApplication);
                iniFile = revitApplication.IniFile;
            }
            catch (Exception ex)
            {
                var supplier = (revitApplication != null) ? revitApplication.Supplier : string.Empty;
                var productName = (revitApplication != null) ? revitApplication.ProductName : string.Empty;
                return ErrorHandler.HandleException(application, ex, Dratezo.Shared.Properties.Resources.ConfigFileError, string.Format(Dratezo.Shared.Properties.Resources.ConfigFileErrorMessage, supplier, productName));
            }

            try
            {
                IEnumerable<Element> selectedElements;
                // The options are needed only while picking: the filter calls get_Geometry with
                // them, and PickObjects finishes inside this using block.
                using (var geometryOptions = application.Create.NewGeometryOptions())
                {
                    geometryOptions.ComputeReferences = true;
                    geometryOptions.View = uiDocument.ActiveView;
                    // With nothing preselected, the user picks elements, and only elements that
                    // return geometry for the active view can be picked. Cancelling the pick
                    // throws OperationCanceledException, which turns into Result.Cancelled below.
                    if (!uiDocument.Selection.GetElementIds().Any())
                    {
                        selectedElements = uiDocument.Selection.PickObjects(ObjectType.Element, new DelegateFilter(x => x.get_Geometry(geometryOptions) != null, null))
                            .Select(x => document.GetElement(x));
                    }
                    else
                    {
                        // Preselected elements are taken without the geometry filter. Both
                        // branches use a deferred Select, so the ids become elements only when the
                        // view model enumerates them.
                        selectedElements = uiDocument.Selection.GetElementIds()
                            .Select(x => document.GetElement(x));
                    }
                }

                var model = new AutoGeometryViewModel(document,
                    settings,
                    revitApplication,
                    selectedElements,
                    iniFile);

                var pointModel = model.Model;
                var window = new AutoGeometryWizardWindow(model);
                model.RequestClose += (sender, e) =>
                {
                    window.Close();
                    // The window is closed first. A cancelled wizard or an empty point list stops
                    // here and leaves the document unchanged.
                    if (e.Cancel || !pointModel.Points.Any()) return;

                    // The command runs in manual transaction mode, so the write needs its own
                    // transaction. The resource text becomes the transaction name.
                    using (var t = new Transaction(document, Properties.Resources.InsertPointsFromClipboardButtonText))
                    {
                        try
                        {
                            t.Start();
                            WritePointsToDocument(revitApplication, document, application, settings, (UnitKind)settings.UnitType, pointModel, iniFile);
                            t.Commit();
                        }
                        catch (Exception ex)
                        {
                            // A failed write rolls back the whole transaction and is reported.
                            // Execute still returns Succeeded, because this handler runs while
                            // ShowDialog is blocking.
                            t.RollBack();
                            ErrorHandler.HandleException(application,
                                ex,
                                Properties.Resources.AutoGeometryFailedErrorTitle,
                                string.Format(Properties.Resources.AutoGeometryFailedErrorMessage, ex.Message, revitApplication.Supplier));
                        }
                    }
                };

                window.ShowDialog();

                return Result.Succeeded;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Cancelled;
            }
            catch (Exception ex)
            {
                return ErrorHandler.HandleException(application,
                                                    ex,
                                                    Properties.Resources.AutoGeometryFailedErrorTitle,
                                                    string.Format(Properties.Resources.AutoGeometryFailedErrorMessage, ex.Message, revitApplication.Supplier));
            }
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            try
            {
                // If TryGetValue yields a stored value, it is returned at once; otherwise the
                // outcomes below pass through AddToCache.
                if (TryGetValue(out var result)) return result;

                if (!CheckDocumentUnitAndVersion(applicationData)) return AddToCache(false);

                var application = GetExternalApplication<RevitApplication>(applicationData);
                var document = applicationData.ActiveUIDocument.Document;

                if (application.Upgrader.NeedsUpgrade(document)) return AddToCache(false);

                var symbols = application.BuiltInSymbols;
                // At least one built-in symbol is required, and every symbol must exist in the
                // document; an empty list gives false.
                return AddToCache(symbols.Any() && symbols.All(symbol => symbol.ExistsInDocument(document)));
            }
            catch
            {
                // An exception gives false without going through AddToCache.
                return false;
            }
        }
    }
}
