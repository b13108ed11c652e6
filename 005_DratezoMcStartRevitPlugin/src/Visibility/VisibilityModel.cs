/*
 * Holds the point groups the visibility dialog works on; they are set once, at construction.
 */
using Dratezo.Shared.Points;
using System.Collections.Generic;

namespace Dratezo.McStart.RevitPlugin.Visibility
{
    public class VisibilityModel
    {
        public VisibilityModel(IEnumerable<PointGroup> pointGroups)
        {
            PointGroups = pointGroups;
        }

        public IEnumerable<PointGroup> PointGroups { get; private set; }
    }
}
