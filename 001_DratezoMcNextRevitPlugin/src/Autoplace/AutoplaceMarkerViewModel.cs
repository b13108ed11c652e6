/*
 * Builds one AutoplaceMarkerModel from the settings, marker groups, selected elements and
 * document, and passes that same model to every page view model, so all wizard pages read and
 * change a single set of points. The ini file supplies the coordinate and height formats and the
 * coordinate order to the sort, Z-selection and summary pages. Save and Close both end through
 * OnRequestClose and differ only in the flag they pass.
 */
using Dratezo.McNext.RevitPlugin.ViewModels;

using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

using Dratezo.McNext.RevitPlugin.Markers;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Utilities;
using Autodesk.Revit.DB;

namespace Dratezo.McNext.RevitPlugin.Autoplace
{
    public class AutoplaceMarkerViewModel : WizardViewModelBase<AutoplaceMarkerModel>
    {
        public ICommand CloseCommand { get; private set; }
        public GroupsViewModel Destination { get; private set; }
        public FinishPageViewModel FinishPage { get; private set; }
        public MarkerGroupSelectionViewModel MarkerGroupSelection { get; private set; }
        public PointSettingsViewModel PointSettings { get; }
        public PropertiesViewModel Properties { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public SortOrderViewModel SortOrder { get; private set; }
        public StartNumberViewModel StartNumber { get; private set; }
        public StartPageViewModel StartPage { get; private set; }

        public SummaryViewModel Summary { get; private set; }
        public ZSelectionViewModel ZSelection { get; private set; }

        public AutoplaceMarkerViewModel(Document document,
            SettingModel settingModel,
            RevitApplication revitApplication,
            IEnumerable<MarkerGroup> markerGroups,
            IEnumerable<Element> selectedElements,
            McIniFileBase iniFile)
        {
            this.Model = new AutoplaceMarkerModel(settingModel, markerGroups, selectedElements, revitApplication, document);

            this.StartPage = new StartPageViewModel(this.Model);
            this.StartNumber = new StartNumberViewModel(this.Model);
            this.MarkerGroupSelection = new MarkerGroupSelectionViewModel(this.Model);
            this.Destination = new GroupsViewModel(this.Model);
            this.Properties = new PropertiesViewModel(this.Model);
            this.PointSettings = new PointSettingsViewModel(this.Model, revitApplication);
            // Sorting starts with SortOption.None; the settings model is passed on as well.
            this.SortOrder = new SortOrderViewModel(this.Model, iniFile.FormatCoordinates, iniFile.FormatHeights, SortOption.None, settingModel);
            this.ZSelection = new ZSelectionViewModel(this.Model, iniFile.FormatHeights);
            // Summary receives the PointSettings view model itself as well as the shared model.
            this.Summary = new SummaryViewModel(this.Model, this.PointSettings, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);
            this.FinishPage = new FinishPageViewModel(this.Model);

            // Save writes the model to the document and then calls OnRequestClose with false. It
            // can run only while the IDataErrorInfo Error text of this view model is null or
            // empty.
            this.SaveCommand = new DelegateCommand(param =>
                {
                    this.Model.Save(document);
                    OnRequestClose(false);
                },
                param => string.IsNullOrEmpty(((IDataErrorInfo)this).Error));
            // Close saves nothing and passes true.
            this.CloseCommand = new DelegateCommand(param => OnRequestClose(true));
        }
    }
}
