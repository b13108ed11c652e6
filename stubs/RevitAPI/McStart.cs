// Plain stand-in for the Revit API: the members the McStart add-in calls that the rest of the
// stand-in lacks. Revit is the host and is not rebuilt.
using System;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        private ProjectLocation _activeProjectLocation;

        /// <summary>A new document sits at its survey origin, unturned.</summary>
        public ProjectLocation ActiveProjectLocation
        {
            get => _activeProjectLocation ??= new ProjectLocation();
            set => _activeProjectLocation = value;
        }
    }

    /// <summary>Where the project stands against the survey: offsets in feet, angle in radians.</summary>
    public partial class ProjectPosition
    {
        public ProjectPosition(double eastWest, double northSouth, double elevation, double angle)
        {
            EastWest = eastWest;
            NorthSouth = northSouth;
            Elevation = elevation;
            Angle = angle;
        }

        public double EastWest { get; set; }

        public double NorthSouth { get; set; }

        public double Elevation { get; set; }

        public double Angle { get; set; }
    }

    /// <summary>
    /// Keeps the position last given for a point. Any point reads its position from it: turned about
    /// the Z axis through the given point by the angle, then shifted by the offsets.
    /// </summary>
    public partial class ProjectLocation : Element
    {
        private XYZ _point = XYZ.Zero;
        private ProjectPosition _position = new ProjectPosition(0, 0, 0, 0);

        public ProjectPosition GetProjectPosition(XYZ point)
        {
            XYZ turned = Transform.CreateRotation(XYZ.BasisZ, _position.Angle).OfVector(point - _point);
            return new ProjectPosition(_position.EastWest + turned.X, _position.NorthSouth + turned.Y, _position.Elevation + turned.Z, _position.Angle);
        }

        public void SetProjectPosition(XYZ point, ProjectPosition position)
        {
            _point = point;
            _position = position;
        }
    }
}

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public partial class FieldBuilder
    {
        internal ForgeTypeId Spec { get; private set; }

        public FieldBuilder SetSpec(ForgeTypeId specTypeId)
        {
            Spec = specTypeId;
            return this;
        }
    }

    /// <summary>
    /// A value with a unit is kept in Revit's internal unit (feet for lengths, radians for angles) and
    /// given back in the unit asked for.
    /// </summary>
    public partial class Entity
    {
        public void Set<FieldType>(Field field, FieldType value, ForgeTypeId unitTypeId) =>
            Set(field, (FieldType)(object)((double)(object)value * InternalUnitsPer(unitTypeId)));

        public FieldType Get<FieldType>(Field field, ForgeTypeId unitTypeId) =>
            (FieldType)(object)((double)(object)Get<FieldType>(field) / InternalUnitsPer(unitTypeId));

        private static double InternalUnitsPer(ForgeTypeId unitTypeId)
        {
            if (unitTypeId == UnitTypeId.Feet || unitTypeId == UnitTypeId.FeetFractionalInches)
            {
                return 1;
            }

            if (unitTypeId == UnitTypeId.Inches || unitTypeId == UnitTypeId.FractionalInches)
            {
                return 1 / 12.0;
            }

            if (unitTypeId == UnitTypeId.Millimeters)
            {
                return 1 / 304.8;
            }

            if (unitTypeId == UnitTypeId.Centimeters)
            {
                return 1 / 30.48;
            }

            if (unitTypeId == UnitTypeId.Meters || unitTypeId == UnitTypeId.MetersCentimeters)
            {
                return 1 / 0.3048;
            }

            if (unitTypeId == UnitTypeId.UsSurveyFeet)
            {
                return 1200 / 3937.0 / 0.3048;
            }

            if (unitTypeId == UnitTypeId.Degrees)
            {
                return Math.PI / 180;
            }

            throw new Autodesk.Revit.Exceptions.ArgumentException($"The unit {unitTypeId.TypeId} has no conversion here.");
        }
    }
}

namespace Autodesk.Revit.UI
{
    public partial class ExternalCommandData
    {
        public Autodesk.Revit.DB.View View { get; set; }
    }
}
