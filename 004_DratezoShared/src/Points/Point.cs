/*
 * Represents one survey point that links a placed Revit family instance to coordinates held in the
 * user's units, in a transformed coordinate system. A point is built from a location, from an
 * existing instance whose Number, Point Description and Size parameters it reads, or from a
 * tab-delimited text line, and ToString writes that same line format back. X, Y and Z hold the
 * transformed, unit-scaled coordinates. Location converts them to and from Revit internal feet
 * through the shared transform. AddToDocument places a new instance and Update re-syncs an
 * existing one. Both go through SetParametersLocationAnnotation, which writes the parameters, the
 * label text, the position and the family type.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Dratezo.Shared.Properties;
using Dratezo.Shared.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Transform = Autodesk.Revit.DB.Transform;

namespace Dratezo.Shared.Points
{
    [Serializable, XmlType(Namespace = "http://xml.points.example/")]
    public class Point
    {
        /// <summary>
        /// Matches up to 50 ASCII letters or underscores, including the empty string; digits are
        /// not allowed.
        /// </summary>
        public const string PointFormatRegex = @"^[a-zA-Z_]{0,50}$";

        /// <summary>
        /// Maps Revit model coordinates to the coordinates held in X, Y and Z. Location applies it
        /// on set and its inverse on get. Every constructor chains to the one that rejects null
        /// here.
        /// </summary>
        private readonly Transform _transform;
        /// <summary>
        /// Unit system of X, Y, Z and PointSize. It also picks the divisor that turns PointSize
        /// back into feet when the Size parameter is written.
        /// </summary>
        private readonly UnitKind _units;

        /// <summary>
        /// ToDeviationString writes this as the sixth field; Rotate neither reads nor sets it.
        /// </summary>
        public double Rotation { get; set; }
        /// <summary>
        /// Set only by the location-based constructors, including the instance one, to the location
        /// as passed. Later changes to X, Y, Z or Location leave it unchanged. It stays null for
        /// points read from a text line.
        /// </summary>
        public XYZ OriginalLocation { get; private set; }
        /// <summary>
        /// Coordinates after the transform, in _units. Location is derived from X, Y and Z, so
        /// changing them moves the point the next time it is written to the instance.
        /// </summary>
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public Corner Corner { get; set; }
        public string Description { get; set; }
        public string GroupName { get; set; }
        public FamilyInstance Host { get; set; }
        /// <summary>
        /// Revit element this point mirrors. Update, Rotate and the parameter writer need it set,
        /// and AddToDocument assigns a newly placed one.
        /// </summary>
        public FamilyInstance Instance { get; set; }
        public string Number { get; set; }

        /// <summary>
        /// In units
        /// </summary>
        public double PointSize { get; set; }

        /// <summary>
        /// Every other constructor chains here first, so _units and _transform are in place before
        /// the Location setter uses them.
        /// </summary>
        public Point(UnitKind units, Transform transform)
        {
            _units = units;
            _transform = transform ?? throw new ArgumentNullException(nameof(transform));
        }

        /// <summary>
        /// Goes through the Location setter, so X, Y and Z end up transformed and scaled into the
        /// chosen units.
        /// </summary>
        public Point(XYZ location, UnitKind units, Transform transform)
            : this(units, transform)
        {
            Location = location ?? throw new ArgumentNullException(nameof(location));
            OriginalLocation = location;
        }

        /// <summary>
        /// Reads a point back from a placed instance. The cast throws InvalidCastException when the
        /// instance's Location is not a LocationPoint. If any of the three required parameters is
        /// missing, the constructor throws InvalidOperationException.
        /// </summary>
        public Point(FamilyInstance instance, UnitKind units, Transform transform)
            : this(((LocationPoint)instance.Location).Point, units, transform)
        {
            Instance = instance;

            IList<Parameter> orderedParameters = instance.GetOrderedParameters();

            Parameter numberParameter = GetByName(orderedParameters, "Number") ??
                                        throw new InvalidOperationException(string.Format(
                                            Resources.GetParameterFromInstanceFailed, "Number",
                                            instance.Name));
            Parameter descriptionParameter = GetByName(orderedParameters, "Point Description") ??
                                             throw new InvalidOperationException(string.Format(
                                                 Resources.GetParameterFromInstanceFailed, "Point Description",
                                                 instance.Name));

            Parameter sizeParameter = GetByName(orderedParameters, "Size") ??
                                      throw new InvalidOperationException(string.Format(
                                          Resources.GetParameterFromInstanceFailed, "Size", instance.Name));

            Description = descriptionParameter.AsString();
            Number = numberParameter.AsString();

            var size = sizeParameter.AsDouble();

            // The type name becomes the group name, which SetParametersLocationAnnotation later
            // compares to pick the instance's type.
            GroupName = instance.Symbol.Name;

            // Size is stored in Revit internal feet, so it is scaled into the chosen units.
            // SetParametersLocationAnnotation divides it back before writing.
            double scale = UnitKind.GetScaleFactor(UnitKind.Feet, units);
            PointSize = size * scale;
        }

        /// <summary>
        /// Exact, case-sensitive match on the definition name. The first match wins when several
        /// share it, and null means there is none.
        /// </summary>
        private static Parameter GetByName(IEnumerable<Parameter> orderedParameters, string name)
        {
            return orderedParameters.FirstOrDefault(q => q.Definition.Name == name);
        }

        /// <summary>
        /// Parses a line of at least four tab-separated fields: number, X, Y, Z and an optional
        /// description; fields past the fifth are ignored. A blank line throws
        /// ArgumentNullException directly. Every later failure, including too few fields or an
        /// unparsable number, is rethrown as a FormatException that carries the line. X, Y and Z
        /// are stored without the transform, and Location is never set here. For example,
        /// "P7\t1.5\t2\t3" gives Number P7, X 1.5, Y 2, Z 3 and a null Description.
        /// </summary>
        public Point(string tabDelimitedLine, UnitKind units, bool fromFile, Transform transform)
            : this(units, transform)
        {
            if (string.IsNullOrWhiteSpace(tabDelimitedLine))
            {
                throw new ArgumentNullException(nameof(tabDelimitedLine));
            }

            try
            {
                string[] fields = tabDelimitedLine.Split('\t');

                if (fields.Length < 4)
                {
                    throw new ArgumentOutOfRangeException(nameof(tabDelimitedLine),
                        Resources.NotEnoughTabDelimitedFields);
                }

                Number = fields[0];

                // Each of X, Y and Z decides its own culture. "1,5" with no dot is parsed
                // in the current culture. With a dot present the invariant culture reads "1,234.5"
                // as 1234.5, the comma being a group separator.
                CultureInfo culture = CultureInfo.InvariantCulture;
                if (!fields[1].Contains("."))
                {
                    culture = CultureInfo.CurrentCulture;
                }

                var x = double.Parse(fields[1], culture);
                var y = double.Parse(fields[2], fields[2].Contains(".") ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture);
                var z = double.Parse(fields[3], fields[3].Contains(".") ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture);

                if (fields.Length >= 5)
                {
                    Description = fields[4];
                }

                // With fromFile the coordinates are taken as meters and scaled into the chosen
                // units. Otherwise they are assumed to be in those units already.
                if (fromFile)
                {
                    double scale = UnitKind.GetScaleFactor(UnitKind.Meters, units);
                    x *= scale;
                    y *= scale;
                    z *= scale;
                }

                X = x;
                Y = y;
                Z = z;
            }
            catch (Exception ex)
            {
                throw new FormatException(string.Format(Resources.InvalidTabDelimitedLineFormat, tabDelimitedLine), ex);
            }
        }

        /// <summary>
        ///     If the Point's number is "A1234", the prefix would be "A".
        /// </summary>
        public string Prefix => GetPrefixFromNumber(Number);

        /// <summary>
        ///     If the Point's number is "A1234", the prefix would be "A".
        /// </summary>
        /// <param name="number">
        ///     The number.
        /// </param>
        /// <returns>
        ///     The prefix.
        /// </returns>
        public static string GetPrefixFromNumber(string number)
        {
            // Collects characters up to the first digit: "AB12C" gives "AB", "12" gives an empty
            // string and "ABC" gives "ABC". A null number throws NullReferenceException.
            var sb = new StringBuilder();

            for (var i = 0; i < number.Length; i++)
            {
                if (char.IsDigit(number[i]))
                {
                    return sb.ToString();
                }

                sb.Append(number[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        ///     If the Point's number is "A1234", the SortableContiguousInteger would be 1234.
        /// </summary>
        public int SortableContiguousInteger => GetIntegerFromNumber(Number);

        /// <summary>
        ///     If the Point's number is "A1234", the SortableContiguousInteger would be 1234.
        /// </summary>
        /// <param name="number">
        ///     The number.
        /// </param>
        /// <returns>
        ///     The SortableContiguousInteger.
        /// </returns>
        public static int GetIntegerFromNumber(string number)
        {
            // Returns the first run of consecutive digits, ignoring any before it: "A12B34" gives
            // 12 because the scan stops at B, and "ABC" gives 0. A run larger than int.MaxValue
            // makes int.Parse throw OverflowException.
            var sb = new StringBuilder();
            var reachedNumerals = false;

            foreach (char c in number)
            {
                // Once inside the digit run, the first non-digit ends the scan.
                if (reachedNumerals)
                {
                    if (!char.IsDigit(c))
                    {
                        break;
                    }
                    else
                    {
                        sb.Append(c);
                        continue;
                    }
                }

                if (char.IsDigit(c))
                {
                    reachedNumerals = true;
                    sb.Append(c);
                }
            }

            return sb.Length > 0 ? int.Parse(sb.ToString()) : 0;
        }

        /// <summary>
        ///     Gets or sets the location.
        /// </summary>
        public XYZ Location
        {
            get
            {
                // Reverses the setter: it undoes the unit scale to get feet, then applies the
                // inverse transform. A value set through Location therefore reads back unchanged
                // apart from floating-point rounding.
                var point = new XYZ(X, Y, Z);

                double scale = UnitKind.GetScaleFactor(UnitKind.Feet, _units);
                point = point.Divide(scale);
                return _transform.Inverse.OfPoint(point);
            }

            set
            {
                // Transforms first, then scales from feet into _units; the getter undoes these
                // steps in reverse order.
                XYZ point = _transform.OfPoint(value);

                double scale = UnitKind.GetScaleFactor(UnitKind.Feet, _units);
                point = point.Multiply(scale);

                X = point.X;
                Y = point.Y;
                Z = point.Z;
            }
        }

        /// <summary>
        ///     Adds the point to the document.
        /// </summary>
        /// <param name="document">
        ///     The document.
        /// </param>
        /// <param name="familySymbol">
        ///     The symbol.
        /// </param>
        /// <param name="annotation">
        ///     The annotation.
        /// </param>
        /// <param name="revitApplication">
        ///     The revit application.
        /// </param>
        /// <param name="switchXy">
        ///     A value indicating whether <see cref="X"/> and <see cref="Y"/> should be switched.
        /// </param>
        /// 
        /// <param name="epsilonXy">
        ///     The amount of decimals to round revit's XY coordinates to.
        /// </param>
        /// 
        /// <param name="epsilonZ">
        ///     The amount of decimals to round revit's Z coordinates to.
        /// </param>
        public void AddToDocument(Document document, FamilySymbol familySymbol, Annotation annotation,
            RevitApplicationBase revitApplication, bool switchXy, int epsilonXy, int epsilonZ)
        {
            // Activates the type, which Revit requires before an inactive type can be placed, then
            // places the instance at the origin with no level. SetParametersLocationAnnotation
            // then moves it to Location. Any failure, including a missing parameter, is wrapped in
            // InvalidOperationException. Like any element change, this needs an open transaction.
            try
            {
                familySymbol.Activate();
                Instance = document.Create.NewFamilyInstance(XYZ.Zero, familySymbol, (Level)null,
                    StructuralType.NonStructural);
                SetParametersLocationAnnotation(annotation, switchXy, epsilonXy, epsilonZ);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(string.Format(Resources.AddPointToDocumentFailed, ex.Message), ex);
            }
        }

        public static string FormatPointString(string number, double x, double y, double z, string description)
        {
            // The invariant culture writes '.' decimals, which the tab-line parser reads back with
            // the invariant culture. A whole value prints without a '.', so for that value the
            // parser falls back to the current culture.
            CultureInfo culture = CultureInfo.InvariantCulture;
            return string.Format(culture, "{0}\t{1}\t{2}\t{3}\t{4}", number, x, y, z, description);
        }

        public override string ToString()
        {
            // Writes the tab layout the text-line constructor reads. Read back with fromFile
            // false, the line reproduces the number, coordinates and description, except that a
            // null description comes back as an empty string.
            return FormatPointString(Number, X, Y, Z, Description);
        }

        /// <summary>
        /// Uses the same layout as ToString plus the rotation as a sixth field, which the text-line
        /// constructor skips.
        /// </summary>
        public string ToDeviationString()
        {
            return FormatDeviationString(Number, X, Y, Z, Description, Rotation);
        }

        public static string FormatDeviationString(string number, double x, double y, double z,
            string description, double rotation)
        {
            CultureInfo culture = CultureInfo.InvariantCulture;
            return string.Format(culture, "{0}\t{1}\t{2}\t{3}\t{4}\t{5}", number, x, y, z, description, rotation);
        }

        /// <summary>
        /// Re-syncs an already bound Instance with this point's values. Unlike AddToDocument it
        /// places nothing, so Instance must be set, and failures are wrapped in
        /// InvalidOperationException.
        /// </summary>
        public void Update(Annotation annotation, bool switchXy, int epsilonXy, int epsilonZ)
        {
            try
            {
                SetParametersLocationAnnotation(annotation, switchXy, epsilonXy, epsilonZ);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(string.Format(Resources.UpdatePointInDocumentFailed, ex.Message),
                    ex);
            }
        }

        /// <summary>
        /// Builds the full label text, joining the chosen parts with spaces and putting coordinates
        /// before height. With switchXy the rounded values and their letters swap places: X 10.456,
        /// Y 20.123 and two decimals give "Y=20.12, X=10.46". Numbers are written in the current
        /// culture. An undefined enum value throws ArgumentOutOfRangeException.
        /// </summary>
        private string FormatAnnotation(Annotation annotation, bool switchXy, int epsilonXy, int epsilonZ)
        {
            // AwayFromZero rounds midpoints outward: 0.5 at zero decimals becomes 1, where the
            // default to-even rule would give 0.
            double x = Math.Round(switchXy ? Y : X, epsilonXy, MidpointRounding.AwayFromZero);
            double y = Math.Round(switchXy ? X : Y, epsilonXy, MidpointRounding.AwayFromZero);
            double z = Math.Round(Z, epsilonZ, MidpointRounding.AwayFromZero);
            var xyAnnotation = $"{(switchXy ? "Y" : "X")}={x}, {(switchXy ? "X" : "Y")}={y}";
            var zAnnotation = $"Z={z}";

            string annotationText;
            switch (annotation)
            {
                case Annotation.None:
                    annotationText = string.Empty;
                    break;

                case Annotation.PointNumber:
                    annotationText = Number;
                    break;

                case Annotation.Description:
                    annotationText = Description;
                    break;

                case Annotation.Height:
                    annotationText = zAnnotation;
                    break;

                case Annotation.Coordinates:
                    annotationText = xyAnnotation;
                    break;

                case Annotation.PointNumberDescription:
                    annotationText = $"{Number} {Description}";
                    break;

                case Annotation.PointNumberHeight:
                    annotationText = $"{Number} {zAnnotation}";
                    break;

                case Annotation.PointNumberCoordinates:
                    annotationText = $"{Number} {xyAnnotation}";
                    break;

                case Annotation.DescriptionHeight:
                    annotationText = $"{Description} {zAnnotation}";
                    break;

                case Annotation.DescriptionCoordinates:
                    annotationText = $"{Description} {xyAnnotation}";
                    break;

                case Annotation.HeightCoordinates:
                    annotationText = $"{xyAnnotation}, {zAnnotation}";
                    break;

                case Annotation.PointNumberDescriptionHeight:
                    annotationText = $"{Number} {Description} {zAnnotation}";
                    break;

                case Annotation.PointNumberDescriptionCoordinates:
                    annotationText = $"{Number} {Description} {xyAnnotation}";
                    break;

                case Annotation.PointNumberHeightCoordinates:
                    annotationText = $"{Number} {xyAnnotation}, {zAnnotation}";
                    break;

                case Annotation.DescriptionHeightCoordinates:
                    annotationText = $"{Description} {xyAnnotation}, {zAnnotation}";
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(annotation), Resources.InvalidAnnotation);
            }

            return annotationText;
        }

        /// <summary>
        /// Writes this point into Instance in a fixed order: Number, Point Description and Size
        /// parameters, then the Coordinates label, the position, and finally the type named by
        /// GroupName. Each parameter is written only when its value differs. A missing parameter
        /// throws InvalidOperationException and leaves earlier writes in place.
        /// </summary>
        private void SetParametersLocationAnnotation(Annotation annotation, bool switchXy, int epsilonXy,
            int epsilonZ)
        {
            if (Instance == null)
            {
                throw new InvalidOperationException(Resources.InstanceNull);
            }

            // PointSize is in _units while the Size parameter is in feet, so 6 inches gives 0.5
            // and 500 millimeters gives about 1.64. Units not listed here, such as feet, pass
            // through unchanged.
            double size = PointSize;
            if (_units == UnitKind.Inches || _units == UnitKind.FractionalInches)
            {
                size /= 12d;
            }
            else if (_units == UnitKind.Millimeters)
            {
                size /= 304.8;
            }
            else if (_units == UnitKind.Centimeters)
            {
                size /= 30.48;
            }
            else if (_units == UnitKind.Meters || _units == UnitKind.MetersCentimeters)
            {
                size /= 0.3048;
            }

            Parameter parameter = Instance.GetOrderedParameters()
                .FirstOrDefault(q => q.Definition.Name == "Number");
            if (parameter != null && !string.Equals(parameter.AsString(), Number))
            {
                parameter.Set(Number);
            }
            else if (parameter == null)
            {
                throw new InvalidOperationException(
                    string.Format(Resources.GetParameterFromInstanceFailed, "Number", Instance.Name));
            }

            parameter = Instance.GetOrderedParameters().FirstOrDefault(q => q.Definition.Name == "Point Description");
            if (parameter != null && !string.Equals(parameter.AsString(), Description))
            {
                parameter.Set(Description);
            }
            else if (parameter == null)
            {
                throw new InvalidOperationException(string.Format(Resources.GetParameterFromInstanceFailed,
                    "Point Description", Instance.Name));
            }

            parameter = Instance.GetOrderedParameters().FirstOrDefault(q => q.Definition.Name == "Size");
            // Exact double comparison, so any difference in the converted size causes a write.
            if (parameter != null && parameter.AsDouble() != size)
            {
                parameter.Set(size);
            }
            else if (parameter == null)
            {
                throw new InvalidOperationException(
                    string.Format(Resources.GetParameterFromInstanceFailed, "Size", Instance.Name));
            }

            double x = Math.Round(switchXy ? Y : X, epsilonXy, MidpointRounding.AwayFromZero);
            double y = Math.Round(switchXy ? X : Y, epsilonXy, MidpointRounding.AwayFromZero);
            double z = Math.Round(Z, epsilonZ, MidpointRounding.AwayFromZero);
            var xyAnnotation = $"{(switchXy ? "Y" : "X")}={x}, {(switchXy ? "X" : "Y")}={y}";
            var zAnnotation = $"Z={z}";

            string annotationText;
            // The Coordinates parameter carries only the height and coordinate text, because
            // Number and Point Description hold the other parts. Options that name those parts
            // reduce to what remains, and four options give an empty label.
            switch (annotation)
            {
                case Annotation.None:
                case Annotation.PointNumber:
                case Annotation.Description:
                case Annotation.PointNumberDescription:
                    annotationText = string.Empty;
                    break;

                case Annotation.Height:
                case Annotation.PointNumberHeight:
                case Annotation.DescriptionHeight:
                case Annotation.PointNumberDescriptionHeight:
                    annotationText = zAnnotation;
                    break;

                case Annotation.Coordinates:
                case Annotation.PointNumberCoordinates:
                case Annotation.DescriptionCoordinates:
                case Annotation.PointNumberDescriptionCoordinates:
                    annotationText = xyAnnotation;
                    break;

                case Annotation.HeightCoordinates:
                case Annotation.PointNumberHeightCoordinates:
                case Annotation.DescriptionHeightCoordinates:
                    annotationText = $"{xyAnnotation}, {zAnnotation}";
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(annotation), Resources.InvalidAnnotation);
            }

            parameter = Instance.GetOrderedParameters()
                .FirstOrDefault(q => q.Definition.Name == "Coordinates");
            if (parameter != null && parameter.AsString() != annotationText)
            {
                parameter.Set(annotationText);
            }
            else if (parameter == null)
            {
                throw new InvalidOperationException(
                    string.Format(Resources.GetParameterFromInstanceFailed, "Coordinates", Instance.Name));
            }

            // The cast throws InvalidCastException unless the instance is point-based. Assigning
            // Location moves the instance away from the origin AddToDocument used.
            var locationPoint = (LocationPoint)Instance.Location;
            locationPoint.Point = Location;

            FamilySymbol symbol = Instance.Symbol;

            // Type names are compared case-insensitively, and GroupName must be non-null here.
            if (symbol.Name.ToLower() == GroupName.ToLower())
            {
                return;
            }

            Document document = symbol.Document;
            // Reuses a type of the same family whose name matches GroupName, or duplicates the
            // current type under that name. SingleOrDefault throws when two types of the family
            // match ignoring case.
            FamilySymbol newSymbol = symbol.Family.GetFamilySymbolIds().Select(id => document.GetElement(id)).Cast<FamilySymbol>()
                .SingleOrDefault(s => s.Name.ToLower() == GroupName.ToLower()) ??
                                     (FamilySymbol)Instance.Symbol.Duplicate(GroupName);

            Instance.Symbol = newSymbol;
        }

        /// <summary>
        /// Rotates the instance.
        /// </summary>
        /// <param name="app">The application.</param>
        /// <param name="degrees">The degrees.</param>
        public void Rotate(Autodesk.Revit.ApplicationServices.Application app, double degrees)
        {
            // Rotates the instance about a vertical line through its location point, turning it in
            // place without moving it. Instance must be set and point-based.
            var locationPoint = (LocationPoint)Instance.Location;

            // The axis runs from the point to one internal unit below it, so its direction points
            // down, which sets the sense of a positive angle.
            XYZ endPoint = new XYZ(locationPoint.Point.X, locationPoint.Point.Y, locationPoint.Point.Z - 1);
            Line axis = Line.CreateBound(locationPoint.Point, endPoint);
            locationPoint.Rotate(axis, degrees.ToRadians());
        }
    }
}
