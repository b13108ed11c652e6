/*
 * Holds the wizard state for placing grid-crossing points. It passes the point group and the
 * settings' group list to the base model, and takes the symbol, size, rotation and prefix from the
 * settings. It supplies fixed texts for the start and finish pages.
 */
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.McNext.RevitPlugin.State;
using Dratezo.Shared;
using Dratezo.Shared.Points;

namespace Dratezo.McNext.RevitPlugin.Grid
{
	public class PlaceOnGridModel : WizardModelBase, IStartPage, IGroups, IWizardModel, ISortOrder, ISummary, IFinishPage
    {
        public string FinishPageDescription => Resources.PlaceOnGridFinishPageDescription;
        public string FinishPageSubtext => Resources.PlaceOnGridFinishPageSubtext;
        public PointSortOrder SortOrder { get; set; }

        public string StartPageDescription => Resources.PlaceOnGridStartPageDescription;
        /// <summary>
        /// OriginalPointCount comes from the base model, so the start page states how many
        /// crossings were found.
        /// </summary>
        public string StartPageSubtext => string.Format(Resources.PlaceOnGridStartPageSubtext, OriginalPointCount);

        /// <summary>
        /// Annotation is always PointNumber, the corner TopRight and the number shift 0, whatever the
        /// settings hold.
        /// </summary>
        public PlaceOnGridModel(SettingModel settingModel, PointGroup pointGroup, IWizardModelState wizardModelState) : base(pointGroup, settingModel.Groups, wizardModelState)
        {
            Symbol = settingModel.Symbol;
            Annotation = Annotation.PointNumber;
            PointSize = settingModel.PointSize;
            Rotation = settingModel.Rotation;
            Prefix = settingModel.Prefix;
            Position = Corner.TopRight;
            ShiftNumber = 0;
        }

        /// <summary>
        /// Has an empty body: the wizard's save step persists nothing here, and the points are
        /// written by the command's close handler.
        /// </summary>
        public void Save(Document document)
        {
        }
    }
}
