using System;
using System.IO;
using Rhino;
using Rhino.Runtime;

// Does Rhino's part through the stand-in host: loads the plug-in, calls OnLoad, runs one command by its
// English name (default mcsImportPoints, or the first argument) and prints what it wrote and returned.
internal static class Program
{
    private static void Main(string[] args)
    {
        var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dratezo.McStart.Rhino.dll");
        var name = args.Length > 0 ? args[0] : "mcsImportPoints";
        var host = new RhinoHost();

        var code = host.LoadPlugIn(path, out _);
        Console.WriteLine($"OnLoad returned {code} (plug-in {host.PlugInId})");
        Console.WriteLine(RhinoApp.CommandHistoryWindowText);
        RhinoApp.ClearCommandHistoryWindow();

        var result = host.RunCommand(name);
        Console.WriteLine($"{name} wrote:");
        Console.WriteLine(RhinoApp.CommandHistoryWindowText);
        Console.WriteLine($"{name} returned {result}");
    }
}
