/*
 * Represents a surveyed point that moves between three forms: a tab-delimited text line, a Revit
 * family instance, and a model-space XYZ. X, Y and Z hold coordinates in the chosen display unit
 * and in the frame of the supplied transform, while Location converts them to internal feet and
 * model space and back. Constructors fill a point from a location, from an existing instance's
 * "Number", "Point Description" and "Size" parameters, or from a parsed line. AddToDocument or
 * Update then write the number, description, size, annotation text, position and type back onto
 * Instance, and ToString and ToDeviationString write tab-delimited lines with invariant number
 * formatting.
 */
namespace Dratezo.Shared.Points {
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Serialization;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Dratezo.Shared.Properties;
    using Dratezo.Shared.Utilities;

    [Serializable]
    [XmlTypeAttribute(Namespace = "http://xml.points.example/")]
    public class Point {
        /// <summary>
        /// Matches zero to fifty ASCII letters or underscores and nothing else, so "" and "AB_"
        /// match while "A1" or "A-B" do not.
        /// </summary>
        public const string PointFormatRegex = @"^[a-zA-Z_]{0,50}$";
        /// <summary>
        /// Maps model coordinates into the frame that X, Y and Z are stored in; the Location setter
        /// applies it and the getter applies its inverse.
        /// </summary>
        private readonly Transform transform;
        /// <summary>
        /// Fixed at construction; it picks the scale factors used by the instance constructor,
        /// Location and SetParametersLocationAnnotation.
        /// </summary>
        private readonly DisplayUnitType units;

        /// <summary>
        /// Every other constructor chains here, so a null transform is rejected before Location can
        /// use it. Units are not checked here; an unsupported value fails later in the Location
        /// setter or in a unit switch.
        /// </summary>
        public Point(DisplayUnitType units, Transform transform) {
            if (transform == null) {
                throw new ArgumentNullException("transform");
            }
            this.units = units;
            this.transform = transform;
        }

        /// <summary>
        /// The chained constructor runs first, so transform and units are already set when the
        /// Location setter converts the point into X, Y and Z.
        /// </summary>
        public Point(XYZ location, DisplayUnitType units, Transform transform) : this(units, transform) {
            if (location == null) {
                throw new ArgumentNullException("location");
            }
            Location = location;
        }

        /// <summary>
        /// The instance's Location must be a LocationPoint, or the cast throws before any parameter
        /// is read.
        /// </summary>
        public Point(FamilyInstance instance, DisplayUnitType units, Transform transform) : this(((LocationPoint)instance.Location).Point, units, transform) {
            Instance = instance;

            // Parameters are found by definition name, and the first match in GetOrderedParameters
            // order wins; a missing one stops construction with an InvalidOperationException.
            var parameter = instance.GetOrderedParameters().FirstOrDefault(q => q.Definition.Name == "Number");
            if (parameter == null) {
                throw new InvalidOperationException(string.Format(Resources.GetParameterFromInstanceFailed, "Number", instance.Name));
            }
            Number = parameter.AsString();

            parameter = instance.GetOrderedParameters().FirstOrDefault(q => q.Definition.Name == "Point Description");
            if (parameter == null) {
                throw new InvalidOperationException(string.Format(Resources.GetParameterFromInstanceFailed, "Point Description", instance.Name));
            }
            Description = parameter.AsString();

            parameter = instance.GetOrderedParameters().FirstOrDefault(q => q.Definition.Name == "Size");
            if (parameter == null) {
                throw new InvalidOperationException(string.Format(Resources.GetParameterFromInstanceFailed, "Size", instance.Name));
            }
            // Size is read in internal feet and scaled into the display unit below; GroupName
            // takes the instance's type name.
            var pointSize = parameter.AsDouble();
            GroupName = instance.Symbol.Name;

            // Converts Size from feet to the display unit, the inverse of the division in
            // SetParametersLocationAnnotation. For example, 0.5 ft becomes 152.4 in millimeters or
            // 6 in inches.
            switch (this.units) {
                case DisplayUnitType.DUT_FRACTIONAL_INCHES:
                case DisplayUnitType.DUT_DECIMAL_INCHES:
                    PointSize = pointSize * 12;
                    break;
                case DisplayUnitType.DUT_MILLIMETERS:
                    PointSize = pointSize * 304.8;
                    break;
                case DisplayUnitType.DUT_CENTIMETERS:
                    PointSize = pointSize * 30.48;
                    break;
                case DisplayUnitType.DUT_METERS:
                case DisplayUnitType.DUT_METERS_CENTIMETERS:
                    PointSize = pointSize * 0.3048;
                    break;
                case DisplayUnitType.DUT_DECIMAL_FEET:
                case DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES:
                    PointSize = pointSize;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("units");
            }
        }

