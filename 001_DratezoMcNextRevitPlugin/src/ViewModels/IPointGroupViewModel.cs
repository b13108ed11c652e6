/*
 * Bindable group picker with change notification. It exposes the selected group, an observable
 * list of groups, a name to add, and the command that adds it.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

using Dratezo.Shared.Points;

namespace Dratezo.McNext.RevitPlugin.ViewModels
{
    public interface IPointGroupViewModel : INotifyPropertyChanged
    {
        ICommand AddGroupCommand { get; }

        PointGroup Group { get; set; }

        string GroupToAdd { get; set; }

        ObservableCollection<PointGroup> Groups { get; }
    }
}
