/*
 * Lets the user choose points by elevation. Z values are rounded to epsilonZ decimals, duplicates
 * are removed, and the results are listed in ascending order as selectable elevations. DoSelection
 * keeps from the undo snapshot only the points whose rounded Z matches a checked elevation, and
 * writes them to the model.
 */
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.Shared.MVVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Dratezo.Shared.Points;

namespace Dratezo.McNext.RevitPlugin.ViewModels
{
    public class ZSelectionViewModel : PageViewModelBase<IWizardModel>
    {
        /// <summary>
        /// Number of decimal places passed to Math.Round for Z. With a value of 2, Z values of
        /// 3.141 and 3.144 both round to 3.14 and share one elevation entry.
        /// </summary>
        private readonly int epsilonZ;
        private ObservableCollection<ElevationViewModel> selectedElevations;

        public ZSelectionViewModel(IWizardModel model, int epsilonZ)
            : base(model)
        {
            this.epsilonZ = epsilonZ;
            DoSelection = 
                new DelegateCommand(
                    commandData =>
                    {
                        // Filters UndoPoints, not the model's current points, so every selection
                        // starts from the full snapshot. The rounding must match the one used to
                        // build the list, or points would not match their own elevation.
                        model.Points = UndoPoints
                            .Where(p => selectedElevations.Where(x => x.Selected)
                                .Any(x => x.Model == Math.Round(p.Z, epsilonZ, MidpointRounding.AwayFromZero)))
                            .ToList();
                    });
        }
        
        public bool AllSelected
        {
            // Returns true when there are no elevations, because All over an empty collection is
            // true.
            get { return selectedElevations.All(x => x.Selected); }
            set
            {
                foreach (ElevationViewModel elevation in selectedElevations)
                {
                    elevation.Selected = value;
                }
                OnPropertyChanged("AllSelected");
            }
        }

        public ICommand DoSelection { get; private set; }

        public ObservableCollection<ElevationViewModel> SelectedElevations
        {
            get { return selectedElevations; }
        }

        public override void UpdateUndoStepSource(IEnumerable<Point> points)
        {
            // The Collection is new, so it's better to
            // remove all listener from the current collection.
            if (selectedElevations != null)
            {
                foreach (ElevationViewModel elevation in selectedElevations)
                {
                    elevation.ResetSubscriptions();
                }
            }

            // Stores the new snapshot before the elevations are rebuilt from it.
            base.UpdateUndoStepSource(points);
            selectedElevations = new ObservableCollection<ElevationViewModel>();
            // AwayFromZero rounds a midpoint outward; with epsilonZ 2, a Z of 2.125 becomes 2.13,
            // not the banker's-rounding result 2.12.
            foreach (var elevation in UndoPoints
                .Select(x => Math.Round(x.Z, epsilonZ, MidpointRounding.AwayFromZero))
                .Distinct()
                .OrderBy(x => x)
                .Select(x => new ElevationViewModel(x)))
            {
                // Only AllSelected is raised when an elevation changes, because this page shows no
                // count.
                elevation.PropertyChanged += 
                    (c, d) => OnPropertyChanged("AllSelected");
                selectedElevations.Add(elevation);
            }
            // The collection is a new instance, so the binding must be told to pick it up.
            OnPropertyChanged("SelectedElevations");
        }
    }
}
