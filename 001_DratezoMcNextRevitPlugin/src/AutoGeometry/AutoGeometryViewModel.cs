/*
 * Builds one AutoGeometryModel from the Revit document, settings, selection, application and ini
 * file, then creates a view model for each wizard page around that same instance, so every page
 * reads and changes one shared point list. The settings' unit type is cast to UnitKind for the
 * geometry pages. The ini file's coordinate and height formats go to the sort, Z selection and
 * summary pages. SaveCommand writes the model to the document and requests close with false.
 * CloseCommand requests close with true.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

using Autodesk.Revit.DB;

using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.Shared;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Utilities;

namespace Dratezo.McNext.RevitPlugin.AutoGeometry
{
    public class AutoGeometryViewModel : WizardViewModelBase<AutoGeometryModel>
    {
        public AutoGeometryViewModel(Document document, Settings.SettingModel settingModel, RevitApplication revitApplication, IEnumerable<Element> selection, McIniFileBase iniFile)
        {
            // The model has to exist first, since each page view model below is handed this same
            // instance.
            this.Model = new AutoGeometryModel(document, settingModel, selection, revitApplication, iniFile);

            this.StartPage = new StartPageViewModel(this.Model);
            this.StartNumber = new StartNumberViewModel(this.Model);
            this.GeometryChoice = new GeometryChoiceViewModel(this.Model, (UnitKind)settingModel.UnitType);
            this.GeometryVertexSegmentPoints = new GeometryVertexSegmentPointsViewModel(this.Model, (UnitKind)settingModel.UnitType);
            this.GeometryCenterPoints = new GeometryCenterPointsViewModel(this.Model, (UnitKind)settingModel.UnitType);
            this.GeometryCenterLines = new GeometryCenterLinesViewModel(this.Model, (UnitKind)settingModel.UnitType);
            this.GeometryOptions = new GeometryOptionsViewModel(this.Model, (UnitKind)settingModel.UnitType);
            this.Destination = new GroupsViewModel(this.Model);
            this.PointSettings = new PointSettingsViewModel(this.Model, revitApplication);
            // The point settings page starts with an empty description that the user can edit.
            this.PointSettings.Description = string.Empty;
            this.PointSettings.IsEditDescriptionEnabled = true;
            // The sort page starts with SortOption.None.
            this.SortOrder = new SortOrderViewModel(this.Model, iniFile.FormatCoordinates, iniFile.FormatHeights, SortOption.None, settingModel);
            this.ZSelection = new ZSelectionViewModel(this.Model, iniFile.FormatHeights);
            // Summary is given the existing PointSettings view model, not a new one, so it sees
            // the values entered on that page.
            this.Summary = new SummaryViewModel(this.Model, this.PointSettings, iniFile.CoordinateOrder, iniFile.FormatCoordinates, iniFile.FormatHeights);
            this.FinishPage = new FinishPageViewModel(this.Model);

#pragma warning disable SA1009 // Closing parenthesis should be spaced correctly
            this.SaveCommand = new DelegateCommand(
               param =>
               {
                   // Saving goes into the same document the model was built from.
                   this.Model.Save(document);
                   this.OnRequestClose(false);
               },
               param =>
               {
                   // Save can run only while the error string read through IDataErrorInfo is null
                   // or empty, so any validation error blocks saving.
                   return string.IsNullOrEmpty(((IDataErrorInfo)this).Error);
               });

            this.CloseCommand = new DelegateCommand(
                param =>
                {
                    this.OnRequestClose(true);
                });
        }

#pragma warning restore SA1009 // Closing parenthesis should be spaced correctly
        public ICommand CloseCommand { get; private set; }

        public GroupsViewModel Destination { get; private set; }

        public FinishPageViewModel FinishPage { get; private set; }

        public GeometryCenterLinesViewModel GeometryCenterLines { get; private set; }

        public GeometryCenterPointsViewModel GeometryCenterPoints { get; private set; }

        public GeometryChoiceViewModel GeometryChoice { get; private set; }

        public GeometryOptionsViewModel GeometryOptions { get; private set; }

        public GeometryVertexSegmentPointsViewModel GeometryVertexSegmentPoints { get; private set; }

        /// <summary>
        /// Unlike the other pages, this property has no setter, so it can only be assigned in the
        /// constructor.
        /// </summary>
        public PointSettingsViewModel PointSettings { get; }

        public ICommand SaveCommand { get; private set; }

        public SortOrderViewModel SortOrder { get; private set; }

        public StartNumberViewModel StartNumber { get; private set; }

        public StartPageViewModel StartPage { get; private set; }

        public SummaryViewModel Summary { get; private set; }

        public ZSelectionViewModel ZSelection { get; private set; }
    }
}
