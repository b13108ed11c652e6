// Plain stand-in for the Revit API: the members the McNext add-in calls that the rest of the
// stand-in lacks.
using System;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public partial class Parameter
    {
        /// <summary>True while the parameter holds a value.</summary>
        public bool HasValue => _value != null;

        /// <summary>The value as text in the current culture, or null without a value.</summary>
        public string AsValueString() => _value == null ? null : Convert.ToString(_value, CultureInfo.CurrentCulture);
    }

    public partial class Document
    {
        /// <summary>A family document is one set up as such by its host.</summary>
        public bool IsFamilyDocument { get; set; }
    }
}
