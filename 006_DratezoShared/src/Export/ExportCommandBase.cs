/*
 * Exports the active view and the survey points of a set of point groups. ExportBackground writes
 * a BMP image plus a DWG or DXF of the active view, with the point instances hidden while it
 * exports. ExportPointsToFile writes the points as a text file with one section per group. Both
 * return a Revit Result from ErrorHandler on failure instead of throwing. IsCommandAvailable
 * decides whether the command can run and stores its answer in the per-type cache inherited from
 * CommandBase, so later calls reuse it until CommandBase.Clear runs.
 */
namespace Dratezo.Shared.Export
{
  using Autodesk.Revit.DB;
  using Autodesk.Revit.DB.Analysis;
  using Autodesk.Revit.UI;
  using Dratezo.Shared.Points;
  using Dratezo.Shared.Properties;
  using Dratezo.Shared.Settings;
  using Dratezo.Shared.Utilities;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.IO;
  using System.Linq;
  using System.Text;

  public class ExportCommandBase : CommandBase
  {
    /// <summary>
    /// Reads every export setting before touching the model, so a bad settings file stops the
    /// export before any change. The three file names are relative to the configured live folder.
    /// Each call writes the BMP and then either the DWG name or the DXF name, never both.
    /// </summary>
    protected Result ExportBackground(
      Autodesk.Revit.DB.Document document,
      IEnumerable<PointGroup> pointGroups,
      McIniFileBase iniFile,
      string dwgbackgroundFile,
      string dxfbackgroundFile,
      string bmpbackgroundFile,
      RevitApplicationBase revitApplication)
    {
      var application = document.Application;
      string liveFolder;
      DisplayUnitType units;
      int deviceIndex;
      PropOverrideMode propOverrides;
      string layerMapping;
      LineScaling lineScaling;
      ExportColorMode colors;
      SolidGeometry exportOfSolids;
      // Shared coordinates are always requested; every other CAD option comes from the settings
      // file.
      var sharedCoords = true;
      ACADVersion fileVersion;
      // Any exception from a settings property becomes a config-file error result instead of
      // propagating.
      try
      {
        liveFolder = iniFile.LiveFolder;
        units = iniFile.Units;
        deviceIndex = iniFile.DeviceIndex;
        propOverrides = iniFile.PropOverrides;
        layerMapping = iniFile.LayerMapping;
        lineScaling = iniFile.LineScaling;
        colors = iniFile.Colors;
        exportOfSolids = iniFile.ExportOfSolids;
        fileVersion = iniFile.FileVersion;
      }
      catch (Exception e)
      {
        return
          ErrorHandler.HandleException(
            application,
            e,
            Resources.ConfigFileError,
            String.Format(Resources.ConfigFileErrorMessage, revitApplication.Supplier, revitApplication.ProductName));
      }

      // Gathers the point instances of all groups, ordered by group name then point key, so they
      // can be hidden and shown again as one set.
      var elements = new ElementSet();
      foreach (var instance in
        pointGroups
          .SelectMany(pg => pg.Points, (pg, p) => new { pg, p })
          .OrderBy(e => e.pg.Name)
          .ThenBy(e => e.p.Key)
          .Select(e => e.p.Value.Instance))
      {
        elements.Insert(instance);
      }
      var view = document.ActiveView;
      // Hiding happens inside the transaction. If any export step throws, the rollback restores
      // the view's visibility. On success the points are unhidden before the commit, so the view
      // ends as it started either way.
      using (var transaction = new Transaction(document, Resources.ExportBackgroundfileAndPointsButtonText))
        try
        {
          transaction.Start();

          application.WriteJournalComment("hiding points for export", true);
          // An empty point set skips the hide call entirely.
          if (!elements.IsEmpty)
            view.HideElements(elements.Cast<Autodesk.Revit.DB.Element>().Select(x => x.Id).ToList());

          // Regenerating applies the hidden state before the image and CAD exports read the view.
          document.Regenerate();

          application.WriteJournalComment(String.Format("exporting BackgroundFile.bmp to {0}", liveFolder), true);
          // The image covers the visible region of the current view, fitted horizontally to 1280
          // pixels at 72 DPI. It is written whatever the unit or device setting.
          var imageOptions = new ImageExportOptions
          {
            ExportRange = ExportRange.VisibleRegionOfCurrentView,
            FilePath = Path.Combine(liveFolder, bmpbackgroundFile),
            FitDirection = FitDirectionType.Horizontal,
            HLRandWFViewsFileType = ImageFileType.BMP,
            ImageResolution = ImageResolution.DPI_72,
            PixelSize = 1280,
            ShadowViewsFileType = ImageFileType.BMP,
            ShouldCreateWebSite = false,
            ZoomType = ZoomFitType.FitToPage,
          };
          document.ExportImage(imageOptions);

          // Only DUT_METERS exports in meters; every other unit setting, millimeters included,
          // exports in feet. Example: units DUT_MILLIMETERS with device index 26 gives a DWG with
          // TargetUnit Foot.
          if (units == DisplayUnitType.DUT_METERS)
          {
            // Device index 26 selects DWG; any other index produces DXF. The DWG and DXF option
            // sets match, except that only the DWG options set MergedViews.
            if (deviceIndex == 26)
            {
              application.WriteJournalComment(String.Format("exporting BackgroundFile.dwg to {0}", liveFolder), true);
              var dwgExportOptions = new DWGExportOptions
              {
                ACAPreference = ACAObjectPreference.Geometry,
                Colors = colors,
                ExportingAreas = false,
                ExportOfSolids = exportOfSolids,
                FileVersion = fileVersion,
                LayerMapping = layerMapping,
                LineScaling = lineScaling,
                MergedViews = false,
                PropOverrides = propOverrides,
                SharedCoords = sharedCoords,
                TargetUnit = ExportUnit.Meter,
              };
              // Only the active view is exported, into the live folder under the given file name.
              document.Export(
                liveFolder,
                dwgbackgroundFile,
                new List<ElementId> { view.Id },
                dwgExportOptions);
            }
            else
            {
              application.WriteJournalComment(String.Format("exporting BackgroundFile.dxf to {0}", liveFolder), true);
              var dxfExportOptions = new DXFExportOptions
              {
                ACAPreference = ACAObjectPreference.Geometry,
                Colors = colors,
                ExportingAreas = false,
                ExportOfSolids = exportOfSolids,
                FileVersion = fileVersion,
                LayerMapping = layerMapping,
                LineScaling = lineScaling,
                PropOverrides = propOverrides,
                SharedCoords = sharedCoords,
                TargetUnit = ExportUnit.Meter,
              };
              document.Export(
                liveFolder,
                dxfbackgroundFile,
                new List<ElementId> { view.Id },
                dxfExportOptions);
            }
          }
          else
          {
            if (deviceIndex == 26)
            {
              application.WriteJournalComment(String.Format("exporting BackgroundFile.dwg to {0}", liveFolder), true);
              var dwgExportOptions = new DWGExportOptions
              {
                ACAPreference = ACAObjectPreference.Geometry,
                Colors = colors,
                ExportingAreas = false,
                ExportOfSolids = exportOfSolids,
                FileVersion = fileVersion,
                LayerMapping = layerMapping,
                LineScaling = lineScaling,
                MergedViews = false,
                PropOverrides = propOverrides,
                SharedCoords = sharedCoords,
                TargetUnit = ExportUnit.Foot,
              };
              document.Export(
                liveFolder,
                dwgbackgroundFile,
                new List<ElementId> { view.Id },
                dwgExportOptions);
            }
            else
            {
              application.WriteJournalComment(String.Format("exporting BackgroundFile.dxf to {0}", liveFolder), true);
              var dxfExportOptions = new DXFExportOptions
              {
                ACAPreference = ACAObjectPreference.Geometry,
                Colors = colors,
                ExportingAreas = false,
                ExportOfSolids = exportOfSolids,
                FileVersion = fileVersion,
                LayerMapping = layerMapping,
                LineScaling = lineScaling,
                PropOverrides = propOverrides,
                SharedCoords = sharedCoords,
                TargetUnit = ExportUnit.Foot,
              };
              document.Export(
                liveFolder,
                dxfbackgroundFile,
                new List<ElementId> { view.Id },
                dxfExportOptions);
            }
          }

          application.WriteJournalComment("showing points for export", true);
          if (!elements.IsEmpty)
            view.UnhideElements(elements.Cast<Autodesk.Revit.DB.Element>().Select(x => x.Id).ToList());

          transaction.Commit();
          return Result.Succeeded;
        }
        catch (Exception e)
        {
          // The rollback also undoes the hiding. The reported message includes the exception text.
          transaction.RollBack();
          return
            ErrorHandler.HandleException(
              document.Application,
              e,
              Resources.ExportPointsFailedErrorTitle,
              String.Format(Resources.ExportPointsFailedErrorMessage, e.Message, revitApplication));
        }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Not an issue in this context.")]
    protected Result ExportPointsToFile(Autodesk.Revit.DB.Document document, IEnumerable<PointGroup> pointGroups, string outputFile, RevitApplicationBase revitApplication, SettingModelBase settings, bool deviations)
    {
      var application = document.Application;
      // Records whether any point line was written; this alone chooses between Succeeded and
      // Cancelled.
      var data = false;
      try
      {
        // FileShare.Read lets other processes read the file while it is being written.
        using (var fs = File.Open(outputFile, FileMode.Create, FileAccess.Write, FileShare.Read))
        using (var file = new StreamWriter(fs, Encoding.Unicode))
        {
          if (deviations)
          {
            // Units
            file.WriteLine("[Units]");
            int unitType;
            // Maps the display unit to a numeric code: millimeters 0, centimeters 1, meters or
            // meters-centimeters 3, the feet forms 5, the inch forms 6. Any other unit throws, and
            // the outer catch turns that into an export-failed result.
            switch (settings.UnitType)
            {
              case DisplayUnitType.DUT_MILLIMETERS:
                unitType = 0;
                break;
              case DisplayUnitType.DUT_CENTIMETERS:
                unitType = 1;
                break;
              case DisplayUnitType.DUT_METERS:
              case DisplayUnitType.DUT_METERS_CENTIMETERS:
                unitType = 3;
                break;
              case DisplayUnitType.DUT_DECIMAL_FEET:
              case DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES:
                unitType = 5;
                break;
              case DisplayUnitType.DUT_FRACTIONAL_INCHES:
              case DisplayUnitType.DUT_DECIMAL_INCHES:
                unitType = 6;
                break;
              default:
                throw new ArgumentOutOfRangeException(Resources.UnitsSettingNotValid);
            }

            file.WriteLine(string.Format("units={0}", unitType));
          }

          // Groups are written in name order, each under a [Name] header even when empty, and the
          // points of a group in Number order. Example: group A with points 2 and 1 plus an empty
          // group B gives [A], point 1, point 2, [B].
          foreach (var pg in pointGroups.OrderBy(x => x.Name))
          {
            file.WriteLine(String.Format("[{0}]", pg.Name));
            foreach (var point in pg
              .Points
              .OrderBy(x => x.Value.Number)
              .Select(x => x.Value))
            {
              data = true;
              application.WriteJournalComment(String.Format("Exporting point to txt: {0} X:{1} Y:{2} Z:{3}", point.Number, point.X, point.Y, point.Z), true);
              file.WriteLine(deviations ? point.ToDeviationString() : point.ToString());
            }
          }
        }
      }
      catch (Exception e)
      {
        return
          ErrorHandler.HandleException(
            document.Application,
            e,
            Resources.ExportPointsFailedErrorTitle,
            String.Format(Resources.ExportPointsFailedErrorMessage, e.Message, revitApplication));
      }

      // When no group held points, the file still exists with headers only, yet the result is
      // Cancelled.
      if (!data)
        return Result.Cancelled;

      return Result.Succeeded;
    }

    /// <summary>
    /// Answers from the per-type cache when it has an entry. Otherwise it checks that a document is
    /// open and needs no upgrade, and that some family instance of a Symbol type carries a
    /// parameter named Number.
    /// </summary>
    protected bool IsCommandAvailable(UIApplication applicationData)
    {
      try
      {
        bool value;
        if (TryGetValue(out value))
          return value;

        // Negative answers from the document and upgrade checks are cached, so the command stays
        // unavailable until the cache is cleared.
        if (!CheckDocumentUnitAndVersion(applicationData))
          return AddToCache(false);

        var document = applicationData.ActiveUIDocument.Document;

        var application = GetExternalApplication<RevitApplicationBase>(applicationData);

        if (application.Upgrader.NeedsUpgrade(document))
          return AddToCache(false);

        // Stops at the first symbol whose instances expose a Number parameter and caches true.
        foreach (var symbol in Symbol.GetAllFromDocument(document))
        {
          var collector = new FilteredElementCollector(document);
          collector.WherePasses(new FamilyInstanceFilter(document, symbol.Id));
          if (collector.Any())
          {
            var numbers = collector
                    .SelectMany(element => element.Parameters.Cast<Parameter>())
                    .Where(x => x.Definition.Name == "Number")
                    .Select(x => x.AsInteger());
            if (numbers.Any())
              return AddToCache(true);
          }
        }
      }
      catch
      {
      }
      // Reached when no instance had a Number parameter or an exception was swallowed. False is
      // returned without caching, so the next call repeats the search.
      return false;
    }
  }
}
