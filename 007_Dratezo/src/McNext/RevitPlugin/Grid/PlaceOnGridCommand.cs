/*
 * Finds each crossing between pairs of grid lines in the active document, makes a point at each
 * one on the active view's level, and opens a wizard so the user can adjust the points and write
 * them. Execute first reads settings, units, the transform and the ini file. It then checks
 * whether grid names can serve as point numbers, builds the points in a second walk over the same
 * pairs, and hands them to the view model. The points are written to the document when the wizard
 * closes, inside one Revit transaction.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McNext.RevitPlugin.Commands;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
using Point = Dratezo.Shared.Points.Point;

namespace Dratezo.McNext.RevitPlugin.Grid;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class PlaceOnGridCommand : WizardCommandBase, IExternalCommand, IExternalCommandAvailability
{
	#region Private

	/// <summary>
	/// Accepts 0 to 50 letters or underscores and nothing else, so "A" and "AB_" match while "A1",
	/// "12" or "A-2" do not; the empty string also matches.
	/// </summary>
	private static readonly Regex RegexPrefix = new(@"^[a-zA-Z_]{0,50}$", RegexOptions.Compiled);

	#endregion

	#region Public

	public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
	{
		Document document;
		SettingModel settingModel;
		UnitKind drawingUnits;
		Transform xform;
		McIniFileBase iniFile;
		// Starts as null so the catch below can still read Supplier and ProductName through null
		// checks.
		RevitApplication revitApplication = null;
		var uiApplication = commandData.Application;
		var application = uiApplication.Application;
		double elevation = 0;
		try
		{
			revitApplication = GetExternalApplication<RevitApplication>(uiApplication);
			document = commandData.Application.ActiveUIDocument.Document;
			settingModel = new SettingModel(document, revitApplication);
			drawingUnits = (UnitKind)settingModel.UnitType;
			xform = revitApplication.GetTransformationMatrix(document);
			iniFile = revitApplication.IniFile;
			// Without a view level the points stay at elevation 0.
			if (commandData.View?.GenLevel != null)
				elevation = commandData.View.GenLevel.ProjectElevation;
		} 
		catch (Exception exception)
		{
			// A setup failure is reported as a configuration error and its result is returned, so
			// the wizard never opens with missing settings.
			var supplier = revitApplication?.Supplier ?? string.Empty;
			var productName = revitApplication?.ProductName ?? string.Empty;
			return ErrorHandler.HandleException(application, exception, Dratezo.Shared.Properties.Resources.ConfigFileError,
				string.Format(Dratezo.Shared.Properties.Resources.ConfigFileErrorMessage, supplier, productName));
		}
		try
		{
			var pointGroup = new PointGroup(settingModel.Group.Name, settingModel.Group.StartId);
			
			var collector = new FilteredElementCollector(document);
			collector.WherePasses(new ElementClassFilter(typeof(Autodesk.Revit.DB.Grid)));
			// Sorting by name fixes which grid of each pair is grid1 and which is grid2, and that
			// decides the order of the two names in labels.
			var grids = collector.Cast<Autodesk.Revit.DB.Grid>().OrderBy(x => x.Name).ToList();

			// Find the combinations that produce unique sets of two, ignoring which element is 1st or 2nd
			grids.Combinations<Autodesk.Revit.DB.Grid>(2);

			// Grid names become point numbers only if every crossing pair passes the checks below;
			// one failure switches the whole run to sequential numbering.
			var useGridNames = true;
			for (int idx = 0; idx < grids.Count; idx++)
			{
				for (int jdx = idx + 1; jdx < grids.Count; jdx++)
				{
					var grid1 = grids[idx];
					var grid2 = grids[jdx];

					// Is there an intersection between gridA and gridB?
					var compResult = grid1.Curve.Intersect(grid2.Curve, out var intersectionResults);
					if (compResult == SetComparisonResult.Overlap)
					{
						if (intersectionResults.Size > 1)
						{
							// More than one crossing would give the same grid-name label twice
							useGridNames = false;
							break;
						}

						// Exactly one of the two names must parse as an integer, so a pair such as
						// 3 and B passes, while 3 and 4, or B and C, fail.
						var number1IsNumeric = int.TryParse(grid1.Name, out _);
						var number2IsNumeric = int.TryParse(grid2.Name, out _);
						if (number1IsNumeric == number2IsNumeric)
						{
							// Both labels numeric or both non-numeric, grid prefix required
							useGridNames = false;
							break;
						}

						var prefix1Match = RegexPrefix.IsMatch(grid1.Name);
						var prefix2Match = RegexPrefix.IsMatch(grid2.Name);
						if (!prefix1Match && !prefix2Match)
						{
							// No prefix on either grid label, grid prefix required
							useGridNames = false;
							break;
						}
					}
				}
			}

			// Sequential numbers start at the group's start id and grow by one per crossing, in
			// pair order: a start of 100 gives 100, 101, 102.
			var pointNumber = pointGroup.StartId;
			for (var idx = 0; idx < grids.Count; idx++)
			{
				for (int jdx = idx + 1; jdx < grids.Count; jdx++)
				{
					var grid1 = grids[idx];
					var grid2 = grids[jdx];

					// Is there an intersection between gridA and gridB?
					var compResult = grid1.Curve.Intersect(grid2.Curve, out var intersectionResults);
					if (compResult == SetComparisonResult.Overlap)
					{
						if (useGridNames)
						{
							foreach (IntersectionResult result in intersectionResults)
							{
								// The label puts the later-sorted name first: if 3 sorts before B,
								// the point is numbered B3 and described B-3. X and Y come from
								// the crossing and Z from the view level.
								var pt = new Point((UnitKind)settingModel.UnitType, xform)
								{
									Number = grid2.Name + grid1.Name,
									Description = grid2.Name + "-" + grid1.Name,
									Location = new XYZ(result.XYZPoint.X, result.XYZPoint.Y, elevation)
								};
								pointGroup.Points.Add(pt.Number, pt);
							}
						}
						else
						{
							foreach (IntersectionResult result in intersectionResults)
							{
								var pt = new Point((UnitKind)settingModel.UnitType, xform)
								{
									Number = pointNumber++.ToString(),
									Description = (grid2.Name + "-" + grid1.Name),
									Location = new XYZ(result.XYZPoint.X, result.XYZPoint.Y, elevation)
								};
								pointGroup.Points.Add(pt.Number, pt);
							}
						}
					}
				}
			}

			// The useGridNames flag picks the wizard's starting sort option.
			var viewModel = new PlaceOnGridViewModel(document, settingModel, revitApplication, pointGroup, iniFile, useGridNames);
			var model = viewModel.Model;
			var window = new PlaceOnGridWizardWindow(viewModel);
			// Nothing is written if the wizard was cancelled or the model holds no points.
			viewModel.RequestClose += (sender, e) =>
			{
				window.Close();
				if (e.Cancel || !model.Points.Any())
					return;

				using var transaction = new Transaction(document, Dratezo.McNext.RevitPlugin.Properties.Resources.InsertPointsFromClipboardButtonText);
				try
				{
					// All points are written inside one transaction, so a failure rolls back every
					// element placed so far.
					transaction.Start();
					WritePointsToDocument(revitApplication, document, application, settingModel, drawingUnits, model, iniFile);
					transaction.Commit();
				}
				catch (Exception exception)
				{
					transaction.RollBack();
					ErrorHandler.HandleException(application, exception, Resources.PlaceOnGridFailedErrorTitle,
						string.Format(Resources.PlaceOnGridFailedErrorMessage, exception.Message, revitApplication.Supplier));
				}
			};
			window.ShowDialog();
		}
		catch (Exception exception)
		{
			// Failures after setup are shown to the user, but Revit is still told the command
			// succeeded.
			ErrorHandler.HandleException(application, exception, Resources.PlaceOnGridFailedErrorTitle,
				string.Format(Resources.PlaceOnGridFailedErrorMessage, exception.Message, revitApplication.Supplier));
		}
		return Result.Succeeded;
	}

	/// <summary>
	/// A cached answer is returned when one exists; otherwise each check below stores its outcome
	/// through AddToCache.
	/// </summary>
	public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
	{
		try
		{
			if (TryGetValue(out bool isAvailable))
				return isAvailable;
			if (!CheckDocumentUnitAndVersion(applicationData))
				return AddToCache(false);

			var externalApplication = GetExternalApplication<RevitApplication>(applicationData);
			var symbols = externalApplication.BuiltInSymbols;
			var document = applicationData.ActiveUIDocument.Document;
			var upgrader = externalApplication.Upgrader;
			// The command is disabled if the document needs an upgrade, if there are no built-in
			// symbols, or if any of them is missing from the document.
			if (upgrader.NeedsUpgrade(document))
				return AddToCache(false);
			if (!symbols.Any())
				return AddToCache(false);
			if (symbols.Any(familySymbol => !familySymbol.ExistsInDocument(document)))
				return AddToCache(false);

			var collector = new FilteredElementCollector(document);
			collector.WherePasses(new ElementClassFilter(typeof(Autodesk.Revit.DB.Grid)));
			// The command is enabled only if the document holds at least one grid.
			return AddToCache(collector.Any());
		}
		catch
		{
			// Errors return false without calling AddToCache.
			return false;
		}
	}

	#endregion
}
