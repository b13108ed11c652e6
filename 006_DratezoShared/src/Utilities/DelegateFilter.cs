/*
 * Adapts two optional delegates to Revit's selection filter interface, so that a pick operation
 * can filter elements and references with lambdas. A null delegate rejects everything of its kind
 * rather than allowing it.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Dratezo.Shared.Utilities
{
    public class DelegateFilter : ISelectionFilter
    {
        private readonly Func<Element, bool> allowElement;

        private readonly Func<Reference, XYZ, bool> allowReference;

        public DelegateFilter(Func<Element, bool> allowElement, Func<Reference, XYZ, bool> allowReference)
        {
            this.allowElement = allowElement;
            this.allowReference = allowReference;
        }

        public bool AllowElement(Element elem)
        {
            return allowElement != null && allowElement(elem);
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return allowReference != null && allowReference(reference, position);
        }
    }
}
