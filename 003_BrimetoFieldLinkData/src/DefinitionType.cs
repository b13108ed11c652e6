/*
 * Chooses between Grid and MaxPoints definitions; Surface.Create defaults it to MaxPoints.
 */
namespace Brimeto.FieldLink.Data
{
    public enum DefinitionType
    {
        Grid,
        MaxPoints
    }
}
