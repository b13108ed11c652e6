/*
 * Loads the McStart Rhino plug-in from the test output folder and reads what the command history
 * holds afterwards. After loading, the history holds the greeting. For each listed command name,
 * running it returns Failure and the history holds only the message that its script code could not
 * be retrieved from the plug-in resources.
 */
using System;
using System.IO;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using Rhino.Runtime;
using Xunit;

// The plug-in loaded and its commands run by name, as Rhino does, through the stand-in host.
public class PlugInTests
{
    /// <summary>
    /// Resolved beside the test assembly; Load asserts that loading it returns Success.
    /// </summary>
    private static readonly string PlugInPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dratezo.McStart.Rhino.dll");

    private static RhinoHost Load()
    {
        var host = new RhinoHost();
        // History is cleared before loading, so the text read afterwards holds only what loading
        // printed.
        RhinoApp.ClearCommandHistoryWindow();
        Assert.Equal(LoadReturnCode.Success, host.LoadPlugIn(PlugInPath, out _));
        return host;
    }

    [Fact]
    public void LoadingPrintsTheGreeting()
    {
        Load();

        Assert.Equal("MC Start 2018", RhinoApp.CommandHistoryWindowText);
    }

    /// <summary>
    /// Every name goes through the same host, and each is expected to fail with the same message
    /// form.
    /// </summary>
    [Theory]
    [InlineData("mcsExport2DBackgroundDWG")]
    [InlineData("mcsExport2DBackgroundDXF")]
    [InlineData("mcsImportPoints")]
    [InlineData("mcsMoveText")]
    [InlineData("mcsSwapVisibilityBlockAndPoint")]
    [InlineData("mcsSwapVisibilityLeaderAndDot")]
    [InlineData("mcsVisibilityAnnotationTextDot")]
    [InlineData("mcsVisibilityAnnotationTextLeader")]
    [InlineData("mcsVisibilityGroups")]
    [InlineData("mcsEditPoint")]
    [InlineData("mcsEditPointNumber")]
    [InlineData("mcsExportBackground")]
    [InlineData("mcsExportPoints")]
    [InlineData("mcsInsertPointsDynamic")]
    [InlineData("mcsInsertPointsQ1")]
    [InlineData("mcsInsertPointsQ2")]
    [InlineData("mcsInsertPointsQ3")]
    [InlineData("mcsInsertPointsQ4")]
    [InlineData("mcsSettings")]
    [InlineData("mcsUpdateModel")]
    [InlineData("mcsVisibility")]
    public void CommandWithoutItsScriptReportsItAndFails(string name)
    {
        var host = Load();
        // Cleared again after loading, so the greeting does not precede the failure message when
        // the whole history text is compared.
        RhinoApp.ClearCommandHistoryWindow();

        var result = host.RunCommand(name);

        Assert.Equal(Result.Failure, result);
        Assert.Equal($"The script code for {name} could not be retrieved from the plugin resources.", RhinoApp.CommandHistoryWindowText);
    }
}
