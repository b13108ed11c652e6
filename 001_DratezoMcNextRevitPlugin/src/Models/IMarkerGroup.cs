/*
 * Wizard model that lists marker groups and takes the chosen subset back through ApplySelection.
 */
using System.Collections.Generic;

using Dratezo.McNext.RevitPlugin.Markers;

namespace Dratezo.McNext.RevitPlugin.Models
{
    public interface IMarkerGroup : IWizardModel
    {
        IEnumerable<MarkerGroup> MarkerGroups { get; }

        void ApplySelection(IEnumerable<MarkerGroup> selectedMarkerGroups);
    }
}
