#nullable enable

namespace Dratezo.Shared.Utilities
{
    using Autodesk.Revit.DB;

    /// <summary>
    /// Class defining a changed element notification.
    /// </summary>
    public class ChangedPointNotification
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChangedPointNotification"/> class.
        /// </summary>
        /// <param name="id">The id of the changed element.</param>
        /// <param name="operation">The type of change that occurred.</param>
        private ChangedPointNotification(ElementId id, PointOperation operation)
        {
            // The constructor is private, so every instance comes from one of the three factories
            // below. Its operation therefore always matches the factory used. The id is stored
            // without a null check.
            this.Id = id;
            // Both setters are private and written only here, so a notification never changes once
            // created.
            this.Operation = operation;
        }

        /// <summary>
        /// An enum with point operations.
        /// </summary>
        public enum PointOperation
        {
            /// <summary>
            /// Point was added.
            /// </summary>
            Added = 0,

            /// <summary>
            /// Point was deleted.
            /// </summary>
            Deleted,

            /// <summary>
            /// Point was changed.
            /// </summary>
            Changed,
        }

        /// <summary>
        /// Gets the id of the changed element.
        /// </summary>
        public ElementId Id { get; private set; }

        /// <summary>
        /// Gets the type of operation that happened.
        /// </summary>
        public PointOperation Operation { get; private set; }

        /// <summary>
        /// Creates an instance of the <see cref="ChangedPointNotification"/> class with an id and in the added state.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>An instance of the <see cref="ChangedPointNotification"/> class.</returns>
        public static ChangedPointNotification CreateAdded(ElementId id)
        {
            // Added is value 0, the enum default, so default(PointOperation) reads as Added.
            return new ChangedPointNotification(id, PointOperation.Added);
        }

        /// <summary>
        /// Creates an instance of the <see cref="ChangedPointNotification"/> class with an id and in the deleted state.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>An instance of the <see cref="ChangedPointNotification"/> class.</returns>
        public static ChangedPointNotification CreateDeleted(ElementId id)
        {
            return new ChangedPointNotification(id, PointOperation.Deleted);
        }

        /// <summary>
        /// Creates an instance of the <see cref="ChangedPointNotification"/> class with an id and in the changed state.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>An instance of the <see cref="ChangedPointNotification"/> class.</returns>
        public static ChangedPointNotification CreateChanged(ElementId id)
        {
            // Nothing here checks the element's real state. The caller picks the factory that
            // matches what happened to the id.
            return new ChangedPointNotification(id, PointOperation.Changed);
        }
    }
}
