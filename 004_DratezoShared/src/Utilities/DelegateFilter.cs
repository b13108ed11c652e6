namespace Dratezo.Shared.Utilities
{
    using System;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI.Selection;

    /// <summary>
    /// Delegate implementation of a selection filter for API selection.
    /// </summary>
    public class DelegateFilter : ISelectionFilter
    {
        /// <summary>
        /// The allow element predicate.
        /// </summary>
        private readonly Func<Element, bool> allowElement;

        /// <summary>
        /// The allow reference predicate.
        /// </summary>
        private readonly Func<Reference, XYZ, bool> allowReference;

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateFilter"/> class.
        /// </summary>
        /// <param name="allowElement">The allow element predicate.</param>
        /// <param name="allowReference">The allow reference predicate.</param>
        public DelegateFilter(Func<Element, bool> allowElement, Func<Reference, XYZ, bool> allowReference)
        {
            // Either predicate may be null. A null predicate makes its kind of pick reject
            // everything instead of throwing.
            this.allowElement = allowElement;
            this.allowReference = allowReference;
        }

        /// <summary>
        /// Lets us know whether we should include an element from pick.
        /// </summary>
        /// <param name="elem">
        /// A reference to a <see cref="Element"/>.
        /// </param>
        /// <returns>
        /// Retruns <see langword="true"/> if we should include the element;
        /// otherwise, <see langword="false"/>.
        /// </returns>
        public bool AllowElement(Element elem)
        {
            // Returns false for every element when allowElement is null, so an element pick can
            // then select nothing.
            return this.allowElement != null && this.allowElement(elem);
        }

        /// <summary>
        /// Lets us know whether we should include a reference from pick.
        /// </summary>
        /// <param name="reference">
        /// A reference to a <see cref="Reference"/>.
        /// </param>
        /// <param name="position">
        /// A reference to a <see cref="XYZ"/>.
        /// </param>
        /// <returns>
        /// Returns <see langword="true"/> if we should include the reference;
        /// otherwise, <see langword="false"/>.
        /// </returns>
        public bool AllowReference(Reference reference, XYZ position)
        {
            // A reference is rejected when allowReference is null, even if its element passed
            // AllowElement.
            return this.allowReference != null && this.allowReference(reference, position);
        }
    }
}
