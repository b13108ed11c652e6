/*
 * Checks the Create factories of the FieldLink data entities. Each new entity must carry the Ids
 * of the parent objects passed to it, and a name of only spaces must give an ArgumentException
 * naming "name". A null parent must give an ArgumentNullException naming that parameter. The last
 * test ties IsHidden to the point type given at creation. Every test builds its own layer and
 * points, so no state is shared between tests.
 */
using System;
using System.Collections.Generic;
using Brimeto.FieldLink.Data;
using Xunit;
using Attribute = Brimeto.FieldLink.Data.Attribute;

namespace FieldLink.Tests
{
    public class FactoryTests
    {
        [Fact]
        public void Create_links_each_entity_to_its_parents()
        {
            // One layer and three design points head a chain of children; each later entity takes
            // its parent objects, and the asserts compare the parent Ids it stored.
            var layer = Layer.Create("Slab");
            var a = DesignPoint.Create("A", 0, 0, 0, layer);
            var b = DesignPoint.Create("B", 10, 0, 0, layer);
            var c = DesignPoint.Create("C", 5, 5, 0, layer);
            var attribute = Attribute.Create("Code", "SL1", 1, a);
            var line = Line.Create(a, b);
            var arc = Arc.Create(a, b, c);
            var station = Station.Create("S1", SetUpType.Anywhere, Flags.Default, 1, 2, 3, 1.5, layer);
            var measured = MeasuredPoint.Create("A", 0.01, 0, 0, MeasuredPointType.Measured, GenerationType.H_LAYOUT, a, station);
            var boundary = Boundary.Create("Area", layer);
            var boundaryPoint = BoundaryPoint.Create(0, 0, 0, 1, boundary);
            // The caller supplies the surface Id, unlike the other entities, so the test keeps it
            // to compare with both the surface and its point.
            var surfaceId = Guid.NewGuid();
            var surface = Surface.Create(surfaceId, boundary);
            var surfacePoint = SurfacePoint.Create(1, 1, 0, surface);

            // The three entities that hang on a layer all point to the same one.
            Assert.Equal(new[] { layer.Id, layer.Id, layer.Id }, new[] { a.LayerId, station.LayerId, boundary.LayerId });
            Assert.Equal(a.Id, attribute.DesignPointId);
            Assert.Equal(new[] { a.Id, b.Id }, new[] { line.StartPointId, line.EndPointId });
            Assert.Equal(new[] { a.Id, b.Id, c.Id }, new[] { arc.StartPointId, arc.EndPointId, arc.ArcPointId });
            Assert.Equal(new[] { a.Id, station.Id }, new[] { measured.DesignPointId, measured.StationId });
            Assert.Equal(boundary.Id, boundaryPoint.BoundaryId);
            Assert.Equal(new[] { surfaceId, boundary.Id }, new[] { surface.Id, surface.BoundaryId });
            Assert.Equal(surfaceId, surfacePoint.SurfaceId);
        }

        /// <summary>
        /// Only whitespace is tried, so a name of spaces must count as blank, not just null or
        /// empty.
        /// </summary>
        [Theory]
        [InlineData("   ")]
        public void Blank_names_throw_ArgumentException(string name)
        {
            var layer = Layer.Create("Slab");
            var point = DesignPoint.Create("A", 0, 0, 0, layer);

            // ParamName is checked, so each factory must name the failing argument "name", not
            // merely throw.
            Assert.Equal("name", Assert.Throws<ArgumentException>(() => Layer.Create(name)).ParamName);
            Assert.Equal("name", Assert.Throws<ArgumentException>(() => Boundary.Create(name, layer)).ParamName);
            Assert.Equal("name", Assert.Throws<ArgumentException>(() => Attribute.Create(name, "v", 1, point)).ParamName);
        }

        /// <summary>
        /// Each row pairs the parameter name expected on the exception with a call that passes null
        /// for that parent. Rows with two nulls, such as Arc.Create(point, null, null), expect the
        /// earlier parameter (endPoint), so the null checks must run in parameter order.
        /// </summary>
        public static IEnumerable<object[]> MissingParents()
        {
            // These are built when xUnit enumerates the data and are captured by the lambdas; they
            // supply the non-null parents that come before the missing one.
            var layer = Layer.Create("Slab");
            var point = DesignPoint.Create("A", 0, 0, 0, layer);
            yield return new object[] { "layer", (Action)(() => DesignPoint.Create("A", 0, 0, 0, null)) };
            yield return new object[] { "layer", (Action)(() => Station.Create("S", SetUpType.OverPoint, Flags.Default, 0, 0, 0, 0, null)) };
            yield return new object[] { "layer", (Action)(() => Boundary.Create("Area", null)) };
            yield return new object[] { "designPoint", (Action)(() => Attribute.Create("Code", "v", 1, null)) };
            yield return new object[] { "endPoint", (Action)(() => Line.Create(point, null)) };
            yield return new object[] { "endPoint", (Action)(() => Arc.Create(point, null, null)) };
            yield return new object[] { "arcPoint", (Action)(() => Arc.Create(point, point, null)) };
            yield return new object[] { "designPoint", (Action)(() => MeasuredPoint.Create("A", 0, 0, 0, MeasuredPointType.Measured, GenerationType.H_LAYOUT, null, null)) };
            yield return new object[] { "station", (Action)(() => MeasuredPoint.Create("A", 0, 0, 0, MeasuredPointType.Measured, GenerationType.H_LAYOUT, point, null)) };
            yield return new object[] { "boundary", (Action)(() => BoundaryPoint.Create(0, 0, 0, 1, null)) };
            yield return new object[] { "boundary", (Action)(() => Surface.Create(null)) };
            yield return new object[] { "surface", (Action)(() => SurfacePoint.Create(0, 0, 0, null)) };
        }

        [Theory]
        [MemberData(nameof(MissingParents))]
        public void Missing_parent_throws_ArgumentNullException_naming_it(string paramName, Action create)
        {
            // Assert.Throws wants exactly ArgumentNullException, so a derived exception type would
            // fail the row.
            Assert.Equal(paramName, Assert.Throws<ArgumentNullException>(create).ParamName);
        }

        /// <summary>
        /// Design points stay visible while Arc and SetupLinked points are hidden; PointType values
        /// not listed here are not checked.
        /// </summary>
        [Theory]
        [InlineData(PointType.Design, false)]
        [InlineData(PointType.Arc, true)]
        [InlineData(PointType.SetupLinked, true)]
        public void IsHidden_hides_arc_and_setup_linked_points(PointType pointType, bool hidden)
        {
            // pointType is an optional named argument, so the other tests leave it at its default.
            var point = DesignPoint.Create("P", 0, 0, 0, Layer.Create("Slab"), pointType: pointType);

            Assert.Equal(hidden, point.IsHidden());
        }
    }
}