        /// <summary>
        /// Expects Number, X, Y, Z and an optional Description separated by tabs; fields after the
        /// fifth are ignored. Any failure inside the try, including too few fields or an
        /// unsupported unit, is rethrown as a FormatException that wraps it, but a blank line is
        /// rejected before the try and is not wrapped.
        /// </summary>
        public Point(string tabDelimitedLine, DisplayUnitType units, bool fromFile, Transform transform) : this(units, transform) {
            if (string.IsNullOrWhiteSpace(tabDelimitedLine)) {
                throw new ArgumentNullException("tabDelimitedLine");
            }

            try {
                var split = tabDelimitedLine.Split('\t');
                if (split.Length < 4) {
                    throw new ArgumentOutOfRangeException("tabDelimitedLine", Resources.NotEnoughTabDelimitedFields);
                }
                Number = split[0];

                var cultureInfo = CultureInfo.InvariantCulture;
                // Each field decides its own culture. A "." in a field selects invariant parsing
                // for that field. Otherwise the current culture is used, so a value like "12,5"
                // can parse where the culture uses a comma.
                if (!split[1].Contains(".")) {
                    cultureInfo = CultureInfo.CurrentCulture;
                }

                // Y and Z below apply the same per-field culture rule inline.
                var x = double.Parse(split[1], cultureInfo);
                var y = double.Parse(split[2], split[2].Contains(".") ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture);
                var z = double.Parse(split[3], split[3].Contains(".") ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture);

                // A four-field line leaves Description null.
                if (split.Length >= 5) {
                    Description = split[4];
                }

                // With fromFile set, the values are read as meters and scaled into the display
                // unit: 1.5 becomes 1500 for millimeters, 150 for centimeters, about 4.921 for
                // feet and about 59.06 for inches. Without it, the values are taken as already in
                // the display unit.
                if (fromFile) {
                    switch (this.units) {
                        case DisplayUnitType.DUT_METERS:
                        case DisplayUnitType.DUT_METERS_CENTIMETERS:
                            break;
                        case DisplayUnitType.DUT_FRACTIONAL_INCHES:
                        case DisplayUnitType.DUT_DECIMAL_INCHES:
                            x /= 0.025400000000000002;
                            y /= 0.025400000000000002;
                            z /= 0.025400000000000002;
                            break;
                        case DisplayUnitType.DUT_CENTIMETERS:
                            x *= 100;
                            y *= 100;
                            z *= 100;
                            break;
                        case DisplayUnitType.DUT_MILLIMETERS:
                            x *= 1000;
                            y *= 1000;
                            z *= 1000;
                            break;
                        case DisplayUnitType.DUT_DECIMAL_FEET:
                        case DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES:
                            x /= 0.3048;
                            y /= 0.3048;
                            z /= 0.3048;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("units");
                    }
                }

                // Assigned directly rather than through Location, so no transform is applied here;
                // it only takes effect when Location is read.
                X = x;
                Y = y;
                Z = z;
            }
            catch (Exception exception) {
                throw new FormatException(string.Format(Resources.InvalidTabDelimitedLineFormat, tabDelimitedLine), exception);
            }
        }

        public Corner Corner { get; set; }

        public string Description { get; set; }

        public string GroupName { get; set; }

        public FamilyInstance Host { get; set; }

        public FamilyInstance Instance { get; set; }

        public string Number { get; set; }

        /// <summary>
        /// Recomputed from Number on each read; see GetPrefixFromNumber.
        /// </summary>
        public string Prefix {
            get { return GetPrefixFromNumber(Number); }
        }

        /// <summary>
        /// Collects characters up to the first digit: "AB12C" gives "AB", "12" gives "", and a
        /// number with no digits is returned whole. A null number throws when Length is read.
        /// </summary>
        public static string GetPrefixFromNumber(string number) {
            var prefix = new System.Text.StringBuilder();

            for (var i = 0; i < number.Length; i++) {
                if (char.IsDigit(number[i])) {
                    break;
                }

                prefix.Append(number[i]);
            }

            return prefix.ToString();
        }

        public int SortableContiguousInteger {
            get { return GetIntegerFromNumber(Number); }
        }

