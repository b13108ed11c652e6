/*
 * Holds one point element id together with whether that point was added, deleted or changed; both
 * values are set only in the constructor.
 */
using Autodesk.Revit.DB;

namespace Dratezo.Shared.Utilities
{
    public class ChangedPointNotification
    {
        public ChangedPointNotification(ElementId id, PointOperation operation)
        {
            Id = id;
            Operation = operation;
        }

        public ElementId Id { get; private set; }

        public enum PointOperation
        {
            Added,
            Deleted,
            Changed
        }

        public PointOperation Operation { get; private set; }
    }
}
