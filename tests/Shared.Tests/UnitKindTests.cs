/*
 * Checks UnitKind.GetScaleFactor as the multiplier from the first unit to the second, to eight
 * decimals. It also checks that UsSurveyFeet, which has no scale, is refused.
 */
using System;
using Dratezo.Shared;
using Xunit;

namespace Shared.Tests
{
    public class UnitKindTests
    {
        [Theory]
        [InlineData("Meters", "Millimeters", 1000.0)]
        [InlineData("Centimeters", "Meters", 0.01)]
        [InlineData("Feet", "Inches", 12.0)]
        [InlineData("FractionalInches", "FeetFractionalInches", 1.0 / 12)]
        [InlineData("Meters", "Inches", 39.37007874)]
        [InlineData("Feet", "Meters", 0.3048)]
        [InlineData("Millimeters", "Feet", 1 / 304.8)]
        public void GetScaleFactor_converts_between_units(string from, string to, double expected)
        {
            Assert.Equal(expected, UnitKind.GetScaleFactor(UnitNames.ByName(from), UnitNames.ByName(to)), 8);
        }

        [Fact]
        public void GetScaleFactor_refuses_a_unit_without_scale()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => UnitKind.GetScaleFactor(UnitKind.UsSurveyFeet, UnitKind.Feet));
        }
    }
}
