/*
 * Adds one selected source group to the group list.
 */
using Dratezo.Shared.Points;

namespace Dratezo.McNext.RevitPlugin.Models
{
    public interface ISourceGroup : IGroups
    {
        PointGroup SourceGroup { get; set; }
    }
}
