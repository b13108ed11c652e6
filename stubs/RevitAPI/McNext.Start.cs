// Plain stand-in for the Revit API: the members McNext's start (RevitApplication, its ribbon) calls
// that the rest of the stand-in lacks.
namespace Autodesk.Revit.UI
{
    public partial class RibbonPanel
    {
        /// <summary>The number of items on the panel itself; the items added after it go to the slide-out.</summary>
        public int? SlideOutIndex { get; private set; }

        public void AddSlideOut()
        {
            SlideOutIndex = _items.Count;
        }
    }
}
