// Plain stand-in for the Revit API, namespace Autodesk.Revit.Exceptions. Revit is the host and is not
// rebuilt: the exceptions the built code catches or the stand-in throws.
namespace Autodesk.Revit.Exceptions
{
    public partial class ApplicationException : System.ApplicationException
    {
        public ApplicationException(string message)
            : base(message)
        {
        }
    }

    public partial class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException(string message)
            : base(message)
        {
        }
    }

    public partial class ArgumentException : ApplicationException
    {
        public ArgumentException(string message)
            : base(message)
        {
        }
    }

    /// <summary>Thrown when the user cancels a prompt (presses Escape).</summary>
    public partial class OperationCanceledException : ApplicationException
    {
        public OperationCanceledException(string message)
            : base(message)
        {
        }
    }
}
