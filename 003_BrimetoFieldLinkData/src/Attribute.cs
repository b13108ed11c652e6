/*
 * Represents one named value attached to a design point, with a caller-supplied integer Sequence.
 * Both Create factories reject a null, empty or whitespace name and a null design point. They
 * store the point's Id, not the point itself.
 */
using System;

using Brimeto.Library.Data.Core;

namespace Brimeto.FieldLink.Data
{
    public class Attribute : DataEntity
    {
        #region Constructors

        public Attribute()
            : base()
        {
        }

        public Attribute(Guid id)
            : base(id)
        {
        }

        #endregion Constructors

        #region Properties

        // Navigation properties
        
        public Guid DesignPointId { get; internal set; }

        // Properties

        public string Name { get; set; }
        public int Sequence { get; set; }
        public string Value { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The name is checked before designPoint, so when both are bad the exception reports the
        /// name. Value is stored as given and may be null or empty, since nothing checks it.
        /// </summary>
        public static Attribute Create(string name, string value, int sequence, DesignPoint designPoint)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("name cannot be null or whitespace", nameof(name));
            }
            if (designPoint == null)
            {
                throw new ArgumentNullException(nameof(designPoint));
            }

            return new Attribute
            {
                Name = name,
                Value = value,
                Sequence = sequence,
                DesignPointId = designPoint.Id
            };
        }

        /// <summary>
        /// Use this overload to rebuild an attribute with a known id. The validation and copied
        /// fields match the id-less factory.
        /// </summary>
        public static Attribute Create(Guid id, string name, string value, int sequence, DesignPoint designPoint)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("name cannot be null or whitespace", nameof(name));
            }
            if (designPoint == null)
            {
                throw new ArgumentNullException(nameof(designPoint));
            }

            return new Attribute(id)
            {
                Name = name,
                Value = value,
                Sequence = sequence,
                DesignPointId = designPoint.Id
            };
        }

        #endregion Methods
    }
}
