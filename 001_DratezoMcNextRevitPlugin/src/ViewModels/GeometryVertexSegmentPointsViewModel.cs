/*
 * Binds a reduced vertex-and-segment options page to the same IGeometryOptions model, merging
 * related model flags into single switches. Arcs drives arcs and ellipses together, Splines drives
 * NURBS and Hermite splines together, and TopFace and BottomFace map onto the model's single
 * FaceOptions value. Numeric parsing, validation, the extract command and the defaults reset
 * follow the same pattern as the full geometry options page. The reset here turns center lines off
 * and sets no CenterLineOptions.
 */
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.Shared;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
using Point = Dratezo.Shared.Points.Point;

namespace Dratezo.McNext.RevitPlugin.ViewModels
{
    public class GeometryVertexSegmentPointsViewModel : PageViewModelBase<IGeometryOptions>
    {
        /// <summary>
        /// Compared against UnitKind values in UpdateUndoStepSource to choose the default
        /// DistanceOnCurve.
        /// </summary>
        private readonly ForgeTypeId units;

        public GeometryVertexSegmentPointsViewModel(IGeometryOptions model, UnitKind units)
            : base(model)
        {
            this.units = units;
            ExtractPointsCommand =
                new DelegateCommand(
                    x => model.ExtractPoints(),
                    x =>
                    {
                        // Both numeric fields must report a null or empty error from the model's
                        // IDataErrorInfo before extraction is allowed. The cast requires the model
                        // to implement that interface.
                        IDataErrorInfo errorInfo = (IDataErrorInfo)this.Model;
                        return string.IsNullOrEmpty(errorInfo["DistanceOnCurve"]) && string.IsNullOrEmpty(errorInfo["Segments"]);
                    });
        }

        public bool AllowNext
        {
            get { return ExtractPointsCommand.CanExecute(this); }
        }

        public bool Arcs
        {
            // Reads true only when both flags are on, so a model with arcs on and ellipses off
            // shows this switch as off. Writing the switch sets both flags to the same value.
            get { return Model.Arcs && Model.Ellipses; }
            set
            {
                Model.Arcs = value;
                Model.Ellipses = value;
                OnPropertyChanged("Arcs");
            }
        }

        public bool BottomFace
        {
            // True when FaceOptions is BottomFace or All.
            get { return Model.FaceOptions == FaceOptions.BottomFace || Model.FaceOptions == FaceOptions.All; }
            set
            {
                // Combines with the current top state. Turning bottom on while top is on gives
                // All, and turning it on alone gives BottomFace. Turning it off while top is on
                // gives TopFace. Turning it off when top is also off matches no branch, so
                // FaceOptions keeps its value.
                if (value && TopFace) { Model.FaceOptions = FaceOptions.All; }
                else if (value) { Model.FaceOptions = FaceOptions.BottomFace; }
                else if (TopFace) { Model.FaceOptions = FaceOptions.TopFace; }
                // Both face properties are raised because a change to FaceOptions can change what
                // either getter returns.
                OnPropertyChanged("TopFace");
                OnPropertyChanged("BottomFace");
            }
        }

        public string DistanceOnCurve
        {
            get { return Model.DistanceOnCurve.ToString(CultureInfo.CurrentCulture); }
            set
            {
                try
                {
                    // Parsed with the current culture before the model is written, so a failed
                    // parse leaves the old distance in place.
                    Model.DistanceOnCurve = double.Parse(value, CultureInfo.CurrentCulture);
                    RemoveModelError("DistanceOnCurve");
                    OnPropertyChanged("DistanceOnCurve");
                }
                catch (ArgumentNullException ex)
                {
                    // Each failure records the resource message as the model error for this field
                    // and then rethrows. That error blocks ExtractPointsCommand until a valid
                    // value clears it.
                    AddModelError("DistanceOnCurve", Resources.DistanceOnCurveNull);
                    throw new ArgumentNullException(Resources.DistanceOnCurveNull, ex);
                }
                catch (FormatException ex)
                {
                    AddModelError("DistanceOnCurve", Resources.DistanceOnCurveFormat);
                    throw new FormatException(Resources.DistanceOnCurveFormat, ex);
                }
                catch (OverflowException ex)
                {
                    AddModelError("DistanceOnCurve", Resources.DistanceOnCurveOutOfRange);
                    throw new ArgumentOutOfRangeException(Resources.DistanceOnCurveOutOfRange, ex);
                }
            }
        }

        public ICommand ExtractPointsCommand { get; }

        public bool Lines
        {
            get { return Model.Lines; }
            set
            {
                Model.Lines = value;
                OnPropertyChanged("Lines");
            }
        }

        public string Segments
        {
            get { return Model.Segments.ToString(CultureInfo.CurrentCulture); }
            set
            {
                try
                {
                    // An integer parse: "12" is accepted, while "12.5", "" or an out-of-range
                    // value fall to the handlers below, and the model keeps its previous count.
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
                    AddModelError("Segments", Resources.SegmentsOutOfRange);
                    throw new ArgumentOutOfRangeException(Resources.SegmentsOutOfRange, ex);

                }
            }
        }

        public bool Splines
        {
            // Reads true only when both spline kinds are on. Writing sets both to the same value.
            get { return Model.NurbSplines && Model.HermiteSplines; }
            set
            {
                Model.NurbSplines = value;
                Model.HermiteSplines = value;
                OnPropertyChanged("Splines");
            }
        }

        public bool TopFace
        {
            get { return Model.FaceOptions == FaceOptions.TopFace || Model.FaceOptions == FaceOptions.All; }
            set
            {
                // Applies the same combination rule as BottomFace with the roles swapped; for
                // example, setting TopFace to true while FaceOptions is BottomFace yields All.
                if (value && BottomFace) { Model.FaceOptions = FaceOptions.All; }
                else if (value) { Model.FaceOptions = FaceOptions.TopFace; }
                else if (BottomFace) { Model.FaceOptions = FaceOptions.BottomFace; }
                OnPropertyChanged("TopFace");
                OnPropertyChanged("BottomFace");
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
        /// Resets the model to this page's defaults before the base class stores the snapshot. The
        /// defaults match the full options page except that center lines stay off and
        /// CenterLineOptions is not written.
        /// </summary>
        public override void UpdateUndoStepSource(IEnumerable<Point> points)
        {
            Model.CenterPoints = false;
            Model.CenterLines = false;
            Model.MidpointsArcs = false;
            Model.MidpointsEllipses = false;
            Model.MidpointsFaces = false;
            Model.UseSegments = true;
            Model.Segments = 12;
            Model.UseMinimumDistanceOnCurve = true;

            // With Millimeters the model gets 1000, with Centimeters 100, and any other unit gets
            // 1.
            if (units == UnitKind.Millimeters)
            {
                Model.DistanceOnCurve = 1000;
            }
            else if (units == UnitKind.Centimeters)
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

            base.UpdateUndoStepSource(points);
        }
    }
}
