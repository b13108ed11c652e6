/*
 * Builds the import-from-file wizard: start page, destination groups, point settings, summary and
 * finish page, all sharing one model built from the imported points. Unlike the grid wizard, it
 * has no start number, selection or sort pages.
 */
using System.ComponentModel;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.McNext.RevitPlugin.State;
using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;

namespace Dratezo.McNext.RevitPlugin.Import;

public class ImportFromFileViewModel : WizardViewModelBase<ImportFromFileModel>
{
	public ImportFromFileViewModel(Document document, SettingModel settingModel, RevitApplication revitApplication,
		PointGroup importedPoints, McIniFileBase iniFile)
	{
		Model = new ImportFromFileModel(settingModel, importedPoints, revitApplication.wizardModelState);
		StartPage = new StartPageViewModel(Model);
		Destination = new GroupsViewModel(Model);
		PointSettings = new PointSettingsViewModel(Model, revitApplication);
		Summary = new SummaryViewModel(Model, PointSettings, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);
		FinishPage = new FinishPageViewModel(Model);
		// Save stays disabled while the view model reports a validation error. On save the model
		// writes to the document before the close request goes out with false; Close sends true.
		SaveCommand = new DelegateCommand(param =>
		{
			Model.Save(document);
			OnRequestClose(false);
		}, param => string.IsNullOrEmpty(((IDataErrorInfo)this).Error));
		CloseCommand = new DelegateCommand(param => OnRequestClose(true));
	}

	public ICommand CloseCommand { get; private set; }
	public GroupsViewModel Destination { get; private set; }
	public FinishPageViewModel FinishPage { get; private set; }
	public PointSettingsViewModel PointSettings { get; }
	public ICommand SaveCommand { get; private set; }
	public StartPageViewModel StartPage { get; private set; }
	public SummaryViewModel Summary { get; private set; }
}
