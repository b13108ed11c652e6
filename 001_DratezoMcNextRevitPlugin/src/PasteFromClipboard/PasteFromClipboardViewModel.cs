using System.ComponentModel;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;

namespace Dratezo.McNext.RevitPlugin.PasteFromClipboard
{
    /// <summary>
    ///   Defines the ViewModel for the Paste From Clipboard wizard.
    /// </summary>
    public class PasteFromClipboardViewModel : WizardViewModelBase<PasteFromClipboardModel>
    {
        #region Constructors

        /// <summary>
        ///   Initialises an instance of the <see cref="PasteFromClipboardViewModel"/> class.
        /// </summary>
        /// <param name="document">
        ///   The Revit <see cref="Document"/>.
        /// </param>
        /// <param name="settingModel">
        ///   The <see cref="SettingModel"/> containing form defaults.
        /// </param>
        /// <param name="revitApplication">
        ///   The <see cref="RevitApplication"/> with extended properties.
        /// </param>
        /// <param name="importedPoints">
        ///   The <see cref="PointGroup"/> of imported points.
        /// </param>
        /// <param name="iniFile">
        ///   The <see cref="McIniFileBase"/> containing file import settings.
        /// </param>
        public PasteFromClipboardViewModel(
          Document document,
          SettingModel settingModel,
          RevitApplication revitApplication,
          PointGroup importedPoints,
          McIniFileBase iniFile)
        {
            // The model is created first because every page view model below wraps this same
            // instance.
            Model = new PasteFromClipboardModel(
              settingModel,
              importedPoints,
              revitApplication.wizardModelState);

            StartPage = new StartPageViewModel(Model);
            Destination = new GroupsViewModel(Model);
            // This must be built before the summary, which receives it.
            PointSettings = new PointSettingsViewModel(Model, revitApplication);
            // The ini flags decide the coordinate order and how coordinates and heights are
            // formatted on the summary page.
            Summary = new SummaryViewModel(
              Model,
              PointSettings,
              iniFile.CoordinateOrder,
              iniFile.FormatCoordinates,
              iniFile.FormatHeights);
            FinishPage = new FinishPageViewModel(Model);

            // Saving is allowed only while IDataErrorInfo.Error is null or empty for this view
            // model.
            SaveCommand = new DelegateCommand(
              param =>
              {
                  // The model is saved before the close request, so it is written before any close
                  // handler runs.
                  Model.Save(document);
                  OnRequestClose(false);
              }, param => string.IsNullOrEmpty(((IDataErrorInfo)this).Error));

            // Closing never saves the model.
            CloseCommand = new DelegateCommand(param => OnRequestClose(true));
        }

        #endregion

        #region Properties

        /// <summary>
        ///   Gets the Cancel <see cref="ICommand"/>.
        /// </summary>
        public ICommand CloseCommand { get; private set; }

        /// <summary>
        ///   Gets the <see cref="GroupsViewModel"/>.
        /// </summary>
        public GroupsViewModel Destination { get; private set; }

        /// <summary>
        ///   Gets the <see cref="FinishPageViewModel"/>.
        /// </summary>
        public FinishPageViewModel FinishPage { get; private set; }

        /// <summary>
        ///   Gets the <see cref="PointSettingsViewModel"/>.
        /// </summary>
        public PointSettingsViewModel PointSettings { get; }

        /// <summary>
        ///   Gets the Save <see cref="ICommand"/>.
        /// </summary>
        public ICommand SaveCommand { get; private set; }

        /// <summary>
        ///   Gets the <see cref="StartPageViewModel"/>.
        /// </summary>
        public StartPageViewModel StartPage { get; private set; }

        /// <summary>
        ///   Gets the <see cref="SummaryViewModel"/>.
        /// </summary>
        public SummaryViewModel Summary { get; private set; }

        #endregion
    }
}
