/*
 * Exports the active Revit view as background files and writes point groups to a text file, and
 * also decides whether these export commands can be offered. ExportBackground reads its export
 * settings from the ini object and the document's stored export settings. Inside one transaction
 * it hides every point instance in the active view, writes a BMP image and then one DXF, DWG or
 * IFC file, and unhides the points again. ExportPointsToFile writes a Unicode, INI-style listing
 * that holds a [Units] section and then one section per point group that is not ignored; each
 * point is converted by TransformToCoordinateSystem according to the stored coordinate system.
 * IsCommandAvailable caches its answer through the base class cache helpers.
 */
using System.IO;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;
using Dratezo.Shared.Points;
using Dratezo.Shared.Settings;
using Dratezo.Shared.Utilities;
using Point = Dratezo.Shared.Points.Point;

namespace Dratezo.Shared.Export;

/// <summary>
/// Export failures are handled by returning the Result that ErrorHandler produces rather than by
/// rethrowing, so derived commands can pass that Result straight back to Revit.
/// </summary>
public class ExportCommandBase : CommandBase
{
    /// <summary>
    /// Returns Succeeded only after both the image and the CAD or IFC file have been written and
    /// the transaction committed. A failure while reading the config returns before any model
    /// change. A failure during export rolls back the hiding.
    /// </summary>
    protected Result ExportBackground(
        Document document, 
        IEnumerable<PointGroup> pointGroups, 
        McIniFileBase iniFile, 
        string ifcbackgroundFile,
        string dwgbackgroundFile, 
        string dxfbackgroundFile, 
        string bmpbackgroundFile,
        RevitApplicationBase? revitApplication,
        Guid revitApplicationId)
    {
        var application = document.Application;
        var store = new ExportSettingsSchemaStore(document, revitApplicationId);
        
        string outputDirectory;
        ForgeTypeId configUnits;
        int configExportType;
        int configExportUnit;
        PropOverrideMode configOverrides;
        string configLayerMapping;
        LineScaling configLineScaling;
        ExportColorMode configColors;
        SolidGeometry configGeometry;
        // True only when the stored coordinate system is UseSurveyPointAsOrigin; it becomes
        // SharedCoords on the DXF and DWG options. This read sits outside both try blocks, so an
        // error from the store goes to the caller, not to ErrorHandler.
        bool sharedCoordinates = store.Retrieve().CoordinateSystem == ExportCoordinateSystem.UseSurveyPointAsOrigin;
        ACADVersion configVersion;
        IFCVersion configIfcVersion;
        // Every ini value is read up front so that a bad config value fails here, before the
        // transaction starts and before any file is written.
        try
        {
            outputDirectory = iniFile.LiveFolder;
            configUnits = iniFile.Units;
            configExportType = iniFile.ExportFileTypeIndex;
            configExportUnit = iniFile.ScaleBGToMCUnits;
            configOverrides = iniFile.PropOverrides;
            configLayerMapping = iniFile.LayerMapping;
            configLineScaling = iniFile.LineScaling;
            configColors = iniFile.Colors;
            configGeometry = iniFile.ExportOfSolids;
            configVersion = iniFile.FileVersion;
            configIfcVersion = iniFile.IFCExportProfile;
        }
        catch (Exception ex)
        {
            // The message is filled with the supplier and product name of the calling application.
            return ErrorHandler.HandleException(
                application,
                ex, 
                Properties.Resources.ConfigFileError,
                string.Format(Properties.Resources.ConfigFileErrorMessage, revitApplication.Supplier, revitApplication.ProductName));
        }
        
        // Collects the element of every point in every group so that the points stay out of the
        // exported background. The ordering by group name and then by point key only sets the
        // insertion order.
        var pointsToExclude = new ElementSet();
        foreach (var element in pointGroups.SelectMany(pg => pg.Points, (pg, p) => new
                 {
                     pg,
                     p
                 })
                     .OrderBy(a => a.pg.Name)
                     .ThenBy(a => a.p.Key)
                     .Select(a => a.p.Value.Instance))
        {
            pointsToExclude.Insert(element);
        }
        
        // Both the hiding and every export below act on whatever view is active when the command
        // runs.
        var view = document.ActiveView;
        // HideElements changes the view, so it needs an open transaction. The same transaction is
        // used to unhide the points, which leaves the view unchanged once it is committed.
        using (Transaction transaction = new Transaction(document, Properties.Resources.ExportBackgroundfileAndPointsButtonText))
        try
        {
            transaction.Start();
            application.WriteJournalComment("hiding points for export", true);
            // Skipped when the groups hold no points, so the view is never asked to hide an empty
            // id list.
            if (!pointsToExclude.IsEmpty)
            {
                view.HideElements(pointsToExclude.Cast<Element>().Select(x => x.Id).ToList());
            }

            // Regenerates so that the hidden state is applied before the image and CAD exports
            // read the view.
            document.Regenerate();

            application.WriteJournalComment($"exporting BackgroundFile.bmp to {outputDirectory}", true);
            // The BMP is always written, whatever export type is configured. It covers the visible
            // region, fitted horizontally to 1280 pixels at 72 DPI.
            var options = new ImageExportOptions()
            {
                ExportRange = ExportRange.VisibleRegionOfCurrentView,
                FilePath = Path.Combine(outputDirectory, bmpbackgroundFile),
                FitDirection = FitDirectionType.Horizontal,
                HLRandWFViewsFileType = ImageFileType.BMP,
                ImageResolution = ImageResolution.DPI_72,
                PixelSize = 1280,
                ShadowViewsFileType = ImageFileType.BMP,
                ShouldCreateWebSite = false,
                ZoomType = ZoomFitType.FitToPage
            };
            document.ExportImage(options);
            
            // ScaleBGToMCUnits picks the target unit. With 1, Meters gives ExportUnit.Meter and
            // any other unit gives ExportUnit.Foot; any other value gives ExportUnit.Default. For
            // example, ScaleBGToMCUnits=1, Units=Meters and ExportFileTypeIndex=1 yields a DWG in
            // meters.
            if (configExportUnit == 1)
            {
                if (configUnits == UnitKind.Meters)
                {
                    // ExportFileTypeIndex 0 selects DXF, 1 selects DWG, and any other value falls
                    // through to IFC.
                    if (configExportType == 0)
                    {
                        application.WriteJournalComment($"exporting BackgroundFile.dxf to {outputDirectory}", true);
                        var exportOptions = new DXFExportOptions
                        {
                            ACAPreference = ACAObjectPreference.Geometry,
                            Colors = configColors,
                            ExportingAreas = false,
                            ExportOfSolids = configGeometry,
                            FileVersion = configVersion,
                            LayerMapping = configLayerMapping,
                            LineScaling = configLineScaling,
                            PropOverrides = configOverrides,
                            SharedCoords = sharedCoordinates,
                            TargetUnit = ExportUnit.Meter
                        };
                        // Only the active view's id is exported, into outputDirectory under the
                        // configured DXF file name.
                        document.Export(outputDirectory, dxfbackgroundFile, new List<ElementId>
                        {
                            view.Id
                        }, exportOptions);
                    }
                    else if (configExportType == 1)
                    {
                        application.WriteJournalComment($"exporting BackgroundFile.dwg to {outputDirectory}", true);
                        var exportOptions = new DWGExportOptions
                        {
                            ACAPreference = ACAObjectPreference.Geometry,
                            Colors = configColors,
                            ExportingAreas = false,
                            ExportOfSolids = configGeometry,
                            FileVersion = configVersion,
                            LayerMapping = configLayerMapping,
                            LineScaling = configLineScaling,
                            MergedViews = false,
                            PropOverrides = configOverrides,
                            SharedCoords = sharedCoordinates,
                            TargetUnit = ExportUnit.Meter
                        };
                        document.Export(outputDirectory, dwgbackgroundFile, new List<ElementId>
                        {
                            view.Id
                        }, exportOptions);
                    }
                    else
                    {
                        // The IFC export takes no view list and only its FileVersion comes from
                        // the config; the layer, colour, line scaling, solid and coordinate
                        // settings read above are not applied to it.
                        application.WriteJournalComment($"exporting BackgroundFile.ifc to {outputDirectory}", true);
                        var exportOptions = new IFCExportOptions
                        {
                            FileVersion = configIfcVersion
                        };
                        document.Export(outputDirectory, ifcbackgroundFile, exportOptions);
                    }
                }
                else
                {
                    // Every unit other than Meters lands here, millimetres and centimetres
                    // included, so the CAD files are written in feet.
                    if (configExportType == 0)
                    {
                        application.WriteJournalComment($"exporting BackgroundFile.dxf to {outputDirectory}", true);
                        var exportOptions = new DXFExportOptions
                        {
                            ACAPreference = ACAObjectPreference.Geometry,
                            Colors = configColors,
                            ExportingAreas = false,
                            ExportOfSolids = configGeometry,
                            FileVersion = configVersion,
                            LayerMapping = configLayerMapping,
                            LineScaling = configLineScaling,
                            PropOverrides = configOverrides,
                            SharedCoords = sharedCoordinates,
                            TargetUnit = ExportUnit.Foot
                        };
                        document.Export(outputDirectory, dxfbackgroundFile, new List<ElementId>
                        {
                            view.Id
                        }, exportOptions);
                    }
                    else if (configExportType == 1)
                    {
                        application.WriteJournalComment($"exporting BackgroundFile.dwg to {outputDirectory}", true);
                        var exportOptions = new DWGExportOptions
                        {
                            ACAPreference = ACAObjectPreference.Geometry,
                            Colors = configColors,
                            ExportingAreas = false,
                            ExportOfSolids = configGeometry,
                            FileVersion = configVersion,
                            LayerMapping = configLayerMapping,
                            LineScaling = configLineScaling,
                            MergedViews = false,
                            PropOverrides = configOverrides,
                            SharedCoords = sharedCoordinates,
                            TargetUnit = ExportUnit.Foot
                        };
                        document.Export(outputDirectory, dwgbackgroundFile, new List<ElementId>
                        {
                            view.Id
                        }, exportOptions);
                    }
                    else
                    {
                        application.WriteJournalComment($"exporting BackgroundFile.ifc to {outputDirectory}", true);
                        var exportOptions = new IFCExportOptions
                        {
                            FileVersion = configIfcVersion
                        };
                        document.Export(outputDirectory, ifcbackgroundFile, exportOptions);
                    }
                }
            }
            else
            {
                // ExportUnit.Default leaves the unit choice to Revit, so the background is not
                // scaled to the point units.
                if (configExportType == 0)
                {
                    application.WriteJournalComment($"exporting BackgroundFile.dxf to {outputDirectory}", true);
                    var exportOptions = new DXFExportOptions
                    {
                        ACAPreference = ACAObjectPreference.Geometry,
                        Colors = configColors,
                        ExportingAreas = false,
                        ExportOfSolids = configGeometry,
                        FileVersion = configVersion,
                        LayerMapping = configLayerMapping,
                        LineScaling = configLineScaling,
                        PropOverrides = configOverrides,
                        SharedCoords = sharedCoordinates,
                        TargetUnit = ExportUnit.Default
                    };
                    document.Export(outputDirectory, dxfbackgroundFile, new List<ElementId>
                    {
                        view.Id
                    }, exportOptions);
                }
                else if (configExportType == 1)
                {
                    application.WriteJournalComment($"exporting BackgroundFile.dwg to {outputDirectory}", true);
                    var exportOptions = new DWGExportOptions
                    {
                        ACAPreference = ACAObjectPreference.Geometry,
                        Colors = configColors,
                        ExportingAreas = false,
                        ExportOfSolids = configGeometry,
                        FileVersion = configVersion,
                        LayerMapping = configLayerMapping,
                        LineScaling = configLineScaling,
                        MergedViews = false,
                        PropOverrides = configOverrides,
                        SharedCoords = sharedCoordinates,
                        TargetUnit = ExportUnit.Default
                    };
                    document.Export(outputDirectory, dwgbackgroundFile, new List<ElementId>
                    {
                        view.Id
                    }, exportOptions);
                }
                else
                {
                    application.WriteJournalComment($"exporting BackgroundFile.ifc to {outputDirectory}", true);
                    var exportOptions = new IFCExportOptions
                    {
                        FileVersion = configIfcVersion
                    };
                    document.Export(outputDirectory, ifcbackgroundFile, exportOptions);
                }
            }

            // The points are unhidden before the commit. The files have already captured the
            // hidden state, and the view shows the points again afterwards.
            application.WriteJournalComment("showing points for export", true);
            if (!pointsToExclude.IsEmpty)
            {
                view.UnhideElements(pointsToExclude.Cast<Element>().Select(x => x.Id).ToList());
            }
            transaction.Commit();
            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            // Undoes the hiding if the image or CAD export threw part way through. Files that were
            // already written stay on disk.
            transaction.RollBack();
            return ErrorHandler.HandleException(
                document.Application,
                ex, 
                Properties.Resources.ExportPointsFailedErrorTitle,
                string.Format(Properties.Resources.ExportPointsFailedErrorMessage, ex.Message, revitApplication)); 
        }
    }

