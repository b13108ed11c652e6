/*
 * Shows a settings model to a view as text properties, parsing user input and recording
 * per-property errors. The save command checks those errors before it can run. Saving wraps
 * Model.Save in a document transaction, rolls back and rethrows on failure, and closes the view
 * only after a commit. Point size is also converted from the document's length unit to feet, and
 * the unit is shown as a localized name.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;

using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;
using Dratezo.Shared.Properties;
using Dratezo.Shared.Utilities;

namespace Dratezo.Shared.Settings
{
    public abstract class SettingsViewModelBase<T> : ViewModelBase<T> where T : SettingModelBase
    {
        protected SettingsViewModelBase(Document document, T model)
        {
            Model = model;

            var application = document.Application;

            // The save command is enabled only while IDataErrorInfo reports no error, so any
            // recorded property error blocks saving.
            SaveCommand = new DelegateCommand(
                param =>
                {
                    using (var transaction =
                        new Transaction(document, Resources.SaveSettingTransactionName))
                    {
                        try
                        {
                            transaction.Start();
                            // Model.Save runs inside this open transaction, so a subclass can
                            // write to the document, such as extensible storage, without starting
                            // one itself.
                            Model.Save();
                            transaction.Commit();
                        }
                        catch (Exception e)
                        {
                            application.WriteJournalComment($"Got error {e}, saving settings to extensible storage", true);
                            transaction.RollBack();
                            throw;
                        }
                    }
                    // Reached only after a successful commit, because the catch rethrows. The
                    // close command passes true here instead of false.
                    OnRequestClose(false);
                }, param => string.IsNullOrEmpty(((IDataErrorInfo)this).Error));

            CloseCommand = new DelegateCommand(
                param => OnRequestClose(true));
        }

        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// Parsing and formatting both use the current UI culture, so the text round-trips, and a
        /// decimal comma is accepted where that culture uses one.
        /// </summary>
        public string PointSize
        {
            get => Model.PointSize.ToString(CultureInfo.CurrentUICulture);
            set
            {
                try
                {
                    // A zero or negative number makes the model's setter throw
                    // ArgumentOutOfRangeException, with the error recorded on the model. None of
                    // the catches below match that type, so it passes through unchanged.
                    Model.PointSize = double.Parse(value, CultureInfo.CurrentUICulture);
                    RemoveModelError("PointSize");
                    OnPropertyChanged("PointSize");
                }
                catch (ArgumentNullException e)
                {
                    // The error is recorded before rethrowing with the same localized message, so
                    // validation and the exception agree.
                    AddModelError("PointSize", Resources.PointSizeNull);
                    throw new ArgumentNullException(Resources.PointSizeNull, e);
                }
                catch (FormatException e)
                {
                    AddModelError("PointSize", Resources.PointSizeFormat);
                    throw new FormatException(Resources.PointSizeFormat, e);
                }
                catch (OverflowException e)
                {
                    // Overflow is reported with the same out-of-range message the model uses for a
                    // non-positive size.
                    AddModelError("PointSize", Resources.PointSizeOutOfRange);
                    throw new ArgumentOutOfRangeException(Resources.PointSizeOutOfRange, e);
                }
            }
        }

        /// <summary>
        /// Converts to feet, Revit's internal length unit. For example, 152.4 mm gives 152.4 /
        /// 304.8 = 0.5, 15.24 cm gives 15.24 / 30.48 = 0.5, and 6 inches gives 6 / 12 = 0.5. Both
        /// metre formats divide by 0.3048, both feet formats return the value unchanged, and any
        /// other unit throws.
        /// </summary>
        public double PointSizeInFeet
        {
            get
            {
                if (Model.UnitType == UnitKind.Millimeters)
                    return Model.PointSize / 304.8;
                else if (Model.UnitType == UnitKind.Centimeters)
                    return Model.PointSize / 30.48;
                else if (Model.UnitType == UnitKind.MetersCentimeters)
                    return Model.PointSize / .3048;
                else if (Model.UnitType == UnitKind.Meters)
                    return Model.PointSize / .3048;
                else if(Model.UnitType == UnitKind.Inches)
                    return Model.PointSize / 12;
                else if (Model.UnitType == UnitKind.FractionalInches)
                    return Model.PointSize / 12;
                else if (Model.UnitType == UnitKind.Feet)
                    return Model.PointSize;
                else if (Model.UnitType == UnitKind.FeetFractionalInches)
                    return Model.PointSize;
                else
                    throw new ArgumentOutOfRangeException(Resources.PointSizeOutOfRange);
            }
        }

        public ICommand SaveCommand { get; private set; }

        public string StartId
        {
            get => Model.Group.StartId.ToString(CultureInfo.CurrentUICulture);
            set
            {
                try
                {
                    // Model.Group is used directly, so the model must provide a group before this
                    // binding is read or written. Values outside the int range end up in the
                    // overflow branch.
                    Model.Group.StartId = int.Parse(value, CultureInfo.CurrentUICulture);
                    RemoveModelError("StartId");
                    OnPropertyChanged("StartId");
                }
                catch (ArgumentNullException e)
                {
                    AddModelError("StartId", Resources.StartIdNull);
                    throw new ArgumentNullException(Resources.StartIdNull, e);
                }
                catch (FormatException e)
                {
                    AddModelError("StartId", Resources.StartIdFormat);
                    throw new FormatException(Resources.StartIdFormat, e);
                }
                catch (OverflowException e)
                {
                    AddModelError("StartId", Resources.StartIdOutOfRange);
                    throw new ArgumentOutOfRangeException(Resources.StartIdOutOfRange, e);
                }
            }
        }

        /// <summary>
        /// Maps the document's length unit to a localized display name. Any unit outside the eight
        /// listed falls back to the ForgeTypeId's own string form.
        /// </summary>
        public string UnitType
        {
            get
            {
                if (Model.UnitType == UnitKind.Centimeters)
                    return Resources.DisplayUnitType_Centimeters;
                else if (Model.UnitType == UnitKind.Feet)
                    return Resources.DisplayUnitType_DecimalFeet;
                else if (Model.UnitType == UnitKind.Inches)
                    return Resources.DisplayUnitType_DecimalInches;
                else if (Model.UnitType == UnitKind.FeetFractionalInches)
                    return Resources.DisplayUnitType_FeetFractionalInches;
                else if (Model.UnitType == UnitKind.FractionalInches)
                    return Resources.DisplayUnitType_FractionalInches;
                else if (Model.UnitType == UnitKind.Meters)
                    return Resources.DisplayUnitType_Meters;
                else if (Model.UnitType == UnitKind.MetersCentimeters)
                    return Resources.DisplayUnitType_MetersCentimeters;
                else if (Model.UnitType == UnitKind.Millimeters)
                    return Resources.DisplayUnitType_Millimeters;
                else return Model.UnitType.ToString();
            }
        }
    }
}
