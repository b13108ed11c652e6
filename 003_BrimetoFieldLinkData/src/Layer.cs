/*
 * Represents a named layer with a visibility flag; design points, boundaries and stations refer to
 * it by LayerId. Both Create factories reject a null, empty or whitespace name and default
 * IsVisible to true.
 */
using System;

using Brimeto.Library.Data.Core;

namespace Brimeto.FieldLink.Data
{
    public class Layer : DataEntity
    {
        #region Constructors

        public Layer()
            : base()
        {
        }

        public Layer(Guid id)
            : base(id)
        {
        }

        #endregion Constructors

        #region Properties

        public bool IsVisible { get; set; }
        public string Name { get; set; }

        #endregion Properties

        #region Methods

        public static Layer Create(string name, bool isVisible = true)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("name cannot be null or whitespace", nameof(name));
            }

            return new Layer
            {
                Name = name,
                IsVisible = isVisible
            };
        }

        /// <summary>
        /// Keeps the caller's id so a stored layer can be rebuilt. The name check and the visible
        /// default are the same as in the other factory.
        /// </summary>
        public static Layer Create(Guid id, string name, bool isVisible = true)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("name cannot be null or whitespace", nameof(name));
            }

            return new Layer(id)
            {
                Name = name,
                IsVisible = isVisible
            };
        }

        #endregion Methods
    }
}
