/*
 * Pairs a Revit point with the element it came from.
 */
using Autodesk.Revit.DB;

namespace Dratezo.McNext.RevitPlugin.AutoGeometry;

public record PointData(XYZ Point, Element Element);
