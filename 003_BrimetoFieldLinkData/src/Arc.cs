/*
 * Models an arc as three links to design points (start, a point on the arc, and end) plus a flag
 * marking a full circle. Both Create factories check that all three points are non-null. They then
 * copy only each point's Id into the matching key property. The StartPoint, ArcPoint and EndPoint
 * navigation properties are not assigned by them.
 */
using System;

using Brimeto.Library.Data.Core;

namespace Brimeto.FieldLink.Data
{
    public class Arc : DataEntity
    {
        #region Constructors

        public Arc()
            : base()
        {
        }

        public Arc(Guid id)
            : base(id)
        {
        }

        #endregion Constructors

        #region Properties

        // Navigation properties

        public DesignPoint StartPoint { get; internal set; }
        public Guid StartPointId { get; internal set; }

        public DesignPoint ArcPoint { get; internal set; }
        public Guid ArcPointId { get; internal set; }

        public DesignPoint EndPoint { get; internal set; }
        public Guid EndPointId { get; internal set; }

        // Properties

        public bool IsCircle { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The null checks run in the order start, end, arc, so when several points are missing the
        /// exception names the first of these. The new Arc takes whatever Id the parameterless base
        /// constructor gives it.
        /// </summary>
        public static Arc Create(DesignPoint startPoint, DesignPoint endPoint, DesignPoint arcPoint, bool isCircle = false)
        {
            if (startPoint == null)
            {
                throw new ArgumentNullException(nameof(startPoint));
            }
            if (endPoint == null)
            {
                throw new ArgumentNullException(nameof(endPoint));
            }
            if (arcPoint == null)
            {
                throw new ArgumentNullException(nameof(arcPoint));
            }

            return new Arc
            {
                StartPointId = startPoint.Id,
                EndPointId = endPoint.Id,
                ArcPointId = arcPoint.Id,
                IsCircle = isCircle
            };
        }

        /// <summary>
        /// Works like the other factory but passes the caller's id to the base constructor, so a
        /// stored arc can be rebuilt with its identity. The point ids are still copied, not the
        /// point objects.
        /// </summary>
        public static Arc Create(Guid id, DesignPoint startPoint, DesignPoint endPoint, DesignPoint arcPoint, bool isCircle = false)
        {
            if (startPoint == null)
            {
                throw new ArgumentNullException(nameof(startPoint));
            }
            if (endPoint == null)
            {
                throw new ArgumentNullException(nameof(endPoint));
            }
            if (arcPoint == null)
            {
                throw new ArgumentNullException(nameof(arcPoint));
            }

            return new Arc(id)
            {
                StartPointId = startPoint.Id,
                EndPointId = endPoint.Id,
                ArcPointId = arcPoint.Id,
                IsCircle = isCircle
            };
        }

        #endregion Methods
    }
}
