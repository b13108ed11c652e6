/*
 * Candidate point: optional position, source object and parent, which is used for parameter
 * lookup.
 */
using Autodesk.Revit.DB;
namespace Dratezo.McNext.RevitPlugin.AutoGeometry;

internal class PossiblePoint
{
  public object? Element { get; set; }
  public PossiblePoint? Parent { get; set; }
  public XYZ? Position { get; set; }
}
