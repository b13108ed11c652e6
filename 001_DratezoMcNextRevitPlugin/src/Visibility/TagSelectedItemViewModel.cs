using System;
using Dratezo.McNext.RevitPlugin.ViewModels;

namespace Dratezo.McNext.RevitPlugin.Visibility
{
    /// <summary>
    /// Keeps the rule that a visible tag implies a selected group. Showing a tag selects the group,
    /// and deselecting the group hides its tag. The two setters recurse at most one level, because
    /// each only calls the other with the value that does not call back.
    /// </summary>
    public class TagSelectedItemViewModel<T> : SelectedItemViewModel<T>
    {
        private bool tagVisible = true;

        public TagSelectedItemViewModel(T model, Func<T, string> descriptionFunc) : base(model, descriptionFunc)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the group has any labels at all.
        /// </summary>
        public bool HasTags { get; set; }

        public bool TagVisible
        {
            get => tagVisible;
            set
            {
                tagVisible = value;
                if (value)
                {
                    Selected = true;
                }
                OnPropertyChanged(nameof(TagVisible));
                RemoveModelError(nameof(TagVisible));
            }
        }

        public override bool Selected
        {
            get => base.Selected;
            set
            {
                base.Selected = value;
                if (!value)
                {
                    TagVisible = false;
                }
            }
        }
    }
}
