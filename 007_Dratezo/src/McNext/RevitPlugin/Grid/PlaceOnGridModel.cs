/*
 * Holds the wizard state for placing points on grid crossings: the point group and group list,
 * plus defaults taken from the settings and the texts for the start and finish pages.
 */
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.State;
using Dratezo.Shared.Points;
using Autodesk.Revit.DB;

namespace Dratezo.McNext.RevitPlugin.Grid;

public class PlaceOnGridModel : WizardModelBase, IStartPage, IGroups, IWizardModel, ISortOrder, ISummary, IFinishPage
{
	#region Construction

	/// <summary>
	/// Symbol, size, rotation and prefix come from the settings. The annotation shows the number,
	/// the label sits at the SW corner, and the number is not shifted.
	/// </summary>
	public PlaceOnGridModel(SettingModel settingModel, PointGroup pointGroup, IWizardModelState wizardModelState) :
		base(pointGroup, settingModel.Groups, wizardModelState)
	{
		Symbol = settingModel.Symbol;
		Annotation = Annotation.Number;
		PointSize = settingModel.PointSize;
		Rotation = settingModel.Rotation;
		Prefix = settingModel.Prefix;
		Position = Corner.SW;
		ShiftNumber = 0;
	}

	#endregion

	#region IFinishPage Members

	public string FinishPageDescription => Resources.PlaceOnGridFinishPageDescription;
	public string FinishPageSubtext => Resources.PlaceOnGridFinishPageSubtext;

	#endregion

	#region ISortOrder Members

	public PointSortOrder SortOrder { get; set; }
	public string StartPageDescription => Resources.PlaceOnGridStartPageDescription;
	/// <summary>
	/// The start page text includes the original point count.
	/// </summary>
	public string StartPageSubtext => string.Format(Resources.PlaceOnGridStartPageSubtext, OriginalPointCount);

	#endregion

	#region ISummary Members

	/// <summary>
	/// This method has no body; the command's close handler writes the points after the wizard
	/// ends.
	/// </summary>
	public void Save(Document document)
	{
	}
	#endregion
}
