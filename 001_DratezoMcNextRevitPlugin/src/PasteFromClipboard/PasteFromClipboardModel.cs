using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.McNext.RevitPlugin.State;
using Dratezo.Shared.Points;
using static Dratezo.McNext.RevitPlugin.Properties.Resources;

namespace Dratezo.McNext.RevitPlugin.PasteFromClipboard
{
    /// <summary>
    ///   Defines the Model for the Paste From Clipboard wizard.
    /// </summary>
    public class PasteFromClipboardModel : WizardModelBase, IStartPage, IGroups, IWizardModel, ISummary, IFinishPage
    {
        #region Constructors

        /// <summary>
        ///   Initialises an instance of the <see cref="PasteFromClipboardModel"/> class.
        /// </summary>
        /// <param name="settingModel">
        ///   The <see cref="SettingModel"/> containing form defaults.
        /// </param>
        /// <param name="pointGroup">
        ///   The <see cref="PointGroup"/> containing imported points.
        /// </param>
        /// <param name="wizardModelState">
        ///   The <see cref="IWizardModelState"/>.
        /// </param>
        public PasteFromClipboardModel(
          SettingModel settingModel, 
          PointGroup pointGroup, 
          IWizardModelState wizardModelState)
          : base (pointGroup, settingModel.Groups, wizardModelState)
        {
            // Symbol, size, rotation and prefix come from the saved settings. Annotation, corner
            // and shift number start from fixed values.
            Symbol = settingModel.Symbol;
            Annotation = Annotation.PointNumber;
            PointSize = settingModel.PointSize;
            Rotation = settingModel.Rotation;
            Prefix = settingModel.Prefix;
            // Pasted points start at the top left corner, whatever corner the placement commands
            // use.
            Position = Corner.TopLeft;
            // The shift starts at zero, so point numbers are not offset unless the user changes it
            // in the wizard.
            ShiftNumber = 0;
        }

        #endregion

        #region Properties

        /// <summary>
        ///   Gets the page description to be displayed on the <see cref="Pages.FinishPage"/>.
        /// </summary>
        public string FinishPageDescription => PasteFromClipboardFinishPageDescription;

        /// <summary>
        ///   Gets the page subtext to be displayed on the <see cref="Pages.FinishPage"/>.
        /// </summary>
        public string FinishPageSubtext => PasteFromClipboardFinishPageSubtext;

        /// <summary>
        ///   Gets the page description to be displayed on the <see cref="Pages.StartPage"/>.
        /// </summary>
        public string StartPageDescription => PasteFromClipboardStartPageDescription;

        /// <summary>
        ///   Gets the page subtext to be displayed on the <see cref="Pages.StartPage"/>.
        /// </summary>
        public string StartPageSubtext =>
          string.Format(
            PasteFromClipboardStartPageSubtext,
            OriginalPointCount);

        #endregion

        #region Methods

        /// <summary>
        ///   Saves the points to the <see cref="Document"/>.
        /// </summary>
        /// <param name="document">
        ///   The model <see cref="Document"/>.
        /// </param>
        public void Save(Document document)
        {
        }

        #endregion
    }
}
