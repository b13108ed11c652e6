/*
 * Holds the choices made in the autoplace wizard, starting from the saved settings and the copied
 * points passed to the base class. The constructor sets the annotation to number plus description,
 * the position to the top-right corner and the number shift to zero. The two property-name setters
 * record or clear a model error each time they are set.
 */
namespace Dratezo.McNext.RevitPlugin.Autoplace
{
	using Autodesk.Revit.DB;
	using McNext.RevitPlugin.Models;
	using McNext.RevitPlugin.Properties;
	using McNext.RevitPlugin.Settings;
	using McNext.RevitPlugin.State;
	using Shared.Points;
	using System;

	public class AutoplaceModel : WizardModelBase, IStartPage, IProperties, IWizardModel, IGroups, ISortOrder, ISummary, IFinishPage
	{
		private string descriptionProperty;
		private string numberProperty;

		public AutoplaceModel(SettingModel settingModel, PointGroup pointGroup, IWizardModelState wizardModelState)
			: base(pointGroup, settingModel.Groups, wizardModelState)
		{
			this.Symbol = settingModel.Symbol;
			this.Annotation = Annotation.PointNumberDescription;
			this.PointSize = settingModel.PointSize;
			this.Rotation = settingModel.Rotation;
			this.Prefix = settingModel.Prefix;
			this.Position = Corner.TopRight;
			this.ShiftNumber = 0;
		}

		public string FinishPageDescription => Resources.AutoplaceFinishPageDescription;

		public string FinishPageSubtext => Resources.AutoplaceFinishPageSubtext;

		public string DescriptionProperty
		{
			get => this.descriptionProperty;

			set
			{
				// The check depends on DescriptionUse at the moment of the set: a blank name fails
				// only while Property is chosen, and otherwise any value, blank included, is
				// stored and the error cleared.
				if (this.DescriptionUse == PointDescription.Property && string.IsNullOrWhiteSpace(value))
				{
					this.AddModelError("DescriptionProperty", Resources.DescriptionPropertyNotNull);
					throw new ArgumentNullException(Resources.DescriptionPropertyNotNull);
				}

				this.descriptionProperty = value;
				this.RemoveModelError("DescriptionProperty");
			}
		}

		public bool PrefixDescriptionProperty { get; set; }

		public PointDescription DescriptionUse { get; set; }

		public string CustomDescription { get; set; }

		public string NumberProperty
		{
			get => this.numberProperty;

			set
			{
				// Same rule, keyed on NumberUseProperty as it stands when the value is set.
				if (this.NumberUseProperty && string.IsNullOrWhiteSpace(value))
				{
					this.AddModelError("NumberProperty", Resources.NumberPropertyNotNull);
					throw new ArgumentNullException(Resources.NumberPropertyNotNull);
				}

				this.numberProperty = value;
				this.RemoveModelError("NumberProperty");
			}
		}

		public bool NumberUseProperty { get; set; }

		public bool SkipInvalid { get; set; }

		public PointSortOrder SortOrder { get; set; }

		public string StartPageDescription => Resources.AutoplaceStartPageDescription;

		public string StartPageSubtext => string.Format(Resources.AutoplaceStartPageSubtext, this.OriginalPointCount);

		/// <summary>
		/// Writes nothing; the points reach the document in the command's close handler.
		/// </summary>
		public void Save(Document document)
		{
		}
	}
}
