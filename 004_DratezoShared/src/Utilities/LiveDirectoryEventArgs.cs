namespace Dratezo.Shared.Utilities
{
#nullable enable

    using System;
    using Autodesk.Revit.DB;

    /// <summary>
    /// Class providing live directory event arguments.
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class LiveDirectoryEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LiveDirectoryEventArgs"/> class.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="document"/> is <see langword="null"/>.</exception>
        public LiveDirectoryEventArgs(Document document)
        {
            // Rejecting null here lets ImportReady handlers use Document without a check.
            if (document is null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // The setter is private, so the document stays fixed for the life of these arguments.
            this.Document = document;
        }

        /// <summary>
        /// Gets the document.
        /// </summary>
        /// <value>The document.</value>
        public Document Document { get; private set; }
    }
}
