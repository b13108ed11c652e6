/*
 * A read-only view of metadata: counts of arcs, lines, points and staked points, who created and
 * modified it and when, a support index and a version. JobMetadata implements it.
 */
using System;

namespace Brimeto.FieldLink.Data.Interface
{
    public interface IMetadata
    {
        int ArcsCount { get; }
        string CreatedBy { get; }
        DateTime CreatedDate { get; }
        int LinesCount { get; }
        string ModifiedBy { get; }
        DateTime? ModifiedDate { get; }
        int PointsCount { get; }
        int StakedPointsCount { get; }
        string SupportIndex { get; }
        string Version { get; }
    }
}
