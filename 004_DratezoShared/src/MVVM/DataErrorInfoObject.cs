using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dratezo.Shared.Properties;

namespace Dratezo.Shared.MVVM
{
    /// <summary>
    /// Presents a base implementation of the <see cref="IDataErrorInfo" /> interface.
    /// </summary>
    public class DataErrorInfoObject : IDataErrorInfo
    {
        /// <summary>
        /// Gets the accumulated error in this instance.
        /// This property can only be overriden by derived instances.
        /// </summary>
        public virtual string Error
        {
            get
            {
                // Non-empty whenever any property has an error, but it carries the generic text
                // rather than the stored messages.
                return errors.Any() ? Resources.ValidationError : string.Empty;
            }
        }

        /// <summary>
        /// Gets the error message for the property implemented by <paramref name="columnName" />.
        /// This property can only be overriden by derived instances.
        /// </summary>
        public virtual string this[string columnName]
        {
            get
            {
                // Unknown or error-free properties return an empty string, which WPF treats as
                // valid.
                if (!errors.ContainsKey(columnName))
                {
                    return string.Empty;
                }

                return errors[columnName];
            }
        }

        /// <summary>
        /// Adds the given <paramref name="error" /> to the given <paramref name="propertyName" />.
        /// </summary>
        protected void AddModelError(string propertyName, string error)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            // An empty message would read as no error, so errors are cleared through
            // RemoveModelError instead.
            if (string.IsNullOrWhiteSpace(error))
            {
                throw new ArgumentNullException(nameof(error));
            }

            // One error per property. A newer message replaces the older one.
            if (errors.ContainsKey(propertyName))
            {
                errors[propertyName] = error;
                return;
            }

            errors.Add(propertyName, error);
        }

        /// <summary>
        /// Removes any error on the given <paramref name="propertyName" />.
        /// </summary>
        protected void RemoveModelError(string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            // Removing a property without an error is a no-op.
            if (errors.ContainsKey(propertyName))
            {
                errors.Remove(propertyName);
            }
        }

        private readonly Dictionary<string, string> errors = new Dictionary<string, string>();
    }
}
