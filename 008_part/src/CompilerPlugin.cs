/*
 * Plug-in class for the commands in this assembly. On load it prints a fixed greeting and reports
 * success. LoadLibraries, called at the start of each command run, sets a static flag on its first
 * call and returns immediately on every later call.
 */
using System.Resources;
using System.Security.Cryptography;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Rhino.Runtime;
using Rhino.DocObjects.Tables;

using ScriptCommand = Rhino.Commands.Command;
using RhinoMath = Rhino.RhinoMath;

// You must include a public parameterless constructor.
public class CompilerPlugin : PlugIn
{
    #region "Compiler generated code"
    /// <summary>
    /// Static, so it is shared by every command for the life of the process. It is set on the first
    /// LoadLibraries call and never cleared.
    /// </summary>
    private static bool librariesLoaded = false;
    protected override LoadReturnCode OnLoad(ref string errorMessage)
    {
      string message = "MC Start 2018";
      // output a greeting if available
      if (!string.IsNullOrEmpty(message))
        RhinoApp.WriteLine(message);

      return LoadReturnCode.Success;
    }
    internal static void LoadLibraries()
    {
      if (librariesLoaded) return;
      librariesLoaded = true;
        }
    #endregion "Compiler generated code"
}
