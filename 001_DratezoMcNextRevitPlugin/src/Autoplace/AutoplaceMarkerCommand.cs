/*
 * Runs the marker auto-placement command and reports whether it is available. Execute first loads
 * the document, the settings and the ini file, and any failure there is reported as a
 * configuration error. It then takes the selected family instances, or asks the user to pick some,
 * and walks each one's nested subcomponents to find the marker groups whose symbols appear. It
 * passes these groups and the selection to the wizard view model. When the wizard closes without
 * being cancelled, the points are written inside a single transaction. IsCommandAvailable enables
 * the command only for a suitable, up-to-date document that contains at least one marker group.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using AvalonWizard;
using Dratezo.McNext.RevitPlugin.Commands;
using Dratezo.McNext.RevitPlugin.Markers;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratezo.McNext.RevitPlugin.Autoplace
{
  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class AutoplaceMarkerCommand : WizardCommandBase, IExternalCommandAvailability, IExternalCommand
  {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      var application = commandData.Application.Application;

      // Declared outside the try blocks so the catch and finally blocks can read them.
      // revitApplication stays null if the external application lookup throws.
      RevitApplication revitApplication = null;
      AutoplaceMarkerWizardWindow window = null;

      UIDocument uiDocument;
      Document document;
      SettingModel settings;
      McIniFileBase iniFile;

      try
      {
        uiDocument = commandData.Application.ActiveUIDocument;
        document = uiDocument.Document;

        revitApplication = GetExternalApplication<RevitApplication>(commandData.Application);

        settings = new SettingModel(document, revitApplication);

        iniFile = revitApplication.IniFile;
      }
      catch (Exception ex)
      {
        // If the lookup failed before revitApplication was set, the error message gets blank
        // supplier and product names.
        var supplier = (revitApplication != null) ? revitApplication.Supplier : string.Empty;
        var productName = (revitApplication != null) ? revitApplication.ProductName : string.Empty;

        // The handler's Result is returned as the command result, so nothing below runs after a
        // setup failure.
        return ErrorHandler.HandleException(application, ex, Dratezo.Shared.Properties.Resources.ConfigFileError,
          string.Format(Dratezo.Shared.Properties.Resources.ConfigFileErrorMessage, supplier, productName));
      }

      try
      {
        var markerGroups = MarkerGroup.GetFromDocument(document);

        var selectedMarkerGroups = new List<MarkerGroup>();

        IEnumerable<Element> selectedElements;

        using (var options = application.Create.NewGeometryOptions())
        {
          options.ComputeReferences = true;
          options.View = uiDocument.ActiveView;

          // A non-empty current selection is used, filtered to family instances; otherwise the
          // user picks elements. The Select is deferred, so this loop and the view model each
          // re-run document.GetElement over the same ids, but PickObjects itself is called only
          // once.
          selectedElements = (uiDocument.Selection.GetElementIds().Any() == true) ?
            uiDocument.Selection.GetElementIds().Select(x => document.GetElement(x)).Where(e => e is FamilyInstance) :
            uiDocument.Selection.PickObjects(ObjectType.Element, new DelegateFilter(x => x is FamilyInstance, null)).Select(x => document.GetElement(x));

          foreach (var selectedElement in selectedElements)
          {
            if (selectedElement is FamilyInstance instance)
            {
              // Top-level instances whose type is a point symbol or a deviation symbol are
              // skipped, so markers already placed are not searched. Nested subcomponents are not
              // checked this way.
              if (Symbol.GetAllFromDocument(document).Any(x => x.Id == instance.GetTypeId()) ||
                revitApplication.DeviationSymbolAboveTolerance.GetFromDocument(document).Id == instance.GetTypeId() ||
                revitApplication.DeviationSymbolBelowTolerance.GetFromDocument(document).Id == instance.GetTypeId())
              {
                continue;
              }
            }

            // Depth-first walk over an instance and all its nested subcomponents, using an
            // explicit stack instead of recursion.
            var stack = new Stack<Element>();
            stack.Push(selectedElement);

            while (stack.Count > 0)
            {
              var currentElement = stack.Pop();

              if (currentElement is FamilyInstance currentInstance)
              {
                // SingleOrDefault throws if two groups share one symbol id, and that exception
                // ends in the general catch below.
                var currentMarkerGroup = markerGroups.SingleOrDefault(x => x.Symbol.Id == currentInstance.GetTypeId());

                // Each group is kept once, in the order it is first found.
                if (currentMarkerGroup != null && selectedMarkerGroups.Contains(currentMarkerGroup) == false)
                {
                  selectedMarkerGroups.Add(currentMarkerGroup);
                }

                if (currentInstance is FamilyInstance subInstance && subInstance.GetSubComponentIds() != null)
                {
                  foreach (var sc in subInstance.GetSubComponentIds().Select(x => document.GetElement(x)))
                  {
                    if (sc != null)
                    {
                      stack.Push(sc);
                    }
                  }
                }
              }
            }
          }
        }

        var model = new AutoplaceMarkerViewModel(document, settings, revitApplication, selectedMarkerGroups, selectedElements, iniFile);

        var wizardModel = model.Model;

        window = new AutoplaceMarkerWizardWindow(model);

        // The window is closed before writing. Only a non-cancelled close writes, and all points
        // go into one transaction. A failure is rolled back and reported here rather than passed
        // on, so Execute still returns Succeeded.
        model.RequestClose += (sender, e) =>
        {
          window.Close();

          if (e.Cancel == false)
          {
            using (var transaction = new Transaction(document, Resources.AutoInsertPointsButtonText))
            {
              try
              {
                transaction.Start();
                WritePointsToDocument(revitApplication, document, application, settings, (UnitKind)settings.UnitType, wizardModel, iniFile);
                transaction.Commit();
              }
              catch (Exception ex)
              {
                transaction.RollBack();

                ErrorHandler.HandleException(application, ex, Resources.AutoPlaceFailedErrorTitle,
                  string.Format(Resources.AutoPlaceFailedErrorMessage, ex.Message, revitApplication.Supplier));
              }
            }
          }
        };

        window.ShowDialog();

        // ShowDialog blocks until the window closes, so any write has already been committed or
        // rolled back by this point.
        return Result.Succeeded;
      }
      catch (Autodesk.Revit.Exceptions.OperationCanceledException)
      {
        // Revit raises this when the user aborts PickObjects, for example with Escape.
        return Result.Cancelled;
      }
      catch (Exception ex)
      {
        return ErrorHandler.HandleException(application, ex, Resources.AutoPlaceFailedErrorTitle, string.Format(Resources.AutoPlaceFailedErrorMessage, ex.Message, revitApplication.Supplier));
      }
      finally
      {
        if (window != null)
        {
          window.Activate();
        }
      }
    }

    /// <summary>
    /// A value found by TryGetValue is returned at once. Otherwise a failed unit/version check, a
    /// document that needs upgrading, or the absence of marker groups gives false, and each outcome
    /// passes through AddToCache. Any exception yields false without going through AddToCache.
    /// </summary>
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
      try
      {
        if(TryGetValue(out var available))
        {
          return available;
        }

        if (CheckDocumentUnitAndVersion(applicationData) == false)
        {
          return AddToCache(false);
        }

        var revitApplication = GetExternalApplication<RevitApplication>(applicationData);
        var document = applicationData.ActiveUIDocument.Document;

        // Disallow if the doc needs upgrading
        if (revitApplication.Upgrader.NeedsUpgrade(document))
        {
          return AddToCache(false);
        }

        return AddToCache(MarkerGroup.Any(document));
      }
      catch
      {
        return false;
      }
    }
  }
}
