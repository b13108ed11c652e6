/*
 * Holds the choices made on the autoplace wizard pages. It starts from the saved symbol, point
 * size, rotation and prefix in the settings, with a circle annotation, top-right position and zero
 * number shift as fixed defaults. Two text properties are validated against the mode chosen
 * alongside them and record model errors under their own names. The start page text reports the
 * base model's OriginalPointCount.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.McNext.RevitPlugin.State;
using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;

namespace Dratezo.McNext.RevitPlugin.Autoplace
{
    public class AutoplaceModel : WizardModelBase, IStartPage, IProperties, IWizardModel, IGroups, ISortOrder, ISummary, IFinishPage
    {
        public AutoplaceModel(SettingModel settingModel, PointGroup pointGroup, IWizardModelState wizardModelState)
            : base(pointGroup, settingModel.Groups, wizardModelState)
        {
            Symbol = settingModel.Symbol;
            Annotation = Annotation.Circle;
            PointSize = settingModel.PointSize;
            Rotation = settingModel.Rotation;
            Prefix = settingModel.Prefix;
            Position = Corner.TopRight;
            ShiftNumber = 0;
        }

        public string FinishPageDescription
        {
            get { return Resources.AutoplaceFinishPageDescription; }
        }

        public string FinishPageSubtext
        {
            get { return Resources.AutoplaceFinishPageSubtext; }
        }

        private string descriptionProperty;
        public string DescriptionProperty
        {
            get
            {
                return descriptionProperty;
            }
            set
            {
                // The check reads DescriptionUse at the moment of the set, so switching
                // DescriptionUse to Property later does not revalidate a blank value. On failure
                // the error is recorded and the exception thrown before assignment, leaving the
                // previous value in place.
                if (DescriptionUse == PointDescription.Property && string.IsNullOrWhiteSpace(value))
                {
                    AddModelError(nameof(DescriptionProperty), Resources.DescriptionPropertyNotNull);
                    throw new ArgumentNullException(Resources.DescriptionPropertyNotNull);
                }

                descriptionProperty = value;

                // The recorded error is cleared only by a later successful set.
                RemoveModelError(nameof(DescriptionProperty));
            }
        }

        public bool PrefixDescriptionProperty { get; set; }

        public PointDescription DescriptionUse { get; set; }

        public string CustomDescription { get; set; }

        
        private string numberProperty;
        public string NumberProperty
        {
            get { return numberProperty; }
            set
            {
                // Same rule keyed on NumberUseProperty: with it true, setting "  " records
                // NumberPropertyNotNull and throws, while with it false any value, blank included,
                // is stored.
                if (NumberUseProperty && string.IsNullOrWhiteSpace(value))
                {
                    AddModelError(nameof(NumberProperty), Resources.NumberPropertyNotNull);
                    throw new ArgumentNullException(Resources.NumberPropertyNotNull);
                }

                numberProperty = value;

                RemoveModelError(nameof(NumberProperty));
            }
        }

        public bool NumberUseProperty { get; set; }

        public bool SkipInvalid { get; set; }

        public PointSortOrder SortOrder { get; set; }

        public string StartPageDescription
        {
            get { return Resources.AutoplaceStartPageDescription; }
        }

        public string StartPageSubtext
        {
            // Fills the resource's placeholder with OriginalPointCount from the base model.
            get { return string.Format(Resources.AutoplaceStartPageSubtext, OriginalPointCount); }
        }

        public void Save(Document document)
        {
            return;
        }

    }
}
