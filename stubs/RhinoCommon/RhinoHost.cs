// Stand-in for Rhino: the host's part. Loads a plug-in assembly (it must carry the assembly Guid Rhino
// requires), creates its PlugIn, calls OnLoad, creates its commands and runs one by English name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Rhino.Commands;
using Rhino.PlugIns;

namespace Rhino.Runtime
{
    public class RhinoHost
    {
        private readonly List<Command> commands = new List<Command>();
        private readonly RhinoDoc doc = new RhinoDoc();

        /// <summary>The host that loaded the last plug-in; RhinoApp.RunScript runs its commands.</summary>
        public static RhinoHost Current { get; private set; }

        public Guid PlugInId { get; private set; }
        public PlugIn PlugIn { get; private set; }
        public IEnumerable<Command> Commands { get { return commands; } }

        /// <summary>Loads the plug-in at <paramref name="path"/>; returns what its OnLoad returned.</summary>
        public LoadReturnCode LoadPlugIn(string path, out string errorMessage)
        {
            var assembly = Assembly.LoadFrom(Path.GetFullPath(path));
            var guid = assembly.GetCustomAttribute<GuidAttribute>();
            if (guid == null)
                throw new BadImageFormatException("A Rhino plug-in assembly needs an assembly-level Guid.", path);
            PlugInId = new Guid(guid.Value);
            var types = assembly.GetTypes().Where(t => !t.IsAbstract).ToList();
            PlugIn = (PlugIn)Activator.CreateInstance(types.Single(t => typeof(PlugIn).IsAssignableFrom(t)));
            Current = this;
            errorMessage = string.Empty;
            var code = PlugIn.OnLoad(ref errorMessage);
            if (code == LoadReturnCode.Success)
                commands.AddRange(types.Where(t => typeof(Command).IsAssignableFrom(t)).Select(t => (Command)Activator.CreateInstance(t)));
            return code;
        }

        public Command FindCommand(string englishName)
        {
            return commands.FirstOrDefault(c => string.Equals(c.EnglishName, englishName, StringComparison.OrdinalIgnoreCase));
        }

        public Result RunCommand(string englishName, RunMode mode = RunMode.Interactive)
        {
            var command = FindCommand(englishName);
            if (command == null)
                throw new ArgumentException("Unknown command: " + englishName, nameof(englishName));
            return command.RunCommand(doc, mode);
        }
    }
}
