/*
 * Holds the point, deviation and marker groups handed to the visibility view model, read-only
 * after construction, together with a settable DisplayMarkers flag.
 */
namespace Dratezo.McNext.RevitPlugin.Visibility
{
    using System.Collections.Generic;
    using Dratezo.McNext.RevitPlugin.Deviations;
    using Dratezo.McNext.RevitPlugin.Markers;
    using Dratezo.Shared.Points;

    public class VisibilityModel
    {
        public VisibilityModel(IEnumerable<PointGroup> pointGroups, IEnumerable<DeviationGroup> deviationGroups, IEnumerable<MarkerGroup> markerGroups)
        {
            this.PointGroups = pointGroups;
            this.DeviationGroups = deviationGroups;
            this.MarkerGroups = markerGroups;
        }

        public IEnumerable<PointGroup> PointGroups { get; private set; }

        public IEnumerable<DeviationGroup> DeviationGroups { get; private set; }

        public IEnumerable<MarkerGroup> MarkerGroups { get; private set; }

        public bool DisplayMarkers { get; set; }
    }
}
