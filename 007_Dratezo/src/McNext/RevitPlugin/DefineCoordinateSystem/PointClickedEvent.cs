using System;

namespace Dratezo.McNext.RevitPlugin.DefineCoordinateSystem
{
    /// <summary>An event class which holds the point which the user wants to define next in <see cref="DefineCoordinateSystemDialog" /></summary>
    public class PointClickedEvent : EventArgs
    {
        /// <summary>Gets or sets the point</summary>
        public required CoordinateSystemPoint Point { get; set; }
    }
}
