/*
 * Wraps a Revit ForgeTypeId so length units can be compared, converted and abbreviated. Implicit
 * conversions in both directions let UnitTypeId and SpecTypeId values be used directly, and the
 * equality operators compare the wrapped ids. GetScaleFactor builds conversion factors from two
 * lookup tables: millimeters per metric unit, and units per foot for imperial ones. IsMetric
 * chooses which table applies.
 */
using System;
using Autodesk.Revit.DB;

namespace Dratezo.Shared
{
    public class UnitKind
    {
        private readonly ForgeTypeId _value;

        public UnitKind(ForgeTypeId value)
        {
            _value = value;
        }

        public static implicit operator ForgeTypeId(UnitKind self)
        {
            return self._value;
        }

        public static implicit operator UnitKind(ForgeTypeId self)
        {
            return new UnitKind(self);
        }

        public static bool operator ==(UnitKind a, UnitKind b)
        {
            // Two nulls or the same instance are equal; exactly one null is unequal.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            // Compares the wrapped ids with ForgeTypeId's own ==.
            return a?._value == b?._value;
        }

        public static bool operator !=(UnitKind a, UnitKind b)
        {
            return !(a == b);
        }

        public static bool operator ==(ForgeTypeId a, UnitKind b)
        {
            // The mixed operators let a raw id be compared with a wrapper on either side; a null
            // wrapper compares as a null id.
            return a == b?._value;
        }

        public static bool operator !=(ForgeTypeId a, UnitKind b)
        {
            return !(a == b);
        }

        public static bool operator ==(UnitKind a, ForgeTypeId b)
        {
            return a?._value == b;
        }

        public static bool operator !=(UnitKind a, ForgeTypeId b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            var unit = obj as UnitKind;
            if (!ReferenceEquals(unit, null))
            {
                return unit._value == this._value;
            }

            var unitId = obj as ForgeTypeId;

            // A raw ForgeTypeId equal to the wrapped id also counts as equal.
            return unitId != null && unitId == this._value;
        }

        public override int GetHashCode()
        {
            return this._value.GetHashCode();
        }

        /// <summary>
        /// Returns the factor that turns a value in the from unit into the to unit. Equal units
        /// return 1 before any table lookup, so even units absent from the tables give 1.
        /// </summary>
        public static double GetScaleFactor(UnitKind from, UnitKind to)
        {
            if (from == to)
            {
                return 1;
            }

            if ((from.IsMetric()) && (to.IsMetric()))
            {
                double fromScale = GetScaleInMillimeters(from);
                double toScale = GetScaleInMillimeters(to);
                // Both tables hold millimeters per unit, e.g. Meters to Centimeters is 1000 / 10 =
                // 100.
                return fromScale / toScale;
            }

            if ((from.IsMetric() == false) && (to.IsMetric() == false))
            {
                double fromScale = GetScaleInFeet(from);
                double toScale = GetScaleInFeet(to);
                // This table holds units per foot, so the ratio is inverted: Feet to Inches is 12
                // / 1 = 12.
                return toScale / fromScale;
            }

            double fromMeasure;
            if (from.IsMetric())
            {
                fromMeasure = GetScaleInMillimeters(from);
            }
            else
            {
                // Dividing 304.8 millimeters per foot by units per foot gives millimeters per
                // unit: Feet gives 304.8 and Inches 25.4, so Feet to Meters is 304.8 / 1000 =
                // 0.3048.
                fromMeasure = 304.8 / GetScaleInFeet(from);
            }

            double toMeasure;
            if (to.IsMetric())
            {
                toMeasure = GetScaleInMillimeters(to);
            }
            else
            {
                toMeasure = 304.8 / GetScaleInFeet(to);
            }

            return fromMeasure / toMeasure;
        }

        /// <summary>
        /// Units per foot for the four imperial units; any other unit throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static double GetScaleInFeet(UnitKind unit)
        {
            if (unit == Feet)
            {
                return 1;
            }

            if (unit == FeetFractionalInches)
            {
                return 1;
            }

            if (unit == Inches)
            {
                return 12;
            }

            if (unit == FractionalInches)
            {
                return 12;
            }

            throw new ArgumentOutOfRangeException("unit", unit,
                                                  "This unit has no scale in the Empirical system");
        }

        /// <summary>
        /// Millimeters per unit for the four metric length units; any other unit throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static double GetScaleInMillimeters(UnitKind unit)
        {
            if (unit == Millimeters)
            {
                return 1;
            }

            if (unit == Centimeters)
            {
                return 10;
            }

            if (unit == MetersCentimeters)
            {
                return 1000;
            }

            if (unit == Meters)
            {
                return 1000;
            }

            throw new ArgumentOutOfRangeException("unit", unit,
                                                  "This unit has no scale in the metric system");
        }

        /// <summary>
        /// Only the two foot and two inch units count as imperial. Every other id, including
        /// UsSurveyFeet, Degrees and the spec ids, returns true, so GetScaleFactor sends it to the
        /// millimeter table, which throws for it.
        /// </summary>
        public bool IsMetric()
        {
            if ((this == Feet) || (this == FeetFractionalInches))
            {
                return false;
            }

            return ((this != Inches) && (this != FractionalInches));
        }

        /// <summary>
        /// Units that differ only in formatting share an abbreviation, e.g. Meters and
        /// MetersCentimeters both give m; units outside the list give units.
        /// </summary>
        public string GetShortHand()
        {
            if (this == Millimeters)
            {
                return "mm";
            }
            if (this == Centimeters)
            {
                return "cm";
            }
            if (this == MetersCentimeters)
            {
                return "m";
            }
            if (this == Meters)
            {
                return "m";
            }
            if (this == Inches)
            {
                return "in";
            }
            if (this == FractionalInches)
            {
                return "in";
            }
            if (this == Feet)
            {
                return "ft";
            }
            if (this == FeetFractionalInches)
            {
                return "ft";
            }
            return "units";
        }

        /// <summary>
        /// Each getter wraps the id in a new instance, so these must be compared with == or Equals
        /// rather than by reference.
        /// </summary>
        public static UnitKind Millimeters
        {
            get
            {
                return UnitTypeId.Millimeters;
            }
        }

        public static UnitKind Centimeters
        {
            get
            {
                return UnitTypeId.Centimeters;
            }
        }

        public static UnitKind MetersCentimeters
        {
            get
            {
                return UnitTypeId.MetersCentimeters;
            }
        }

        public static UnitKind Meters
        {
            get
            {
                return UnitTypeId.Meters;
            }
        }

        public static UnitKind Inches
        {
            get
            {
                return UnitTypeId.Inches;
            }
        }

        public static UnitKind FractionalInches
        {
            get
            {
                return UnitTypeId.FractionalInches;
            }
        }

        public static UnitKind Feet
        {
            get
            {
                return UnitTypeId.Feet;
            }
        }

        public static UnitKind UsSurveyFeet
        {
            get
            {
                return UnitTypeId.UsSurveyFeet;
            }
        }

        public static UnitKind FeetFractionalInches
        {
            get
            {
                return UnitTypeId.FeetFractionalInches;
            }
        }

        public static UnitKind Degrees
        {
            get
            {
                return UnitTypeId.Degrees;
            }
        }

        /// <summary>
        /// Angle and Length wrap spec ids, not unit ids.
        /// </summary>
        public static UnitKind Angle
        {
            get
            {
                return SpecTypeId.Angle;
            }
        }

        public static UnitKind Length
        {
            get
            {
                return SpecTypeId.Length;
            }
        }
    }
}
