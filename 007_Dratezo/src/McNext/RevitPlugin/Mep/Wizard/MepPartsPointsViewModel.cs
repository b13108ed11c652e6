/*
 * Holds the state shared by the pages of the MEP parts points wizard: the Revit document, host
 * parameters, display unit and one sub-model per page. Every sub-model is created up front, so
 * pages can bind without null checks.
 */
using System;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Controls;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.Shared;


namespace Dratezo.McNext.RevitPlugin.Mep.Wizard;

public class MepPartsPointsViewModel
{
    public Parameter[] HostParameters { get; set; }

    public Document Document { get; set; }

    public UnitKind DisplayUnitType { get; set; }

    /// <summary>
    /// The count comes from InputData, so the subtitle shows 0 until input is assigned.
    /// </summary>
    public string WizardSubtitle => string.Format(Resources.MepWizard_StartPageSubText,
        InputData.Length);

    public DefineNumberModel DefineNumberModel { get; set; } = new();

    public SelectNumberingAndDescriptionModel SelectNumberingAndDescriptionModel { get; set; } = new();

    public TargetGroupModel TargetGroupModel { get; set; } = new();

    public PointSettingsModel PointSettingsModel { get; set; } = new();

    public SelectModel TypeSelectModel { get; set; } = new();

    public SelectModel RunOrPartSelectModel { get; set; } = new();

    public SelectModel ElevationSelectModel { get; set; } = new();

    public SelectedRouteModel SelectedRouteModel { get; set; } = new();

    public PointModifiersModel PointModifiersModel { get; set; } = new();

    public PointPreviewModel PointPreviewModel { get; set; } = new();

    /// <summary>
    /// The empty-array default keeps WizardSubtitle and the LINQ over InputData working before any
    /// data arrives.
    /// </summary>
    public MepPartViewInputElement[] InputData { get; set; } = Array.Empty<MepPartViewInputElement>();
}
