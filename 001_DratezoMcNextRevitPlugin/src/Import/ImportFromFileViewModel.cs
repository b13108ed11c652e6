/*
 * Builds the wizard's view model around one ImportFromFileModel. A page view model is created for
 * each wizard page: start, destination groups, point settings, summary and finish. Every page
 * shares that model, so choices made on one page are visible to the later pages. Saving writes the
 * model to the Revit document and then asks the window to close. Closing asks the same without
 * saving.
 */
using System.ComponentModel;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;

namespace Dratezo.McNext.RevitPlugin.Import
{
    public class ImportFromFileViewModel : WizardViewModelBase<ImportFromFileModel>
    {
        public ImportFromFileViewModel(
            Document document,
            SettingModel settingModel,
            RevitApplication revitApplication,
            PointGroup importedPoints,
            McIniFileBase iniFile)
        {
            // Each page view model below receives this same instance, so the model has to be
            // created first.
            Model = new ImportFromFileModel(settingModel, importedPoints, revitApplication.wizardModelState);
            StartPage = new StartPageViewModel(Model);
            Destination = new GroupsViewModel(Model);
            PointSettings = new PointSettingsViewModel(Model, revitApplication);
            // The summary also gets the point settings view model, plus the ini file's coordinate
            // order and its coordinate and height formats.
            Summary = new SummaryViewModel(
                Model,
                PointSettings,
                iniFile.CoordinateOrder,
                iniFile.FormatCoordinates,
                iniFile.FormatHeights);
            FinishPage = new FinishPageViewModel(Model);

            SaveCommand = new DelegateCommand(
                param =>
                {
                    Model.Save(document);
                    // Save passes false here and CloseCommand passes true, so whoever handles the
                    // close request can tell the two apart.
                    OnRequestClose(false);
                },
                param => string.IsNullOrEmpty(((IDataErrorInfo)this).Error));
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
}
