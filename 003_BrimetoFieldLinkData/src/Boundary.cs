/*
 * Describes a named boundary on a layer, with navigation links to its boundary points and to a
 * surface. Create requires a name with visible characters and a non-null layer, then records only
 * LayerId. Layer, BoundaryPoints and Surface are not assigned by the factories.
 */
using System;
using System.Collections.Generic;

using Brimeto.Library.Data.Core;

namespace Brimeto.FieldLink.Data
{
    public class Boundary : DataEntity
    {
        #region Constructors

        public Boundary()
            : base()
        {
        }

        public Boundary(Guid id)
            : base(id)
        {
        }

        #endregion Constructors

        #region Properties

        // Navigation properties

        public Layer Layer { get; internal set; }
        /// <summary>
        /// Unlike the other keys in this class, LayerId has a public setter. Changing it after
        /// creation does not update the Layer navigation property.
        /// </summary>
        public Guid LayerId { get; set; }

        public IEnumerable<BoundaryPoint> BoundaryPoints { get; internal set; }

        public Surface Surface { get; internal set; }

        // Properties

        public string Name { get; set; }

        #endregion Properties

        #region Methods

        public static Boundary Create(string name, Layer layer)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("name cannot be null or whitespace", nameof(name));
            }
            if (layer == null)
            {
                throw new ArgumentNullException(nameof(layer));
            }

            return new Boundary
            {
                Name = name,
                LayerId = layer.Id
            };
        }

        /// <summary>
        /// Keeps the caller's id and otherwise behaves exactly like the id-less Create.
        /// </summary>
        public static Boundary Create(Guid id, string name, Layer layer)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("name cannot be null or whitespace", nameof(name));
            }
            if (layer == null)
            {
                throw new ArgumentNullException(nameof(layer));
            }

            return new Boundary(id)
            {
                Name = name,
                LayerId = layer.Id
            };
        }

        #endregion Methods
    }
}
