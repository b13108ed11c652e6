using System.ComponentModel;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.State;
using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.Shared;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Utilities;

namespace Dratezo.McNext.RevitPlugin.Edit;

/// <summary>
/// View model of the Edit Points wizard.
/// </summary>
public class EditPointsViewModel : WizardViewModelBase<EditPointsModel>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="EditPointsViewModel"/> class.
    /// </summary>
    public EditPointsViewModel(Document document, Settings.SettingModel settingModel, UnitKind units, RevitApplication revitApplication, McIniFileBase iniFile)
    {
        // The model is created first because every page takes it. All pages share this one
        // instance, so edits on one page are seen by later pages.
        Model = new EditPointsModel(settingModel, revitApplication.wizardModelState);

        StartPage = new StartPageViewModel(Model);
        SelectGroup = new SelectGroupViewModel(Model, document, units, revitApplication);
        Destination = new GroupsViewModel(Model);
        PointSettings = new PointSettingsViewModel(Model, revitApplication);
        SortOrder = new SortOrderViewModel(Model, iniFile.FormatCoordinates, iniFile.FormatHeights, SortOption.None);
        // The summary page also reads the point settings page.
        Summary = new SummaryViewModel(Model, PointSettings, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);
        FinishPage = new FinishPageViewModel(Model);

        // Save is enabled only while the view model reports no errors. It resolves the default
        // prefix before closing, so the command's handler sees the final prefix. false marks the
        // close as not cancelled.
        SaveCommand = new DelegateCommand(param =>
        {
            Model.Save(document);
            OnRequestClose(false);
        }, param => string.IsNullOrEmpty(((IDataErrorInfo)this).Error));

        // true marks the close as cancelled. The command's handler then makes no changes, unless a
        // group deletion was chosen.
        CloseCommand = new DelegateCommand(param =>
        {
            OnRequestClose(true);
        });

        // This is the same state object the model received, and it is kept between runs of the
        // wizard.
        WizardModelState = revitApplication.wizardModelState;
    }

    /// <summary>
    /// The state remembered between activations of the wizard.
    /// </summary>
    public IWizardModelState WizardModelState { get; private set; }

    /// <summary>
    /// A command which closes the window without saving.
    /// </summary>
    public System.Windows.Input.ICommand CloseCommand { get; private set; }

    /// <summary>
    /// A page in the wizard.
    /// </summary>
    public GroupsViewModel Destination { get; private set; }

    /// <summary>
    /// A page in the wizard.
    /// </summary>
    public FinishPageViewModel FinishPage { get; private set; }

    /// <summary>
    /// A page in the wizard.
    /// </summary>
    public PointSettingsViewModel PointSettings { get; }

    /// <summary>
    /// A command which saves the data, and closes the window.
    /// </summary>
    public System.Windows.Input.ICommand SaveCommand { get; private set; }

    /// <summary>
    /// A page in the wizard.
    /// </summary>
    public SelectGroupViewModel SelectGroup { get; private set; }

    /// <summary>
    /// A page in the wizard.
    /// </summary>
    public SortOrderViewModel SortOrder { get; private set; }

    /// <summary>
    /// A page in the wizard.
    /// </summary>
    public StartPageViewModel StartPage { get; private set; }

    /// <summary>
    /// A page in the wizard
    /// </summary>
    public SummaryViewModel Summary { get; private set; }
}
