/*
 * Keeps one process-wide availability flag per command class, keyed by the hash of the concrete
 * type. It also offers helpers to check for an active document and to find the loaded external
 * application of a given type. Derived commands call TryGetValue first and AddToCache once they
 * have an answer, and Clear resets every entry at once.
 */
namespace Dratezo.Shared.Utilities
{
  using Autodesk.Revit.UI;
  using Dratezo.Shared.Properties;
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;

  public abstract class CommandBase
  {
    /// <summary>
    /// Static, so it is shared by all derived commands; every access locks on it.
    /// </summary>
    private static readonly Dictionary<int, bool> CommandCacheValue = new Dictionary<int, bool>();

    public static void Clear()
    {
      lock (CommandCacheValue)
        CommandCacheValue.Clear();
    }

    [SuppressMessage("Microsoft.Design", "CA1061:DoNotHideBaseClassMethods", Justification = "Not an issue in this context.")]
    [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Not an issue in this context.")]
    protected bool AddToCache(bool value)
    {
      lock (CommandCacheValue)
      {
        // Dictionary.Add throws if this type already has an entry, so callers add only after
        // TryGetValue misses.
        CommandCacheValue.Add(GetType().GetHashCode(), value);
        return value;
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1061:DoNotHideBaseClassMethods", Justification = "Not an issue in this context.")]
    protected bool TryGetValue(out bool value)
    {
      lock (CommandCacheValue)
        return CommandCacheValue.TryGetValue(GetType().GetHashCode(), out value);
    }

    protected bool CheckDocumentUnitAndVersion(UIApplication applicationData)
    {
      try
      {
        // Only the presence of an active document is checked; any exception while reading it
        // counts as unavailable.
        if (applicationData.ActiveUIDocument == null || applicationData.ActiveUIDocument.Document == null)
          return false;
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    protected T GetExternalApplication<T>(UIApplication application) where T : RevitApplicationBase
    {
      if (application == null)
        throw new ArgumentNullException("application");
      try
      {
        // Single requires exactly one loaded application of type T. None or several make it throw
        // InvalidOperationException, which is replaced by the resource message below.
        return application
          .LoadedApplications
          .Cast<Autodesk.Revit.UI.IExternalApplication>()
          .Where(l => (l as T) != null)
          .Select(l => l as T)
          .Single();
      }
      catch (ArgumentNullException)
      {
      }
      catch (InvalidOperationException)
      {
      }
      catch (InvalidCastException)
      {
      }
      throw new InvalidOperationException(Resources.RevitApplicationObjectNotFound);
    }
  }
}
