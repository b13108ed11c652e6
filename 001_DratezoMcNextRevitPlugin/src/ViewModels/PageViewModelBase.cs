/*
 * Base for wizard page view models. It sets the model and takes a copy of the model's current
 * points as an undo snapshot; derived pages read that copy through UndoPoints and replace it by
 * overriding UpdateUndoStepSource.
 */
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.Shared.MVVM;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Dratezo.Shared.Points;

namespace Dratezo.McNext.RevitPlugin.ViewModels
{
    public class PageViewModelBase<T> : ViewModelBase<T>, IPageViewModel where T : IWizardModel
    {
        public PageViewModelBase(T model)
        {
            Model = model;
            // This virtual call runs any override before the derived constructor body, so the
            // override sees only state that has been set by this point.
            UpdateUndoStepSource(model.Points);
        }

        protected ReadOnlyCollection<Point> UndoPoints
        {
            get
            {
                // Each read wraps the list in a new read-only view; the points themselves are not
                // copied.
                return new ReadOnlyCollection<Point>(undoPoints);
            }
        }
        private List<Point> undoPoints;

        public virtual void UpdateUndoStepSource(IEnumerable<Point> points)
        {
            // The sequence is copied into a new list, and null becomes an empty list, so
            // UndoPoints never wraps null.
            this.undoPoints = (points != null) 
                ? new List<Point>(points) 
                : new List<Point>();
        }

    }
}
