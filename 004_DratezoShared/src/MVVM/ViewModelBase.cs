using System;
using System.ComponentModel;
using System.Diagnostics;
using Dratezo.Shared.Properties;

namespace Dratezo.Shared.MVVM
{
    /// <summary>
    /// Presents a base class to implement the MVVM design pattern.
    /// </summary>
    public class ViewModelBase<T> : DataErrorInfoObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the accumulated error in this instance.
        /// This property can only be overriden by derived instances.
        /// </summary>
        public override string Error
        {
            get
            {
                // The view model's own errors win and are reported as the generic validation text.
                // The model's error is used only when the view model has none.
                if(!string.IsNullOrEmpty(base.Error))
                    return Resources.ValidationError;

                if(Model is IDataErrorInfo member)
                    return member.Error;

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the internal model instance (in case its needed by the current instance).
        /// </summary>
        public T Model { get; protected set; }

        /// <summary>
        /// Gets the error message for the property implemented by <paramref name="columnName" />.
        /// This property can only be overriden by derived instances.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                // For each property the view model's message takes precedence over the model's.
                if(!string.IsNullOrEmpty(base[columnName]))
                    return base[columnName];

                if(Model is IDataErrorInfo mvvmModel)
                    return mvvmModel[columnName];

                return string.Empty;
            }
        }

        /// <summary>
        /// Occurs when a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when the consumer requests to close the current window/form.
        /// </summary>
        public event EventHandler<CancelEventArgs> RequestClose;

        /// <summary>
        /// Resets the property changed subscriptions.
        /// </summary>
        public void ResetSubscriptions()
        {
            // Drops every handler, bound views included. Later changes notify nobody until
            // something subscribes again.
            PropertyChanged = null;
        }

        /// <summary>
        /// Sends the property changed event to all its subscribers.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sends the close request event to all its subscribers.
        /// </summary>
        protected void OnRequestClose(bool cancelled)
        {
            // The flag is passed as CancelEventArgs.Cancel.
            RequestClose?.Invoke(this, new CancelEventArgs(cancelled));
        }

        /// <summary>
        /// Calls to this method are compiled only in DEBUG builds. It throws when the name is not a
        /// property known to TypeDescriptor.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        private void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if(TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                throw new ArgumentOutOfRangeException(nameof(propertyName), propertyName, $"Invalid property name: {propertyName}");
            }
        }
    }
}
