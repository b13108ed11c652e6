/*
 * View model for the paste wizard. It builds one PasteFromClipboardModel and gives it to every
 * page view model, so the start, destination, point settings, summary and finish pages all read
 * and change the same points. The summary also gets the ini file's coordinate order and formatting
 * options. Both commands end by raising RequestClose, which the pasting command listens to.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;
using Dratezo.Shared.Settings;
using Dratezo.Shared.Utilities;
using System.ComponentModel;
using Dratezo.McNext.RevitPlugin.Settings;

namespace Dratezo.McNext.RevitPlugin.PasteFromClipboard
{
    public class PasteFromClipboardViewModel : WizardViewModelBase<PasteFromClipboardModel>
    {
        public PasteFromClipboardViewModel(Document document, SettingModel settingModel, RevitApplication revitApplication, PointGroup importedPoints, McIniFileBase iniFile)
        {
            Model = new PasteFromClipboardModel(settingModel, importedPoints, revitApplication.wizardModelState);
            StartPage = new StartPageViewModel(Model);
            Destination = new GroupsViewModel(Model);
            PointSettings = new PointSettingsViewModel(Model, revitApplication);
            Summary = new SummaryViewModel(Model, PointSettings, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);

            FinishPage = new FinishPageViewModel(Model);

            // Enabled only while IDataErrorInfo reports no error. It calls Model.Save and then
            // passes false, where CloseCommand passes true; the command's handler writes points
            // only when e.Cancel is false.
            SaveCommand = new DelegateCommand(param =>
            {
                Model.Save(document);
                OnRequestClose(false);
            }, param => string.IsNullOrEmpty(((IDataErrorInfo)this).Error));

            // Always passes true and never calls Model.Save.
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

        public StartPageViewModel StartPage { get; private set; }

        public SummaryViewModel Summary { get; private set; }
    }
}
