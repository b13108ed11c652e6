/*
 * Holds the state of the edit-points wizard: the group being edited, the destination and the point
 * output options. The constructor seeds these from the settings, with a placeholder prefix and
 * fixed defaults. The SourceGroup setter records or clears a model error, which the view model
 * reads to enable saving. Save resolves the placeholder prefix when the wizard finishes.
 */
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.State;
using Dratezo.Shared.Points;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Settings;
using System.Linq;
using System;
using Dratezo.Shared;
using Dratezo.Shared.Utilities;

namespace Dratezo.McNext.RevitPlugin.Edit
{
    public class EditPointsModel : WizardModelBase
        , IStartPage
        , ISourceGroup
        , IGroups
        , IWizardModel
        , ISortOrder
        , ISummary
        , IFinishPage
    {
        #region Fields

        /// <summary>
        /// Marks a prefix the user never set. Save replaces it with the prefix stored for the
        /// source group.
        /// </summary>
        private const string PrefixDefault = "<Default>";

        private PointGroup sourceGroup;

        private readonly SettingModel settingModel;
        #endregion

        #region Constructors
        
        public EditPointsModel(SettingModel settingModel, IWizardModelState wizardModelState)
            : base(settingModel.Group, settingModel.Groups, wizardModelState)
        {
            this.settingModel = settingModel;

            // A null current group makes the setter record an error and throw. The exception is
            // swallowed so construction continues, and the error is kept for the wizard to show.
            try
            {
                SourceGroup = settingModel.Group;
            }
            catch (ArgumentNullException)
            {
                // suppress the error
            }

            Symbol    = settingModel.Symbol;
            
            Annotation = Annotation.PointNumber;
            PointSize  = settingModel.PointSize;
            Rotation   = settingModel.Rotation;
            Prefix     = PrefixDefault;
            Position   = Corner.BottomLeft;
            ShiftNumber = 0;
        }

        #endregion

        #region Properties
        
        public string FinishPageDescription => Properties.Resources.EditPointsFinishPageDescription;

        public string FinishPageSubtext => Properties.Resources.EditPointsFinishPageSubtext;

        public PointSortOrder SortOrder { get; set; }

        public PointGroup SourceGroup
        {
            get => sourceGroup;
            set
            {
                // A null group is recorded as a model error before throwing. A valid value clears
                // that error.
                if (value == null)
                {
                    AddModelError($"{nameof(SourceGroup)}", Properties.Resources.GroupNull);

                    throw new ArgumentNullException(Properties.Resources.GroupNull);
                }

                sourceGroup = value;

                RemoveModelError($"{nameof(SourceGroup)}");
            }
        }

        public string StartPageDescription => Properties.Resources.EditPointsStartPageDescription;

        /// <summary>
        /// The start page text includes how many groups the settings contain.
        /// </summary>
        public string StartPageSubtext => string.Format(Properties.Resources.EditPointsStartPageSubtext, settingModel.Groups.Count);

        #endregion

        #region Methods

        public void Save(Document document)
        {
            // A prefix the user typed is left unchanged. Only the placeholder is replaced, for
            // example "<Default>" becomes the stored prefix of the source group.
            if (Prefix != PrefixDefault)
            {
                return;
            }

            Prefix = WizardModelState.GetPrefixState(SourceGroup.Name);
        }

        #endregion
    }
}
