/*
 * Holds the state of a wizard that imports points from a file. The base class receives the
 * imported point group, the group list from the settings model and the shared wizard state. The
 * constructor seeds the point display options from the stored settings. The start and finish page
 * texts are read from resources.
 */
using System.Windows.Media;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.McNext.RevitPlugin.State;
using Dratezo.McNext.RevitPlugin.Utilities;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
using ImageSource = System.Windows.Media.ImageSource;
using PointGroup = Dratezo.Shared.Points.PointGroup;
using Resources = Dratezo.McNext.RevitPlugin.Properties.Resources;

namespace Dratezo.McNext.RevitPlugin.Import
{
    public class ImportFromFileModel : WizardModelBase, IStartPage, IGroups, IWizardModel, ISummary, IFinishPage
    {
        public ImportFromFileModel(SettingModel settingModel, PointGroup pointGroup, IWizardModelState wizardModelState)
            : base(
                   pointGroup,
                   settingModel.Groups,
                   wizardModelState)
        {
            // Symbol, point size, rotation and prefix follow the stored settings. Annotation,
            // label corner and number shift always start at fixed defaults.
            Symbol = settingModel.Symbol;
            Annotation = Annotation.PointNumberDescription;
            PointSize = settingModel.PointSize;
            Rotation = settingModel.Rotation;
            Prefix = settingModel.Prefix;
            Position = Corner.TopLeft;
            ShiftNumber = 0;
        }

        public string FinishPageDescription => Resources.ImportFromFileFinishPageDescription;
        public string FinishPageSubtext => Resources.ImportFromFileFinishPageSubtext;
        public string StartPageDescription => Resources.ImportFromFileStartPageDescription;
        /// <summary>
        /// The resource text is a format pattern, and OriginalPointCount fills its first
        /// placeholder.
        /// </summary>
        public string StartPageSubtext => string.Format(Resources.ImportFromFileStartPageSubtext, OriginalPointCount);

        public void Save(Document document)
        {
        }

    }
}
