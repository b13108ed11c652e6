/*
 * Collects the marker groups used by the family instances the user has selected or picked. It then
 * runs a modal wizard over those groups and, unless the wizard is cancelled, writes the resulting
 * points into the document inside one transaction. Execute first loads the add-in, settings and
 * ini file. It then walks each chosen instance and its nested sub-components to gather distinct
 * marker groups, and hands these and the selection to a view model and window. IsCommandAvailable
 * enables the command only for a document with a supported unit and version, no pending upgrade
 * and at least one marker group, and caches the answer.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Dratezo.McNext.RevitPlugin.Commands;
using Dratezo.McNext.RevitPlugin.Markers;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.McNext.RevitPlugin.State;
using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.Shared;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
using Res = Dratezo.Shared.Properties.Resources;
using ResMcNext = Dratezo.McNext.RevitPlugin.Properties.Resources;

namespace Dratezo.McNext.RevitPlugin.Autoplace
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class AutoplaceMarkerCommand : WizardCommandBase, IExternalCommandAvailability, IExternalCommand
    {
	    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
	    {		    
            var application = commandData.Application.Application;
            RevitApplication externalApplication = null;
			AutoplaceMarkerWizardWindow window = null;
			UIDocument uiDocument;
			Document document;
			Settings.SettingModel settings;
			McIniFileBase iniFile;

			// Setup has its own handler so a failure here is reported as a configuration error
			// rather than a placement failure; externalApplication may still be null when that
			// catch runs.
			try
			{
				uiDocument = commandData.Application.ActiveUIDocument;
				document = uiDocument.Document;
                externalApplication = GetExternalApplication<RevitApplication>(commandData.Application);
	            settings = new SettingModel(document, externalApplication);
				iniFile = externalApplication.IniFile;
			}
			catch (Exception ex)
			{
				// Uses empty strings in the message when the add-in itself could not be resolved.
				var appSupplier = externalApplication != null ? externalApplication.Supplier : string.Empty;
				var appName = externalApplication != null ? externalApplication.ProductName : string.Empty;

				return ErrorHandler.HandleException(application, ex, Res.ConfigFileError,
					string.Format(Res.ConfigFileErrorMessage, appSupplier, appName));
			}

	        try
	        {
				var markerGroups = MarkerGroup.GetFromDocument(document);
	            var selectedMarkerGroups = new List<MarkerGroup>();

                IEnumerable<Element> elementsSelected;

                using (var defaultGeometryOptions = application.Create.NewGeometryOptions())
                {
                    defaultGeometryOptions.ComputeReferences = true;
                    defaultGeometryOptions.View = uiDocument.ActiveView; // Both Detail and Model Elements

                    // With nothing preselected the user is asked to pick elements; otherwise the
                    // current selection is narrowed to family instances.
                    if (!uiDocument.Selection.GetElementIds().Any())
                    { // no selected element....
                        // PickObjects runs at once and throws Revit's OperationCanceledException
                        // when the user aborts, which the handler below turns into
                        // Result.Cancelled; only the Select that maps references to elements is
                        // deferred.
                        elementsSelected = uiDocument.Selection.PickObjects(ObjectType.Element,
                            new DelegateFilter(x => x is FamilyInstance))
                                .Select(x => document.GetElement(x));
                    }
                    else { 
                    // If our selection using the context menu in the Model browser
                        elementsSelected = uiDocument.Selection.GetElementIds()
                                .Select(x => document.GetElement(x))
                                .Cast<Element>()
                                .Where(e => e is FamilyInstance);
                    }
                }

				// elementsSelected is a deferred LINQ query, so this loop and any later
				// enumeration look the elements up again.
				foreach (var revitElement in elementsSelected)
				{
					if (revitElement is FamilyInstance)
					{
						var instance = revitElement as FamilyInstance;

						// Instances whose type is a point symbol or either deviation symbol are
						// skipped, together with all their sub-components.
						if (Symbol.GetAllFromDocument(document).Any(x => x.Id == instance.GetTypeId()) ||
                            externalApplication.DeviationSymbolAboveTolerance.GetFromDocument(document).Id ==
						        instance.GetTypeId() || externalApplication.DeviationSymbolBelowTolerance
								.GetFromDocument(document).Id == instance.GetTypeId())
						{
							continue;
						}
					}

					// A stack gives a depth-first walk: each popped family instance pushes its
					// non-null sub-components until none remain.
					var queue = new Stack<Element>();

					queue.Push(revitElement);

					while (queue.Count > 0)
					{
						var elementOptimized = queue.Pop();
						var instance = elementOptimized as FamilyInstance;

						if (instance != null)
						{
							// SingleOrDefault throws if two marker groups share the instance's
							// type, and that exception reaches the general handler at the end of
							// Execute.
							var markerGroup = markerGroups.SingleOrDefault(x => x.Symbol.Id == instance.GetTypeId());
							// Contains keeps each group once even when many instances share a
							// type.
							if (markerGroup != null && !selectedMarkerGroups.Contains(markerGroup))
							{
								selectedMarkerGroups.Add(markerGroup);
							}

							if (instance != null && instance.GetSubComponentIds() != null)
							{
                                foreach (var subElement in instance.GetSubComponentIds()
                                    .Select(x => document.GetElement(x)))
								{
									if (subElement != null)
									{
										queue.Push(subElement);
									}
								}
							}
						}
					}
				}

				var autoplaceModel = new AutoplaceMarkerViewModel(document, settings, externalApplication, selectedMarkerGroups, elementsSelected, iniFile);

				var model = autoplaceModel.Model;

				window = new AutoplaceMarkerWizardWindow(autoplaceModel);
				// The handler closes the window first; only when the close is not cancelled does
				// it open a transaction and write the points held in model.
				autoplaceModel.RequestClose += (sender, e) =>
				{
					window.Close();

					if (!e.Cancel)
					{
						using (var transaction = new Transaction(document, ResMcNext.AutoInsertPointsButtonText))
						{
							try
							{
								transaction.Start();
								WritePointsToDocument(externalApplication, document,
									application, settings, (UnitKind)settings.UnitType, model, iniFile);
								transaction.Commit();
							}
							catch (Exception ex)
							{
								// Rolling back undoes anything written before the failure; the
								// error is reported here and does not change the command's result.
								transaction.RollBack();
								ErrorHandler.HandleException(application, ex, ResMcNext.AutoPlaceFailedErrorTitle,
									string.Format(ResMcNext.AutoPlaceFailedErrorMessage, ex.Message,
										externalApplication.Supplier));
							}
						}
					}
				};

				// Saving happens inside the RequestClose handler while the wizard runs, not after
				// this call returns.
				window.ShowDialog();

				return Result.Succeeded;
			}
			catch (Autodesk.Revit.Exceptions.OperationCanceledException)
			{
				return Result.Cancelled;
			}
			catch(Exception ex)
	        {
				return ErrorHandler.HandleException(application, ex, ResMcNext.AutoPlaceFailedErrorTitle,
				    string.Format(ResMcNext.AutoPlaceFailedErrorMessage, ex.Message, externalApplication.Supplier));
	        }
	        finally
	        {
				if(window != null)
					window.Activate();
			}
		}

		public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            try
            {
				bool result;
				// A cached answer skips all checks; each failing check stores false in the cache.
				if (TryGetValue(out result))
				{
					return result;
				}

				if (!CheckDocumentUnitAndVersion(applicationData))
				{
					return AddToCache(false);
				}

				var externalApplication = GetExternalApplication<RevitApplication>(applicationData);
				var document = applicationData.ActiveUIDocument.Document;

				if (externalApplication.Upgrader.NeedsUpgrade(document))
				{
					return AddToCache(false);
				}

	           return AddToCache(MarkerGroup.Any(document));
            }
            catch
            {
	            return false;
            }
        }
	}
}
