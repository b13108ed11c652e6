/*
 * Builds the place-on-grid wizard: one model shared by a view model for each page, plus the save
 * and close commands. All pages read and change the same model, so edits made on one page show on
 * the next.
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

namespace Dratezo.McNext.RevitPlugin.Grid;

public class PlaceOnGridViewModel : WizardViewModelBase<PlaceOnGridModel>
{
	#region Construction

	public PlaceOnGridViewModel(Document document, SettingModel settingModel, RevitApplication revitApplication,
		PointGroup importedPoints, McIniFileBase iniFile, bool useGridNumbering)
	{
		Model = new PlaceOnGridModel(settingModel, importedPoints, revitApplication.wizardModelState);
		StartPage = new StartPageViewModel(Model);
		StartNumber = new StartNumberViewModel(Model);
		PointSelection = new PointSelectionViewModel(Model);
		Destination = new GroupsViewModel(Model);
		PointSettings = new PointSettingsViewModel(Model, revitApplication);
		// The sort page starts on grid numbering when the grid names passed the command's checks,
		// and on XYZ otherwise.
		SortOrder = new SortOrderViewModel(Model, iniFile.FormatCoordinates, iniFile.FormatHeights, useGridNumbering ? SortOption.GridNumbering : SortOption.XYZ);
		Summary = new SummaryViewModel(Model, PointSettings, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);
		FinishPage = new FinishPageViewModel(Model);
		// Save is enabled only while the view model reports no validation error. It calls the
		// model's Save and then requests a close with false; Close requests it with true.
		SaveCommand = new DelegateCommand(param =>
		{
			Model.Save(document);
			OnRequestClose(false);
		}, param => string.IsNullOrEmpty(((IDataErrorInfo)this).Error));
		CloseCommand = new DelegateCommand(param => OnRequestClose(true));
	}

	#endregion

	#region Properties

	public ICommand CloseCommand { get; private set; }
	public GroupsViewModel Destination { get; private set; }
	public FinishPageViewModel FinishPage { get; private set; }
	public PointSelectionViewModel PointSelection { get; private set; }
	/// <summary>
	/// Get-only and set once in the constructor, unlike the other page properties.
	/// </summary>
	public PointSettingsViewModel PointSettings { get; }

	public ICommand SaveCommand { get; private set; }
	public SortOrderViewModel SortOrder { get; private set; }
	public StartNumberViewModel StartNumber { get; private set; }
	public StartPageViewModel StartPage { get; private set; }
	public SummaryViewModel Summary { get; private set; }

	#endregion
}
