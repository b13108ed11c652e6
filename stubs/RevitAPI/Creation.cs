// Plain stand-in for the Revit API, namespace Autodesk.Revit.Creation. Revit is the host and is not
// rebuilt: only the creation calls the built code makes.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    /// <summary>Document.Create: makes new elements in its document.</summary>
    public partial class Document
    {
        private readonly Autodesk.Revit.DB.Document _document;

        internal Document(Autodesk.Revit.DB.Document document)
        {
            _document = document;
        }

        /// <summary>Places an instance of the type at the location; it starts with the type's parameters.</summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            var instance = new FamilyInstance(symbol, location) { Host = level };
            _document.AddElement(instance);
            return instance;
        }
    }
}
