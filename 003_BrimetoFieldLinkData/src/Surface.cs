/*
 * Describes a surface inside a boundary. It holds definition settings (grid intervals or a point
 * count, a path order, tolerance values and a reference elevation), a frame made of Origin plus
 * XVector, YVector and ZVector, and a navigation collection of surface points. Every Create
 * overload runs through Create(Boundary), which sets the defaults. The other overloads then
 * overwrite Id or CreatedDate.
 */
using System;
using System.Collections.Generic;

using Brimeto.Library.Data.Core;
using Brimeto.Library.Data.Geometry;

namespace Brimeto.FieldLink.Data
{
    public class Surface : DataEntity
    {
        #region Contructors

        public Surface()
            : base()
        {
        }

        public Surface(Guid id)
            : base(id)
        {
        }

        #endregion Contructors

        #region Properties

        // Navigation properties

        public Guid BoundaryId { get; internal set; }

        // Properties

        public DateTime CollectedDate { get; set; }
        public CollectionType CollectionType { get; set; }
        public DateTime CreatedDate { get; internal set; }
        public DefinitionType DefinitionType { get; set; }
        public double? GridIntervalH { get; set; }
        public double? GridIntervalV { get; set; }
        public double? InToleranceWidth { get; set; }
        public bool IsVertical { get; set; }
        public int NumberOfPoints { get; set; }
        public Vector Origin { get; set; }
        public PathType PathType { get; set; }
        public double? ReferenceElevation { get; set; }
        public ToleranceUnitType ToleranceUnitType { get; set; }
        public Vector XVector { get; set; }
        public Vector YVector { get; set; }
        public Vector ZVector { get; set; }

        public IEnumerable<SurfacePoint> SurfacePoints { get; internal set; }
        
        #endregion Properties

        #region Methods

        /// <summary>
        /// Sets these defaults: CreatedDate is the current UTC time, CollectedDate is
        /// DateTime.MaxValue and the tolerance unit is Meters. Collection is Automatic, the
        /// definition is MaxPoints and the path is UpperLeftRight. Origin is Vector.Zero and the
        /// three vectors are the unit axes. The nullable grid, tolerance-width and elevation values
        /// stay null, and NumberOfPoints stays 0.
        /// </summary>
        public static Surface Create(Boundary boundary)
        {
            if (boundary == null)
            {
                throw new ArgumentNullException(nameof(boundary));
            }

            return new Surface
            {
                BoundaryId = boundary.Id,
                CreatedDate = DateTime.UtcNow,
                CollectedDate = DateTime.MaxValue,
                ToleranceUnitType = ToleranceUnitType.Meters,
                CollectionType = CollectionType.Automatic,
                DefinitionType = DefinitionType.MaxPoints,
                PathType = PathType.UpperLeftRight,
                Origin = Vector.Zero,
                XVector = Vector.XAxis,
                YVector = Vector.YAxis,
                ZVector = Vector.ZAxis
            };
        }

        public static Surface Create(Boundary boundary, DateTime createdDate)
        {
            Surface result = Create(boundary);
            result.CreatedDate = createdDate;
            return result;
        }

        /// <summary>
        /// Unlike the other entities, this builds with the parameterless constructor and then
        /// assigns Id, so the caller's id replaces whatever Id the base constructor produced.
        /// </summary>
        public static Surface Create(Guid id, Boundary boundary)
        {
            Surface result = Create(boundary);
            result.Id = id;
            return result;
        }

        public static Surface Create(Guid id, Boundary boundary, DateTime createdDate)
        {
            // Calls the id overload first and sets createdDate afterwards, because
            // Create(Boundary) stamps UtcNow.
            Surface result = Create(id, boundary);
            result.CreatedDate = createdDate;
            return result;
        }

        #endregion Methods
    }
}
