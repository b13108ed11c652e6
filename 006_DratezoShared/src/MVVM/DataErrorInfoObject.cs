namespace Dratezo.Shared.MVVM
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// Keeps at most one message per property name; keys are matched case-sensitively, exactly as
    /// the binding passes them.
    /// </summary>
    public class DataErrorInfoObject : IDataErrorInfo
    {
        /// <summary>
        /// Collection of validation errors.
        /// </summary>
        private readonly Dictionary<string, string> errors = new Dictionary<string, string>();

        /// <summary>
        /// Gets a message that describes any validation errors.
        /// </summary>
        public virtual string Error
        {
            get
            {
                // Reports one shared resource message whenever any property has an error, not the
                // messages themselves; empty when there are none.
                if (this.errors.Any())
                {
                    return Properties.Resources.ValidationError;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the description of the validation error.
        /// </summary>
        /// <param name="columnName">Name of the property with the error.</param>
        /// <returns>Validation error if any, string empty otherwise.</returns>
        public virtual string this[string columnName]
        {
            get
            {
                // A null column name throws from the dictionary lookup; an unknown name yields an
                // empty string.
                if (this.errors.ContainsKey(columnName))
                {
                    return this.errors[columnName];
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Add an error to specific property if invalid.
        /// </summary>
        /// <param name="propertyName">Name of the property to add the error.</param>
        /// <param name="error">Error to add.</param>
        protected void AddModelError(string propertyName, string error)
        {
            // Whitespace-only names and messages are rejected too, always with
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            if (string.IsNullOrWhiteSpace(error))
            {
                throw new ArgumentNullException(nameof(error));
            }

            // A second error for the same property replaces the first.
            if (this.errors.ContainsKey(propertyName))
            {
                this.errors[propertyName] = error;
            }
            else
            {
                this.errors.Add(propertyName, error);
            }
        }

        /// <summary>
        /// Removes a error from error list if exists.
        /// </summary>
        /// <param name="propertyName">Name of the property to remove the error.</param>
        protected void RemoveModelError(string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            // Removing a property that has no error does nothing.
            if (this.errors.ContainsKey(propertyName))
            {
                this.errors.Remove(propertyName);
            }
        }
    }
}
