/*
 * Finds where pairs of grids in the active document cross and builds a point group with one point
 * per crossing, then opens a wizard where the user adjusts the points before they are placed. The
 * first try block gathers the settings, drawing unit, transform, ini file and the elevation of the
 * view's level, and reports any failure as a configuration error. A first pass over the grid pairs
 * decides whether points take the two grid names or sequential numbers, and a second pass creates
 * the points. When the wizard closes, a handler writes the chosen points in one transaction.
 * IsCommandAvailable caches whether the document is ready and contains at least one grid.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McNext.RevitPlugin.Commands;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.McNext.RevitPlugin.Utilities;
using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections;
using Point = Dratezo.Shared.Points.Point;
using SharedResources = Dratezo.Shared.Properties.Resources;

namespace Dratezo.McNext.RevitPlugin.Grid
{
	using Grid = Autodesk.Revit.DB.Grid;

	/// <summary>
	/// Manual transaction mode: the command opens its own Transaction in the close handler, so
	/// nothing is written before the wizard finishes.
	/// </summary>
	[Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
	public class PlaceOnGridCommand : WizardCommandBase, IExternalCommand, IExternalCommandAvailability
	{
		/// <summary>
		/// Matches names of up to 50 ASCII letters or underscores, such as "B" or "AA"; it tests
		/// the lettered half of a grid pair.
		/// </summary>
		private static readonly Regex RegexPrefix = new Regex("^[a-zA-Z_]{0,50}$", RegexOptions.Compiled);
		
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			Document document;
			SettingModel settingModel;
			UnitKind drawingUnits;
			Transform transformationMatrix;
			McIniFileBase iniFile;
			// Stays 0 when the view has no level, and every point then sits at elevation 0.
			double projectElevation = 0d;
			RevitApplication externalApplication = null;
			UIApplication uiApplication = commandData.Application;
			Application application = uiApplication.Application;
			try
			{
                // Fetched first so that the catch below can name the supplier and product if a
                // later step throws.
                externalApplication = CommandBase.GetExternalApplication<RevitApplication>(uiApplication);
                document = commandData.Application.ActiveUIDocument.Document;
                settingModel = new SettingModel(document, externalApplication);
				drawingUnits = (UnitKind) settingModel.UnitType;
				transformationMatrix = externalApplication.GetTransformationMatrix(document);
                iniFile = externalApplication.IniFile;				
				if (commandData.View != null && commandData.View.GenLevel != null)
				{
					projectElevation = commandData.View.GenLevel.ProjectElevation;
				}
			}
			catch (Exception e)
			{
				// Blank when the lookup of the external application itself failed.
				string supplier = externalApplication != null ? externalApplication.Supplier : string.Empty;
				string productName = externalApplication != null ? externalApplication.ProductName : string.Empty;
				return ErrorHandler.HandleException(application, e, SharedResources.ConfigFileError, string.Format(SharedResources.ConfigFileErrorMessage, supplier, productName));
			}

			try
			{				
				PointGroup pointGroup = new PointGroup(settingModel.Group.Name, settingModel.Group.StartId);
				FilteredElementCollector filteredElementCollector = new FilteredElementCollector(document);
				filteredElementCollector.WherePasses(new ElementClassFilter(typeof(Grid)));
				// Sequential numbering continues from the group's start id, so StartId 10 and
				// three crossings give 10, 11 and 12.
				int nextNumber = pointGroup.StartId;
	
				System.Collections.Generic.IEnumerable<Grid[]> gridCombinations = filteredElementCollector.Cast<Grid>().ToList<Grid>().Combinations(2);

				bool useGridNumbering = true;
				// Grid numbering holds only if every crossing pair crosses once and has one numeric
				// and one lettered name, like "3" and "B". The first pair that fails this, for
				// example "3" and "4", switches to sequential numbers.
				foreach (Grid[] gridCombination in gridCombinations)
				{
					Grid grid1 = gridCombination[0];
					Grid grid2 = gridCombination[1];
					IntersectionResultArray intersectionResultArray;
					if (grid1.Curve.Intersect(grid2.Curve, out intersectionResultArray) == SetComparisonResult.Overlap)
					{
						// A grid pair that crosses twice would produce two points with the same
						// concatenated name, so sequential numbering is used instead.
						if (intersectionResultArray.Size > 1)
						{
							useGridNumbering = false;
							break;
						}
						int number;
						// Either order is accepted. The name keeps the pair's order, so "3" and
						// "B" give "3B", while "B" and "3" give "B3".
						if (int.TryParse(grid1.Name, out number))
						{
							if (!int.TryParse(grid2.Name, out number) && Regex.IsMatch(grid2.Name, RegexPrefix.ToString()))
							{
								continue;
							}
						}
						else if (int.TryParse(grid2.Name, out number) && !int.TryParse(grid1.Name, out number) && Regex.IsMatch(grid1.Name, RegexPrefix.ToString()))
						{
							continue;
						}
						useGridNumbering = false;
						break;
					}
				}
				foreach (Grid[] gridCombination in gridCombinations)
				{
					Grid grid1 = gridCombination[0];
					Grid grid2 = gridCombination[1];
					IntersectionResultArray intersectionResultArray;
					if (grid1.Curve.Intersect(grid2.Curve, out intersectionResultArray) == SetComparisonResult.Overlap)
					{
						foreach (IntersectionResult intersectionResult in intersectionResultArray)
						{							
							Point point = new Point((UnitKind) settingModel.UnitType, transformationMatrix);							
							if (useGridNumbering)
							{
								point.Number = string.Format("{0}{1}", grid1.Name, grid2.Name);
							}
							else
							{
								point.Number = (nextNumber++).ToString();
							}							
							// X and Y come from the crossing and Z is replaced by the level
							// elevation, so every point lies at the height of the view's level.
							point.Location = new XYZ(intersectionResult.XYZPoint.X, intersectionResult.XYZPoint.Y, projectElevation);
							point.Description = string.Format(Resources.GridIntersectionPointDescription, grid1.Name, grid2.Name);
							// Add throws on a repeated number. The outer catch then reports it and
							// no wizard opens.
							pointGroup.Points.Add(point.Number, point);
						}
					}
				}
				// useGridNumbering is passed on so that the sort-order page defaults to grid order
				// when grid names were used.
				PlaceOnGridViewModel viewModel = new PlaceOnGridViewModel(document, settingModel, externalApplication, pointGroup, iniFile, useGridNumbering);
				// Captured before the window opens, so the handler reads the points as the user
				// left them.
				var model = viewModel.Model;
				PlaceOnGridWizardWindow wizardWindow = new PlaceOnGridWizardWindow(viewModel);

				// Closes the window first, then writes nothing when the request was cancelled or
				// no points remain.
				void handler(object sender, CancelEventArgs e)
				{
					wizardWindow.Close();
					if (e.Cancel || !model.Points.Any())
					{
						return;
					}
					// All points go into one transaction, so a failure partway through rolls back
					// every point.
					using (Transaction transaction = new Transaction(document, Resources.InsertPointsFromClipboardButtonText))
					{
						try
						{							
							transaction.Start();							
							WritePointsToDocument(externalApplication, document, application, settingModel, drawingUnits, model, iniFile);
							transaction.Commit();
						}
						catch (Exception ex)
						{
							transaction.RollBack();
							ErrorHandler.HandleException(application, ex, Resources.PlaceOnGridFailedErrorTitle, string.Format(Resources.PlaceOnGridFailedErrorMessage, ex.Message, externalApplication.Supplier));
						}
					}
				}


				// Subscribed before ShowDialog, which blocks until the window closes.
				viewModel.RequestClose += handler;	
				wizardWindow.ShowDialog();
			}
			catch (Exception e)
			{
				// Errors are reported here, and the command still returns Succeeded.
				ErrorHandler.HandleException(application, e, Resources.PlaceOnGridFailedErrorTitle, string.Format(Resources.PlaceOnGridFailedErrorMessage, e.Message, externalApplication.Supplier));
			}
			return Result.Succeeded;
		}

		public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
		{
			try
			{
				// A cached answer is returned at once. Each later check stores its result through
				// AddToCache.
				if (base.TryGetValue(out var v))
				{
					return v;
				}
				if (!CheckDocumentUnitAndVersion(applicationData))
                {
                    return AddToCache(false);
                }
				var revitApplication = CommandBase.GetExternalApplication<RevitApplication>(applicationData);
				var symbols = revitApplication.BuiltInSymbols;
				var document = applicationData.ActiveUIDocument.Document;
                if (revitApplication.Upgrader.NeedsUpgrade(document))
                {
                    return AddToCache(false);
                }
                if (!symbols.Any<Symbol>())
				{
                    return AddToCache(false);
                }
				// A single built-in symbol that is not loaded in the document disables the
				// command.
				if (symbols.Any<Symbol>((Symbol familySymbol) => !familySymbol.ExistsInDocument(document)))
				{
                    return AddToCache(false);
                }
				FilteredElementCollector filteredElementCollector = new FilteredElementCollector(document);
				filteredElementCollector.WherePasses(new ElementClassFilter(typeof(Grid)));
                // The command is enabled only when the document holds at least one grid.
                return AddToCache(filteredElementCollector.Any<Element>());
            }
			catch
			{}
			// An exception in any check disables the command, and this false is not cached.
			return false;
		}
	}
}
