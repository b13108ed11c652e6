/*
 * Keeps one DuplicatePointDocumentHandler per Revit document in a dictionary keyed by the
 * document's hash code. Opening or changing a document creates its handler on first sight; opening
 * then queues the document, while changing forwards the change event. When a document closes,
 * handlers whose keys match no still-open document are dropped. On each idle tick, detection runs
 * only for the active document, and only if its handler already exists.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Dratezo.McNext.RevitPlugin;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratezo.Shared.Utilities
{
  public class DuplicatePointDetector
  {
    /// <summary>
    /// Keyed by Document.GetHashCode(); all four event lambdas read or change it.
    /// </summary>
    private readonly Dictionary<int, DuplicatePointDocumentHandler> _handlers = new Dictionary<int, DuplicatePointDocumentHandler>();

    public DuplicatePointDetector(UIControlledApplication uiControlledApplication, RevitApplication revitApplication)
    {
      var application = uiControlledApplication.ControlledApplication;
      application.DocumentOpened += (sender, args) =>
      {
        var document = args.Document;
        var hash = document.GetHashCode();

        // Created lazily so a document first seen through either event gets a handler; the journal
        // lines record which hash maps to which path.
        if (!_handlers.ContainsKey(hash))
        {
          application.WriteJournalComment($"Got hash {hash} for document {document.PathName}", true);
          _handlers.Add(hash, new DuplicatePointDocumentHandler(revitApplication));
          application.WriteJournalComment($"Adding handler for document {document.PathName}", true);
        }
        // Runs for both new and existing handlers, so reopening a document queues it again.
        _handlers[hash].EnqueueDocument(document);
      };
      application.DocumentChanged += (object sender, DocumentChangedEventArgs args) =>
      {
        var document = args.GetDocument();
        var hash = document.GetHashCode();
        if(!_handlers.ContainsKey(hash))
        {
          application.WriteJournalComment($"Got hash {hash} for document {document.PathName}", true);
          _handlers.Add(hash, new DuplicatePointDocumentHandler(revitApplication));
          application.WriteJournalComment($"Adding handler for document {document.PathName}", true);
        }
        _handlers[hash].HandleDocumentChangedEvent(sender as Application, args);
      };
      application.DocumentClosed += (sender, args) =>
      {
        var hashes = ((Application)sender).Documents.Cast<Document>().Select(d => d.GetHashCode());
        // ToArray collects the keys first, because removing entries while still enumerating the
        // dictionary would throw InvalidOperationException.
        var removed = _handlers.Where(kvp => !hashes.Contains(kvp.Key)).Select(kvp => kvp.Key).ToArray();
        foreach (var key in removed)
        {
          application.WriteJournalComment($"Removing handler for document hash {key}", true);
          _handlers.Remove(key);
        }
      };
      uiControlledApplication.Idling += (sender, args) =>
      {
        var uiApplication = (UIApplication)sender;
        var document = uiApplication?.ActiveUIDocument?.Document;
        // With no active UI document, such as when nothing is open, there is nothing to check.
        if(document == null)
        {
          return;
        }
        var hash = document.GetHashCode();
        // Idling never creates a handler, so a document must first pass through DocumentOpened or
        // DocumentChanged.
        if (!_handlers.ContainsKey(hash))
        {
          application.WriteJournalComment($"Could not find handler for document hash {hash}. skipping duplicate point detection.", true);
          return;
        }
        _handlers[hash].DetectDuplicatePoints(uiApplication, document);
      };
    }
  }
}
