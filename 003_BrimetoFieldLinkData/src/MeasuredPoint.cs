/*
 * Records one measurement tied to a design point and to a station. It holds coordinates, a
 * measurement type and a generation type, plus HA, VA, SD, HR, PPM and BenchmarkOffset values that
 * callers set after creation. The two basic Create overloads check designPoint and station for
 * null, copy their ids and stamp CreatedDate with the current UTC time. The two overloads taking
 * createdDate call a basic one and then overwrite that timestamp. Name and X, Y and Z can be set
 * only within this assembly once created.
 */
using System;

using Brimeto.Library.Data.Core;

namespace Brimeto.FieldLink.Data
{
    public class MeasuredPoint : DataEntity
    {
        #region Constructors

        public MeasuredPoint()
            : base()
        {
        }

        
        public MeasuredPoint(Guid id)
            : base(id)
        {
        }

        #endregion Constructors

        #region Properties

        // Navigation properties

        public double? BenchmarkOffset { get; set; }
        public DateTime CreatedDate { get; internal set; }
        public string Description { get; set; }
        public DesignPoint DesignPoint { get; internal set; }
        public Guid DesignPointId { get; internal set; }
        public GenerationType GenerationType { get; set; }
        public double HA { get; set; }
        /// <summary>
        /// HR and BenchmarkOffset are nullable, unlike HA, VA, SD and PPM, which stay at 0 when
        /// never set.
        /// </summary>
        public double? HR { get; set; }
        public MeasuredPointType MeasuredPointType { get; set; }
        public string Name { get; internal set; }
        public double PPM { get; set; }
        public double SD { get; set; }
        public Guid StationId { get; internal set; }
        public double VA { get; set; }
        public double X { get; internal set; }
        public double Y { get; internal set; }
        public double Z { get; internal set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// designPoint is checked before station, so when both are null the exception names
        /// designPoint. The name is not validated.
        /// </summary>
        public static MeasuredPoint Create(string name, double x, double y, double z, MeasuredPointType measuredPointType, GenerationType generationType, DesignPoint designPoint, Station station)
        {
            if (designPoint == null)
            {
                throw new ArgumentNullException(nameof(designPoint));
            }
            if (station == null)
            {
                throw new ArgumentNullException(nameof(station));
            }

            return new MeasuredPoint
            {
                Name = name,
                X = x,
                Y = y,
                Z = z,
                MeasuredPointType = measuredPointType,
                GenerationType = generationType,
                DesignPointId = designPoint.Id,
                StationId = station.Id,
                CreatedDate = DateTime.UtcNow
            };
        }

        /// <summary>
        /// Builds through the basic overload, so the null checks still apply, then replaces the
        /// UtcNow stamp with createdDate. The DateTime's Kind is not converted.
        /// </summary>
        public static MeasuredPoint Create(string name, double x, double y, double z, MeasuredPointType measuredPointType, GenerationType generationType, DesignPoint designPoint, Station station, DateTime createdDate)
        {
            MeasuredPoint result = Create(name, x, y, z, measuredPointType, generationType, designPoint, station);
            result.CreatedDate = createdDate;
            return result;
        }

        public static MeasuredPoint Create(Guid id, string name, double x, double y, double z, MeasuredPointType measuredPointType, GenerationType generationType, DesignPoint designPoint, Station station)
        {
            if (designPoint == null)
            {
                throw new ArgumentNullException(nameof(designPoint));
            }
            if (station == null)
            {
                throw new ArgumentNullException(nameof(station));
            }

            return new MeasuredPoint(id)
            {
                Name = name,
                X = x,
                Y = y,
                Z = z,
                MeasuredPointType = measuredPointType,
                GenerationType = generationType,
                DesignPointId = designPoint.Id,
                StationId = station.Id,
                CreatedDate = DateTime.UtcNow
            };
        }

        /// <summary>
        /// Follows the same two-step path with a fixed id: the id overload validates and stamps
        /// UtcNow, then createdDate replaces that stamp.
        /// </summary>
        public static MeasuredPoint Create(Guid id, string name, double x, double y, double z, MeasuredPointType measuredPointType, GenerationType generationType, DesignPoint designPoint, Station station, DateTime createdDate)
        {
            MeasuredPoint result = Create(id, name, x, y, z, measuredPointType, generationType, designPoint, station);
            result.CreatedDate = createdDate;
            return result;
        }

        #endregion Methods
    }
}
