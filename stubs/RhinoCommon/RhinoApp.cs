// Stand-in for Rhino: the command line. Written lines are kept as the command history, which callers can read.
using System;
using System.Collections.Generic;
using Rhino.Runtime;

namespace Rhino
{
    public static class RhinoApp
    {
        private static readonly List<string> history = new List<string>();

        /// <summary>All lines written since the last clear, one per line.</summary>
        public static string CommandHistoryWindowText
        {
            get { return string.Join(Environment.NewLine, history); }
        }

        public static void ClearCommandHistoryWindow()
        {
            history.Clear();
        }

        public static void WriteLine(string message)
        {
            history.Add(message);
        }

        public static void WriteLine(string format, object arg0)
        {
            history.Add(string.Format(format, arg0));
        }

        /// <summary>
        /// Runs the first command of the script (dash and underscore prefixes stripped) among the
        /// host's loaded commands; false when no such command is loaded or it does not succeed.
        /// </summary>
        public static bool RunScript(string script, bool echo)
        {
            if (echo)
                history.Add(script);
            var name = script.Trim().Split(' ')[0].TrimStart('-', '_');
            var host = RhinoHost.Current;
            return host != null && host.FindCommand(name) != null
                && host.RunCommand(name) == Commands.Result.Success;
        }
    }
}
