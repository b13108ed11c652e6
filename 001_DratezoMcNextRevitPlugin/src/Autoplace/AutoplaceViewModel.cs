/*
 * Builds the autoplace wizard around one AutoplaceModel, which every page view model shares, so a
 * choice made on one page is seen by the summary and the others. Format and coordinate-order
 * settings from the ini file go to the sort, height and summary pages. Saving is allowed only
 * while the IDataErrorInfo error text is empty; it calls the model's Save and raises close with
 * false, while the close command raises it with true, which the command's handler treats as
 * cancel.
 */
namespace Dratezo.McNext.RevitPlugin.Autoplace
{
	using System.ComponentModel;
	using System.Windows.Input;
	using Autodesk.Revit.DB;
	using Autodesk.Revit.UI;
	using Autodesk.Revit.UI.Selection;
	using McNext.RevitPlugin.Settings;
	using McNext.RevitPlugin.ViewModels;
	using Dratezo.Shared;
	using Dratezo.Shared.MVVM;
	using Dratezo.Shared.Points;
	using Dratezo.Shared.Utilities;

	public class AutoplaceViewModel : WizardViewModelBase<AutoplaceModel>
	{
		public AutoplaceViewModel(Document document, SettingModel settingModel, RevitApplication revitApplication, PointGroup importedPoints, McIniFileBase iniFile)
		{
			this.Model = new AutoplaceModel(settingModel, importedPoints, revitApplication.wizardModelState);
			this.StartPage = new StartPageViewModel(this.Model);
			this.StartNumber = new StartNumberViewModel(this.Model);
			this.Properties = new PropertiesViewModel(this.Model);
			this.Destination = new GroupsViewModel(this.Model);
			this.PointSettings = new PointSettingsViewModel(this.Model, revitApplication);
			this.SortOrder = new SortOrderViewModel(this.Model, iniFile.FormatCoordinates, iniFile.FormatHeights, SortOption.None, settingModel);
			this.ZSelection = new ZSelectionViewModel(this.Model, iniFile.FormatHeights);
			// Summary also takes the PointSettings page view model, so that one has to be built
			// first.
			this.Summary = new SummaryViewModel(this.Model, this.PointSettings, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);
			this.FinishPage = new FinishPageViewModel(this.Model);
			this.SaveCommand = new DelegateCommand(param =>
				{
					this.Model.Save(document);
					this.OnRequestClose(false);
				},
				param
					=> string.IsNullOrEmpty(((IDataErrorInfo)this).Error));

			this.CloseCommand = new DelegateCommand(param => this.OnRequestClose(true));
		}

		public ICommand CloseCommand { get; private set; }

		public GroupsViewModel Destination { get; private set; }

		public FinishPageViewModel FinishPage { get; private set; }

		public PointSettingsViewModel PointSettings { get; }

		public PropertiesViewModel Properties { get; private set; }

		public ICommand SaveCommand { get; private set; }

		public SortOrderViewModel SortOrder { get; private set; }

		public StartNumberViewModel StartNumber { get; private set; }

		public StartPageViewModel StartPage { get; private set; }

		public SummaryViewModel Summary { get; private set; }

		public ZSelectionViewModel ZSelection { get; private set; }
	}
}
