/*
 * Shows the model's points as a checklist. UpdateUndoStepSource takes the points snapshot, sorts
 * it by prefix and then number, and wraps each point in a selectable item whose changes refresh
 * the count and the all-selected state. DoSelection replaces the model's points with the checked
 * items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.Shared.MVVM;
using System.Windows.Input;
using Dratezo.Shared.Points;

namespace Dratezo.McNext.RevitPlugin.ViewModels
{
    public class PointSelectionViewModel : PageViewModelBase<IWizardModel>
    {
        private ObservableCollection<SelectedItemViewModel<Point>> selectedPoints;
 
        public PointSelectionViewModel(IWizardModel model)
            : base(model)
        {
            DoSelection = 
                new DelegateCommand(commandData =>
                {
                    // Nothing happens when the model has no points. Otherwise the model list
                    // becomes the checked items in display order, so unchecking every item leaves
                    // an empty list.
                    if (Model.Points.Count > 0)
                    {
                        Model.Points = selectedPoints.Where(x => x.Selected)
                            .Select(x => x.Model).ToList();
                    }
                });
        }

        public bool AllSelected
        {
            // Returns true for an empty list, because All over no items is true.
            get { return selectedPoints.All(x => x.Selected); }
            set
            {
                foreach (SelectedItemViewModel<Point> selectedPoint in selectedPoints)
                {
                    selectedPoint.Selected = value;
                }
                OnPropertyChanged("SelectedPointCount");
                OnPropertyChanged("AllSelected");
            }
        }

        public ICommand DoSelection { get; private set; }

        public int SelectedPointCount
        {
            get { return selectedPoints.Count(x => x.Selected); }
        }

        public ObservableCollection<SelectedItemViewModel<Point>> SelectedPoints
        {
            get { return selectedPoints; }
        }

        public override void UpdateUndoStepSource(IEnumerable<Point> points)
        {
            // Runs first so that UndoPoints already holds the new snapshot when the items are
            // rebuilt from it.
            base.UpdateUndoStepSource(points);

            // Remove all event listener of current collection
            if (selectedPoints != null)
            {
                foreach (SelectedItemViewModel<Point> selectedPoint in selectedPoints)
                {
                    selectedPoint.ResetSubscriptions();
                }
            }

            // Sorts by Prefix and then by Number; each item is labelled with the point's
            // Description through the selector passed in.
            var selected = UndoPoints
                .OrderBy(x => x.Prefix)
                .ThenBy(x => x.Number)
                .Select(x => new SelectedItemViewModel<Point>(x,
                    y => y.Description));
            
            selectedPoints = new ObservableCollection<SelectedItemViewModel<Point>>();
            foreach (var point in selected)
            {
                // Any change on an item refreshes the count and all-selected bindings.
                point.PropertyChanged +=
                    (c, d) =>
                    {
                        OnPropertyChanged("SelectedPointCount");
                        OnPropertyChanged("AllSelected");
                    };
                selectedPoints.Add(point);
            }
            // The collection itself is a new instance, so SelectedPoints is raised as well as the
            // two derived values.
            OnPropertyChanged("SelectedPoints");
            OnPropertyChanged("SelectedPointCount");
            OnPropertyChanged("AllSelected");
        }
    }
}
