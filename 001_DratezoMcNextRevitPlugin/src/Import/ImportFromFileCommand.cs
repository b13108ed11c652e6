/*
 * Imports points from a fixed text file in the product's live folder. Execute loads the point
 * groups already in the document and hands them to ImportFromFile. ImportFromFile resolves the
 * file name, reads the file into point groups and opens one modal wizard per group in turn. When a
 * wizard is saved, its handler adds imported numbers that are new to the target group and updates
 * the ones already there, all in one transaction. It then raises the group's next start id and
 * saves the settings. IsCommandAvailable delegates to ImportAvailable with the same file name.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.McNext.RevitPlugin.Utilities;
using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.Shared;
using Dratezo.Shared.Import;
using Dratezo.Shared.Points;
using Dratezo.Shared.Settings;
using Dratezo.Shared.Utilities;
using System;
using System.ComponentModel;
using System.Linq;
using Point = Dratezo.Shared.Points.Point;
using SharedResources = Dratezo.Shared.Properties.Resources;

namespace Dratezo.McNext.RevitPlugin.Import
{
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ImportFromFileCommand : ImportCommandBase, IExternalCommand, IExternalCommandAvailability
    {
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			RevitApplication externalApplication = null;
			UIApplication uiApplication = commandData.Application;
			Application application = uiApplication.Application;
			try
			{
				Document document = commandData.Application.ActiveUIDocument.Document;								
				externalApplication = CommandBase.GetExternalApplication<RevitApplication>(uiApplication);				
				SettingModel settingModel= new SettingModel(document, externalApplication);				
				// These existing groups are matched by name later to decide whether a point is
				// added or updated.
				System.Collections.Generic.IEnumerable<PointGroup> pointGroups = PointGroup.FromDocument(document, settingModel.UnitType, externalApplication, settingModel.Groups);

                return ImportFromFile(document, pointGroups, settingModel, externalApplication);
			}
			catch (Exception e)
			{
				string supplier = externalApplication != null ? externalApplication.Supplier : string.Empty;
				return ErrorHandler.HandleException(application, e, SharedResources.ImportPointsFailedErrorTitle, string.Format(SharedResources.ImportPointsFailedErrorMessage,e.Message, supplier));
			}
		}

		public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
			try
			{				
				RevitApplication externalApplication = CommandBase.GetExternalApplication<RevitApplication>(applicationData);
				// Computing the name here means a product without an import file throws, and the
				// catch then disables the command.
				string importFileName = ImportFileName(externalApplication.Product, externalApplication.IniFile);
                return ImportAvailable(applicationData, externalApplication.BuiltInSymbols, importFileName);
            }
			catch (Exception) { }
			return false;			
		}

		/// <summary>
		/// Only the two listed products map to a file. Any other value throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public string ImportFileName(DratezoProduct product, McIniFileBase iniFile)
		{
			var folder = iniFile.LiveFolder;
            switch (product)
            {
                case DratezoProduct.McNext2013: return System.IO.Path.Combine(folder, "mcImport.txt");
                case DratezoProduct.Tpc2013: return System.IO.Path.Combine(folder, "tpcImport.txt");
                default: throw new ArgumentOutOfRangeException(nameof(product));
            }
        }

        public override Result ImportFromFile(Document document, System.Collections.Generic.IEnumerable<PointGroup> pointGroups, SettingModelBase settingModel, RevitApplicationBase revitApplication)
        {
			SettingModel settings = (SettingModel) settingModel;

			Application application = document.Application;
			McIniFileBase iniFile = revitApplication.IniFile;
			string importFileName;

			Transform transformationMatrix = revitApplication.GetTransformationMatrix(document);
			// A failure here is reported as a configuration error, kept apart from the read error
			// below.
			try { importFileName = ImportFileName(revitApplication.Product, revitApplication.IniFile); }
			catch (Exception e) { return ErrorHandler.HandleException(application, e, SharedResources.ConfigFileError, string.Format(SharedResources.ConfigFileErrorMessage, revitApplication.Supplier, revitApplication.ProductName)); }

			System.Collections.Generic.IEnumerable<PointGroup> result;

			try { result = this.ReadFileToPoints(importFileName, application, settings, transformationMatrix);}
			catch (Exception e) { return ErrorHandler.HandleException(application, e, SharedResources.ImportPointsFailedErrorTitle, string.Format(SharedResources.ImportPointsFailedErrorMessage, e.Message, revitApplication.Supplier)); }
			
			// Each imported group gets its own modal wizard, and the next one opens only after the
			// previous window closes.
			foreach (PointGroup pointGroup in result)
			{
				ImportFromFileViewModel viewModel = new ImportFromFileViewModel(document, settings, revitApplication as RevitApplication, pointGroup, iniFile as McNextIniFile);
				ImportFromFileModel model = viewModel.Model;
				ImportFromFileWizardWindow window = new ImportFromFileWizardWindow(viewModel);

				void handler(object sender, CancelEventArgs e)
				{
					window.Close();
					if (e.Cancel) return;
					using (Transaction transaction = new Transaction(document, Resources.InsertPointsFromClipboardButtonText))
					{
						try
						{
							 System.Collections.Generic.List<Point> elements = new System.Collections.Generic.List<Point>();

							transaction.Start();
							FamilySymbol familySymbol = model.Symbol.GetFromDocument(document);
							// SingleOrDefault throws if two document groups share the name. A name
							// that is missing gets a new empty group starting at the model's start
							// number.
							PointGroup targetGroup = (from x in pointGroups
														where x.Name == model.GroupName
														select x).SingleOrDefault<PointGroup>() ?? new PointGroup(model.GroupName, model.StartNumber);
							foreach (Point point in model.Points)
							{
								// Points are renumbered only when a shift or prefix is set. With
								// prefix "P", sortable integer 7 and shift 100 the number becomes
								// "P107".
								if (model.ShiftNumber != 0 || !string.IsNullOrWhiteSpace(model.Prefix))
								{
									point.Number = string.Format("{0}{1}", model.Prefix, point.SortableContiguousInteger + model.ShiftNumber);
								}
								// The lookup uses the renumbered value, so a shifted number
								// decides between adding and updating.
								if (!targetGroup.Points.ContainsKey(point.Number))
								{
									application.WriteJournalComment(string.Format("Adding point {0} X:{1} Y:{2} Z:{3}", point.Number, point.X, point.Y, point.Z), true);
									point.Corner = model.Position;
									point.GroupName = model.GroupName;
									point.Rotation = model.Rotation;
									point.PointSize = model.PointSize;
									point.X += model.ShiftX;
									point.Y += model.ShiftY;
									// With ShiftZFixed set, ShiftZ is an absolute height, and
									// otherwise it is an offset. Z 12 and ShiftZ 3 give 3 or 15.
									point.Z = model.ShiftZFixed ? model.ShiftZ : point.Z + model.ShiftZ;

									point.AddToDocument(document, familySymbol, model.Annotation, revitApplication, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);
									if (model.Rotation != 0)
									{
										point.Rotate(application, model.Rotation);
									}
									elements.Add(point);
								}
								else
								{
									application.WriteJournalComment(string.Format("Updating point {0} X:{1} Y:{2} Z:{3}", point.Number, point.X, point.Y, point.Z), true);
									// The existing point is kept and its fields are overwritten
									// from the imported point plus the shifts. Update then
									// receives the same annotation and formats used for new
									// points.
									Point existing = targetGroup.Points[point.Number];
									existing.Description = point.Description;
									existing.Number = point.Number;
									existing.Corner = model.Position;
									existing.GroupName = model.GroupName;
									existing.Rotation = model.Rotation;
									existing.PointSize = model.PointSize;
									existing.X = point.X + model.ShiftX;
									existing.Y = point.Y + model.ShiftY;
									existing.Z = model.ShiftZFixed ? model.ShiftZ : point.Z + model.ShiftZ;
									existing.Update(model.Annotation, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);
									if (model.Rotation != 0)
									{
										existing.Rotate(application, model.Rotation);
									}
									elements.Add(existing);
								}
							}
							// Next free number: the highest sortable integer plus one. The numbers
							// were already shifted above, so max 42 with shift 100 is 142 and gives
							// 143. An empty point list makes Max throw, which rolls the transaction
							// back.
							int start = model.Points.Max<Point>((Point x) => x.SortableContiguousInteger) + 1;
							// A target group not yet in the settings is added with the computed
							// start.
							if (!settings.Groups.Any<PointGroup>((PointGroup x) => x.Name == model.GroupName))
							{
								settings.Groups.Add(new PointGroup(model.GroupName, start));
							}
							PointGroup group = settings.Groups.Single<PointGroup>((PointGroup x) => x.Name == model.GroupName);
							// StartId never decreases, so an existing 200 with start 143 stays
							// 200.
							group.StartId = Math.Max(group.StartId, start);
							// If the current group is no longer in the list, the import target
							// becomes the current group.
							if (!settings.Groups.Any<PointGroup>((PointGroup x) => x.Name == settingModel.Group.Name))
							{
								settings.Group = settings.Groups.Single<PointGroup>((PointGroup x) => x.Name == model.GroupName);
							}
							// Settings are saved before Commit, so an exception from Save reaches
							// the catch and rolls back the point changes.
							settings.Save();
							transaction.Commit();
							return;

						}
						catch (Exception ex)
						{							
							transaction.RollBack();
							ErrorHandler.HandleException(application, ex, SharedResources.ImportPointsFailedErrorTitle, string.Format(SharedResources.ImportPointsFailedErrorMessage, ex.Message, revitApplication.Supplier));
						}
					}

				}

				viewModel.RequestClose += handler;
				window.ShowDialog();
			}
            // Returned after every wizard has closed, whether each one was saved, cancelled or
            // failed.
            return Result.Succeeded;
        }
    }
}
