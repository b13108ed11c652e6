/*
 * Turns the three group lists into selectable rows for the visibility dialog, each seeded from the
 * current hidden state of its elements in a given view. It also exposes commands that set row
 * flags and raise a close request. Each row keeps its group as Model, which the close handler
 * later reads to find the elements to hide or show. Nothing in the document changes here.
 */
namespace Dratezo.McNext.RevitPlugin.Visibility
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Dratezo.McNext.RevitPlugin.Deviations;
    using Dratezo.McNext.RevitPlugin.Markers;
    using Dratezo.McNext.RevitPlugin.ViewModels;
    using Dratezo.Shared.MVVM;
    using Dratezo.Shared.Points;
    using Dratezo.Shared.Tags;

    public class VisibilityViewModel : ViewModelBase<VisibilityModel>
    {
        public VisibilityViewModel(IEnumerable<PointGroup> pointGroups, IEnumerable<DeviationGroup> deviationGroups, IEnumerable<MarkerGroup> markerGroups, View view)
        {
            // The original groups are kept in the model alongside the row collections built below.
            this.Model = new VisibilityModel(pointGroups, deviationGroups, markerGroups);

            this.PointGroups = new ObservableCollection<TagSelectedItemViewModel<PointGroup>>();
            this.DeviationGroups = new ObservableCollection<TagSelectedItemViewModel<DeviationGroup>>();
            this.MarkerGroups = new ObservableCollection<SelectedItemViewModel<MarkerGroup>>();

            foreach (var pointGroup in pointGroups)
            {
                // Tags are looked up once per group by its name and reused for both flags below.
                var tags = Tag.FromDocument(view, view.Document, pointGroup.Name);
                var pointGroupViewModel = new TagSelectedItemViewModel<PointGroup>(pointGroup, x => x.Name);
                // Selected is true only when no point is hidden; for example, four points with one
                // hidden give false. An empty group gives true, because All is true on an empty
                // sequence.
                pointGroupViewModel.Selected = pointGroup.Points.All(x => !x.Value.Instance.IsHidden(view));
                // TagVisible needs at least one tag and none hidden, so a group without tags
                // starts with TagVisible and HasTags both false.
                pointGroupViewModel.TagVisible = tags.Any() && tags.All(x => !x.Instance.IsHidden(view));
                pointGroupViewModel.HasTags = tags.Any();
                this.PointGroups.Add(pointGroupViewModel);
            }
            foreach (var deviationGroup in deviationGroups)
            {
                // Deviation tags are looked up by the deviation elements' ids, the same way the
                // command finds them when applying changes.
                var ids = deviationGroup.Deviations.Values.Select(d => d.Instance.Id).ToList<ElementId>();
                var tags = Tag.FromDocument(view, view.Document, ids);
                var deviationGroupViewModel = new TagSelectedItemViewModel<DeviationGroup>(deviationGroup, x => x.Name);
                // Same all-visible rule as for points: one hidden deviation clears the row, and an
                // empty group starts selected.
                deviationGroupViewModel.Selected = deviationGroup.Deviations.All(x => !x.Value.Instance.IsHidden(view));
                deviationGroupViewModel.TagVisible = tags.Any() && tags.All(x => !x.Instance.IsHidden(view));
                deviationGroupViewModel.HasTags = tags.Any();
                this.DeviationGroups.Add(deviationGroupViewModel);
            }
            foreach (var markerGroup in markerGroups)
            {
                // Marker rows are labelled with the symbol's name and carry no tag flags.
                var markerGroupViewModel = new SelectedItemViewModel<MarkerGroup>(markerGroup, x => x.Symbol.Name);
                markerGroupViewModel.Selected = markerGroup.Markers.All(x => !x.IsHidden(view));
                this.MarkerGroups.Add(markerGroupViewModel);
            }


            // The single-row commands change only the Selected flag of SelectedPointGroup; their
            // can-execute predicate is false while no row is selected.
            this.SelectPointGroupsCommand = new DelegateCommand(
                _ => this.SelectedPointGroup.Selected = true,
                _ => this.SelectedPointGroup != null);
            this.UnselectPointGroupsCommand = new DelegateCommand(
                _ => this.SelectedPointGroup.Selected = false,
                _ => this.SelectedPointGroup != null);
            // Select all and unselect all set Selected on every row, leave TagVisible as it is,
            // and cannot execute on an empty list.
            this.SelectAllPointGroupsCommand = new DelegateCommand(
                _ => { foreach (TagSelectedItemViewModel<PointGroup> pointGroup in this.PointGroups) { pointGroup.Selected = true; } },
                _ => this.PointGroups.Any());
            this.UnselectAllPointGroupsCommand = new DelegateCommand(
                _ => { foreach (TagSelectedItemViewModel<PointGroup> pointGroup in this.PointGroups) { pointGroup.Selected = false; } },
                _ => this.PointGroups.Any());


            // Deviation commands mirror the point commands, acting on SelectedDeviationGroup and
            // the deviation rows.
            this.SelectDeviationGroupsCommand = new DelegateCommand(
                _ => this.SelectedDeviationGroup.Selected = true,
                _ => this.SelectedDeviationGroup != null);
            this.UnselectDeviationGroupsCommand = new DelegateCommand(
                _ => this.SelectedDeviationGroup.Selected = false,
                _ => this.SelectedDeviationGroup != null);
            this.SelectAllDeviationGroupsCommand = new DelegateCommand(
                _ => { foreach (TagSelectedItemViewModel<DeviationGroup> deviationGroup in this.DeviationGroups) { deviationGroup.Selected = true; } },
                _ => this.DeviationGroups.Any());
            this.UnselectAllDeviationGroupsCommand = new DelegateCommand(
                _ => { foreach (TagSelectedItemViewModel<DeviationGroup> deviationGroup in this.DeviationGroups) { deviationGroup.Selected = false; } },
                _ => this.DeviationGroups.Any());


            // Marker commands mirror the point commands on the marker rows.
            this.SelectMarkerGroupsCommand = new DelegateCommand(
                _ => this.SelectedMarkerGroup.Selected = true,
                _ => this.SelectedMarkerGroup != null);
            this.UnselectMarkerGroupsCommand = new DelegateCommand(
                _ => this.SelectedMarkerGroup.Selected = false,
                _ => this.SelectedMarkerGroup != null);
            this.SelectAllMarkerGroupsCommand = new DelegateCommand(
                _ => { foreach (SelectedItemViewModel<MarkerGroup> markerGroup in this.MarkerGroups) { markerGroup.Selected = true; } },
                _ => this.MarkerGroups.Any());
            this.UnselectAllMarkerGroupsCommand = new DelegateCommand(
                _ => { foreach (SelectedItemViewModel<MarkerGroup> markerGroup in this.MarkerGroups) { markerGroup.Selected = false; } },
                _ => this.MarkerGroups.Any());

            // Save raises the close request with false, so the handler applies the flags; it is
            // enabled only while the IDataErrorInfo Error text is null or empty.
            this.SaveCommand = new DelegateCommand(
                param =>
                {
                    this.OnRequestClose(false);
                },
                param => string.IsNullOrEmpty(((IDataErrorInfo)this).Error));
            // Close has no can-execute predicate and passes true where Save passes false.
            this.CloseCommand = new DelegateCommand(param => this.OnRequestClose(true));
        }

        public ObservableCollection<TagSelectedItemViewModel<PointGroup>> PointGroups { get; }

        public ObservableCollection<TagSelectedItemViewModel<DeviationGroup>> DeviationGroups { get; }

        public ObservableCollection<SelectedItemViewModel<MarkerGroup>> MarkerGroups { get; }

        /// <summary>
        /// These hold the rows that the single-row commands act on; a null value disables those
        /// commands.
        /// </summary>
        public TagSelectedItemViewModel<PointGroup> SelectedPointGroup { get; set; }

        public TagSelectedItemViewModel<DeviationGroup> SelectedDeviationGroup { get; set; }

        public SelectedItemViewModel<MarkerGroup> SelectedMarkerGroup { get; set; }

        public ICommand SelectPointGroupsCommand { get; private set; }

        public ICommand UnselectPointGroupsCommand { get; private set; }

        public ICommand SelectAllPointGroupsCommand { get; private set; }

        public ICommand UnselectAllPointGroupsCommand { get; private set; }

        public ICommand SelectDeviationGroupsCommand { get; private set; }

        public ICommand UnselectDeviationGroupsCommand { get; private set; }

        public ICommand SelectAllDeviationGroupsCommand { get; private set; }

        public ICommand UnselectAllDeviationGroupsCommand { get; private set; }

        public ICommand SelectMarkerGroupsCommand { get; private set; }

        public ICommand UnselectMarkerGroupsCommand { get; private set; }

        public ICommand SelectAllMarkerGroupsCommand { get; private set; }

        public ICommand UnselectAllMarkerGroupsCommand { get; private set; }

        public ICommand CloseCommand { get; private set; }

        public ICommand SaveCommand { get; private set; }
    }
}
