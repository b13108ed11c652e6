// Stand-in for the Brimeto data library: an entity that is a name/value pair.
namespace Brimeto.Library.Data.Core
{
    public interface INameValueEntity
    {
        string Name { get; set; }
        string Value { get; set; }
    }
}
