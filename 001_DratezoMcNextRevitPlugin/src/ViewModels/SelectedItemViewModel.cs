using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.Shared;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;
using System;

namespace Dratezo.McNext.RevitPlugin.ViewModels
{
	/// <summary>
	/// Provides an option stored item which can be selected by the user.
	/// </summary>
	public class SelectedItemViewModel<T> : ViewModelBase<T>
	{
		// Storage for read only description property.
		private readonly Func<T, string> descriptionFunc;

		// Storage for selected property.
		private bool selected = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="SelectedItemViewModel{T}"/> class.
		/// </summary>
		/// <param name="model">The model stored in the view model.</param>
		/// <param name="descriptionFunc">The function to retrieve the model description.</param>
		public SelectedItemViewModel(T model, Func<T, string> descriptionFunc)
		{
			// The model is stored as given. The description function runs on every read of
			// Description, so the text follows later changes to the model.
			Model = model;
			this.descriptionFunc = descriptionFunc;
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		public string Description => descriptionFunc(Model);

		/// <summary>
		/// Gets or sets a value indicating whether the item has been selected.
		/// </summary>
		public virtual bool Selected
		{
			get => selected;

			set
			{
				// Items start selected. The change is raised even when the value is the same, and
				// any Selected error is cleared after it.
				selected = value;

				OnPropertyChanged(nameof(Selected));
				RemoveModelError(nameof(Selected));
			}
		}
	}
}
