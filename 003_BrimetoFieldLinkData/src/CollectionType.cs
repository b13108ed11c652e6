/*
 * Chooses between automatic and manual collection; Surface.Create defaults it to Automatic.
 */
namespace Brimeto.FieldLink.Data
{
    public enum CollectionType
    {
        Automatic,
        Manual
    }
}
