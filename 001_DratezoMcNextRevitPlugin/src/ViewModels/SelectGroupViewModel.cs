/*
 * Backs a page where the user picks a source point group. It lists the model's groups and
 * preselects the first one when the model has no selection yet, storing every choice straight into
 * the model. AfterSelectCommand can run only while a group is selected. It reloads that group's
 * points from the Revit document and writes the points, the lowest sortable number and the group
 * name back into the model. EditGroup and DeleteGroup both read and write one flag, so setting
 * either raises change notices for both.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.Shared;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;
using System.Windows.Input;

namespace Dratezo.McNext.RevitPlugin.ViewModels
{
    public class SelectGroupViewModel : PageViewModelBase<ISourceGroup>
    {
        /// <summary>
        /// Filled once at construction from the model's groups, so later changes to Model.Groups do
        /// not show up in this collection.
        /// </summary>
        readonly ObservableCollection<PointGroup> groups;
        /// <summary>
        /// One flag backs both options: EditGroup returns it as is and DeleteGroup returns its
        /// negation. The page starts in edit mode.
        /// </summary>
        bool editGroup = true;

        public SelectGroupViewModel(ISourceGroup model, Document document, UnitKind units, RevitApplication revitApplication) : base(model)
        {
            groups = new ObservableCollection<PointGroup>(this.Model.Groups);
            // A default is set only when the model holds no selection, so a group already stored
            // in the model is kept. The SourceGroup setter used here also raises AllowNext.
            if (this.SourceGroup == null && this.groups.Count > 0)
            {
                this.SourceGroup = this.groups.FirstOrDefault();
            }

            this.AfterSelectCommand = new DelegateCommand(x =>
            {
                // The group is looked up again in the document by its name; the listed PointGroup
                // instance only supplies that name.
                var loadedGroup = PointGroup.FromDocument(
                    document,
                    units,
                    revitApplication,
                    this.SourceGroup.Name,
                    1,
                    null);
                // Only the values of the loaded point collection are kept as the model's point
                // list.
                model.Points = loadedGroup.Points.Select(y => y.Value).ToList();
                // Example: loaded points with sortable integers 12, 7 and 30 give a StartNumber of
                // 7. An empty group gives 0, because Min on an empty sequence would throw.
                model.StartNumber = loadedGroup.Points.Count > 0 ? loadedGroup.Points.Values.Min(y => y.SortableContiguousInteger) : 0;
                model.GroupName = this.SourceGroup.Name;
            },
            x => this.AllowNext);
        }

        public ICommand AfterSelectCommand { get; private set; }

        public bool AllowNext
        {
            get
            {
                // Used as the command's can-execute test. The SourceGroup setter raises this
                // property so that bound buttons re-check it.
                return this.SourceGroup != null;
            }
        }

        public bool DeleteGroup
        {
            get
            {
                return !this.editGroup;
            }
            set
            {
                this.editGroup = !value;
                // Both setters clear the error stored under EditGroup, because they change the
                // same flag.
                this.RemoveModelError("EditGroup");
                this.OnPropertyChanged("EditGroup");
                this.OnPropertyChanged("DeleteGroup");
            }
        }

        public bool EditGroup
        {
            get
            {
                return this.editGroup;
            }
            set
            {
                this.editGroup = value;
                this.RemoveModelError("EditGroup");
                this.OnPropertyChanged("EditGroup");
                this.OnPropertyChanged("DeleteGroup");
            }
        }

        public ObservableCollection<PointGroup> Groups
        {
            get
            {
                return this.groups;
            }
        }

        public PointGroup SourceGroup
        {
            get
            {
                return this.Model.SourceGroup;
            }
            set
            {
                this.Model.SourceGroup = value;
                this.OnPropertyChanged("SourceGroup");
                this.OnPropertyChanged("AllowNext");
            }
        }
    }
}
