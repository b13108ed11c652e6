using System;
using Brimeto.FieldLink.Data;
using Attribute = Brimeto.FieldLink.Data.Attribute;

// Builds a small FieldLink job in memory through the Create factories and prints it.
internal static class Program
{
    private static void Main()
    {
        var layer = Layer.Create("Level 1");
        var a = DesignPoint.Create("A1", 10.0, 20.0, 0.0, layer, "Column corner");
        var b = DesignPoint.Create("A2", 16.0, 20.0, 0.0, layer, "Column corner");
        var attributes = new[] { Attribute.Create("Grid", "A/1", 1, a), Attribute.Create("Grid", "A/2", 1, b) };
        var line = Line.Create(a, b);
        var station = Station.Create("ST1", SetUpType.Anywhere, Flags.Default, 0.0, 0.0, 0.0, 1.55, layer);
        var measured = MeasuredPoint.Create("A1", 10.004, 19.998, 0.001, MeasuredPointType.Measured, GenerationType.H_LAYOUT, a, station);
        var job = new JobMetadata { CreatedBy = "example", CreatedDate = DateTime.UtcNow, PointsCount = 2, LinesCount = 1, StakedPointsCount = 1 };

        Console.WriteLine($"Layer {layer.Name} ({layer.Id}), visible: {layer.IsVisible}");
        foreach (var point in new[] { a, b })
        {
            Console.WriteLine($"  Design point {point.Name} ({point.X}, {point.Y}, {point.Z}) {point.PointType}, hidden: {point.IsHidden()}, layer: {point.LayerId}");
            foreach (var attribute in attributes)
            {
                if (attribute.DesignPointId == point.Id)
                {
                    Console.WriteLine($"    Attribute {attribute.Name} = {attribute.Value}");
                }
            }
        }
        Console.WriteLine($"  Line {line.StartPointId} -> {line.EndPointId}");
        Console.WriteLine($"  Station {station.Name} {station.SetUpType} ({station.X}, {station.Y}, {station.Z}) HI {station.HI}");
        Console.WriteLine($"    Measured {measured.Name} ({measured.X}, {measured.Y}, {measured.Z}) {measured.MeasuredPointType}/{measured.GenerationType}, design point: {measured.DesignPointId}, station: {measured.StationId}");
        Console.WriteLine($"Job by {job.CreatedBy} at {job.CreatedDate:u}: {job.PointsCount} points, {job.LinesCount} line, {job.ArcsCount} arcs, {job.StakedPointsCount} staked");
    }
}
