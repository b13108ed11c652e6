/*
 * Models a station on a layer with a name, setup type, flags, HI, description and optional X, Y
 * and Z, plus a navigation collection of its measured points. Most values can be written only
 * inside this assembly, so outside code sets them through the four Create overloads. The two basic
 * overloads require a layer, copy its Id and stamp CreatedDate with the current UTC time. The two
 * that take createdDate call a basic one and overwrite that stamp. Description defaults to an
 * empty string rather than null.
 */
using System;

using Brimeto.Library.Data.Core;

namespace Brimeto.FieldLink.Data
{
    public class Station : DataEntity
    {
        #region Constructors

        public Station() : base()
        {
        }

        public Station(Guid id) : base(id)
        {
        }

        #endregion Constructors

        #region Properties

        public DateTime CreatedDate { get; internal set; }
        public string Description { get; set; }
        public Flags Flags { get; internal set; }
        public double HI { get; internal set; }

        // Navigation properties

        public Layer Layer { get; protected set; }
        public Guid LayerId { get; internal set; }
        
        public string Name { get; internal set; }
        public SetUpType SetUpType { get; internal set; }
        /// <summary>
        /// X, Y and Z are nullable, so a station can be created without a known position; the
        /// factories pass through whatever nulls they are given.
        /// </summary>
        public double? X { get; internal set; }
        public double? Y { get; internal set; }
        public double? Z { get; internal set; }

        /// <summary>
        /// Only this class or a subclass can assign MeasuredPoints, and the factories here never
        /// do.
        /// </summary>
        public System.Collections.Generic.IEnumerable<MeasuredPoint> MeasuredPoints { get; protected set; }

        #endregion Properties

        #region Methods

        public static Station Create(string name, SetUpType setUpType, Flags flags, double? x, double? y, double? z, double hI, Layer layer, string description = "")
        {
            if (layer == null)
            {
                throw new ArgumentNullException(nameof(layer));
            }

            return new Station
            {
                Name = name,
                SetUpType = setUpType,
                Flags = flags,
                X = x,
                Y = y,
                Z = z,
                HI = hI,
                LayerId = layer.Id,
                Description = description,
                CreatedDate = DateTime.UtcNow
            };
        }

        /// <summary>
        /// Runs the basic Create, so the null-layer check still throws first, then replaces
        /// DateTime.UtcNow with createdDate.
        /// </summary>
        public static Station Create(string name, SetUpType setUpType, Flags flags, double? x, double? y, double? z, double hI, Layer layer, DateTime createdDate, string description = "")
        {
            Station result = Create(name, setUpType, flags, x, y, z, hI, layer, description);
            result.CreatedDate = createdDate;
            return result;
        }

        public static Station Create(Guid id, string name, SetUpType setUpType, Flags flags, double? x, double? y, double? z, double hI, Layer layer, string description = "")
        {
            if (layer == null)
            {
                throw new ArgumentNullException(nameof(layer));
            }

            return new Station(id)
            {
                Name = name,
                SetUpType = setUpType,
                Flags = flags,
                X = x,
                Y = y,
                Z = z,
                HI = hI,
                LayerId = layer.Id,
                Description = description,
                CreatedDate = DateTime.UtcNow
            };
        }

        /// <summary>
        /// Id-keeping version of the same two-step path.
        /// </summary>
        public static Station Create(Guid id, string name, SetUpType setUpType, Flags flags, double? x, double? y, double? z, double hI, Layer layer, DateTime createdDate, string description = "")
        {
            Station result = Create(id, name, setUpType, flags, x, y, z, hI, layer, description);
            result.CreatedDate = createdDate;
            return result;
        }

        #endregion Methods
    }
}
