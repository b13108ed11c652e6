/*
 * Presents one point as a row in the summary, with its shifts and rounding computed on each read.
 * Coordinates combine the point with the owning summary's shift values. The id combines the
 * point's prefix and number with the number shift from the point settings. The row listens to
 * PropertyChanged on both parents. Any change there raises notices for the derived properties, so
 * the row refreshes without being rebuilt.
 */
using System;
using System.ComponentModel;
using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;

namespace Dratezo.McNext.RevitPlugin.ViewModels
{
    public class SummaryPointViewModel : ViewModelBase<Point>
    {
        readonly int epsilonXy;
        readonly int epsilonZ;
        readonly PointSettingsViewModel pointSettings;
        readonly SummaryViewModel summary;

        public SummaryPointViewModel(Point point, SummaryViewModel summary, PointSettingsViewModel pointSettings, int epsilonXy, int epsilonZ)
        {
            this.Model = point;
            this.summary = summary;
            this.pointSettings = pointSettings;
            // The handlers react to every property name these objects raise, not only to the
            // shift-related ones.
            summary.PropertyChanged += this.SummaryPropertyChanged;
            pointSettings.PropertyChanged += this.PointSettingsPropertyChanged;
            this.epsilonXy = epsilonXy;
            this.epsilonZ = epsilonZ;
        }

        public string Description
        {
            get
            {
                return this.Model.Description;
            }
        }

        public string Id
        {
            get
            {
                var number = 0;
                // A numeric number is shifted. Example: prefix "P", number "12" and ShiftNumber 5
                // give "P17". For a non-numeric number, the raw number is used and the prefix is
                // not shown.
                if (Int32.TryParse(this.Model.Number, out number))
                {
                    return String.Format("{0}{1}", this.Model.Prefix, number + this.pointSettings.Model.ShiftNumber);
                }
                return String.Format(this.Model.Number);
            }
        }

        public double X
        {
            get
            {
                // The shift is added before rounding to epsilonXy decimals. Example: X 1.234,
                // ShiftX 0.001 and epsilonXy 2 give 1.24.
                return Math.Round(this.Model.X + this.summary.Model.ShiftX, this.epsilonXy, MidpointRounding.AwayFromZero);
            }
        }

        public double Y
        {
            get
            {
                return Math.Round(this.Model.Y + this.summary.Model.ShiftY, this.epsilonXy, MidpointRounding.AwayFromZero);
            }
        }

        public double Z
        {
            get
            {
                // In fixed mode the point's own Z is ignored and every row shows ShiftZ; otherwise
                // ShiftZ is added. Example: Z 10.5 with ShiftZ 2 gives 2 when fixed and 12.5 when
                // relative.
                return Math.Round(this.summary.Model.ShiftZFixed ? this.summary.Model.ShiftZ : this.Model.Z + this.summary.Model.ShiftZ, this.epsilonZ, MidpointRounding.AwayFromZero);
            }
        }

        void PointSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged("Id");
        }

        void SummaryPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged("X");
            this.OnPropertyChanged("Y");
            this.OnPropertyChanged("Z");
        }
    }
}
