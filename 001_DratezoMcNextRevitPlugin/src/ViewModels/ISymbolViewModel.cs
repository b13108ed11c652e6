/*
 * Bindable symbol picker with change notification: the selected symbol and an observable list of
 * available symbols.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

using Dratezo.Shared.Points;

namespace Dratezo.McNext.RevitPlugin.ViewModels
{
    public interface ISymbolViewModel : INotifyPropertyChanged
    {
        Symbol Symbol { get; set; }

        ObservableCollection<Symbol> Symbols { get; }
    }
}
