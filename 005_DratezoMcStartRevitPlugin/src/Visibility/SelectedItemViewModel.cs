/*
 * Wraps one model item with a caller-supplied description and a Selected flag that starts true.
 * Setting the flag raises change notification and clears any validation error recorded for that
 * property.
 */
using Dratezo.Shared.MVVM;
using System;

namespace Dratezo.McStart.RevitPlugin.Visibility
{
    public class SelectedItemViewModel<T> : ViewModelBase<T>
    {
        /// <summary>
        /// Evaluated each time Description is read, so the text follows the model's current state.
        /// </summary>
        private readonly Func<T, string> descriptionFunc;

        private bool selected = true;

        public SelectedItemViewModel(T model, Func<T, string> descriptionFunc)
        {
            Model = model;
            this.descriptionFunc = descriptionFunc;
        }

        public string Description => descriptionFunc.Invoke(Model);

        public virtual bool Selected
        {
            get => selected;
            set
            {
                selected = value;
                OnPropertyChanged(nameof(Selected));
                RemoveModelError(nameof(Selected));
            }
        }
    }
}
