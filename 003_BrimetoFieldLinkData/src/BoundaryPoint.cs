/*
 * Holds one vertex of a boundary as X, Y and Z coordinates plus an integer Order, tied to its
 * boundary by BoundaryId. The factories only check that the boundary is non-null. Coordinates and
 * order are stored unchecked, so duplicate or negative Order values are accepted.
 */
using System;

using Brimeto.Library.Data.Core;

namespace Brimeto.FieldLink.Data
{
    public class BoundaryPoint : DataEntity
    {
        #region Constructors

        public BoundaryPoint()
            : base()
        {
        }

        public BoundaryPoint(Guid id)
            : base(id)
        {
        }

        #endregion Constructors

        #region Properties

        // Navigation properties
        
        public Guid BoundaryId { get; internal set; }
        
        // Properties

        public int Order { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        
        #endregion Properties

        #region Methods

        /// <summary>
        /// Copies boundary.Id rather than keeping the Boundary reference. If the boundary's Id is
        /// changed afterward, points created earlier keep the old value.
        /// </summary>
        public static BoundaryPoint Create(double x, double y, double z, int order, Boundary boundary)
        {
            if (boundary == null)
            {
                throw new ArgumentNullException(nameof(boundary));
            }

            return new BoundaryPoint
            {
                X = x,
                Y = y,
                Z = z,
                Order = order,
                BoundaryId = boundary.Id
            };
        }

        public static BoundaryPoint Create(Guid id, double x, double y, double z, int order, Boundary boundary)
        {
            if (boundary == null)
            {
                throw new ArgumentNullException(nameof(boundary));
            }

            return new BoundaryPoint(id)
            {
                X = x,
                Y = y,
                Z = z,
                Order = order,
                BoundaryId = boundary.Id
            };
        }

        #endregion Methods
    }
}