        /// <summary>
        /// Returns the first contiguous run of digits as an integer: "AB12C34" gives 12 and "ABC"
        /// gives 0. A run too long for an int, such as "P9999999999", makes int.Parse throw an
        /// OverflowException.
        /// </summary>
        public static int GetIntegerFromNumber(string number) {
            var result = new System.Text.StringBuilder();
            var foundDigit = false;

            for (var i = 0; i < number.Length; i++) {
                var c = number[i];
                if (!foundDigit) {
                    if (char.IsDigit(c)) {
                        foundDigit = true;
                        result.Append(c);
                    }
                } else {
                    if (!char.IsDigit(c)) {
                        break;
                    }

                    result.Append(c);
                }
            }

            return result.Length > 0 ? int.Parse(result.ToString()) : 0;
        }

        /// <summary>
        /// Held in the display unit and converted back to feet only when it is written to the
        /// "Size" parameter.
        /// </summary>
        public double PointSize { get; set; }

        /// <summary>
        /// Scales X, Y and Z from the display unit to feet, then maps the point back to model space
        /// through the inverse transform. For example, X = 304.8 in millimeters becomes 1 ft before
        /// the inverse. Feet units pass through unchanged, and because this switch has no default
        /// an unsupported unit is also treated as feet, while the setter throws for it.
        /// </summary>
        public XYZ Location {
            get {
                var point = new XYZ(X, Y, Z);

                switch (units) {
                    case DisplayUnitType.DUT_FRACTIONAL_INCHES:
                    case DisplayUnitType.DUT_DECIMAL_INCHES:
                        point = point.Divide(12);
                        break;
                    case DisplayUnitType.DUT_MILLIMETERS:
                        point = point.Divide(304.8);
                        break;
                    case DisplayUnitType.DUT_CENTIMETERS:
                        point = point.Divide(30.48);
                        break;
                    case DisplayUnitType.DUT_METERS:
                    case DisplayUnitType.DUT_METERS_CENTIMETERS:
                        point = point.Divide(0.3048);
                        break;
                }

                return transform.Inverse.OfPoint(point);
            }
            set {
                // Mirrors the getter in reverse order: the forward transform is applied first,
                // then the scaling from feet to the display unit.
                var newPoint = transform.OfPoint(value);

                switch (units) {
                    case DisplayUnitType.DUT_FRACTIONAL_INCHES:
                    case DisplayUnitType.DUT_DECIMAL_INCHES:
                        newPoint = newPoint.Multiply(12);
                        break;
                    case DisplayUnitType.DUT_MILLIMETERS:
                        newPoint = newPoint.Multiply(304.8);
                        break;
                    case DisplayUnitType.DUT_CENTIMETERS:
                        newPoint = newPoint.Multiply(30.48);
                        break;
                    case DisplayUnitType.DUT_METERS:
                    case DisplayUnitType.DUT_METERS_CENTIMETERS:
                        newPoint = newPoint.Multiply(0.3048);
                        break;
                    case DisplayUnitType.DUT_DECIMAL_FEET:
                    case DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("units");
                }

                X = newPoint.X;
                Y = newPoint.Y;
                Z = newPoint.Z;
            }
        }

