// Stand-in for Rhino: the open document a command runs in.
namespace Rhino
{
    public class RhinoDoc
    {
        internal RhinoDoc()
        {
        }
    }
}
