/*
 * Lets the user choose or add a point group. Groups wraps a copy of the model's group list in an
 * observable collection, and items added to it are appended to the model list. A second collection
 * handler moves GroupName to the item at the changed index, and AllowNext depends on GroupName
 * being non-blank.
 */
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.Shared.MVVM;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Dratezo.Shared.Points;

namespace Dratezo.McNext.RevitPlugin.ViewModels
{
    public class GroupsViewModel : PageViewModelBase<IGroups>
    {
        private readonly ObservableCollection<PointGroup> groups;
        private string groupToAdd = string.Empty;

        public GroupsViewModel(IGroups model)
            : base(model)
        {
            // The observable collection starts as a copy of Model.Groups. Only Add actions are
            // pushed back to the model, so a removal here leaves the model list unchanged.
            groups = new ObservableCollection<PointGroup>(Model.Groups);
            groups.CollectionChanged +=
                (sender, e) =>
                {
                    if (e.Action == NotifyCollectionChangedAction.Add)
                    {
                        Model.Groups.AddRange(e.NewItems.Cast<PointGroup>());
                    }
                };
            groups.CollectionChanged +=
                (sender, args) =>
                {
                    if (groups.Count == 0)
                    {
                        return;
                    }

                    // After an add, NewStartingIndex points at the new item, so adding a group
                    // also makes it the chosen one. Otherwise OldStartingIndex is used when it is
                    // still in range, and an empty collection leaves GroupName as it was.
                    if (args.NewStartingIndex >= 0 && args.NewStartingIndex < groups.Count)
                    {
                        GroupName = groups[args.NewStartingIndex].Name;
                    }
                    else if (args.OldStartingIndex >= 0 && args.OldStartingIndex < groups.Count)
                    {
                        GroupName = groups[args.OldStartingIndex].Name;
                    }
                };
            
            // Reassigning the current name runs the setter, which raises the GroupName and
            // AllowNext notifications; an ArgumentNullException thrown by that assignment is
            // ignored so construction continues.
            try { GroupName = GroupName; }
            catch (System.ArgumentNullException) { }

            AddGroupCommand =
                new DelegateCommand(
                    x =>
                    {
                        // Adding to Groups fires both collection handlers, which append the group
                        // to the model and select it as GroupName; the input is cleared
                        // afterwards.
                        GroupToAdd = groupToAdd;
                        var group = new PointGroup(GroupToAdd, 1);
                        Groups.Add(group);
                        GroupToAdd = string.Empty;
                    },
                    x => !string.IsNullOrWhiteSpace(GroupToAdd) &&
                         !Groups.Any(y => y.Name.ToLower() == GroupToAdd.ToLower()));
        }
        
        public ICommand AddGroupCommand { get; private set; }

        public bool AllowNext
        {
            get { return !string.IsNullOrWhiteSpace(GroupName); }
        }

        public string GroupName 
        {
            get { return Model.GroupName; }
            set
            {
                Model.GroupName = value;
                OnPropertyChanged("GroupName");
                OnPropertyChanged("AllowNext");
            }
        }

        public string GroupToAdd 
        {
            get { return groupToAdd; }
            set
            {
                groupToAdd = value;
                OnPropertyChanged("GroupToAdd");
            }
        }

        public ObservableCollection<PointGroup> Groups
        {
            get { return groups; }
        }

        public System.Windows.Media.ImageSource NoteImage
        {
            get
            {
                var uri = new System.Uri(string.Format("pack://application:,,,/{0};component/Images/Note.png", Assembly.GetExecutingAssembly().GetName().Name));
                return new System.Windows.Media.Imaging.BitmapImage(uri);
            }
        }
    }
}
