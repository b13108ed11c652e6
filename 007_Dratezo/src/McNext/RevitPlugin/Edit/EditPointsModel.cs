/*
 * Holds the choices of the Edit Points wizard: the source group, symbol, annotation, size,
 * rotation, corner, prefix, number shift and sort order. The constructor seeds these from the
 * current settings. The SourceGroup setter records or clears a model error so the wizard can block
 * on a missing group. Save runs when the wizard finishes and resolves the prefix placeholder
 * before the command reads the model.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.Shared.Points;
using Properties = Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.Shared;

namespace Dratezo.McNext.RevitPlugin.Edit;

/// <summary>
/// A model of what the Edit Points wizard expects.
/// </summary>
public class EditPointsModel : WizardModelBase, IStartPage, ISourceGroup, IGroups, ISortOrder, ISummary, IFinishPage
{
    /// <summary>
    /// A placeholder prefix that stands until Save swaps it for the stored prefix of the source
    /// group.
    /// </summary>
    const string PrefixDefault = "<Default>";

    readonly Settings.SettingModel settingModel;
    PointGroup? sourceGroup;

    /// <summary>
    /// Initializes a new instance of the <see cref="EditPointsModel"/> class.
    /// </summary>
    public EditPointsModel(Settings.SettingModel settingModel, State.IWizardModelState wizardModelState) : base(settingModel.Group, settingModel.Groups, wizardModelState)
    {
        this.settingModel = settingModel;

        // When the settings have no current group, the setter records a model error and throws.
        // The exception is swallowed here, so the model is built with sourceGroup null and the
        // error left pending.
        try
        {
            SourceGroup = settingModel.Group;
        }
        catch (ArgumentNullException)
        {
        }

        Symbol = settingModel.Symbol;
        Annotation = Annotation.Number;
        PointSize = settingModel.PointSize;
        Rotation = settingModel.Rotation;
        Prefix = PrefixDefault;
        Position = Corner.BottomLeft;
        ShiftNumber = 0;
    }

    /// <inheritdoc/>
    public PointGroup SourceGroup
    {
        // Returns null until a group has been set, despite the non-null type.
        get => sourceGroup!;
        set
        {
            if (value is null)
            {
                AddModelError(nameof(SourceGroup), Properties.Resources.GroupNull);
                throw new ArgumentNullException(Properties.Resources.GroupNull);
            }
            sourceGroup = value;
            RemoveModelError(nameof(SourceGroup));
        }
    }

    /// <inheritdoc/>
    public string StartPageDescription => Properties.Resources.EditPointsStartPageDescription;

    /// <inheritdoc/>
    public string StartPageSubtext => string.Format(Properties.Resources.EditPointsStartPageSubtext, settingModel.Groups.Count);

    /// <inheritdoc/>
    public string FinishPageDescription => Properties.Resources.EditPointsFinishPageDescription;

    /// <inheritdoc/>
    public string FinishPageSubtext => Properties.Resources.EditPointsFinishPageSubtext;

    /// <inheritdoc/>
    public PointSortOrder SortOrder { get; set; }

    /// <inheritdoc/>
    public void Save(Document document)
    {
        // Replace the default placeholder with the stored prefix of the source group
        if (Prefix == PrefixDefault)
        {
            // The stored prefix is looked up by source group name. A prefix the user typed is left
            // unchanged.
            Prefix = WizardModelState.GetPrefixState(SourceGroup.Name);
        }
    }
}
