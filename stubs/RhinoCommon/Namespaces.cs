// Stand-in for Rhino: one type in each namespace the plug-in's files import (none of their members is called).
namespace Rhino
{
    public static class RhinoMath
    {
    }
}

namespace Rhino.DocObjects
{
    public class RhinoObject
    {
    }
}

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable
    {
    }
}

namespace Rhino.Collections
{
    public class RhinoList<T> : System.Collections.Generic.List<T>
    {
    }
}

namespace Rhino.Geometry
{
    public struct Point3d
    {
    }
}

namespace Rhino.Input
{
    public static class RhinoGet
    {
    }
}

namespace Rhino.Input.Custom
{
    public class GetPoint
    {
    }
}
