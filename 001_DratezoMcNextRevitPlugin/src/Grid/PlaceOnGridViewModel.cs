/*
 * Drives the place-on-grid wizard window. It builds one PlaceOnGridModel, then one view model per
 * wizard page, and every page is given that same Model. Its Save and Close commands both end by
 * raising RequestClose, whose argument tells the subscribing command whether to write the points.
 */
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Utilities;
using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.Shared;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
using System.ComponentModel;
using System.Windows.Input;

namespace Dratezo.McNext.RevitPlugin.Grid
{
	public class PlaceOnGridViewModel : WizardViewModelBase<PlaceOnGridModel>
	{
		public ICommand CloseCommand { get; private set; }

		public GroupsViewModel Destination { get; private set; }

		public FinishPageViewModel FinishPage { get; private set; }

		public PointSelectionViewModel PointSelection { get; private set; }

		public PointSettingsViewModel PointSettings { get; }

		public ICommand SaveCommand { get; private set; }

		public SortOrderViewModel SortOrder { get; private set; }

		public StartNumberViewModel StartNumber { get; private set; }

		public StartPageViewModel StartPage { get; private set; }

		public SummaryViewModel Summary { get; private set; }

		public PlaceOnGridViewModel(Document document, Settings.SettingModel settingModel, RevitApplication revitApplication, PointGroup importedPoints, McIniFileBase iniFile, bool useGridNumbering) : base()
		{
			Model = new PlaceOnGridModel(settingModel, importedPoints, revitApplication.wizardModelState);

			StartPage = new StartPageViewModel(Model);

			StartNumber = new StartNumberViewModel(Model);

			PointSelection = new PointSelectionViewModel(Model);

			Destination = new GroupsViewModel(Model);

			// Built before Summary, which takes it as an argument.
			PointSettings = new PointSettingsViewModel(Model, revitApplication);

			// The default sort is UseGrid when points carry grid names, and None when they were
			// numbered in sequence.
			SortOrder = new SortOrderViewModel(Model, iniFile.FormatCoordinates, iniFile.FormatHeights, useGridNumbering ? SortOption.UseGrid : SortOption.None, settingModel);

			Summary = new SummaryViewModel(Model, PointSettings, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);

			FinishPage = new FinishPageViewModel(Model);

			// Save is enabled only while the view model reports no validation error. It raises
			// RequestClose with false, the path on which the command writes points.
			SaveCommand = new DelegateCommand(delegate (object param)
			{
				// For this model Save does nothing, so this command in effect only closes the
				// window with false.
				Model.Save(document);
				OnRequestClose(false);
			}, delegate (object param)
			{
				// Error comes from the IDataErrorInfo implementation, and null or empty means the
				// pages are valid.
				return string.IsNullOrEmpty(((IDataErrorInfo)this).Error);
			});

			// Close passes true where Save passes false; the command's handler writes nothing
			// when the request is cancelled.
			CloseCommand = new DelegateCommand(delegate (object param)
			{
				OnRequestClose(true);
				return;
			});
		}
	}
}
