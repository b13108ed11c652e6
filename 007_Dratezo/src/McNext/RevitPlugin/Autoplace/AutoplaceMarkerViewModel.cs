/*
 * Builds the autoplace wizard's model and its page view models, all sharing that single model, so
 * each page sees what earlier pages wrote. The ini file supplies coordinate and height digits and
 * coordinate order for the sort, Z-selection and summary pages. The summary page also takes the
 * point-settings view model, so that one is built before it. Save and Close both end the wizard
 * through the close request, with false after saving and true on cancel.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
namespace Dratezo.McNext.RevitPlugin.Autoplace;
public class AutoplaceMarkerViewModel : WizardViewModelBase<AutoplaceMarkerModel> {
    public AutoplaceMarkerViewModel(Document document, SettingModel settingModel, RevitApplication revitApplication, IEnumerable<Markers.MarkerGroup> markerGroups, IEnumerable<Element> selectedElements, McIniFileBase iniFile) {
        Model            = new AutoplaceMarkerModel(settingModel, markerGroups, selectedElements, revitApplication, document);
        StartPage        = new StartPageViewModel(Model);
        StartNumber      = new StartNumberViewModel(Model);
        MarkerGroupSelection = new MarkerGroupSelectionViewModel(Model);
        Destination      = new GroupsViewModel(Model);
        Properties       = new PropertiesViewModel(Model);
        PointSettings    = new PointSettingsViewModel(Model, revitApplication);
        // Sorting starts with no option chosen.
        SortOrder        = new SortOrderViewModel(Model, iniFile.FormatCoordinates, iniFile.FormatHeights, SortOption.None);
        ZSelection       = new ZSelectionViewModel(Model, iniFile.FormatHeights);
        Summary          = new SummaryViewModel(Model, PointSettings, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);
        FinishPage       = new FinishPageViewModel(Model);
        // Save only becomes available once the aggregated IDataErrorInfo error text is empty, for
        // example after the property setters have cleared their errors.
        SaveCommand      = new DelegateCommand(param => {
            Model.Save(document);
            OnRequestClose(false);
        }, param => string.IsNullOrEmpty(((IDataErrorInfo)this).Error));
        CloseCommand = new DelegateCommand(param => { OnRequestClose(true); });
    }
    public ICommand           CloseCommand         { get; private set; }
    public GroupsViewModel    Destination          { get; private set; }
    public FinishPageViewModel FinishPage           { get; private set; }
    public MarkerGroupSelectionViewModel MarkerGroupSelection { get; private set; }
    public PointSettingsViewModel PointSettings    { get; }
    public PropertiesViewModel   Properties        { get; private set; }
    public ICommand           SaveCommand          { get; private set; }
    public SortOrderViewModel SortOrder            { get; private set; }
    public StartNumberViewModel  StartNumber       { get; private set; }
    public StartPageViewModel StartPage             { get; private set; }
    public SummaryViewModel   Summary              { get; private set; }
    public ZSelectionViewModel ZSelection          { get; private set; }
}
