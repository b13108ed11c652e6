namespace Dratezo.Shared.Utilities
{
    using System;
    using System.Collections.Generic;
    using Autodesk.Revit.UI;

    /// <summary>
    /// Abstract class serves as the base for the implementation of Autodesk.Revit.UI.IExternalCommand.
    ///     It is used to be able to use a console command with a UI. The caching of one instance
    ///     throughout the AppDomain is a little bit perverted,
    ///     a better way would be to implement a template method and make the base a IExternalCommand.
    /// </summary>
    public abstract class CommandBase
    {
        /// <summary>
        /// The command cache.
        /// </summary>
        private static readonly Dictionary<int, bool> CommandCacheValue = new Dictionary<int, bool>();

        /// <summary>
        /// Clears all cached entries.
        /// </summary>
        public static void Clear()
        {
            // Every access locks the static dictionary itself, because one dictionary is shared by
            // all command types in the AppDomain.
            lock (CommandCacheValue)
            {
                // This drops the cached result of every command type, not only the caller's.
                CommandCacheValue.Clear();
            }
        }

        /// <summary>
        /// Adds the cache entry.
        /// </summary>
        /// <param name="value">The value to add.</param>
        /// <returns>The result.</returns>
        protected bool AddToCache(bool value)
        {
            lock (CommandCacheValue)
            {
                // The key is the hash code of the runtime type, so each derived command holds one
                // entry. Add throws ArgumentException if that type already has one, so call
                // TryGetValue first.
                CommandCacheValue.Add(this.GetType().GetHashCode(), value);
                return value;
            }
        }

        /// <summary>
        /// Gets the cached entry.
        /// </summary>
        /// <param name="value">True if the value was cached; otherwise, false.</param>
        /// <returns>True if the value was cached; otherwise, false.</returns>
        protected bool TryGetValue(out bool value)
        {
            lock (CommandCacheValue)
            {
                // When this returns false, value is left at false.
                return CommandCacheValue.TryGetValue(this.GetType().GetHashCode(), out value);
            }
        }

        /// <summary>
        /// Determines whether the specified application has an active document.
        /// </summary>
        /// <param name="applicationData">
        /// The uiapp.
        /// </param>
        /// <returns>
        /// True if an active document is available; otherwise, false.
        /// </returns>
        protected bool CheckDocumentUnitAndVersion(UIApplication applicationData)
        {
            try
            {
                // This only checks for an open UI document with a Document. Nothing about units or
                // version is examined here.
                if (applicationData.ActiveUIDocument is null || applicationData.ActiveUIDocument.Document is null)
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                // Any exception while reading the active document counts as no document.
                return false;
            }
        }

        /// <summary>
        /// Gets the revit application based on the current callers assembly.
        /// </summary>
        /// <typeparam name="T">The revit application type.</typeparam>
        /// <param name="application">The application.</param>
        /// <returns>The revit application.</returns>
        protected static T GetExternalApplication<T>(UIApplication application)
            where T : RevitApplicationBase
        {
            return application.GetExternalApplication<T>();
        }
    }
}
