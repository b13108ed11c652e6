/*
 * Adapts a SettingModelBase to a settings dialog by exposing its numeric values as text, parsed
 * and formatted with the current UI culture. Each setter turns a parse failure into a model error
 * keyed by property name and then rethrows it with a localized message, so the binding and the
 * error list both see the failure. The save command runs the model's Save inside a Revit
 * transaction and is enabled only while the aggregated IDataErrorInfo error is empty. Unit
 * conversion and unit labels both depend on the display length unit the model read from the
 * document when it was constructed.
 */
namespace Dratezo.Shared.Settings
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Dratezo.Shared.MVVM;
    using Dratezo.Shared.Properties;

    /// <summary>
    /// Base class for the view models of commands.
    /// </summary>
    /// <typeparam name="T">
    /// Type of the dialog models.
    /// </typeparam>
    public abstract class SettingsViewModelBase<T> : ViewModelBase<T> where T : SettingModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsViewModelBase{T}"/> class.
        /// </summary>
        /// <param name="document">
        /// The document.
        /// </param>
        /// <param name="model">
        /// The dialog model.
        /// </param>
        protected SettingsViewModelBase(Document document, T model)
        {
            this.Model = model;
            var application = document.Application;
            // The can-execute predicate checks the IDataErrorInfo Error string, so any error
            // recorded by a setter disables saving until a valid value clears it.
            this.SaveCommand = new DelegateCommand(
                param =>
                    {
                        // The using block disposes the transaction on every path, including after
                        // a rethrow.
                        using (var transaction = new Transaction(document, Resources.SaveSettingTransactionName))
                        {
                            // A failure in Save or Commit is written to the journal, rolled back
                            // and rethrown, so OnRequestClose is never reached and the dialog
                            // stays open.
                            try
                            {
                                transaction.Start();
                                this.Model.Save();
                                transaction.Commit();
                            }
                            catch (Exception ex)
                            {
                                application.WriteJournalComment($"Got error {ex}, saving settings to extensible storage", true);
                                transaction.RollBack();
                                throw;
                            }
                        }

                            // Reached only after a successful commit; it passes false, whereas
                            // CloseCommand passes true.
                            this.OnRequestClose(false);
                    },
                param => string.IsNullOrEmpty(((IDataErrorInfo)this).Error));
            this.CloseCommand = new DelegateCommand(param => this.OnRequestClose(true));
        }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// Gets or sets the size of the point in current units.
        /// </summary>
        public string PointSize
        {
            get
            {
                // Formatting with the same culture the setter parses with lets a value round-trip,
                // for example "0,5" in a culture that uses a decimal comma.
                return this.Model.PointSize.ToString(CultureInfo.CurrentUICulture);
            }

            set
            {
                try
                {
                    // A non-positive number parses but makes the model setter throw
                    // ArgumentOutOfRangeException, which none of these catches handle; the model
                    // records that error itself.
                    this.Model.PointSize = double.Parse(value, CultureInfo.CurrentUICulture);
                    // Clears only this view model's error; the model's own PointSize error is
                    // cleared by its setter.
                    this.RemoveModelError("PointSize");
                    this.OnPropertyChanged("PointSize");
                }
                catch (ArgumentNullException ex)
                {
                    // double.Parse throws ArgumentNullException only when the bound text is null.
                    this.AddModelError("PointSize", Resources.PointSizeNull);
                    throw new ArgumentNullException(Resources.PointSizeNull, ex);
                }
                catch (FormatException ex)
                {
                    this.AddModelError("PointSize", Resources.PointSizeFormat);
                    throw new FormatException(Resources.PointSizeFormat, ex);
                }
                catch (OverflowException ex)
                {
                    this.AddModelError("PointSize", Resources.PointSizeOutOfRange);
                    throw new ArgumentOutOfRangeException(Resources.PointSizeOutOfRange, ex);
                }
            }
        }

        /// <summary>
        /// Gets the point size in feet.
        /// </summary>
        public double PointSizeInFeet
        {
            get
            {
                // Divides by the length of one foot in the display unit, for example 500 mm /
                // 304.8 ≈ 1.64 ft and 0.5 m / 0.3048 ≈ 1.64 ft. Compound units are treated as
                // their base unit, and any other unit throws.
                switch (this.Model.UnitType)
                {
                    case DisplayUnitType.DUT_MILLIMETERS:
                        return this.Model.PointSize / 304.8;
                    case DisplayUnitType.DUT_CENTIMETERS:
                        return this.Model.PointSize / 30.48;
                    case DisplayUnitType.DUT_METERS:
                    case DisplayUnitType.DUT_METERS_CENTIMETERS:
                        return this.Model.PointSize / 0.3048;
                    case DisplayUnitType.DUT_FRACTIONAL_INCHES:
                    case DisplayUnitType.DUT_DECIMAL_INCHES:
                        return this.Model.PointSize / 12;
                    case DisplayUnitType.DUT_DECIMAL_FEET:
                    case DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES:
                        return this.Model.PointSize;
                    default:
                        throw new ArgumentOutOfRangeException(Resources.PointSizeOutOfRange);
                }
            }
        }

        /// <summary>
        /// Gets the save command.
        /// </summary>
        public ICommand SaveCommand { get; private set; }

        /// <summary>
        /// Gets or sets the start ID.
        /// </summary>
        public string StartId
        {
            get
            {
                // Requires Model.Group to be set; a null group throws NullReferenceException here
                // and in the setter.
                return this.Model.Group.StartId.ToString(CultureInfo.CurrentUICulture);
            }

            set
            {
                try
                {
                    // Only the int range is enforced here, so a negative or zero start ID is
                    // accepted.
                    this.Model.Group.StartId = int.Parse(value, CultureInfo.CurrentUICulture);
                    this.RemoveModelError("StartId");
                    this.OnPropertyChanged("StartId");
                }
                catch (ArgumentNullException ex)
                {
                    this.AddModelError("StartId", Resources.StartIdNull);
                    throw new ArgumentNullException(Resources.StartIdNull, ex);
                }
                catch (FormatException ex)
                {
                    this.AddModelError("StartId", Resources.StartIdFormat);
                    throw new FormatException(Resources.StartIdFormat, ex);
                }
                catch (OverflowException ex)
                {
                    // OverflowException is rethrown as ArgumentOutOfRangeException so out-of-range
                    // text reports the same exception type as the model's size check.
                    this.AddModelError("StartId", Resources.StartIdOutOfRange);
                    throw new ArgumentOutOfRangeException(Resources.StartIdOutOfRange, ex);
                }
            }
        }

        /// <summary>
        /// Gets the unit type of the current document, in human readable form.
        /// </summary>
        public string UnitType
        {
            get
            {
                // Unlisted units fall back to the enum name instead of throwing, unlike
                // PointSizeInFeet, so the label still shows for units that cannot be converted.
                switch (this.Model.UnitType)
                {
                    case DisplayUnitType.DUT_CENTIMETERS:
                        return Resources.DisplayUnitType_Centimeters;
                    case DisplayUnitType.DUT_DECIMAL_FEET:
                        return Resources.DisplayUnitType_DecimalFeet;
                    case DisplayUnitType.DUT_DECIMAL_INCHES:
                        return Resources.DisplayUnitType_DecimalInches;
                    case DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES:
                        return Resources.DisplayUnitType_FeetFractionalInches;
                    case DisplayUnitType.DUT_FRACTIONAL_INCHES:
                        return Resources.DisplayUnitType_FractionalInches;
                    case DisplayUnitType.DUT_METERS:
                        return Resources.DisplayUnitType_Meters;
                    case DisplayUnitType.DUT_METERS_CENTIMETERS:
                        return Resources.DisplayUnitType_MetersCentimeters;
                    case DisplayUnitType.DUT_MILLIMETERS:
                        return Resources.DisplayUnitType_Millimeters;
                    default:
                        return this.Model.UnitType.ToString();
                }
            }
        }
    }
}
