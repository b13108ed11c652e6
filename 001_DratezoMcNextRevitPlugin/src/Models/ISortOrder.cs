/*
 * Wizard model part holding the point sort order.
 */
using Dratezo.Shared.Points;

namespace Dratezo.McNext.RevitPlugin.Models
{
    public interface ISortOrder : IWizardModel
    {
        PointSortOrder SortOrder { get; set; }
    }
}
