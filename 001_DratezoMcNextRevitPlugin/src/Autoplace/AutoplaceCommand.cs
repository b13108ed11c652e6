/*
 * Copies points placed on one family instance onto every other instance of the same family type,
 * then lets the user finish them in a wizard. Execute has the user pick an instance, which Isolate
 * shows alone in the active view, and runs the top-right placement command on it. It then maps
 * each placed point through the picked instance's inverse transform and each other instance's
 * transform into world coordinates in the configured unit, and numbers the copies after the placed
 * points. Isolate records category and element visibility in the two dictionaries, and Restore,
 * called from Execute's finally block once setup has succeeded, reads them back to undo the
 * isolation.
 */
namespace Dratezo.McNext.RevitPlugin.Autoplace
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using Autodesk.Revit.Attributes;
	using Autodesk.Revit.DB;
	using Autodesk.Revit.DB.Events;
	using Autodesk.Revit.UI;
	using Autodesk.Revit.UI.Events;
	using McNext.RevitPlugin.Commands;
	using McNext.RevitPlugin.Placement;
	using McNext.RevitPlugin.Properties;
	using McNext.RevitPlugin.Settings;
	using McNext.RevitPlugin.State;
	using Dratezo.Shared;
	using Dratezo.Shared.MVVM;
	using Dratezo.Shared.Points;
	using Dratezo.Shared.Utilities;

	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class AutoplaceCommand : WizardCommandBase, IExternalCommandAvailability, IExternalCommand
	{
		/// <summary>
		/// Ids of elements that Isolate hid one by one so that Restore can unhide them; every value
		/// stored is true and only the keys are read.
		/// </summary>
		Dictionary<ElementId, bool> originalElementVisibilty;
		/// <summary>
		/// Category name mapped to whether that category was visible in the active view before
		/// Isolate hid it; Restore sets each category back from these values.
		/// </summary>
		Dictionary<string, bool> originalVisibilty;

		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			var uiApplication = commandData.Application;
			var application = uiApplication.Application;
			RevitApplication revitApplication = null;
			AutoplaceWizardWindow window = null;
			SettingModel settings;
			Document document;
			McIniFileBase iniFile;
			Category category;
			UIDocument activeUIDocument;
			Transform transformationMatrix;
			// Both start at the group's first point number: the temporary one advances as copies
			// are numbered, and the permanent one is written back when no point was placed.
			int firstPointNumberTemporary;
			int firstPointNumberPerm;

			try
			{
				activeUIDocument = uiApplication.ActiveUIDocument;
				document = activeUIDocument.Document;
				revitApplication = Dratezo.Shared.Utilities.CommandBase.GetExternalApplication<RevitApplication>(uiApplication);
				settings = new SettingModel(document, revitApplication);

				category = settings.Symbol.GetFromDocument(document).Category;

				iniFile = revitApplication.IniFile;

				// Used below to take copied points from model coordinates to world coordinates.
				transformationMatrix = revitApplication.GetTransformationMatrix(document);

				firstPointNumberTemporary = settings.Group.StartId;
				firstPointNumberPerm = settings.Group.StartId;
			}
			catch (System.Exception ex)
			{
				// revitApplication may still be null if its lookup failed, so supplier and product
				// name fall back to empty text.
				var supplier = revitApplication != null ? revitApplication.Supplier : string.Empty;
				var productName = revitApplication != null ? revitApplication.ProductName : string.Empty;
				return ErrorHandler.HandleException(application, ex, Dratezo.Shared.Properties.Resources.ConfigFileError, string.Format(Dratezo.Shared.Properties.Resources.ConfigFileErrorMessage, supplier, productName));
			}

			try
			{
				// The point symbol's category is passed as the one not to hide, so placed points
				// stay visible beside the picked instance; a null result means the pick was
				// cancelled and the method ends with Cancelled.
				Element element = this.Isolate(activeUIDocument, new[] { category });

				if (element != null)
				{
					var baseCommand = new PlaceTopRightCommand();
					// Lets the user place points on the isolated instance; its PlacementResult is
					// read below, and any result other than Succeeded is passed straight back.
					var baseResult = baseCommand.Execute(commandData, ref message, elements);

					if (baseResult != Result.Succeeded)
					{
						return baseResult;
					}

					if (element is FamilyInstance == false)
					{
						throw new System.InvalidOperationException(Resources.NoFamilyInstanceError);
					}

					var instance = (FamilyInstance)element;
					var it = instance.GetTotalTransform();

					// For an instance at Z 0 on a level, the level elevation is added to the
					// transform origin, so an instance on a level at 10 ft is lifted 10 ft; each
					// target instance gets the same correction below.
					if (instance.LevelId != null)
					{
						if (instance.Location is LocationPoint locationPoint && locationPoint.Point.Z == 0)
						{
							Level levelElement = instance.Document.GetElement(instance.LevelId) as Level;
							it.Origin = it.Origin.Add(new XYZ(0, 0, levelElement.Elevation));
						}
					}

					var collector = new FilteredElementCollector(document);
					collector.WherePasses(new FamilyInstanceFilter(document, instance.Symbol.Id));

					// The picked instance is in this collector too, so a count of one leaves
					// nothing to copy to; the element goes into the set Revit highlights on
					// failure.
					if (collector.Count() <= 1)
					{
						message = Resources.OnlyOneInstanceExists;
						elements.Insert(element);
						return Result.Failed;
					}

					var pointGroup = baseCommand.PlacementResult;

					if (pointGroup.Points.Count > 0)
					{
						var points = pointGroup.Points.Select(x => x.Value).ToList();

						// Copies are numbered after the placed points: with a start id of 100 and
						// 3 placed points, the first copy gets number 103 after its prefix.
						firstPointNumberTemporary += points.Count();

						using (var transaction = new Transaction(document, Resources.AutoInsertPointsButtonText))
						{
							transaction.Start();

							// Every other instance of the type receives one copy of each placed
							// point, so 3 points on 4 other instances give 12 copies.
							foreach (var baseInstance in collector.Cast<FamilyInstance>().Where(i => i.Id != element.Id))
							{
								foreach (var point in points)
								{
									var pointLocation = ((LocationPoint)(point.Instance.Location)).Point;

									// Undoes the picked instance's position and rotation, giving
									// the point's offset in that instance's own frame, which the
									// next transform reapplies on the target instance.
									var unrotated = it.Inverse.OfPoint(pointLocation);
									var destination = baseInstance.GetTotalTransform(); // From Local to Model

									if (baseInstance.LevelId != null)
									{
										if (baseInstance.Location is LocationPoint locationPoint && locationPoint.Point.Z == 0)
										{
											Level levelElement = baseInstance.Document.GetElement(baseInstance.LevelId) as Level;
											destination.Origin = destination.Origin.Add(new XYZ(0, 0, levelElement.Elevation));
										}
									}

									var modelPoint = destination.OfPoint(unrotated);
									modelPoint = transformationMatrix.OfPoint(modelPoint); // From Model to World
									var destinationPoint = new Shared.Points.Point((UnitKind)settings.UnitType, transformationMatrix);

									// Revit coordinates are in feet, so they are scaled to the
									// configured unit: 10 ft becomes 3.048 for meters or 3048 for
									// millimeters; any other unit leaves the values unchanged.
									if (settings.UnitType == UnitKind.Meters)
									{
										modelPoint = modelPoint.Multiply(0.3048);
									}
									else if (settings.UnitType == UnitKind.MetersCentimeters)
									{
										modelPoint = modelPoint.Multiply(0.3048);
									}
									else if (settings.UnitType == UnitKind.Centimeters)
									{
										modelPoint = modelPoint.Multiply(30.48);
									}
									else if (settings.UnitType == UnitKind.Millimeters)
									{
										modelPoint = modelPoint.Multiply(304.8);
									}
									else if (settings.UnitType == UnitKind.Inches)
									{
										modelPoint = modelPoint.Multiply(12);
									}
									else if (settings.UnitType == UnitKind.FractionalInches)
									{
										modelPoint = modelPoint.Multiply(12);
									}

									destinationPoint.Corner = point.Corner;
									destinationPoint.Description = point.Description;
									destinationPoint.GroupName = point.GroupName;
									// Each copy keeps the prefix of the point it came from and
									// takes the next running number.
									destinationPoint.Number = string.Format("{0}{1}", point.Prefix, firstPointNumberTemporary++);
									destinationPoint.PointSize = point.PointSize;
									destinationPoint.Rotation = point.Rotation;
									destinationPoint.X = modelPoint.X;
									destinationPoint.Y = modelPoint.Y;
									destinationPoint.Z = modelPoint.Z;

									// A copy whose number is already a key in the group is not
									// added, and the existing entry stays.
									if (!pointGroup.Points.ContainsKey(destinationPoint.Number))
									{
										pointGroup.Points.Add(destinationPoint.Number, destinationPoint);
									}

									// Hosts are set only when still empty: the placed point is
									// tied to the picked instance, and the copy to its target
									// instance.
									if (point.Host == null)
									{
										point.Host = instance;
									}

									if (destinationPoint.Host == null)
									{
										destinationPoint.Host = baseInstance;
									}
								}
							}

							// Delete the instances created by the placement command
							foreach (var pointInstance in points.Select(x => x.Instance as Element))
							{
								// Only the placed instances are removed; their point data stays in
								// pointGroup for the wizard.
								document.Delete(pointInstance.Id);
							}

							activeUIDocument.ShowElements(collector.Cast<FamilyInstance>().Select(fi => fi.Id).ToList());
							document.Regenerate();

							transaction.Commit();
						}

						var viewModel = new AutoplaceViewModel(document, settings, revitApplication, pointGroup, iniFile);
						var model = viewModel.Model;

						window = new AutoplaceWizardWindow(viewModel);

						// Runs when the wizard closes. The save command raises it with Cancel
						// false and the close command with true, so points are written only on
						// save, in their own transaction, which is rolled back and reported if
						// writing throws.
						viewModel.RequestClose += (sender, e) =>
						{
							window.Close();

							if (e.Cancel == false)
							{
								using (var transaction = new Transaction(document, Resources.AutoInsertPointsButtonText))
								{
									try
									{
										transaction.Start();
										WritePointsToDocument(revitApplication, document, application, settings, (UnitKind)settings.UnitType, model, iniFile);
										transaction.Commit();
									}
									catch (System.Exception ex)
									{
										transaction.RollBack();
										ErrorHandler.HandleException(application, ex, Resources.AutoPlaceFailedErrorTitle, string.Format(Resources.AutoPlaceFailedErrorMessage, ex.Message, revitApplication.Supplier));
									}
								}
							}
						};

						window.ShowDialog();

						return Result.Succeeded;
					}
					else
					{
						using (var transaction = new Transaction(document, Resources.AutoInsertPointsButtonText))
						{
							transaction.Start();
							// No point was placed, so the start number read before placement is
							// saved back, which overwrites any change to it.
							settings.Group.StartId = firstPointNumberPerm;
							settings.Save();
							transaction.Commit();
						}

						return Result.Cancelled;
					}
				}

				return Result.Cancelled;
			}
			catch (System.Exception ex)
			{
				// revitApplication is set here, because the first block returns on any setup
				// failure.
				return ErrorHandler.HandleException(application, ex, Resources.AutoPlaceFailedErrorTitle, string.Format(Resources.AutoPlaceFailedErrorMessage, ex.Message, revitApplication.Supplier));
			}
			finally
			{
				// Runs on every exit from this block, including a cancelled pick, so the view's
				// visibility is put back.
				this.Restore(activeUIDocument);

				window?.Activate();
			}
		}

		/// <summary>
		/// The answer is cached through the base class, but an exception yields false without
		/// caching it.
		/// </summary>
		public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
		{
			try
			{
				if (base.TryGetValue(out var cachedValue))
				{
					return cachedValue;
				}

				if (base.CheckDocumentUnitAndVersion(applicationData) == false)
				{
					return base.AddToCache(false);
				}

				RevitApplication revitApplication = Dratezo.Shared.Utilities.CommandBase.GetExternalApplication<RevitApplication>(applicationData);

				var document = applicationData.ActiveUIDocument.Document;

				if (revitApplication.Upgrader.NeedsUpgrade(document))
				{
					return base.AddToCache(false);
				}

				IEnumerable<Symbol> builtInSymbols = revitApplication.BuiltInSymbols;
				// Available only when there is at least one built-in symbol and every one of them
				// exists in the document.
				return base.AddToCache(builtInSymbols.Any() && builtInSymbols.All(symbol => symbol.ExistsInDocument(document)));
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Lets the user pick a family instance, hides every category whose name is not in
		/// toExclude, then shows only the picked instance and its nested sub-components. Visibility
		/// is recorded for Restore, and a cancelled pick returns null with nothing hidden.
		/// </summary>
		public Element Isolate(UIDocument uiDocument, IEnumerable<Category> toExclude)
		{
			// Reset on each call, so Restore undoes only this isolation.
			this.originalVisibilty = new Dictionary<string, bool>();
			this.originalElementVisibilty = new Dictionary<ElementId, bool>();
			var document = uiDocument.Document;

			Element foundElement = null;
			var unitedElements = new ElementSet();
			uiDocument.Selection.GetElementIds().Clear();

			try
			{
				var pickedObject = uiDocument.Selection.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Element, new DelegateFilter(x => x is FamilyInstance, null));
				foundElement = document.GetElement(pickedObject);

				if (foundElement != null)
				{
					using (var transaction = new Transaction(document, "isolate"))
					{
						transaction.Start();
						var categories = document.Settings.Categories.Cast<Category>().Where(c => toExclude.All(x => x.Name != c.Name));

						foreach (var category in categories)
						{
							try
							{
								// The entry is added before hiding is tried, so a category that
								// refuses to hide still gets recorded.
								var visibility = uiDocument.ActiveView.GetCategoryHidden(category.Id) == false;
								this.originalVisibilty.Add(category.Name, visibility);
								uiDocument.ActiveView.SetCategoryHidden(category.Id, true);
							}
							catch (System.Exception)
							{
								// to exclude the categories that cannot be hidden
							}
						}

						// Walks nested sub-components depth first, so the picked instance and its
						// sub-components at every depth end up in unitedElements.
						var stack = new Stack<Element>();
						stack.Push(foundElement);

						while (stack.Count > 0)
						{
							var current = stack.Pop();
							unitedElements.Insert(current);

							if (current is FamilyInstance && ((FamilyInstance)current).GetSubComponentIds() != null)
							{
								foreach (var element in ((FamilyInstance)current).GetSubComponentIds().Select(x => document.GetElement(x)))
								{
									if (element != null)
									{
										stack.Push(element);
									}
								}
							}
						}

						foreach (var element in unitedElements)
						{
							var category = ((Element)element).Category;

							// A category of the picked set that was visible before is shown again,
							// but all its elements are hidden one by one, so only the picked set
							// shows once unhidden below. After its first pass the category is no
							// longer hidden, so each category is handled once and no id is added
							// twice.
							if (this.originalVisibilty.ContainsKey(category.Name) && this.originalVisibilty[category.Name])
							{
								if (uiDocument.ActiveView.GetCategoryHidden(category.Id))
								{
									uiDocument.ActiveView.SetCategoryHidden(category.Id, false);
									var elementsOfCategory = new FilteredElementCollector(document);
									elementsOfCategory.WherePasses(new ElementCategoryFilter(category.Id)).WhereElementIsNotElementType();
									ElementSet unitedElementsOfCategory = new ElementSet();

									foreach (var item in elementsOfCategory)
									{
										this.originalElementVisibilty.Add(item.Id, true);
										unitedElementsOfCategory.Insert(item);
									}
									
									uiDocument.ActiveView.HideElements(unitedElementsOfCategory.Cast<Element>().Select(x => x.Id).ToList());
								}
							}
						}

						if (unitedElements.IsEmpty == false)
						{
							uiDocument.ActiveView.UnhideElements(unitedElements.Cast<Element>().Select(x => x.Id).ToList());
							uiDocument.ShowElements(unitedElements);
						}

						transaction.Commit();
					}
				}
			}
			catch (Autodesk.Revit.Exceptions.OperationCanceledException)
			{
			}			

			// Null when the user cancels the pick.
			return foundElement;
		}

		/// <summary>
		/// Undoes Isolate: each recorded category gets back its earlier hidden state, ignoring
		/// argument errors, then every element Isolate hid one by one is unhidden. It reads the
		/// dictionaries Isolate creates, so Isolate must have run first.
		/// </summary>
		public void Restore(UIDocument document)
		{
			using (var transaction = new Transaction(document.Document, "restore"))
			{
				transaction.Start();

				foreach (var category in document.Document.Settings.Categories)
				{
					if (this.originalVisibilty.ContainsKey(((Category)category).Name))
					{
						try
						{
							document.ActiveView.SetCategoryHidden(((Category)category).Id, !this.originalVisibilty[((Category)category).Name]);
						}
						catch (Autodesk.Revit.Exceptions.ArgumentException)
						{
						}
					}
				}

				var unitedElements = new ElementSet();

				foreach (var item in this.originalElementVisibilty.Keys)
				{
					unitedElements.Insert(document.Document.GetElement(item));
				}

				if (unitedElements.IsEmpty == false)
				{
					document.ActiveView.UnhideElements(unitedElements.Cast<Element>().Select(x => x.Id).ToList());
				}

				transaction.Commit();
			}
		}
	}
}
