/*
 * Models a straight line between two design points, stored as StartPointId and EndPointId. The
 * factories throw if either point is null and copy only the ids. They do not assign the StartPoint
 * and EndPoint objects.
 */
using System;

using Brimeto.Library.Data.Core;

namespace Brimeto.FieldLink.Data
{
    public class Line : DataEntity
    {
        #region Constructors

        public Line()
            : base()
        {
        }

        public Line(Guid id)
            : base(id)
        {
        }

        #endregion Constructors

        #region Properties

        // Navigation properties

        public DesignPoint StartPoint { get; internal set; }
        public Guid StartPointId { get; internal set; }

        public DesignPoint EndPoint { get; internal set; }
        public Guid EndPointId { get; internal set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The start point is checked before the end point, so when both are null the exception
        /// names startPoint. Nothing compares the two ids, so the same point can be given as both
        /// start and end.
        /// </summary>
        public static Line Create(DesignPoint startPoint, DesignPoint endPoint)
        {
            if (startPoint == null)
            {
                throw new ArgumentNullException(nameof(startPoint));
            }
            if (endPoint == null)
            {
                throw new ArgumentNullException(nameof(endPoint));
            }

            return new Line
            {
                StartPointId = startPoint.Id,
                EndPointId = endPoint.Id
            };
        }

        /// <summary>
        /// Id-preserving overload; its checks and copied ids match the other factory.
        /// </summary>
        public static Line Create(Guid id, DesignPoint startPoint, DesignPoint endPoint)
        {
            if (startPoint == null)
            {
                throw new ArgumentNullException(nameof(startPoint));
            }
            if (endPoint == null)
            {
                throw new ArgumentNullException(nameof(endPoint));
            }

            return new Line(id)
            {
                StartPointId = startPoint.Id,
                EndPointId = endPoint.Id
            };
        }

        #endregion Methods
    }
}
