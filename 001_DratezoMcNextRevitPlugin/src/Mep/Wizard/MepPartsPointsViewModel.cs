/*
 * Holds the state of a parts-points wizard: the settings of each page as sub-models created up
 * front, the input elements, the target document and the display unit.
 */
using System;
using System.Windows;
using Autodesk.Revit.DB;
using AvalonWizard;
using Dratezo.McNext.RevitPlugin.Controls;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.Shared;
using Element = Autodesk.Revit.DB.Element;

namespace Dratezo.McNext.RevitPlugin.Mep.Wizard
{
    public class MepPartsPointsViewModel
    {
        public DefineNumberModel DefineNumberModel { get; set; } = new DefineNumberModel();
        public SelectNumberingAndDescriptionModel SelectNumberingAndDescriptionModel { get; set; } = new SelectNumberingAndDescriptionModel();
        public TargetGroupModel TargetGroupModel { get; set; } = new TargetGroupModel();
        public PointSettingsModel PointSettingsModel { get; set; } = new PointSettingsModel();
        public SelectModel TypeSelectModel { get; set; } = new SelectModel();
        public SelectModel RunOrPartSelectModel { get; set; } = new SelectModel();
        public SelectModel ElevationSelectModel { get; set; } = new SelectModel();
        public SelectedRouteModel SelectedRouteModel { get; set; } = new SelectedRouteModel();
        public PointModifiersModel PointModifiersModel { get; set; } = new PointModifiersModel();
        public PointPreviewModel PointPreviewModel { get; set; } = new PointPreviewModel();

        public Parameter[] HostParameters { get; set; }
        /// <summary>
        /// Defaults to an empty array, so WizardSubtitle can read Length before any input is set.
        /// </summary>
        public MepPartViewInputElement[] InputData { get; set; } = Array.Empty<MepPartViewInputElement>();
        public Document Document { get; set; }

        public UnitKind DisplayUnitType { get; set; }

        /// <summary>
        /// Formats the start-page text with the number of input elements.
        /// </summary>
        public string WizardSubtitle => string.Format(Resources.MepWizard_StartPageSubText, this.InputData.Length);
    }
}
