/*
 * Keeps one DuplicatePointDocumentHandler per Revit document, keyed by the document's hash code,
 * and routes application events to it. Opening or changing a document creates that document's
 * handler the first time it is seen. Opening queues the document, changes are forwarded, and
 * idling runs duplicate detection for the active document. Closing a document drops each handler
 * whose hash no longer matches an open document.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Dratezo.ZalviLix.RevitPlugin;

namespace Dratezo.Shared.Utilities;

public class DuplicatePointDetector
{
    /// <summary>
    /// Each handler is built with the same RevitApplication passed to the constructor.
    /// </summary>
    private readonly Dictionary<int, DuplicatePointDocumentHandler> _handlers = new();

    public DuplicatePointDetector(
        UIControlledApplication uiControlledApplication,
        RevitApplication revitApplication
    )
    {
        var application = uiControlledApplication.ControlledApplication;
        application.DocumentOpened += (sender, args) =>
        {
            var document = args.Document;
            var hash = document.GetHashCode();

            if (!_handlers.ContainsKey(hash))
            {
                application.WriteJournalComment(
                    $"Got hash {hash} for document {document.PathName}",
                    true
                );
                _handlers.Add(hash, new(revitApplication));
                application.WriteJournalComment(
                    "Adding handler for document " + document.PathName,
                    true
                );
            }

            // Runs for new and existing handlers alike, so reopening a known document queues it
            // again.
            _handlers[hash].EnqueueDocument(document);
        };
        application.DocumentChanged += (sender, args) =>
        {
            var document = args.GetDocument();
            var hash = document.GetHashCode();
            if (!_handlers.ContainsKey(hash))
            {
                application.WriteJournalComment(
                    $"Got hash {hash} for document {document.PathName}",
                    true
                );
                _handlers.Add(hash, new(revitApplication));
                application.WriteJournalComment(
                    "Adding handler for document " + document.PathName,
                    true
                );
            }

            // A change to a document not yet seen creates its handler here before forwarding the
            // event.
            _handlers[hash].HandleDocumentChangedEvent(sender as Application, args);
        };
        application.DocumentClosed += (sender, args) =>
        {
            // Lists the hashes of documents still open after the close. For example, with handlers
            // for 10 and 20 and only 20 still open, the handler for 10 is removed.
            var hashes = ((Application)sender).Documents.Cast<Document>().Select(d => d.GetHashCode());
            // ToArray copies the keys first, so removing entries does not change the dictionary
            // while it is being enumerated.
            foreach (
                var handlerHash in _handlers
                    .Where(kvp => !hashes.Contains(kvp.Key))
                    .Select(kvp => kvp.Key)
                    .ToArray()
            )
            {
                application.WriteJournalComment(
                    $"Removing handler for document hash {handlerHash}",
                    true
                );
                _handlers.Remove(handlerHash);
            }
        };

        uiControlledApplication.Idling += (sender, args) =>
        {
            var uiApplication = (UIApplication)sender;
            if (uiApplication?.ActiveUIDocument?.Document is null)
                return;
            var document = uiApplication.ActiveUIDocument.Document;
            var hash = document.GetHashCode();
            // Idling never creates handlers, so detection waits until an open or change event has
            // registered the document.
            if (!_handlers.ContainsKey(hash))
            {
                application.WriteJournalComment(
                    $"Could not find handler for document hash {hash}. skipping duplicate point detection.",
                    true
                );
                return;
            }

            _handlers[hash].DetectDuplicatePoints(uiApplication, document);
        };
    }
}
