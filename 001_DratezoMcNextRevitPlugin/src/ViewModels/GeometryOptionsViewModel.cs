/*
 * Binds a geometry options page to its IGeometryOptions model. Each bool property writes through
 * to the model flag of the same name and raises a change notification. DistanceOnCurve and
 * Segments take text, parse it, and on a parse failure record an error on the model before
 * rethrowing. ExtractPointsCommand runs the model's extraction only while the model's
 * IDataErrorInfo reports no error for those two fields, and AllowNext reads the same check.
 * UpdateUndoStepSource, which the base constructor also calls, resets the model to fixed defaults
 * and then stores the points snapshot.
 */
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.Shared;
using Dratezo.Shared.MVVM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.Shared.Points;
using Point = Dratezo.Shared.Points.Point;

namespace Dratezo.McNext.RevitPlugin.ViewModels
{
    public class GeometryOptionsViewModel : PageViewModelBase<IGeometryOptions>
    {
        /// <summary>
        /// Compared against UnitKind values in UpdateUndoStepSource to choose the default
        /// DistanceOnCurve.
        /// </summary>
        private readonly ForgeTypeId units;

        /// <summary>
        /// The base constructor runs first, so Model is already set when the command delegates
        /// below refer to it.
        /// </summary>
        public GeometryOptionsViewModel(IGeometryOptions model, UnitKind units)
            : base(model)
        {
            this.units = units;
            ExtractPointsCommand = 
                new DelegateCommand(
                    x => model.ExtractPoints(), 
                    x =>
                    {
                        // The cast requires the model to implement IDataErrorInfo. A null or empty
                        // message for a key means that field is valid, so the command can run only
                        // when both numeric fields are error-free.
                        IDataErrorInfo errorInfo = (IDataErrorInfo)this.Model;
                        return string.IsNullOrEmpty(errorInfo["DistanceOnCurve"]) && string.IsNullOrEmpty(errorInfo["Segments"]);
                    });
        }

        public bool AllowNext
        {
            // Evaluated on every read through the command's CanExecute, so it always reflects the
            // model's current validation state for the two numeric fields.
            get { return ExtractPointsCommand.CanExecute(this); }
        }

        /// <summary>
        /// This and the other bool properties below hold no state of their own: the value lives in
        /// the model flag, and the property name is raised so bound controls refresh.
        /// </summary>
        public bool Arcs
        {
            get { return Model.Arcs; }
            set
            {
                Model.Arcs = value;
                OnPropertyChanged("Arcs");
            }
        }

        public bool CenterLines
        {
            get { return Model.CenterLines; }
            set
            {
                Model.CenterLines = value;
                OnPropertyChanged("CenterLines");
            }
        }

        public bool CenterPoints 
        { 
            get { return Model.CenterPoints; }
            set
            {
                Model.CenterPoints = value;
                OnPropertyChanged("CenterPoints");
            }
        }

        /// <summary>
        /// Displayed and parsed with the current culture, so under a culture that uses a comma as
        /// the decimal separator the text "2,5" becomes 2.5.
        /// </summary>
        public string DistanceOnCurve
        {
            get { return Model.DistanceOnCurve.ToString(CultureInfo.CurrentCulture); }
            set
            {
                try
                {
                    // Parsing happens before the model is written, so a failed parse leaves
                    // DistanceOnCurve at its previous value.
                    Model.DistanceOnCurve = double.Parse(value, CultureInfo.CurrentCulture);
                    // A successful parse clears any error left by an earlier bad entry, which lets
                    // ExtractPointsCommand become executable again.
                    RemoveModelError("DistanceOnCurve");
                    OnPropertyChanged("DistanceOnCurve");
                }
                catch (ArgumentNullException ex)
                {
                    // A null string records the resource message as the model error for this field
                    // and is rethrown with that message, keeping the original exception as the
                    // inner one.
                    AddModelError("DistanceOnCurve", Resources.DistanceOnCurveNull);
                    throw new ArgumentNullException(Resources.DistanceOnCurveNull, ex);
                }
                catch (FormatException ex)
                {
                    // Text that is not a number, such as "abc", lands here. The model error makes
                    // the command's CanExecute false until a valid value is entered.
                    AddModelError("DistanceOnCurve", Resources.DistanceOnCurveFormat);
                    throw new FormatException(Resources.DistanceOnCurveFormat, ex);
                }
                catch (OverflowException)
                {
                    // A value out of double range is reported as ArgumentOutOfRangeException; this
                    // branch does not attach the original exception.
                    AddModelError("DistanceOnCurve", Resources.DistanceOnCurveOutOfRange);
                    throw new ArgumentOutOfRangeException(Resources.DistanceOnCurveOutOfRange);
                }
            }
        }

        public bool DoPoints 
        { 
            get { return this.Model.DoPoints; }
            set 
            { 
                this.Model.DoPoints = value;
                OnPropertyChanged("DoPoints");
            }
        }
        
        public bool Elements
        {
            get { return Model.Elements; }
            set
            {
                Model.Elements = value;
                OnPropertyChanged("Elements");
            }
        }

        public bool Ellipses
        {
            get { return Model.Ellipses; }
            set
            {
                Model.Ellipses = value;
                OnPropertyChanged("Ellipses");
            }
        }

        public ICommand ExtractPointsCommand { get; }

        public bool HermiteSplines
        {
            get { return Model.HermiteSplines; }
            set
            {
                Model.HermiteSplines = value;
                OnPropertyChanged("HermiteSplines");
            }
        }

