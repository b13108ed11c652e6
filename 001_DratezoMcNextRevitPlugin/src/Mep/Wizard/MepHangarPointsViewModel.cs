using System;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Controls;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.Shared;

namespace Dratezo.McNext.RevitPlugin.Mep.Wizard
{
    /// <summary>
    /// Settings for the hangar wizard. Every sub-model is created up front so bindings never hit a
    /// null step model.
    /// </summary>
    public class MepHangarPointsViewModel
    {
        public DefineNumberModel DefineNumberModel { get; set; } = new DefineNumberModel();
        public SelectNumberingAndDescriptionModel SelectNumberingAndDescriptionModel { get; set; } = new SelectNumberingAndDescriptionModel();
        public TargetGroupModel TargetGroupModel { get; set; } = new TargetGroupModel();
        public PointSettingsModel PointSettingsModel { get; set; } = new PointSettingsModel();
        public SelectModel HangarTypeSelectModel { get; set; } = new SelectModel();
        public SelectModel ElevationSelectionModel { get; set; } = new SelectModel();
        public SelectedRouteModel SelectedRouteModel { get; set; } = new SelectedRouteModel();
        public PointModifiersModel PointModifiersModel { get; set; } = new PointModifiersModel();
        public PointPreviewModel PointPreviewModel { get; set; } = new PointPreviewModel();

        public Parameter[] HostParameters { get; set; }
        public MepHangarConnectorPartViewInputElement[] InputData { get; set; } = Array.Empty<MepHangarConnectorPartViewInputElement>();
        public Document Document { get; set; }

        public UnitKind DisplayUnitType { get; set; }

        public string WizardSubtitle => string.Format(Resources.MepWizard_StartPageSubText, this.InputData.Length);
    }
}
