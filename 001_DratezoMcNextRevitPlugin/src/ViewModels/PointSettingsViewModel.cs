using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Dratezo.McNext.RevitPlugin.ViewModels
{
	/// <summary>
	/// The Revit plugin point settings view model class.
	/// </summary>
	public class PointSettingsViewModel : PageViewModelBase<IPointSettings>
	{
		// Storage for read only symbols collection.
		private readonly ObservableCollection<Symbol> symbols;

		/// <summary>
		/// Initializes a new instance of the <see cref="PointSettingsViewModel"/> class.
		/// </summary>
		/// <param name="model">The point settings model.</param>
		/// <param name="revitApplication">The Revit application.</param>
		public PointSettingsViewModel(IPointSettings model, RevitApplication revitApplication)
			: base(model)
		{
			// The built-in symbols are copied once, here. Later changes to
			// RevitApplication.BuiltInSymbols do not reach this collection.
			symbols = new ObservableCollection<Symbol>(revitApplication.BuiltInSymbols);
			// This goes through the Description setter, so "<Default>" overwrites whatever
			// description the model held. The assign command treats this text as "no description".
			Description = "<Default>";

			AssignPointSettingsCommand = new DelegateCommand(x =>
			{
				// The placeholder text in any letter case, or an empty description, leaves the
				// point descriptions as they are.
				if (Description.ToLower() == "<default>" || string.IsNullOrEmpty(Description))
				{
					return;
				}

				// Every point in the model gets the same description text.
				Model.Points.ForEach(p => p.Description = Description);
			});
		}

		/// <summary>
		/// Gets the command used to assign the view model point settings to the model points.
		/// </summary>
		public ICommand AssignPointSettingsCommand { get; private set; }

		/// <summary>
		/// Gets or sets the annotations applied to points when symbols are inserted.
		/// </summary>
		public string Annotation
		{
			// Maps each enum member to its localized display text. A member with no case here
			// throws, so each Annotation value needs an entry here, in the setter and in
			// Annotations.
			get => Model.Annotation switch
			{
				Dratezo.Shared.Points.Annotation.None => Properties.Resources.Annotation_None,
				Dratezo.Shared.Points.Annotation.PointNumber => Properties.Resources.Annotation_PointNumber,
				Dratezo.Shared.Points.Annotation.Description => Properties.Resources.Annotation_Description,
				Dratezo.Shared.Points.Annotation.Height => Properties.Resources.Annotation_Height,
				Dratezo.Shared.Points.Annotation.Coordinates => Properties.Resources.Annotation_Coordinates,
				Dratezo.Shared.Points.Annotation.PointNumberDescription => Properties.Resources.Annotation_PointNumberDescription,
				Dratezo.Shared.Points.Annotation.PointNumberHeight => Properties.Resources.Annotation_PointNumberHeight,
				Dratezo.Shared.Points.Annotation.PointNumberCoordinates => Properties.Resources.Annotation_PointNumberCoordinates,
				Dratezo.Shared.Points.Annotation.DescriptionHeight => Properties.Resources.Annotation_DescriptionHeight,
				Dratezo.Shared.Points.Annotation.DescriptionCoordinates => Properties.Resources.Annotation_DescriptionCoordinates,
				Dratezo.Shared.Points.Annotation.HeightCoordinates => Properties.Resources.Annotation_HeightCoordinates,
				Dratezo.Shared.Points.Annotation.PointNumberDescriptionHeight => Properties.Resources.Annotation_PointNumberDescriptionHeight,
				Dratezo.Shared.Points.Annotation.PointNumberDescriptionCoordinates => Properties.Resources.Annotation_PointNumberDescriptionCoordinates,
				Dratezo.Shared.Points.Annotation.PointNumberHeightCoordinates => Properties.Resources.Annotation_PointNumberHeightCoordinates,
				Dratezo.Shared.Points.Annotation.DescriptionHeightCoordinates => Properties.Resources.Annotation_DescriptionHeightCoordinates,
				_ => throw new InvalidCastException(Dratezo.Shared.Properties.Resources.InvalidAnnotation)
			};

			set
			{
				// Matching is by exact equality with the localized resource text. A bound value
				// therefore has to be one of the Annotations strings for the current UI language.
				if (value == Properties.Resources.Annotation_None)
				{
					Model.Annotation = Dratezo.Shared.Points.Annotation.None;
				}
				else if (value == Properties.Resources.Annotation_PointNumber)
				{
					Model.Annotation = Dratezo.Shared.Points.Annotation.PointNumber;
				}
				else if (value == Properties.Resources.Annotation_Description)
				{
					Model.Annotation = Dratezo.Shared.Points.Annotation.Description;
				}
				else if (value == Properties.Resources.Annotation_Height)
				{
					Model.Annotation = Dratezo.Shared.Points.Annotation.Height;
				}
				else if (value == Properties.Resources.Annotation_Coordinates)
				{
					Model.Annotation = Dratezo.Shared.Points.Annotation.Coordinates;
				}
				else if (value == Properties.Resources.Annotation_PointNumberDescription)
				{
					Model.Annotation = Dratezo.Shared.Points.Annotation.PointNumberDescription;
				}
				else if (value == Properties.Resources.Annotation_PointNumberHeight)
				{
					Model.Annotation = Dratezo.Shared.Points.Annotation.PointNumberHeight;
				}
				else if (value == Properties.Resources.Annotation_PointNumberCoordinates)
				{
					Model.Annotation = Dratezo.Shared.Points.Annotation.PointNumberCoordinates;
				}
				else if (value == Properties.Resources.Annotation_DescriptionHeight)
				{
					Model.Annotation = Dratezo.Shared.Points.Annotation.DescriptionHeight;
				}
				else if (value == Properties.Resources.Annotation_DescriptionCoordinates)
				{
					Model.Annotation = Dratezo.Shared.Points.Annotation.DescriptionCoordinates;
				}
				else if (value == Properties.Resources.Annotation_HeightCoordinates)
				{
					Model.Annotation = Dratezo.Shared.Points.Annotation.HeightCoordinates;
				}
				else if (value == Properties.Resources.Annotation_PointNumberDescriptionHeight)
				{
					Model.Annotation = Dratezo.Shared.Points.Annotation.PointNumberDescriptionHeight;
				}
				else if (value == Properties.Resources.Annotation_PointNumberDescriptionCoordinates)
				{
					Model.Annotation = Dratezo.Shared.Points.Annotation.PointNumberDescriptionCoordinates;
				}
				else if (value == Properties.Resources.Annotation_PointNumberHeightCoordinates)
				{
					Model.Annotation = Dratezo.Shared.Points.Annotation.PointNumberHeightCoordinates;
				}
				else if (value == Properties.Resources.Annotation_DescriptionHeightCoordinates)
				{
					Model.Annotation = Dratezo.Shared.Points.Annotation.DescriptionHeightCoordinates;
				}
				else
				{
					// Unknown text records a model error and then throws. Model.Annotation keeps
					// its previous value.
					AddModelError(nameof(Annotation), Dratezo.Shared.Properties.Resources.InvalidAnnotation);

					throw new InvalidCastException(Dratezo.Shared.Properties.Resources.InvalidAnnotation);
				}

				// The change is raised before the error is cleared. Both happen only after a
				// recognised value has been stored.
				OnPropertyChanged(nameof(Annotation));
				RemoveModelError(nameof(Annotation));
			}
		}

		/// <summary>
		/// Gets a read only collection of annotation strings.
		/// </summary>
		public ReadOnlyCollection<string> Annotations => new(new[]
		{
			Properties.Resources.Annotation_None,
			Properties.Resources.Annotation_PointNumber,
			Properties.Resources.Annotation_Description,
			Properties.Resources.Annotation_Height,
			Properties.Resources.Annotation_Coordinates,
			Properties.Resources.Annotation_PointNumberDescription,
			Properties.Resources.Annotation_PointNumberHeight,
			Properties.Resources.Annotation_PointNumberCoordinates,
			Properties.Resources.Annotation_DescriptionHeight,
			Properties.Resources.Annotation_DescriptionCoordinates,
			Properties.Resources.Annotation_HeightCoordinates,
			Properties.Resources.Annotation_PointNumberDescriptionHeight,
			Properties.Resources.Annotation_PointNumberDescriptionCoordinates,
			Properties.Resources.Annotation_PointNumberHeightCoordinates,
			Properties.Resources.Annotation_DescriptionHeightCoordinates
		});

		/// <summary>
		/// Gets or sets a value indicating whether the either the current position or new position are set.
		/// </summary>
		public bool NewPosition
		{
			get => Model.NewPosition;

			set
			{
				Model.NewPosition = value;
				OnPropertyChanged(nameof(NewPosition));
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the either the new position or the current position are set.
		/// </summary>
		public bool CurrentPosition
		{
			// CurrentPosition is the negation of the same model flag that NewPosition exposes.
			get => !Model.NewPosition;

			set
			{
				Model.NewPosition = !value;
				OnPropertyChanged(nameof(CurrentPosition));
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the new point position is bottom-left centre.
		/// </summary>
		public bool BottomLeft
		{
			get => Model.Position == Corner.BottomLeft;

			set
			{
				// Only true changes the corner. Setting false leaves Model.Position unchanged, so
				// clearing one corner never leaves the model without one.
				if (value)
				{
					Model.Position = Corner.BottomLeft;
				}

				// Only this corner's change is raised. The other corner properties are not
				// notified here.
				OnPropertyChanged(nameof(BottomLeft));
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the new point position is bottom-right centre.
		/// </summary>
		public bool BottomRight
		{
			get => Model.Position == Corner.BottomRight;

			set
			{
				if (value)
				{
					Model.Position = Corner.BottomRight;
				}

				OnPropertyChanged(nameof(BottomRight));
			}
		}

		/// <summary>
		/// Gets or sets the user defined point description.
		/// </summary>
		public string Description
		{
			get => Model.Description;

			set
			{
				Model.Description = value;

				// Any text is accepted, empty included, and it clears a previous Description
				// error.
				RemoveModelError(nameof(Description));
				OnPropertyChanged(nameof(Description));
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the description can be edited.
		/// </summary>
		public bool IsEditDescriptionEnabled
		{
			get => Model.IsEditDescriptionEnabled;

			set
			{
				Model.IsEditDescriptionEnabled = value;
				OnPropertyChanged(nameof(IsEditDescriptionEnabled));
			}
		}

		/// <summary>
		/// Gets the point image displayed to the user.
		/// </summary>
		public ImageSource PointImage => new BitmapImage(new Uri($"pack://application:,,,/{Assembly.GetExecutingAssembly().GetName().Name};component/Images/Point.png"));

		/// <summary>
		/// Gets or sets the point size.
		/// </summary>
		public string PointSize
		{
			// Formats with the same culture the setter parses with, so the text round-trips. With
			// a comma-decimal UI culture, 2.5 shows as "2,5", and "2,5" parses back to 2.5.
			get => Model.PointSize.ToString(CultureInfo.CurrentUICulture);

			set
			{
				try
				{
					// On .NET Framework, null throws ArgumentNullException, non-numeric text
					// throws FormatException, and values beyond the double range throw
					// OverflowException. The model is written only after a successful parse.
					Model.PointSize = double.Parse(value, CultureInfo.CurrentUICulture);

					// These lines run only after the model has been updated. A failed parse raises
					// no change and keeps the earlier error state until the error is replaced
					// below.
					RemoveModelError(nameof(PointSize));
					OnPropertyChanged(nameof(PointSize));
				}
				catch (ArgumentNullException ex)
				{
					AddModelError(nameof(PointSize), Dratezo.Shared.Properties.Resources.PointSizeNull);
					throw new ArgumentNullException(Dratezo.Shared.Properties.Resources.PointSizeNull, ex);
				}
				catch (FormatException ex)
				{
					AddModelError(nameof(PointSize), Dratezo.Shared.Properties.Resources.PointSizeFormat);
					throw new FormatException(Dratezo.Shared.Properties.Resources.PointSizeFormat, ex);
				}
				catch (OverflowException ex)
				{
					AddModelError(nameof(PointSize), Dratezo.Shared.Properties.Resources.PointSizeOutOfRange);
					// OverflowException is rethrown as ArgumentOutOfRangeException. Callers must
					// catch that type, not the original one.
					throw new ArgumentOutOfRangeException(Dratezo.Shared.Properties.Resources.PointSizeOutOfRange, ex);
				}
			}
		}

		/// <summary>
		/// Gets or sets the user defined point prefix.
		/// </summary>
		public string Prefix
		{
			get => Model.Prefix;

			set
			{
				Model.Prefix = value;

				RemoveModelError(nameof(Prefix));
				OnPropertyChanged(nameof(Prefix));
			}
		}

		/// <summary>
		/// Gets or sets the point rotation applied to points when symbols are inserted.
		/// </summary>
		public string Rotation
		{
			// Same culture rule as PointSize. Rotation has no range check, so a value such as 400
			// or -90 is stored as typed.
			get => Model.Rotation.ToString(CultureInfo.CurrentUICulture);

			set
			{
				try
				{
					// Parse failures follow the PointSize pattern: record the model error, then
					// rethrow with the Rotation resource message and keep the old value.
					Model.Rotation = double.Parse(value, CultureInfo.CurrentUICulture);

					RemoveModelError(nameof(Rotation));
					OnPropertyChanged(nameof(Rotation));
				}
				catch (ArgumentNullException ex)
				{
					AddModelError(nameof(Rotation), Dratezo.McNext.RevitPlugin.Properties.Resources.RotationNull);
					throw new ArgumentNullException(Dratezo.McNext.RevitPlugin.Properties.Resources.RotationNull, ex);
				}
				catch (FormatException ex)
				{
					AddModelError(nameof(Rotation), Dratezo.McNext.RevitPlugin.Properties.Resources.RotationFormat);
					throw new FormatException(Dratezo.McNext.RevitPlugin.Properties.Resources.RotationFormat, ex);
				}
				catch (OverflowException ex)
				{
					AddModelError(nameof(Rotation), Dratezo.McNext.RevitPlugin.Properties.Resources.RotationOutOfRange);
					throw new ArgumentOutOfRangeException(Dratezo.McNext.RevitPlugin.Properties.Resources.RotationOutOfRange, ex);
				}
			}
		}

		/// <summary>
		/// Gets or sets the point number increment applied to points.
		/// </summary>
		public string ShiftNumber
		{
			get => Model.ShiftNumber.ToString(CultureInfo.CurrentUICulture);

			set
			{
				try
				{
					// int.Parse accepts only whole numbers with an optional sign. "1.5" throws
					// FormatException, and values above 2147483647 throw OverflowException, which
					// is rethrown as ArgumentOutOfRangeException.
					Model.ShiftNumber = int.Parse(value, CultureInfo.CurrentUICulture);

					RemoveModelError(nameof(ShiftNumber));
					OnPropertyChanged(nameof(ShiftNumber));
				}
				catch (ArgumentNullException ex)
				{
					AddModelError(nameof(ShiftNumber), Dratezo.McNext.RevitPlugin.Properties.Resources.ShiftNumberNull);
					throw new ArgumentNullException(Dratezo.McNext.RevitPlugin.Properties.Resources.ShiftNumberNull, ex);
				}
				catch (FormatException ex)
				{
					AddModelError(nameof(ShiftNumber), Dratezo.McNext.RevitPlugin.Properties.Resources.ShiftNumberFormat);
					throw new FormatException(Dratezo.McNext.RevitPlugin.Properties.Resources.ShiftNumberFormat, ex);
				}
				catch (OverflowException ex)
				{
					AddModelError(nameof(ShiftNumber), Dratezo.McNext.RevitPlugin.Properties.Resources.ShiftNumberOutOfRange);
					throw new ArgumentOutOfRangeException(Dratezo.McNext.RevitPlugin.Properties.Resources.ShiftNumberOutOfRange, ex);
				}
			}
		}

		/// <summary>
		/// Gets or sets the symbol that will be inserted at each point.
		/// </summary>
		public Symbol Symbol
		{
			get => Model.Symbol;

			set
			{
				// The value goes to the model without a check. It does not have to come from
				// Symbols.
				Model.Symbol = value;
				OnPropertyChanged(nameof(Symbol));
			}
		}

		/// <summary>
		/// Gets the collection of symbols.
		/// </summary>
		public ObservableCollection<Symbol> Symbols => symbols;

		/// <summary>
		/// Gets or sets a value indicating whether the new point position is top-left centre.
		/// </summary>
		public bool TopLeft
		{
			get => Model.Position == Corner.TopLeft;

			set
			{
				// Same rule as the other corners: only true moves the model to this corner.
				if (value)
				{
					Model.Position = Corner.TopLeft;
				}

				OnPropertyChanged(nameof(TopLeft));
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the new point position is top-right centre.
		/// </summary>
		public bool TopRight
		{
			get => Model.Position == Corner.TopRight;

			set
			{
				// Same rule as the other corners: only true moves the model to this corner.
				if (value)
				{
					Model.Position = Corner.TopRight;
				}

				OnPropertyChanged(nameof(TopRight));
			}
		}
	}
}
