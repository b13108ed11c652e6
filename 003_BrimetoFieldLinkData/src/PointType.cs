/*
 * Kinds are numbered from 1, so an unset value of 0 matches no member. IsHidden hides Arc and
 * SetupLinked points.
 */
namespace Brimeto.FieldLink.Data
{
    public enum PointType
    {
        Design = 1,
        Control = 2,
        Arc = 3,
        SetupLinked = 4,
    }
}
