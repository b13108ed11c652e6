// Plain stand-in for the Revit API, namespace Autodesk.Revit.ApplicationServices. Revit is the host and is
// not rebuilt: only the members the built code calls. The journal keeps its comments; the events are
// raised by a committed transaction or by a host through the Raise methods.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        private readonly List<string> _journal = new List<string>();

        public string VersionNumber { get; set; } = "2027";

        /// <summary>The comments written to the journal, oldest first.</summary>
        public IList<string> JournalComments => _journal;

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;

        public void WriteJournalComment(string comment, bool timeStamp)
        {
            lock (_journal)
            {
                _journal.Add(comment);
            }
        }

        public void RaiseDocumentChanged(DocumentChangedEventArgs args) => DocumentChanged?.Invoke(this, args);

        /// <summary>Opens a document: it joins Documents, then DocumentOpened is raised.</summary>
        public void RaiseDocumentOpened(Document document)
        {
            Documents.Insert(document);
            DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document));
        }
    }

    /// <summary>The application as add-ins see it at startup: the same journal and events.</summary>
    public partial class ControlledApplication
    {
        private readonly Application _application;

        public ControlledApplication(Application application)
        {
            _application = application;
        }

        public string VersionNumber => _application.VersionNumber;

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged
        {
            add => _application.DocumentChanged += value;
            remove => _application.DocumentChanged -= value;
        }

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened
        {
            add => _application.DocumentOpened += value;
            remove => _application.DocumentOpened -= value;
        }

        public void WriteJournalComment(string comment, bool timeStamp) => _application.WriteJournalComment(comment, timeStamp);
    }
}
