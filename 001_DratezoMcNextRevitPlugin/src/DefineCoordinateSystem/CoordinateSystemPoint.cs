namespace Dratezo.McNext.RevitPlugin.DefineCoordinateSystem
{
    /// <summary>The points that define a coordinate system in <see cref="DefineCoordinateSystemDialog" /></summary>
    public enum CoordinateSystemPoint
    {
        /// <summary>Point A</summary>
        A,

        /// <summary>Point B</summary>
        B
    }
}
