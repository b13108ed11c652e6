/*
 * View model for the visibility dialog. It wraps each point group in a selectable item whose
 * Selected and TagVisible flags start from the view's current hidden state. It also exposes
 * commands that change one flag or all of them and that close the dialog with or without saving.
 * The command that opened the dialog reads the flags on close.
 */
using Autodesk.Revit.DB;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;
using Dratezo.Shared.Tags;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Dratezo.McStart.RevitPlugin.Visibility
{
    public class VisibilityViewModel : ViewModelBase<VisibilityModel>
    {
        public VisibilityViewModel(IEnumerable<PointGroup> pointGroups, View view)
        {
            Model = new VisibilityModel(pointGroups);

            // Initialize group properties
            PointGroups = new ObservableCollection<TagSelectedItemViewModel<PointGroup>>();

            foreach (var pointGroup in pointGroups)
            {
                var tags = Tag.FromDocument(view, view.Document, pointGroup.Name);

                // Selected is set before TagVisible, and a true TagVisible forces Selected true.
                // So a group whose points are hidden but whose tags all show opens as selected. A
                // group with no points starts selected, because All over an empty set is true,
                // while TagVisible needs at least one tag.
                PointGroups.Add(new TagSelectedItemViewModel<PointGroup>(pointGroup, x => x.Name)
                {
                    Selected = pointGroup.Points.All(x => !x.Value.Instance.IsHidden(view)),
                    TagVisible = tags.Any() && tags.All(x => !x.Instance.IsHidden(view))
                });
            }

            // Acts on the item bound as SelectedPointGroup and stays disabled while no item is
            // selected.
            SelectPointGroupsCommand = new DelegateCommand(x => SelectedPointGroup.Selected = true, x => SelectedPointGroup is not null);

            UnselectPointGroupsCommand = new DelegateCommand(x => SelectedPointGroup.Selected = false, x => SelectedPointGroup is not null);

            SelectAllPointGroupsCommand = new DelegateCommand(x => { foreach (var vm in PointGroups) { vm.Selected = true; } }, x => PointGroups.Any());

            UnselectAllPointGroupsCommand = new DelegateCommand(x => { foreach (var vm in PointGroups) { vm.Selected = false; } }, x => PointGroups.Any());

            // Save stays enabled only while the view model reports no validation error. Save
            // passes false and Close passes true to OnRequestClose; the handler in
            // VisibilityCommand applies changes only when its Cancel flag is false.
            SaveCommand = new DelegateCommand(param => OnRequestClose(false), param => string.IsNullOrEmpty(((IDataErrorInfo)this).Error));

            CloseCommand = new DelegateCommand(param => OnRequestClose(true));
        }

        public ObservableCollection<TagSelectedItemViewModel<PointGroup>> PointGroups { get; }

        public TagSelectedItemViewModel<PointGroup> SelectedPointGroup { get; set; }

        public ICommand SelectPointGroupsCommand { get; }

        public ICommand UnselectPointGroupsCommand { get; }

        public ICommand SelectAllPointGroupsCommand { get; }

        public ICommand UnselectAllPointGroupsCommand { get; }

        public ICommand CloseCommand { get; }

        public ICommand SaveCommand { get; }
    }
}
