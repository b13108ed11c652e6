/*
 * Wizard model for pasting clipboard points. It hands the parsed point group and the document's
 * groups to WizardModelBase and fills the display settings. Symbol, point size, rotation and
 * prefix come from the settings; annotation, label corner and shift number are fixed defaults.
 */
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.McNext.RevitPlugin.State;

namespace Dratezo.McNext.RevitPlugin.PasteFromClipboard
{
    public class PasteFromClipboardModel : WizardModelBase, IStartPage, IGroups, IWizardModel, ISummary, IFinishPage
    {
        public PasteFromClipboardModel(SettingModel settingModel, PointGroup pointGroup, IWizardModelState wizardModelState) : base(pointGroup, settingModel.Groups, wizardModelState)
        {
            Symbol = settingModel.Symbol;
            Annotation = Annotation.Number;
            PointSize = settingModel.PointSize;
            Rotation = settingModel.Rotation;
            Prefix = settingModel.Prefix;
            Position = Corner.TopRight;
            ShiftNumber = 0;
        }

        public string FinishPageDescription => Resources.PasteFromClipboardFinishPageDescription;

        public string FinishPageSubtext => Resources.PasteFromClipboardFinishPageSubtext;

        public string StartPageDescription => Resources.PasteFromClipboardStartPageDescription;

        /// <summary>
        /// Inserts OriginalPointCount into the resource format string for the start page.
        /// </summary>
        public string StartPageSubtext => string.Format(Resources.PasteFromClipboardStartPageSubtext, OriginalPointCount);

        /// <summary>
        /// Empty: the document is changed by the command's RequestClose handler after SaveCommand
        /// runs, not here.
        /// </summary>
        public void Save(Document document)
        {
        }
    }
}
