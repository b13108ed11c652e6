// Stand-in for Rhino: the base of every command, its result, run mode and style.
using System;

namespace Rhino.Commands
{
    public enum Result
    {
        Success = 0,
        Cancel = 1,
        Nothing = 2,
        Failure = 3,
    }

    public enum RunMode
    {
        Interactive = 0,
        Scripted = 1,
    }

    [Flags]
    public enum Style
    {
        None = 0,
        Hidden = 1,
        ScriptRunner = 2,
        Transparent = 4,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CommandStyleAttribute : Attribute
    {
        public CommandStyleAttribute(Style styles)
        {
            Styles = styles;
        }

        public Style Styles { get; }
    }

    public abstract class Command
    {
        public abstract string EnglishName { get; }

        /// <summary>
        /// Protected internal so RhinoHost can call it; in RhinoCommon it is only protected.
        /// </summary>
        protected internal abstract Result RunCommand(RhinoDoc doc, RunMode mode);
    }
}
