/*
 * Page view models receive the current points through UpdateUndoStepSource before the page is
 * shown.
 */
using System.Collections.Generic;

using Dratezo.Shared.Points;

namespace Dratezo.McNext.RevitPlugin.ViewModels
{
    public interface IPageViewModel
    {
        void UpdateUndoStepSource(IEnumerable<Point> points);
    }
}