        public double Rotation { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        /// <summary>
        /// The symbol is activated before placement because Revit cannot place an inactive type.
        /// The instance is created at the origin with no level, and SetParametersLocationAnnotation
        /// then moves it to Location and sets its parameters and type. Because this modifies the
        /// document, it needs an open transaction, and any failure is rethrown as an
        /// InvalidOperationException carrying the inner message.
        /// </summary>
        public void AddToDocument(Document document, FamilySymbol familySymbol, Annotation annotation, RevitApplicationBase revitApplication, bool switchXy, int epsilonXy, int epsilonZ) {
            try {
                familySymbol.Activate();
                Instance = document.Create.NewFamilyInstance(XYZ.Zero, familySymbol, (Level)null, StructuralType.NonStructural);
                SetParametersLocationAnnotation(annotation, switchXy, epsilonXy, epsilonZ);
            }
            catch (Exception exception) {
                throw new InvalidOperationException(string.Format(Resources.AddPointToDocumentFailed, exception.Message), exception);
            }
        }

        public override string ToString() {
            // The field order matches the tab-delimited constructor, and invariant formatting
            // writes "." so that constructor reads each number back with the invariant culture. A
            // null Description is written as an empty field.
            return string.Format(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}\t{3}\t{4}", Number, X, Y, Z, Description);
        }

        public string ToDeviationString() {
            // Adds Rotation as a sixth field, which the tab-delimited constructor ignores.
            return string.Format(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}\t{3}\t{4}\t{5}", Number, X, Y, Z, Description, Rotation);
        }

        /// <summary>
        /// Same as AddToDocument but for an instance that already exists; a null Instance fails
        /// inside the try and is wrapped too.
        /// </summary>
        public void Update(Annotation annotation, bool switchXy, int epsilonXy, int epsilonZ) {
            try {
                SetParametersLocationAnnotation(annotation, switchXy, epsilonXy, epsilonZ);
            }
            catch (Exception exception) {
                throw new InvalidOperationException(string.Format(Resources.UpdatePointInDocumentFailed, exception.Message), exception);
            }
        }

        /// <summary>
        /// Builds the full label text. With switchXy, the Y value comes first under the label "Y":
        /// X = 10.456, Y = 20.1 and epsilonXy = 1 give "Y=20.1, X=10.5". These values use the
        /// current culture, unlike ToString. Combined modes list the coordinates before the height.
        /// </summary>
        private string FormatAnnotation(Annotation annotation, bool switchXy, int epsilonXy, int epsilonZ) {
            var roundX = Math.Round(switchXy ? Y : X, epsilonXy, MidpointRounding.AwayFromZero);
            var roundY = Math.Round(switchXy ? X : Y, epsilonXy, MidpointRounding.AwayFromZero);
            var roundZ = Math.Round(Z, epsilonZ, MidpointRounding.AwayFromZero);

            var coordinates = string.Format("{0}={1}, {2}={3}", switchXy ? "Y" : "X", roundX, switchXy ? "X" : "Y", roundY);
            var height = string.Format("Z={0}", roundZ);

            switch (annotation) {
                case Annotation.None:
                    return string.Empty;
                case Annotation.PointNumber:
                    return Number;
                case Annotation.Description:
                    return Description;
                case Annotation.Height:
                    return height;
                case Annotation.Coordinates:
                    return coordinates;
                case Annotation.PointNumberDescription:
                    return string.Format("{0} {1}", Number, Description);
                case Annotation.PointNumberHeight:
                    return string.Format("{0} {1}", Number, height);
                case Annotation.PointNumberCoordinates:
                    return string.Format("{0} {1}", Number, coordinates);
                case Annotation.DescriptionHeight:
                    return string.Format("{0} {1}", Description, height);
                case Annotation.DescriptionCoordinates:
                    return string.Format("{0} {1}", Description, coordinates);
                case Annotation.HeightCoordinates:
                    return string.Format("{0}, {1}", coordinates, height);
                case Annotation.PointNumberDescriptionHeight:
                    return string.Format("{0} {1} {2}", Number, Description, height);
                case Annotation.PointNumberDescriptionCoordinates:
                    return string.Format("{0} {1} {2}", Number, Description, coordinates);
                case Annotation.PointNumberHeightCoordinates:
                    return string.Format("{0} {1}, {2}", Number, coordinates, height);
                case Annotation.DescriptionHeightCoordinates:
                    return string.Format("{0} {1}, {2}", Description, coordinates, height);
                default:
                    throw new ArgumentOutOfRangeException("annotation", Resources.InvalidAnnotation);
            }
        }

        /// <summary>
        /// Writes the Number, Point Description, Size and Coordinates parameters, then the
        /// position, then the type. Instance must be set first, by AddToDocument or the instance
        /// constructor.
        /// </summary>
        private void SetParametersLocationAnnotation(Annotation annotation, bool switchXy, int epsilonXy, int epsilonZ) {
            if (Instance == null) {
                throw new InvalidOperationException(Resources.InstanceNull);
            }

            // Size goes back from the display unit to feet, e.g. 152.4 in millimeters becomes 0.5
            // ft.
            var pointSize = PointSize;
            switch (units) {
                case DisplayUnitType.DUT_FRACTIONAL_INCHES:
                case DisplayUnitType.DUT_DECIMAL_INCHES:
                    pointSize /= 12;
                    break;
                case DisplayUnitType.DUT_MILLIMETERS:
                    pointSize /= 304.8;
                    break;
                case DisplayUnitType.DUT_CENTIMETERS:
                    pointSize /= 30.48;
                    break;
                case DisplayUnitType.DUT_METERS:
                case DisplayUnitType.DUT_METERS_CENTIMETERS:
                    pointSize /= 0.3048;
                    break;
            }

            // Each parameter is written only when its value differs, so unchanged points cause no
            // modification. A missing parameter throws, leaving any earlier writes in place.
            var parameter = Instance.GetOrderedParameters().FirstOrDefault(q => q.Definition.Name == "Number");
            if (parameter != null && !string.Equals(parameter.AsString(), Number)) {
                parameter.Set(Number);
            } else if (parameter == null) {
                throw new InvalidOperationException(string.Format(Resources.GetParameterFromInstanceFailed, "Number", Instance.Name));
            }

            parameter = Instance.GetOrderedParameters().FirstOrDefault(q => q.Definition.Name == "Point Description");
            if (parameter != null && !string.Equals(parameter.AsString(), Description)) {
                parameter.Set(Description);
            } else if (parameter == null) {
                throw new InvalidOperationException(string.Format(Resources.GetParameterFromInstanceFailed, "Point Description", Instance.Name));
            }

            parameter = Instance.GetOrderedParameters().FirstOrDefault(q => q.Definition.Name == "Size");
            // This is an exact double comparison, so any tiny difference from the stored size
            // causes a write.
            if (parameter != null && parameter.AsDouble() != pointSize) {
                parameter.Set(pointSize);
            } else if (parameter == null) {
                throw new InvalidOperationException(string.Format(Resources.GetParameterFromInstanceFailed, "Size", Instance.Name));
            }

            // Math.Round throws an ArgumentOutOfRangeException unless epsilonXy and epsilonZ are
            // between 0 and 15.
            var roundX = Math.Round(switchXy ? Y : X, epsilonXy, MidpointRounding.AwayFromZero);
            var roundY = Math.Round(switchXy ? X : Y, epsilonXy, MidpointRounding.AwayFromZero);
            var roundZ = Math.Round(Z, epsilonZ, MidpointRounding.AwayFromZero);

            var coordinates = string.Format("{0}={1}, {2}={3}", switchXy ? "Y" : "X", roundX, switchXy ? "X" : "Y", roundY);
            var height = string.Format("Z={0}", roundZ);

            // Only the coordinate and height part goes into "Coordinates"; the number and
            // description live in their own parameters, so annotation modes that differ only in
            // those share the same text here.
            string coordinatesText;
            switch (annotation) {
                case Annotation.None:
                case Annotation.PointNumber:
                case Annotation.Description:
                case Annotation.PointNumberDescription:
                    coordinatesText = string.Empty;
                    break;
                case Annotation.Height:
                case Annotation.PointNumberHeight:
                case Annotation.DescriptionHeight:
                case Annotation.PointNumberDescriptionHeight:
                    coordinatesText = height;
                    break;
                case Annotation.Coordinates:
                case Annotation.PointNumberCoordinates:
                case Annotation.DescriptionCoordinates:
                case Annotation.PointNumberDescriptionCoordinates:
                    coordinatesText = coordinates;
                    break;
                case Annotation.HeightCoordinates:
                case Annotation.PointNumberHeightCoordinates:
                case Annotation.DescriptionHeightCoordinates:
                    coordinatesText = string.Format("{0}, {1}", coordinates, height);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("annotation", Resources.InvalidAnnotation);
            }

            parameter = Instance.GetOrderedParameters().FirstOrDefault(q => q.Definition.Name == "Coordinates");
            if (parameter != null && parameter.AsString() != coordinatesText) {
                parameter.Set(coordinatesText);
            } else if (parameter == null) {
                throw new InvalidOperationException(string.Format(Resources.GetParameterFromInstanceFailed, "Coordinates", Instance.Name));
            }

            ((LocationPoint)Instance.Location).Point = Location;

            // The instance has just been moved to Location. Type names are compared
            // case-insensitively, so no type change happens when they already match; GroupName
            // must not be null.
            var symbol = Instance.Symbol;
            if (symbol.Name.ToLower() == GroupName.ToLower()) {
                return;
            }

            var document = symbol.Document;
            // Searches the family's existing types for GroupName, ignoring case, and duplicates
            // the current type under that name if none is found. SingleOrDefault throws if two
            // types differ only in case, such as "Grid" and "GRID".
            var groupSymbol = symbol.Family.GetFamilySymbolIds()
                .Select(x => document.GetElement(x))
                .Cast<FamilySymbol>()
                .SingleOrDefault(x => x.Name.ToLower() == GroupName.ToLower()) ?? (FamilySymbol)Instance.Symbol.Duplicate(GroupName);

            Instance.Symbol = groupSymbol;
        }

        /// <summary>
        /// Rotates the placed instance about a vertical axis through its insertion point, after
        /// converting degrees to radians with ToRadians. Instance must be set and have a
        /// LocationPoint. The Rotation property is not changed here.
        /// </summary>
        public void Rotate(Autodesk.Revit.ApplicationServices.Application app, double degrees) {
            var location = (LocationPoint)Instance.Location;
            var axis = Line.CreateBound(location.Point, new XYZ(location.Point.X, location.Point.Y, location.Point.Z - 1));

            location.Rotate(axis, degrees.ToRadians());
        }
    }
}
