// Plain stand-in for the Revit API (part of the Revit API stand-in): the members McNext's export and
// define-coordinate-system commands call that the rest of the stand-in lacks. Revit is the host and is
// not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        /// <summary>The active location and every location kept in the document.</summary>
        public ProjectLocationSet ProjectLocations
        {
            get
            {
                var set = new ProjectLocationSet();
                set.Insert(ActiveProjectLocation);
                foreach (ProjectLocation location in _elements.Values.OfType<ProjectLocation>().Where(x => x != ActiveProjectLocation))
                {
                    set.Insert(location);
                }

                return set;
            }
        }
    }

    public partial class ProjectLocation
    {
        /// <summary>A new location under the name, with this location's positions, kept in the document.</summary>
        public ProjectLocation Duplicate(string name)
        {
            var copy = new ProjectLocation { Name = name };
            copy._point = _point;
            copy._position = _position;
            Document?.AddElement(copy);
            return copy;
        }
    }

    public class ProjectLocationSet : IEnumerable
    {
        private readonly List<ProjectLocation> _locations = new List<ProjectLocation>();

        public int Size => _locations.Count;

        public bool Insert(ProjectLocation location)
        {
            _locations.Add(location);
            return true;
        }

        public IEnumerator GetEnumerator() => _locations.GetEnumerator();
    }
}

namespace Autodesk.Revit.UI
{
    public partial class UIDocument
    {
        public Autodesk.Revit.UI.Selection.Selection Selection { get; } = new Autodesk.Revit.UI.Selection.Selection();
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public partial class Selection
    {
        /// <summary>The points the user will click at the next point prompts (model coordinates, feet).</summary>
        public IList<XYZ> PickedPoints { get; } = new List<XYZ>();

        /// <summary>Prints the prompt and answers with the next of PickedPoints; with none left the user presses Escape.</summary>
        public XYZ PickPoint(string statusPrompt)
        {
            Console.WriteLine($"[Revit] {statusPrompt}");
            if (PickedPoints.Count == 0)
            {
                throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user cancelled the pick.");
            }

            XYZ point = PickedPoints[0];
            PickedPoints.RemoveAt(0);
            return point;
        }
    }
}
