/*
 * Backs a summary page that lists the final points with optional X, Y and Z shifts. Shift values
 * are stored as numbers in the model but edited as strings in the current UI culture. Invalid
 * input records a model error under the property's name and is rethrown with a localized message.
 * Turning a shift off resets it to zero in the model. The row list is built only in
 * UpdateUndoStepSource. Each row listens to this view model, so every property change here makes
 * the rows recompute their coordinates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.Shared;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;
using Dratezo.McNext.RevitPlugin.Properties;

namespace Dratezo.McNext.RevitPlugin.ViewModels
{
    public class SummaryViewModel : PageViewModelBase<ISummary>
    {
        readonly int epsilonXy;
        readonly int epsilonZ;
        readonly PointSettingsViewModel pointSettings;

        /// <summary>
        /// These enable flags live only in this view model, not in the model, and they start as
        /// false.
        /// </summary>
        bool enableShiftX;
        bool enableShiftY;
        bool enableShiftZ;
        /// <summary>
        /// Remains null until UpdateUndoStepSource runs with point settings present. PointCount
        /// needs this list to be built before it is read.
        /// </summary>
        ObservableCollection<SummaryPointViewModel> points;

        public SummaryViewModel(ISummary model, PointSettingsViewModel pointSettings, bool swappedXy, int epsilonXy, int epsilonZ) : base(model)
        {
            this.SwappedXy = swappedXy;
            this.pointSettings = pointSettings;
            this.epsilonXy = epsilonXy;
            this.epsilonZ = epsilonZ;
        }

        public bool EnableShiftX
        {
            get
            {
                return this.enableShiftX;
            }
            set
            {
                this.enableShiftX = value;
                this.OnPropertyChanged("EnableShiftX");
                // Disabling resets the model's shift to 0, so the points show unshifted. Enabling
                // again does not bring back the earlier value.
                if (!this.enableShiftX)
                {
                    this.Model.ShiftX = 0;
                    this.OnPropertyChanged("ShiftX");
                }
            }
        }

        public bool EnableShiftY
        {
            get
            {
                return this.enableShiftY;
            }
            set
            {
                this.enableShiftY = value;
                this.OnPropertyChanged("EnableShiftY");
                if (!this.enableShiftY)
                {
                    this.Model.ShiftY = 0;
                    this.OnPropertyChanged("ShiftY");
                }
            }
        }

        public bool EnableShiftZ
        {
            get
            {
                return this.enableShiftZ;
            }
            set
            {
                this.enableShiftZ = value;
                this.OnPropertyChanged("EnableShiftZ");
                if (!this.enableShiftZ)
                {
                    this.Model.ShiftZ = 0;
                    // Disabling Z also switches back to relative mode, so with ShiftZ at 0 the
                    // points keep their own Z values.
                    this.Model.ShiftZFixed = false;
                    this.OnPropertyChanged("ShiftZ");
                    this.OnPropertyChanged("ShiftZType");
                }
            }
        }

        public string PointCount
        {
            get
            {
                // Counts the rows in Points, so the list must already be built.
                return String.Format("{0}: {1}", Resources.TotalPoints, this.Points.Count);
            }
        }

        public ObservableCollection<SummaryPointViewModel> Points
        {
            get
            {
                return this.points;
            }
        }

        public string ShiftX
        {
            get
            {
                return Model.ShiftX.ToString(CultureInfo.CurrentUICulture);
            }
            set
            {
                try
                {
                    // Parsed in the same culture the getter formats with. For example, "1,5" means
                    // 1.5 under a culture whose decimal separator is a comma.
                    this.Model.ShiftX = Double.Parse(value, CultureInfo.CurrentUICulture);
                    // A successful parse clears any earlier error. Raising ShiftX also makes every
                    // row raise X, Y and Z.
                    this.RemoveModelError("ShiftX");
                    this.OnPropertyChanged("ShiftX");
                }
                catch (ArgumentNullException x)
                {
                    // A null value records the error first and is then rethrown with the localized
                    // text, wrapping the original exception.
                    this.AddModelError("ShiftX", Resources.ShiftXNull);
                    throw new ArgumentNullException(Resources.ShiftXNull, x);
                }
                catch (FormatException x)
                {
                    this.AddModelError("ShiftX", Resources.ShiftXFormat);
                    throw new FormatException(Resources.ShiftXFormat, x);
                }
                catch (OverflowException x)
                {
                    // An OverflowException from parsing is recorded and then rethrown as an
                    // ArgumentOutOfRangeException carrying the localized text.
                    this.AddModelError("ShiftX", Resources.ShiftXOutOfRange);
                    throw new ArgumentOutOfRangeException(Resources.ShiftXOutOfRange, x);
                }
            }
        }

        public string ShiftY
        {
            get
            {
                return Model.ShiftY.ToString(CultureInfo.CurrentUICulture);
            }
            set
            {
                try
                {
                    this.Model.ShiftY = Double.Parse(value, CultureInfo.CurrentUICulture);
                    this.RemoveModelError("ShiftY");
                    this.OnPropertyChanged("ShiftY");
                }
                catch (ArgumentNullException x)
                {
                    this.AddModelError("ShiftY", Resources.ShiftYNull);
                    throw new ArgumentNullException(Resources.ShiftYNull, x);
                }
                catch (FormatException x)
                {
                    this.AddModelError("ShiftY", Resources.ShiftYFormat);
                    throw new FormatException(Resources.ShiftYFormat, x);
                }
                catch (OverflowException x)
                {
                    this.AddModelError("ShiftY", Resources.ShiftYOutOfRange);
                    throw new ArgumentOutOfRangeException(Resources.ShiftYOutOfRange, x);
                }
            }
        }

        public string ShiftZ
        {
            get
            {
                return Model.ShiftZ.ToString(CultureInfo.CurrentUICulture);
            }
            set
            {
                try
                {
                    // Same parse, error and rethrow rules as ShiftX. In fixed mode, this value
                    // replaces each point's Z instead of being added to it.
                    this.Model.ShiftZ = Double.Parse(value, CultureInfo.CurrentUICulture);
                    this.RemoveModelError("ShiftZ");
                    this.OnPropertyChanged("ShiftZ");
                }
                catch (ArgumentNullException x)
                {
                    this.AddModelError("ShiftZ", Resources.ShiftZNull);
                    throw new ArgumentNullException(Resources.ShiftZNull, x);
                }
                catch (FormatException x)
                {
                    this.AddModelError("ShiftZ", Resources.ShiftZFormat);
                    throw new FormatException(Resources.ShiftZFormat, x);
                }
                catch (OverflowException x)
                {
                    this.AddModelError("ShiftZ", Resources.ShiftZOutOfRange);
                    throw new ArgumentOutOfRangeException(Resources.ShiftZOutOfRange, x);
                }
            }
        }

        public bool SwappedXy
        {
            get;
            private set;
        }

        public string ShiftZType
        {
            get
            {
                // The mode travels as localized display strings. The setter treats exactly the
                // ZShiftFixed text as fixed and any other string as relative.
                if (this.Model.ShiftZFixed)
                {
                    return Resources.ZShiftFixed;
                }
                else
                {
                    return Resources.ZShiftRelative;
                }
            }
            set
            {
                this.Model.ShiftZFixed = value == Resources.ZShiftFixed;
                this.OnPropertyChanged("ShiftZType");
            }
        }

        /// <summary>
        /// The base class updates UndoPoints first, then every row is rebuilt from them. Without
        /// point settings, only the base update happens and the row list keeps its previous
        /// contents.
        /// </summary>
        public override void UpdateUndoStepSource(IEnumerable<Point> updatedPoints)
        {
            base.UpdateUndoStepSource(updatedPoints);
            if (this.pointSettings != null)
            {
                // Each rebuild creates new rows, and every one of them subscribes to this view
                // model and to the point settings.
                this.points = new ObservableCollection<SummaryPointViewModel>(
                    this.UndoPoints.Select(
                        x => new SummaryPointViewModel(x, this, this.pointSettings, this.epsilonXy, this.epsilonZ)));
                // Both notices are needed: the count text is computed from the new list and is not
                // refreshed on its own.
                this.OnPropertyChanged("Points");
                this.OnPropertyChanged("PointCount");
            }
        }
    }
}
