/*
 * Carries a Revit document as event data; the constructor rejects null.
 */
using System;
using Autodesk.Revit.DB;

namespace Dratezo.Shared.Utilities
{
    public class LiveDirectoryEventArgs : EventArgs
    {
        public LiveDirectoryEventArgs(Document document)
        {
            // Handlers can therefore read Document without a null check.
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            Document = document;
        }

        public Document Document { get; private set; }
    }
}