        public bool Instances
        {
            get { return Model.Instances; }
            set
            {
                Model.Instances = value;
                OnPropertyChanged("Instances");
            }
        }

        public bool Lines
        {
            get { return Model.Lines; }
            set
            {
                Model.Lines = value;
                OnPropertyChanged("Lines");
            }
        }

        public bool Meshes
        {
            get { return Model.Meshes; }
            set
            {
                Model.Meshes = value;
                OnPropertyChanged("Meshes");
            }
        }

        public bool MidpointsArcs
        {
            get { return Model.MidpointsArcs; }
            set
            {
                Model.MidpointsArcs = value;
                OnPropertyChanged("MidpointsArcs");
            }
        }

        public bool MidpointsEllipses
        {
            get { return Model.MidpointsEllipses; }
            set
            {
                Model.MidpointsEllipses = value;
                OnPropertyChanged("MidpointsEllipses");
            }
        }

        public bool MidpointsFaces
        {
            get { return Model.MidpointsFaces; }
            set
            {
                Model.MidpointsFaces = value;
                OnPropertyChanged("MidpointsFaces");
            }
        }

        public bool NurbSplines
        {
            get { return Model.NurbSplines; }
            set
            {
                Model.NurbSplines = value;
                OnPropertyChanged("NurbSplines");
            }
        }

        public bool Polylines
        {
            get { return Model.Polylines; }
            set
            {
                Model.Polylines = value;
                OnPropertyChanged("Polylines");
            }
        }

        public bool Profiles
        {
            get { return Model.Profiles; }
            set
            {
                Model.Profiles = value;
                OnPropertyChanged("Profiles");
            }
        }

        /// <summary>
        /// Parsed as an integer, so "12" is accepted while "12.5" or "" raise FormatException. The
        /// getter formats with the current culture, while the setter parses with the current UI
        /// culture.
        /// </summary>
        public string Segments
        {
            get { return Model.Segments.ToString(CultureInfo.CurrentCulture); }
            set
            {
                try
                {
                    // The model is only written after a successful parse, so on any exception
                    // Segments keeps its previous value.
                    Model.Segments = int.Parse(value, CultureInfo.CurrentUICulture);
                    RemoveModelError("Segments");
                    OnPropertyChanged("Segments");
                }
                catch (ArgumentNullException ex)
                {
                    AddModelError("Segments", Resources.SegmentsNull);
                    throw new ArgumentNullException(Resources.SegmentsNull, ex);
                }
                catch (FormatException ex)
                {
                    AddModelError("Segments", Resources.SegmentsFormat);
                    throw new FormatException(Resources.SegmentsFormat, ex);
                }
                catch (OverflowException ex)
                {
                    // A number beyond the int range, such as "3000000000", is reported as
                    // ArgumentOutOfRangeException, with the OverflowException kept as the inner
                    // exception.
                    AddModelError("Segments", Resources.SegmentsOutOfRange);
                    throw new ArgumentOutOfRangeException(Resources.SegmentsOutOfRange, ex);

                }
            }
        }

        public bool Solids
        {
            get { return Model.Solids; }
            set
            {
                Model.Solids = value;
                OnPropertyChanged("Solids");
            }
        }

        public bool UseMinimumDistanceOnCurve
        {
            get { return Model.UseMinimumDistanceOnCurve; }
            set
            {
                Model.UseMinimumDistanceOnCurve = value;
                OnPropertyChanged("UseMinimumDistanceOnCurve");
            }
        }

        public bool UseSegments 
        { 
            get { return Model.UseSegments; }
            set
            {
                Model.UseSegments = value;
                OnPropertyChanged("UseSegments");
            }
        }

        /// <summary>
        /// Restores this page's defaults whenever the undo snapshot is replaced: center lines are
        /// on, center points and all midpoint options are off, segments are used with 12, the
        /// minimum distance is on, every geometry kind is enabled, and face and center-line options
        /// are set to All. The flags are written straight to the model, so no PropertyChanged is
        /// raised for them here.
        /// </summary>
        public override void UpdateUndoStepSource(IEnumerable<Point> points)
        {
            Model.CenterPoints = false;
            Model.CenterLines = true;
            Model.MidpointsArcs = false;
            Model.MidpointsEllipses = false;
            Model.MidpointsFaces = false;
            Model.UseSegments = true;
            Model.Segments = 12;
            Model.UseMinimumDistanceOnCurve = true;

            // Picks the default distance from the unit. With Millimeters the model gets 1000, with
            // Centimeters 100, and any other value falls through to 1.
            if (units == UnitKind.Millimeters)
            {
                Model.DistanceOnCurve = 1000;
            }
            else if (units== UnitKind.Centimeters)
            {
                Model.DistanceOnCurve = 100;
            }
            else
            {
                Model.DistanceOnCurve = 1;
            }

            Model.Lines = true;
            Model.Arcs = true;
            Model.Ellipses = true;
            Model.NurbSplines = true;
            Model.HermiteSplines = true;
            Model.Elements = true;
            Model.Instances = true;
            Model.Meshes = true;
            Model.DoPoints = true;
            Model.Polylines = true;
            Model.Profiles = true;
            Model.Solids = true;

            Model.FaceOptions = FaceOptions.All;
            Model.CenterLineOptions = CenterLineOptions.All;

            // Called last, so the points are copied into the undo snapshot after the options have
            // been reset.
            base.UpdateUndoStepSource(points);
        }
    }
}
