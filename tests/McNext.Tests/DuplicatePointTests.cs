using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Dratezo.Shared.Utilities;
using Xunit;

namespace McNext.Tests
{
    /// <summary>
    /// The duplicate search itself (renumber, move, delete) reads the ini file through kernel32 and
    /// the point symbols, whose icon is a WPF type, so it does not run under Mono. The detector's
    /// routing of document events to one handler per document does.
    /// </summary>
    public class DuplicatePointTests
    {
        [Fact]
        public void Detector_keeps_one_handler_per_open_document_and_drops_it_on_close()
        {
            var application = new Application();
            new DuplicatePointDetector(new UIControlledApplication(new ControlledApplication(application)), null);
            var first = new Document(application);
            var second = new Document(application);
            application.Documents.Insert(first);
            application.Documents.Insert(second);

            foreach (Document document in new[] { first, second, first })
            {
                application.RaiseDocumentChanged(new DocumentChangedEventArgs(document, new ElementId[0], new ElementId[0], new ElementId[0]));
            }
            application.RaiseDocumentClosed(first);

            Assert.Equal(2, application.JournalComments.Count(x => x.StartsWith("Adding handler")));
            Assert.Equal(new[] { $"Removing handler for document hash {first.GetHashCode()}" }, application.JournalComments.Where(x => x.StartsWith("Removing")));
        }
    }
}
