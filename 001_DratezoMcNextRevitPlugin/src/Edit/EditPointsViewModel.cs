/*
 * Builds the edit-points model and one view model per wizard page, all sharing that one model so
 * each page sees the changes of the pages before it. It also exposes Save and Close commands,
 * which raise the close request with false and true respectively. The command's RequestClose
 * handler acts on that request.
 */
using System.ComponentModel;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.State;
using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.Shared;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Utilities;

namespace Dratezo.McNext.RevitPlugin.Edit
{
    public class EditPointsViewModel : WizardViewModelBase<EditPointsModel>
    {
        public EditPointsViewModel(Document document, Settings.SettingModel settingModel, UnitKind units, RevitApplication revitApplication, McIniFileBase iniFile)
        {
            // Created first because every page view model below is built from it.
            Model = new EditPointsModel(settingModel, revitApplication.wizardModelState);

            StartPage = new StartPageViewModel(Model);

            SelectGroup = new SelectGroupViewModel(Model, document, units, revitApplication);

            Destination = new GroupsViewModel(Model);

            // Created before Summary, which takes it as an argument.
            PointSettings = new(Model, revitApplication);

            #pragma warning disable CS0612
            SortOrder = new SortOrderViewModel(Model, iniFile.FormatCoordinates, iniFile.FormatHeights, SortOption.None, settingModel);
            #pragma warning restore CS0612

            Summary = new SummaryViewModel(Model, PointSettings, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);

            FinishPage = new FinishPageViewModel(Model);

            // Model.Save resolves the placeholder prefix before close is requested, so the command
            // handler reads the final prefix.
            SaveCommand = new DelegateCommand((object param) =>
                                              {
                                                  Model.Save(document);

                                                  OnRequestClose(false);
                                              },
                                              (object param) => string.IsNullOrEmpty(((IDataErrorInfo)this).Error));

            // Requests close with cancel set to true and does not call Model.Save.
            CloseCommand = new DelegateCommand((object param) =>
                                               {
                                                   OnRequestClose(true);
                                               });

            // This is the same state object that was passed to the model.
            WizardModelState = revitApplication.wizardModelState;
        }

        public IWizardModelState WizardModelState { get; private set; }

        public ICommand CloseCommand { get; private set; }

        public GroupsViewModel Destination { get; private set; }

        public FinishPageViewModel FinishPage { get; private set; }

        public PointSettingsViewModel PointSettings { get; }

        public ICommand SaveCommand { get; private set; }

        public SelectGroupViewModel SelectGroup { get; private set; }

        public SortOrderViewModel SortOrder { get; private set; }

        public StartPageViewModel StartPage { get; private set; }

        public SummaryViewModel Summary { get; private set; }
    }
}
