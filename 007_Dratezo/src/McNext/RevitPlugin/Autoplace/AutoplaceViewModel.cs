/*
 * Builds the autoplace wizard's view model. It creates one AutoplaceModel from the settings, the
 * imported point group and the add-in's shared wizard state, plus a view model for each page.
 * Every page view model wraps that same model instance, so a change made on one page is visible to
 * the next. Number formats and coordinate order come from the ini file. Finishing saves the model
 * and requests close with false, while closing requests it with true.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.Shared.Points;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.McNext.RevitPlugin.State;
using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.Shared;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Utilities;


namespace Dratezo.McNext.RevitPlugin.Autoplace
{
    public class AutoplaceViewModel : McNext.RevitPlugin.ViewModels.WizardViewModelBase<AutoplaceModel>
    {
        public AutoplaceViewModel(Document document, SettingModel settingModel, RevitApplication revitApplication, PointGroup importedPoints, McIniFileBase iniFile)
        {
            // The wizard state object comes from the add-in instance, not from the settings.
            Model = new AutoplaceModel(settingModel, importedPoints, revitApplication.wizardModelState);

            StartPage = new StartPageViewModel(Model);
            StartNumber = new StartNumberViewModel(Model);
            Properties = new PropertiesViewModel(Model);
            Destination = new GroupsViewModel(Model);
            PointSettings = new PointSettingsViewModel(Model, revitApplication);
            // The sort page starts with no sort option selected.
            SortOrder = new SortOrderViewModel(Model, iniFile.FormatCoordinates, iniFile.FormatHeights, SortOption.None);
            ZSelection = new ZSelectionViewModel(Model, iniFile.FormatHeights);
            // The summary also takes the point-settings view model, so PointSettings must be
            // assigned before this line.
            Summary = new SummaryViewModel(Model, PointSettings, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);
            FinishPage = new FinishPageViewModel(Model);

            // The document is captured for Save. The command is enabled only while the
            // IDataErrorInfo error text is empty, so any reported error blocks finishing.
            SaveCommand = new DelegateCommand(param =>
            {
                Model.Save(document);

                OnRequestClose(false);
            }, para => string.IsNullOrEmpty(((IDataErrorInfo)this).Error));

            CloseCommand = new DelegateCommand(param =>
            {
                OnRequestClose(true);
            });
        }

        public ICommand CloseCommand { get; private set; }

        public GroupsViewModel Destination { get; private set; }

        public FinishPageViewModel FinishPage { get; private set; }

        public PointSettingsViewModel PointSettings { get; }

        public ICommand SaveCommand { get; private set; }

        public SortOrderViewModel SortOrder { get; private set; }

        public StartNumberViewModel StartNumber { get; private set; }

        public StartPageViewModel StartPage { get; private set; }

        public SummaryViewModel Summary { get; private set; }

        public PropertiesViewModel Properties { get; private set; }

        public ZSelectionViewModel ZSelection { get; private set; }
        
    }
}
