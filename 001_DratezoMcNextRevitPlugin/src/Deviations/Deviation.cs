using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Point = Dratezo.Shared.Points.Point;
using Transform = Autodesk.Revit.DB.Transform;

namespace Dratezo.McNext.RevitPlugin.Deviations
{
    /// <summary>
    /// A design point with the deviation measured at it: the shift from the design point to the
    /// measured point (dX, dY, dZ, in units), whether it is above the tolerance, and the octant it
    /// points into. In the document it is an instance of the deviation family, placed at the design
    /// point.
    /// </summary>
    public class Deviation : Point
    {
        private readonly UnitKind _units;

        /// <summary>
        /// Reads one line of the "[Deviations]" section of an import deviations file, tab
        /// delimited: Number, X, Y, Z, Description, Rotation (the design point as the deviation
        /// export writes it), dX, dY, dZ and "Yes" when the deviation is above tolerance. Values
        /// are in the file's units. With a 2D comparison the height is not compared, so dZ leaves
        /// the octant in the top half.
        /// </summary>
        public Deviation(string tabDelimitedLine, UnitKind units, Transform transform, bool threeDComparison)
            : base(units, transform)
        {
            _units = units;
            if (string.IsNullOrWhiteSpace(tabDelimitedLine))
            {
                throw new ArgumentNullException(nameof(tabDelimitedLine));
            }

            try
            {
                string[] fields = tabDelimitedLine.Split('\t');
                if (fields.Length < 10)
                {
                    throw new ArgumentOutOfRangeException(nameof(tabDelimitedLine),
                        Dratezo.Shared.Properties.Resources.NotEnoughTabDelimitedFields);
                }

                Number = fields[0];
                X = double.Parse(fields[1], CultureInfo.InvariantCulture);
                Y = double.Parse(fields[2], CultureInfo.InvariantCulture);
                Z = double.Parse(fields[3], CultureInfo.InvariantCulture);
                Description = fields[4];
                Rotation = double.Parse(fields[5], CultureInfo.InvariantCulture);
                DeltaX = double.Parse(fields[6], CultureInfo.InvariantCulture);
                DeltaY = double.Parse(fields[7], CultureInfo.InvariantCulture);
                DeltaZ = double.Parse(fields[8], CultureInfo.InvariantCulture);
                // Only exactly "Yes" marks a deviation above tolerance, as for the file's flags.
                AboveTolerance = "Yes".Equals(fields[9].Trim());
                ThreeDComparison = threeDComparison;
                Octant = GetOctant(DeltaX, DeltaY, threeDComparison ? DeltaZ : 0);
            }
            catch (Exception ex)
            {
                throw new FormatException(string.Format(Dratezo.Shared.Properties.Resources.InvalidTabDelimitedLineFormat, tabDelimitedLine), ex);
            }
        }

        /// <summary>
        /// Reads a placed deviation back from its instance. The size is read in feet and held in
        /// the units; the tolerance follows the instance's type.
        /// </summary>
        public Deviation(FamilyInstance instance, UnitKind units, Transform transform, RevitApplication revitApplication)
            : base(((LocationPoint)instance.Location).Point, units, transform)
        {
            _units = units;
            Instance = instance;
            IList<Parameter> parameters = instance.GetOrderedParameters();
            Number = GetParameter(parameters, RevitApplication.DeviationNumberPropertyName).AsString();
            Description = GetParameter(parameters, RevitApplication.DeviationDescriptionPropertyName).AsString();
            GroupName = GetParameter(parameters, RevitApplication.DeviationGroupPropertyName).AsString();
            DeviationSize = GetParameter(parameters, RevitApplication.DeviationSizePropertyName).AsDouble() * UnitKind.GetScaleFactor(UnitKind.Feet, units);
            Octant = (Octant)GetParameter(parameters, RevitApplication.OctantPropertyName).AsInteger();
            ThreeDComparison = GetParameter(parameters, RevitApplication.ZVisiblePropertyName).AsInteger() != 0;
            AboveTolerance = instance.Symbol.Name == revitApplication.DeviationSymbolAboveTolerance?.Name;
        }

        public double DeltaX { get; set; }

        public double DeltaY { get; set; }

        public double DeltaZ { get; set; }

        public bool AboveTolerance { get; set; }

        public bool ThreeDComparison { get; set; }

        public Octant Octant { get; set; }

        /// <summary>
        /// The size of the deviation symbol, in units.
        /// </summary>
        public double DeviationSize { get; set; }

        /// <summary>
        /// Right is +X, back is +Y and top is +Z; a zero shift counts as the positive side.
        /// </summary>
        public static Octant GetOctant(double deltaX, double deltaY, double deltaZ)
        {
            bool right = deltaX >= 0;
            bool back = deltaY >= 0;
            int quadrant = back ? (right ? 1 : 2) : (right ? 4 : 3);
            return (Octant)(deltaZ >= 0 ? quadrant : quadrant + 4);
        }

        /// <summary>
        /// The shift as the deviation's label shows it, e.g. "dX=0.012, dY=-0.003, dZ=0.02"; the
        /// height only with a 3D comparison.
        /// </summary>
        public string DeviationText
        {
            get
            {
                string text = string.Format(CultureInfo.InvariantCulture, "dX={0}, dY={1}", DeltaX, DeltaY);
                return ThreeDComparison ? text + string.Format(CultureInfo.InvariantCulture, ", dZ={0}", DeltaZ) : text;
            }
        }

        /// <summary>
        /// A copy to place once more, in another group.
        /// </summary>
        public Deviation Copy()
        {
            return (Deviation)MemberwiseClone();
        }

        /// <summary>
        /// Places the deviation at its design point as an instance of the given type and writes
        /// its parameters. Runs inside the caller's transaction.
        /// </summary>
        public void AddToDocument(Document document, FamilySymbol familySymbol, string groupName)
        {
            familySymbol.Activate();
            Instance = document.Create.NewFamilyInstance(Location, familySymbol, (Level)null, StructuralType.NonStructural);
            GroupName = groupName;
            IList<Parameter> parameters = Instance.GetOrderedParameters();
            GetParameter(parameters, RevitApplication.DeviationNumberPropertyName).Set(Number);
            GetParameter(parameters, RevitApplication.DeviationDescriptionPropertyName).Set(Description ?? string.Empty);
            GetParameter(parameters, RevitApplication.DeviationGroupPropertyName).Set(groupName);
            GetParameter(parameters, RevitApplication.DeviationCoordinatesPropertyName).Set(DeviationText);
            GetParameter(parameters, RevitApplication.DeviationSizePropertyName).Set(DeviationSize / UnitKind.GetScaleFactor(UnitKind.Feet, _units));
            GetParameter(parameters, RevitApplication.OctantPropertyName).Set((int)Octant);
            GetParameter(parameters, RevitApplication.ZVisiblePropertyName).Set(ThreeDComparison ? 1 : 0);
        }

        private Parameter GetParameter(IEnumerable<Parameter> parameters, string name)
        {
            return parameters.FirstOrDefault(x => x.Definition.Name == name) ??
                   throw new InvalidOperationException(string.Format(
                       Dratezo.Shared.Properties.Resources.GetParameterFromInstanceFailed, name, Instance?.Name));
        }
    }
}
