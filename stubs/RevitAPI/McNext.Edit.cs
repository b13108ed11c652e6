// Part of the Revit API stand-in (plain, written from the callers): the members McNext's edit, import,
// visibility and duplicate-point detection code calls that the rest of the stand-in lacks. The host
// opens and closes documents through Application.RaiseDocumentOpened/RaiseDocumentClosed.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        /// <summary>The file the document was opened from; empty while it was never saved.</summary>
        public string PathName { get; set; } = string.Empty;
    }

    /// <summary>The documents open in the application.</summary>
    public partial class DocumentSet : IEnumerable
    {
        private readonly List<Document> _documents = new List<Document>();

        public int Size => _documents.Count;

        public bool Insert(Document document)
        {
            if (_documents.Contains(document))
            {
                return false;
            }

            _documents.Add(document);
            return true;
        }

        public int Erase(Document document) => _documents.Remove(document) ? 1 : 0;

        public IEnumerator GetEnumerator() => _documents.GetEnumerator();
    }
}

namespace Autodesk.Revit.DB.Events
{
    public partial class DocumentClosedEventArgs : EventArgs
    {
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        /// <summary>The documents open now.</summary>
        public DocumentSet Documents { get; } = new DocumentSet();

        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

        /// <summary>Closes a document: it leaves Documents, then DocumentClosed is raised.</summary>
        public void RaiseDocumentClosed(Document document)
        {
            Documents.Erase(document);
            DocumentClosed?.Invoke(this, new DocumentClosedEventArgs());
        }
    }

    public partial class ControlledApplication
    {
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed
        {
            add => _application.DocumentClosed += value;
            remove => _application.DocumentClosed -= value;
        }
    }
}

namespace Autodesk.Revit.UI
{
    public partial class UIDocument
    {
        /// <summary>The application the document is shown in, as the host sets it.</summary>
        public UIApplication Application { get; set; }
    }
}
