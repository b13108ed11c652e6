/*
 * Stores one metadata entry as a name/value string pair implementing INameValueEntity. It has no
 * Create factory, so neither string is validated.
 */
using System;

using Brimeto.Library.Data.Core;

namespace Brimeto.FieldLink.Data
{
    public class Metadata : DataEntity, INameValueEntity
    {
        #region Constructors

        public Metadata()
            : base()
        {
        }

        public Metadata(Guid id)
            : base(id)
        {
        }

        #endregion Constructors

        #region Properties

        public string Name { get; set; }
        public string Value { get; set; }

        #endregion Properties
    }
}