    /// <summary>
    /// Creates or truncates outputFile as UTF-16 text and lets other readers open it while it is
    /// being written. It returns Cancelled when no point line was written, Succeeded otherwise, and
    /// the ErrorHandler result on any exception.
    /// </summary>
    protected Result ExportPointsToFile(
        Document document, 
        IEnumerable<PointGroup> pointGroups, 
        string outputFile,
        RevitApplicationBase? revitApplication,
        SettingModelBase? settings,
        bool deviations, 
        Guid revitApplicationId = default)
    {
        var application = document.Application;
        bool export = false;
        try
        {
            using (var writer = new StreamWriter(File.Open(outputFile, FileMode.Create, FileAccess.Write, FileShare.Read), Encoding.Unicode))
            {
                writer.WriteLine("[Units]");
                int unitsType;
                // Maps the unit setting to the numeric code in the file. Millimeters gives 0,
                // Centimeters 1, both meter kinds 3, both feet kinds 5 and both inch kinds 6;
                // codes 2 and 4 are never written. Any other unit throws, and the file is then
                // left holding only the [Units] line.
                if (settings.UnitType == UnitKind.Millimeters)
                {
                    unitsType = 0;
                }
                else if (settings.UnitType == UnitKind.Centimeters)
                {
                    unitsType = 1;
                }
                else if (settings.UnitType == UnitKind.Meters)
                {
                    unitsType = 3;
                }
                else if (settings.UnitType == UnitKind.MetersCentimeters)
                {
                    unitsType = 3;
                }
                else if (settings.UnitType == UnitKind.FeetFractionalInches)
                {
                    unitsType = 5;
                }
                else if (settings.UnitType == UnitKind.Feet)
                {
                    unitsType = 5;
                }
                else if (settings.UnitType == UnitKind.Inches)
                {
                    unitsType = 6;
                }
                else if (settings.UnitType == UnitKind.FractionalInches)
                {
                    unitsType = 6;
                }
                else
                {
                    throw new ArgumentOutOfRangeException(Properties.Resources.UnitsSettingNotValid);
                }

                writer.WriteLine("units={0}", unitsType);
                
                // These defaults apply when the stored settings cannot be loaded: no group is
                // ignored, and coordinates are taken relative to the survey point.
                var ignoredGroups = new List<string>();
                var originType = ExportCoordinateSystem.UseSurveyPointAsOrigin;
                try
                {
                    var store = new ExportSettingsSchemaStore(document, revitApplicationId);
                    var exportSettings = store.Retrieve();
                    ignoredGroups = exportSettings.IgnoredGroups;
                    originType = exportSettings.CoordinateSystem;
                }
                catch
                {
                    application.WriteJournalComment("Not able to load export ignore point groups, no group filtering", true);
                    // Missing settings, no filtering
                }
                // Groups are written in name order and points in Number order. A group header is
                // still written for a group with no points, but that alone leaves export false.
                foreach (var pointGroup in pointGroups.OrderBy(x => x.Name))
                {
                    if (ignoredGroups.Contains(pointGroup.Name))
                    {
                        // The group name must match an ignored entry exactly, since List.Contains
                        // uses string equality.
                        continue;
                    }
                    writer.WriteLine("[{0}]", pointGroup.Name);
                    foreach (var p in pointGroup.Points.OrderBy(x => x.Value.Number).Select(x => x.Value))
                    {
                        // Set on the first point written. If every group is ignored or empty, the
                        // method returns Cancelled even though the file was created.
                        export = true;
                        Vec3d exportCoordinates = TransformToCoordinateSystem(p, originType, settings);
                        application.WriteJournalComment($"Exporting point to txt: {p.Number} X:{exportCoordinates.X} Y:{exportCoordinates.Y} Z:{exportCoordinates.Z}", true);
                        // The deviation format also carries the point's rotation; both formats
                        // take the transformed coordinates rather than the raw point values.
                        writer.WriteLine(deviations
                            ? Point.FormatDeviationString(p.Number, exportCoordinates.X, exportCoordinates.Y, exportCoordinates.Z, p.Description, p.Rotation)
                            : Point.FormatPointString(p.Number, exportCoordinates.X, exportCoordinates.Y, exportCoordinates.Z, p.Description));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            return ErrorHandler.HandleException(
                application,
                ex, 
                Properties.Resources.ExportPointsFailedErrorTitle,
                string.Format(Properties.Resources.ExportPointsFailedErrorMessage, ex.Message, revitApplication));
        }

        return !export ? Result.Cancelled : Result.Succeeded;
    }
    
    /// <summary>
    /// The survey-point option returns the point's X, Y and Z unchanged. The internal-coordinates
    /// option takes OriginalLocation and multiplies each axis by the same Feet-to-Meters factor
    /// from UnitKind.GetScaleFactor.
    /// </summary>
    private Vec3d TransformToCoordinateSystem(Point point, ExportCoordinateSystem originType, SettingModelBase? settings)
    {
        Vec3d exportCoordinates;
        switch (originType)
        {
            case ExportCoordinateSystem.UseSurveyPointAsOrigin:
                exportCoordinates = new Vec3d(point.X, point.Y, point.Z);
                break;

            case ExportCoordinateSystem.UseInternalCoordinatesAsOrigin:
                // OriginalLocation is in Revit internal coordinates in feet.
                {
                    double scaleFactor = UnitKind.GetScaleFactor(UnitKind.Feet, UnitKind.Meters);
                    exportCoordinates = new Vec3d(
                        point.OriginalLocation.X * scaleFactor,
                        point.OriginalLocation.Y * scaleFactor,
                        point.OriginalLocation.Z * scaleFactor
                    );
                    break;
                }
            default:
                // An unknown enum value throws here, and the catch in ExportPointsToFile turns it
                // into an error result after partial output.
                throw new ArgumentOutOfRangeException(nameof(originType), originType, "Unknown coordinate system");
        }
        return exportCoordinates;
    }
    
    /// <summary>
    /// Returns a cached answer when one exists. False is cached when the document unit or version
    /// check fails or the document needs an upgrade. True is cached as soon as one symbol has an
    /// instance with a parameter named "Number". When no symbol qualifies, or anything throws, it
    /// returns false without caching, so the next call checks again.
    /// </summary>
    protected bool IsCommandAvailable(Autodesk.Revit.UI.UIApplication applicationData)
    {
        try
        {
            if (TryGetValue(out var isAvailable))
            {
                return isAvailable;
            }

            if (!CheckDocumentUnitAndVersion(applicationData))
            {
                return AddToCache(false);
            }

            var document = applicationData.ActiveUIDocument.Document;
            if (GetExternalApplication<RevitApplicationBase>(applicationData).Upgrader.NeedsUpgrade(document))
            {
                return AddToCache(false);
            }

            var symbols = Symbol.GetAllFromDocument(document);
            foreach (FamilySymbol symbol in symbols)
            {
                // A fresh collector per symbol limits the elements to instances of that one family
                // symbol.
                FilteredElementCollector points = new FilteredElementCollector(document);
                points.WherePasses(new FamilyInstanceFilter(document, symbol.Id));
                // AsInteger always yields a value, so this condition holds whenever any instance
                // of the symbol carries a parameter named "Number", whatever its value.
                if (points.Any() && points
                        .SelectMany(element => element.Parameters.Cast<Parameter>())
                        .Where(x => x.Definition.Name == "Number")
                        .Select(x => x.AsInteger())
                        .Any())
                {
                    return AddToCache(true);
                }
            }
        }
        catch
        {
            // ignored
        }
        return false;
    }
}
