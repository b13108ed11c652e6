// Stand-in for the Brimeto data library: the base of every FieldLink entity, holding its Id.
using System;

namespace Brimeto.Library.Data.Core
{
    public abstract class DataEntity
    {
        protected DataEntity()
            : this(Guid.NewGuid())
        {
        }

        protected DataEntity(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; protected set; }
    }
}
