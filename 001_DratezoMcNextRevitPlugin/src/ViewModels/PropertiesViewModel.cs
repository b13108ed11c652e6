using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Dratezo.McNext.RevitPlugin.ViewModels
{
	/// <summary>
	/// The Revit plugin point properties view model class.
	/// </summary>
	public class PropertiesViewModel : PageViewModelBase<IProperties>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PropertiesViewModel"/> class.
		/// </summary>
		/// <param name="model">The properties model.</param>
		public PropertiesViewModel(IProperties model)
			: base(model)
		{
			// These go through the setters, so the model is switched to default numbering and
			// property descriptions whatever it held before.
			NumberUseDefault = true;
			DescriptionUse = Models.PointDescription.Property;

			// AllowNext queries CanExecute, so every input that affects this check also raises
			// AllowNext.
			AssignPropertiesCommand = new DelegateCommand(ExecuteDelegateCommand, CanExecuteDelegateCommand);
		}

		/// <summary>
		/// Determines which actions are allowed to be executed by the current settings.
		/// </summary>
		/// <param name="x">The command parameter.</param>
		/// <returns>Whether the delegate command can be executed.</returns>
		private bool CanExecuteDelegateCommand(object x)
		{
			// Numbering is valid either with default numbering or with a property name that is not
			// blank.
			if (!(NumberUseDefault || (NumberUseProperty && !string.IsNullOrWhiteSpace(NumberProperty))))
			{
				return false;
			}

			// Default descriptions are always valid. Custom needs non-blank text. Property needs a
			// non-blank property name. Any other DescriptionUse value disables the command.
			if (DescriptionUse == Models.PointDescription.Default || (DescriptionUse == Models.PointDescription.Custom && !string.IsNullOrWhiteSpace(CustomDescription)))
			{
				return true;
			}

			return DescriptionUse == Models.PointDescription.Property && !string.IsNullOrWhiteSpace(DescriptionProperty);
		}

		/// <summary>
		/// Executes the delegate command which assigns properties to the point model.
		/// </summary>
		/// <param name="x">The command parameter.</param>
		private void ExecuteDelegateCommand(object x)
		{
			// The loop runs over a sorted copy so points can be removed from Model.Points inside
			// it. The sort is by string, so "10" comes before "2".
			var points = Model.Points.OrderBy(y => y.Number).ToList();
			foreach (var point in points)
			{
				// Each description is cleared first. Under Default, or when no matching host
				// parameter is found, a point ends with an empty description.
				point.Description = string.Empty;

				if (NumberUseProperty)
				{
					if (point.Host is { } familyInstance)
					{
						// The parameter name must match exactly. If several parameters share the
						// name, the first one wins.
						if (familyInstance.Parameters.Cast<Parameter>().FirstOrDefault(q => q.Definition.Name == NumberProperty) is { } parameter)
						{
							try
							{
								var value = GetParameterValue(parameter, familyInstance);
								if (string.IsNullOrEmpty(value))
								{
									// An empty value is thrown so the catch below handles it like
									// any other failed read.
									throw new ArgumentNullException("Invalid parameter value");
								}
								else if (points.All(z => ReferenceEquals(z, point) || z.Number != value))
								{
									point.Number = value;
								}
								else if (SkipInvalid)
								{
									Model.Points.Remove(point);
								}
							}
							catch
							{
								// Any exception while reading the value counts as an invalid
								// value. With SkipInvalid set, the point is removed.
								if (SkipInvalid)
								{
									Model.Points.Remove(point);
								}
							}
						}
						else if (SkipInvalid)
						{
							Model.Points.Remove(point);
						}
					}
					else if (SkipInvalid)
					{
						Model.Points.Remove(point);
					}
				}

				// The description step does not depend on SkipInvalid or on the numbering result.
				if (DescriptionUse == Models.PointDescription.Property)
				{
					if (point.Host is { } familyInstance)
					{
						if (familyInstance.Parameters.Cast<Parameter>().FirstOrDefault(q => q.Definition.Name == DescriptionProperty) is { } parameter)
						{
							var description = GetParameterValue(parameter, familyInstance);
							if (PrefixDescriptionProperty)
							{
								// A parameter "Mark" with value "A1" gives "Mark: A1".
								description = $"{parameter.Definition.Name}: {description}";
							}

							point.Description = description;
						}
					}
				}
				else if (DescriptionUse == Models.PointDescription.Custom)
				{
					point.Description = CustomDescription;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether settings allow the next page of the assigned to be displayed.
		/// </summary>
		public bool AllowNext => AssignPropertiesCommand.CanExecute(this);

		/// <summary>
		/// Gets or sets a value indicating whether to assign default values to points with invalid assignment.
		/// </summary>
		public bool AssignDefault
		{
			// AssignDefault is the negation of SkipInvalid. Both names are raised so bound
			// controls stay in step.
			get => !Model.SkipInvalid;

			set
			{
				Model.SkipInvalid = !value;

				OnPropertyChanged(nameof(SkipInvalid));
				OnPropertyChanged(nameof(AssignDefault));
				OnPropertyChanged(nameof(AllowNext));
			}
		}

		/// <summary>
		/// Gets the command used to assign point properties to points.
		/// </summary>
		public ICommand AssignPropertiesCommand { get; }

		/// <summary>
		/// Gets a read only collection of description properties.
		/// </summary>
		public ReadOnlyCollection<string> DescriptionProperties { get; private set; }

		/// <summary>
		/// Gets or sets the point description property.
		/// </summary>
		public string DescriptionProperty
		{
			get => Model.DescriptionProperty;

			set
			{
				Model.DescriptionProperty = value;

				OnPropertyChanged(nameof(DescriptionProperty));
				OnPropertyChanged(nameof(AllowNext));
			}
		}

		/// <summary>
		/// Gets or sets the format used to assign the point description.
		/// </summary>
		public PointDescription DescriptionUse
		{
			get => Model.DescriptionUse;

			set
			{
				Model.DescriptionUse = value;

				OnPropertyChanged(nameof(DescriptionUse));
				OnPropertyChanged(nameof(DescriptionUseProperty));
				OnPropertyChanged(nameof(DescriptionUseCustom));
				OnPropertyChanged(nameof(AllowNext));
			}
		}

		/// <summary>
		/// Gets a value indicating whether the property description has been chosen.
		/// </summary>
		public bool DescriptionUseProperty => DescriptionUse == PointDescription.Property;

		/// <summary>
		/// Gets a value indicating whether the custom description has been chosen.
		/// </summary>
		public bool DescriptionUseCustom => DescriptionUse == PointDescription.Custom;

		/// <summary>
		/// Gets or sets a value indicating whether to prefix the description with the property name.
		/// </summary>
		public bool PrefixDescriptionProperty
		{
			get => Model.PrefixDescriptionProperty;

			set => Model.PrefixDescriptionProperty = value;
		}

		/// <summary>
		/// Gets a read only collection of number properties.
		/// </summary>
		public ReadOnlyCollection<string> NumberProperties { get; private set; }

		/// <summary>
		/// Gets or sets the user defined description.
		/// </summary>
		public string CustomDescription
		{
			get => Model.CustomDescription;

			set
			{
				Model.CustomDescription = value;

				OnPropertyChanged(nameof(CustomDescription));
				OnPropertyChanged(nameof(AllowNext));
			}
		}

		/// <summary>
		/// Gets or sets the point number property.
		/// </summary>
		public string NumberProperty
		{
			get => Model.NumberProperty;

			set
			{
				Model.NumberProperty = value;

				OnPropertyChanged(nameof(NumberProperty));
				OnPropertyChanged(nameof(AllowNext));
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to assign the point number with the current numbering system.
		/// </summary>
		public bool NumberUseDefault
		{
			// NumberUseDefault is the negation of NumberUseProperty on the same model flag.
			get => !Model.NumberUseProperty;

			set
			{
				Model.NumberUseProperty = !value;

				OnPropertyChanged(nameof(NumberUseProperty));
				OnPropertyChanged(nameof(AllowNext));
				OnPropertyChanged(nameof(NumberUseDefault));
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to assign the point number with a defined parameter.
		/// </summary>
		public bool NumberUseProperty
		{
			get => Model.NumberUseProperty;

			set
			{
				Model.NumberUseProperty = value;

				OnPropertyChanged(nameof(NumberUseProperty));
				OnPropertyChanged(nameof(NumberUseDefault));
				OnPropertyChanged(nameof(AllowNext));
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to skip points with invalid assignment.
		/// </summary>
		public bool SkipInvalid
		{
			get => Model.SkipInvalid;

			set
			{
				Model.SkipInvalid = value;

				OnPropertyChanged(nameof(SkipInvalid));
				OnPropertyChanged(nameof(AssignDefault));
				OnPropertyChanged(nameof(AllowNext));
			}
		}

		/// <inheritdoc />
		public override void UpdateUndoStepSource(IEnumerable<Dratezo.Shared.Points.Point> points)
		{
			base.UpdateUndoStepSource(points);

			// The query collects the parameters of every point's host that have a value and a
			// storage type. Results are sorted by name. The query is deferred and runs again for
			// each list built below.
			var parameters = Model.Points
				.Where(l => l.Host != null)
				.SelectMany(l => l.Host.Parameters.Cast<Parameter>(), (l, p) => new { l, p })
				.Where(c => c.p.HasValue && c.p.StorageType != StorageType.None)
				.OrderBy(c => c.p.Definition.Name)
				.Select(c => c.p);
			
			// Double-stored parameters are not offered as numbers. Distinct keeps the first
			// occurrence, so the names stay alphabetical.
			var numberProperties = parameters.Where(p => p.StorageType != StorageType.Double).Select(p => p.Definition.Name).Distinct();

			NumberProperties = new ReadOnlyCollection<string>(numberProperties.ToArray());
			OnPropertyChanged(nameof(NumberProperties));
			var descriptionProperties = parameters.Select(p => p.Definition.Name).Distinct();

			DescriptionProperties = new ReadOnlyCollection<string>(descriptionProperties.ToArray());
			OnPropertyChanged(nameof(DescriptionProperties));

			// A previous choice is kept while it is still offered. Otherwise the first name is
			// chosen, or null when there are none.
			if (string.IsNullOrWhiteSpace(NumberProperty) || !NumberProperties.Contains(NumberProperty))
			{
				NumberProperty = NumberProperties.FirstOrDefault();
			}

			if (string.IsNullOrWhiteSpace(DescriptionProperty) || !DescriptionProperties.Contains(DescriptionProperty))
			{
				// "Family and Type" is preferred as the default description property when any host
				// has it.
				if (DescriptionProperties.Contains("Family and Type"))
				{
					DescriptionProperty = "Family and Type";
				}
				else
				{
					DescriptionProperty = DescriptionProperties.FirstOrDefault();
				}
			}
		}

		/// <summary>
		/// Gets the parameter value from the element family instance using the matching symbol.
		/// </summary>
		/// <param name="parameter">The input parameter.</param>
		/// <param name="host">The host family instance.</param>
		/// <returns>The family instance parameter value ready for assigning to a point.</returns>
		private string GetParameterValue(Parameter parameter, FamilyInstance host)
		{
			// Parameters with no storage type, and values that AsValueString cannot give, both
			// come back as empty strings. Callers check only for empty.
			if (parameter.StorageType == StorageType.None)
			{
				return string.Empty;
			}

			return parameter.AsValueString() ?? string.Empty;
		}
	}
}
