/*
 * Models a named design point with X, Y and Z coordinates, a layer, a point type, a source type, a
 * creation timestamp and a navigation collection of attributes. The Create factories require a
 * layer, copy its Id into LayerId and stamp CreatedDate with the current UTC time. Name,
 * description and coordinates are stored without checks. The optional parameters default to a null
 * description, PointType.Design and PointSourceType.None.
 */
using System;
using System.Collections.Generic;

using Brimeto.Library.Data.Core;

namespace Brimeto.FieldLink.Data
{
    public class DesignPoint : DataEntity
    {
        #region Constructors

        public DesignPoint()
            : base()
        {
        }

        public DesignPoint(Guid id)
            : base(id)
        {
        }

        #endregion Constructors

        #region Properties

        // Navigation properties

        public string Description { get; set; }
        public Layer Layer { get; internal set; }
        public Guid LayerId { get; set; }
        public string Name { get; set; }
        public PointType PointType { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        /// <summary>
        /// Can be set only within this assembly. The factories stamp it with DateTime.UtcNow, so it
        /// holds UTC time unless internal code replaces it.
        /// </summary>
        public DateTime CreatedDate { get; internal set; }
        public PointSourceType PointSourceType { get; set; }

        public IEnumerable<Attribute> Attributes { get; internal set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Unlike Layer.Create, this does not validate the name, so a null or empty name is
        /// accepted; only a null layer throws.
        /// </summary>
        public static DesignPoint Create(string name, double x, double y, double z, Layer layer, string description = default(string), PointType pointType = PointType.Design, PointSourceType pointSourceType = PointSourceType.None)
        {
            if (layer == null)
            {
                throw new ArgumentNullException(nameof(layer));
            }

            return new DesignPoint
            {
                Name = name,
                X = x,
                Y = y,
                Z = z,
                LayerId = layer.Id,
                PointType = pointType,
                Description = description,
                CreatedDate = DateTime.UtcNow,
                PointSourceType = pointSourceType
            };
        }

        /// <summary>
        /// Same as the other Create but keeps the caller's id. CreatedDate is still set to the
        /// current time, not to a stored value.
        /// </summary>
        public static DesignPoint Create(Guid id, string name, double x, double y, double z, Layer layer, string description = default(string), PointType pointType = PointType.Design, PointSourceType pointSourceType = PointSourceType.None)
        {
            if (layer == null)
            {
                throw new ArgumentNullException(nameof(layer));
            }

            return new DesignPoint(id)
            {
                Name = name,
                X = x,
                Y = y,
                Z = z,
                LayerId = layer.Id,
                PointType = pointType,
                Description = description,
                CreatedDate = DateTime.UtcNow,
                PointSourceType = pointSourceType
            };
        }

        #endregion Methods
    }
}
