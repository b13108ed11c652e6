/*
 * Represents one point on a surface with designed X, Y and Z, an Order, nullable collected
 * coordinates and a tolerance status. Both factories require a surface and copy its Id into
 * SurfaceId. Every new point starts uncollected with ToleranceStatus.NotCalculated, and Order
 * stays at 0 for the caller to set.
 */
using System;

using Brimeto.Library.Data.Core;

namespace Brimeto.FieldLink.Data
{
    public class SurfacePoint : DataEntity
    {
        #region Constructors

        public SurfacePoint()
            : base()
        {
        }

        public SurfacePoint(Guid id)
            : base(id)
        {
        }

        #endregion Constructors

        #region Properties

        // Properties

        public bool Collected { get; set; }
        /// <summary>
        /// CollectedX, CollectedY and CollectedZ stay null until assigned, independent of the
        /// Collected flag; nothing here keeps the two in step.
        /// </summary>
        public double? CollectedX { get; set; }
        public double? CollectedY { get; set; }
        public double? CollectedZ { get; set; }
        public int Order { get; set; }
        /// <summary>
        /// SurfaceId has a public setter, so a point can be assigned to another surface after
        /// creation.
        /// </summary>
        public Guid SurfaceId { get; set; }
        public ToleranceStatus ToleranceStatus { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        #endregion Properties

        #region Methods

        public static SurfacePoint Create(double x, double y, double z, Surface surface)
        {
            if (surface == null)
            {
                throw new ArgumentNullException(nameof(surface));
            }

            return new SurfacePoint
            {
                X = x,
                Y = y,
                Z = z,
                SurfaceId = surface.Id,
                Collected = false,
                ToleranceStatus = ToleranceStatus.NotCalculated
            };
        }

        public static SurfacePoint Create(Guid id, double x, double y, double z, Surface surface)
        {
            if (surface == null)
            {
                throw new ArgumentNullException(nameof(surface));
            }

            return new SurfacePoint(id)
            {
                X = x,
                Y = y,
                Z = z,
                SurfaceId = surface.Id,
                Collected = false,
                ToleranceStatus = ToleranceStatus.NotCalculated
            };
        }

        #endregion Methods
    }
}
