namespace Dratezo.Shared.MVVM
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;

    /// <summary>
    /// Combines its own validation errors with those reported by Model, its own errors taking
    /// precedence.
    /// </summary>
    public class ViewModelBase<T> : DataErrorInfoObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when any property is modified on the view model.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Requesting a close from the view.
        /// </summary>
        public event EventHandler<CancelEventArgs> RequestClose;
        
        /// <summary>
        /// Gets a message that describes any validation errors.
        /// </summary>
        public override string Error
        {
            get
            {
                // Its own errors win and are summarised by the shared message; only when there are
                // none is the model's Error passed through.
                if (!string.IsNullOrEmpty(base.Error))
                {
                    return Dratezo.Shared.Properties.Resources.ValidationError;
                }

                // A null Model, or one not implementing IDataErrorInfo, adds no errors.
                var dataErrorInfo = this.Model as IDataErrorInfo;

                if (dataErrorInfo != null)
                {
                    return dataErrorInfo.Error;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the view model's model. Used to expose the underling data.
        /// </summary>
        public T Model { get; protected set; }

        /// <summary>
        /// Gets the description of the validation error.
        /// </summary>
        /// <param name="columnName">Name of the property with the error.</param>
        /// <returns>Validation error if any, string empty otherwise.</returns>
        public override string this[string columnName]
        {
            get
            {
                // For each property, an error added on this view model hides any error the model
                // reports under the same name.
                if (!string.IsNullOrEmpty(base[columnName]))
                {
                    return base[columnName];
                }

                var dataErrorInfo = this.Model as IDataErrorInfo;

                if (dataErrorInfo != null)
                {
                    return dataErrorInfo[columnName];
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Drops every PropertyChanged subscriber at once; RequestClose handlers are kept.
        /// </summary>
        public void ResetSubscriptions()
        {
            this.PropertyChanged = null;
        }

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // In DEBUG builds an unknown name throws here before any handler runs; in other builds
            // the call is removed entirely.
            this.VerifyPropertyName(propertyName);
            // Copying to a local means the null check and the call use the same delegate, even if
            // a handler unsubscribes on another thread in between.
            var handler = this.PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises the RequestClose event.
        /// </summary>
        /// <param name="canceled">true if close request should be canceled; otherwise, false.</param>
        protected void OnRequestClose(bool canceled)
        {
            var handler = this.RequestClose;

            if (handler != null)
            {
                // Handlers receive canceled as the initial Cancel value.
                handler(this, new CancelEventArgs(canceled));
            }
        }

        /// <summary>
        /// Warns the developer if this object does not have a public property with the specified name,
        /// this only act active on DEBUG builds.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        private void VerifyPropertyName(string propertyName)
        {
            // Looks up public properties through TypeDescriptor, so the name must match the
            // declared property exactly.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                throw new System.ArgumentOutOfRangeException(nameof(propertyName), propertyName, string.Format("Invalid property name: {0}", propertyName));
            }
        }
    }
}
