// Plain stand-in for the Revit API, namespace Autodesk.Revit.UI.Events. Revit is the host and is not
// rebuilt: the event arguments the built code reads; a host raises the events through
// UIControlledApplication.RaiseViewActivated and RaiseIdling.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events
{
    public partial class ViewActivatedEventArgs : EventArgs
    {
        public ViewActivatedEventArgs(View currentActiveView, View previousActiveView)
        {
            CurrentActiveView = currentActiveView;
            PreviousActiveView = previousActiveView;
        }

        public View CurrentActiveView { get; }

        public View PreviousActiveView { get; }

        public Document Document => CurrentActiveView?.Document;
    }

    public partial class IdlingEventArgs : EventArgs
    {
    }
}
