/*
 * Holds the Revit elements whose geometry is scanned for candidate points.
 */
using Autodesk.Revit.DB;
namespace Dratezo.McNext.RevitPlugin.AutoGeometry;

public class AutoGeometryInputModel
{
  public Element[] Elements { get; set; } = [];
}
