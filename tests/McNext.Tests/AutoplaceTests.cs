/*
 * Builds a Revit document in memory, adds families with their types, places instances, and checks
 * how MarkerGroup splits the placed markers. Only types of the family named
 * RevitApplication.MarkerFamilyName become groups, one group per type. Each group holds that
 * type's instances in placement order.
 */
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin;
using Dratezo.McNext.RevitPlugin.Markers;
using Xunit;

namespace McNext.Tests
{
    /// <summary>
    /// The marker groups that automatic marker placement (AutoplaceMarkerCommand) offers, and on
    /// which its availability rests.
    /// </summary>
    public class AutoplaceTests
    {
        [Fact]
        public void Each_type_of_the_marker_family_is_a_group_of_its_placed_markers()
        {
            var document = new Document(new Application());
            // An empty document must report no group before anything is added.
            Assert.False(MarkerGroup.Any(document));

            FamilySymbol[] markerTypes = AddFamily(document, RevitApplication.MarkerFamilyName, "Cross", "Circle");
            // The Door family also has a type named Cross; its instance must stay out of the
            // marker Cross group, which holds only the two marker instances.
            FamilySymbol[] otherTypes = AddFamily(document, "Door", "Cross");
            FamilyInstance first = Place(document, markerTypes[0]);
            FamilyInstance second = Place(document, markerTypes[0]);
            Place(document, markerTypes[1]);
            Place(document, otherTypes[0]);

            MarkerGroup[] groups = MarkerGroup.GetFromDocument(document).ToArray();

            Assert.True(MarkerGroup.Any(document));
            // Names are sorted before comparing, so the order of the groups is not part of the
            // check.
            Assert.Equal(new[] { "Circle", "Cross" }, groups.Select(g => g.Symbol.Name).OrderBy(n => n));
            MarkerGroup cross = groups.Single(g => g.Symbol.Name == "Cross");
            Assert.Equal(new[] { first.Id, second.Id }, cross.Markers.Select(m => m.Id));
            Assert.Single(groups.Single(g => g.Symbol.Name == "Circle").Markers);
        }

        /// <summary>
        /// Adds the family first, then one FamilySymbol per type name tied to it, and returns the
        /// symbols in the order of typeNames.
        /// </summary>
        private static FamilySymbol[] AddFamily(Document document, string familyName, params string[] typeNames)
        {
            var family = new Family { Name = familyName };
            document.AddElement(family);
            return typeNames.Select(name =>
            {
                var symbol = new FamilySymbol(family) { Name = name };
                document.AddElement(symbol);
                return symbol;
            }).ToArray();
        }

        /// <summary>
        /// Every instance sits at XYZ.Zero, so grouping is checked by type alone.
        /// </summary>
        private static FamilyInstance Place(Document document, FamilySymbol symbol)
        {
            var instance = new FamilyInstance(symbol, XYZ.Zero);
            document.AddElement(instance);
            return instance;
        }
    }
}
