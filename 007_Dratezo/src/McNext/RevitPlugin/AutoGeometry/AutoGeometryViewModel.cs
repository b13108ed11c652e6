/*
 * Drives the auto-geometry wizard. It gathers candidate points from the input elements with a
 * finder picked by geometry mode, and lets the user filter them by rounded elevation. It then
 * builds a described, numbered and shifted preview. UpdateElevations refreshes the shared
 * _possiblePoints list that UpdatePreview and UpdateNaming both read, so it has to run before
 * them. Numbering checks each number against point numbers already in the document and numbers
 * handed out in the same pass, so that kept points never reuse either.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Controls;
using Dratezo.McNext.RevitPlugin.Utilities;
using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.Shared;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Utilities;
namespace Dratezo.McNext.RevitPlugin.AutoGeometry;

public class AutoGeometryViewModel : WizardViewModelBase<AutoGeometryModel>
{
  /// <summary>
  /// Sub-models bound to the wizard pages; AutoGeometryInputModel.Elements is what the point finder
  /// scans.
  /// </summary>
  public AutoGeometryInputModel AutoGeometryInputModel { get; private set; } = new();
  public PointSettingsModel PointSettingsModel { get; private set; } = new();
  public DefineNumberModel StartNumber { get; private set; } = new();
  public SelectModel ElevationSelectModel { get; private set; } = new();
  public SelectedRouteModel SelectedRouteModel { get; private set; } = new();
  public TargetGroupModel TargetGroup { get; set; } = new();
  public SelectNumberingAndDescriptionModel SelectNumberingAndDescriptionModel { get; set; } = new();
  public PointModifiersModel PointModifiersModel { get; set; } = new();
  public PointPreviewModel PointPreviewModel { get; private set; } = new();

  private readonly McIniFileBase _iniFile;
  private readonly RevitApplication _revitApplication;
  private readonly Document _document;

  public AutoGeometryViewModel(
    Document document,
    Settings.SettingModel settingModel,
    RevitApplication revitRevitApplication,
    IEnumerable<Element> selection,
    McIniFileBase iniFile)
  {
    _iniFile = iniFile;
    _revitApplication = revitRevitApplication;
    _document = document;

    Model = new AutoGeometryModel(document, settingModel, selection, revitRevitApplication, iniFile);
    StartPage = new StartPageViewModel(Model);
    // Starts numbering at the highest StartId among the setting groups, e.g. groups with 100 and
    // 500 give 500; with no groups it starts at 1.
    StartNumber = new DefineNumberModel
    {
      StartingPointNumber = settingModel.Groups.Any() ? settingModel.Groups.Max(x => x.StartId) : 1
    };
    // MaxDistance is in display units; GetPointFinder converts it to feet before handing it to a
    // finder.
    GeometryOptions = new GeometryOptionsModel
    {
      Segmentation = new SegmentationControlViewModel
      {
        SegmentationMode = SegmentationMode.None,
        MaxDistance = 10000,
        AmountOfSegments = 12,
        UnitKind = (UnitKind)_iniFile.Units
      }
    };
    FinishPage = new FinishPageViewModel(Model);
    // Save is enabled only while the IDataErrorInfo Error is null or empty; Save closes with false
    // and Close with true.
    SaveCommand = new DelegateCommand(_ => OnRequestClose(false), _ => string.IsNullOrEmpty(((IDataErrorInfo)this).Error));
    CloseCommand = new DelegateCommand(_ => OnRequestClose(true));
  }

  public StartPageViewModel StartPage { get; private set; }

  /// <summary>
  /// Rebuilds the elevation checklist from freshly found points, keeping the user's earlier choices
  /// where the same rounded elevation still exists.
  /// </summary>
  public void UpdateElevations()
  {
    UpdatePossiblePoints();

    // On the first call the list is empty, so every elevation starts checked; a fully checked list
    // also stays fully checked after a refresh.
    var showAllElevations = !ElevationSelectModel.Items.Any() || ElevationSelectModel.Items.All(x => x.Checked);

    var oldChecked = ElevationSelectModel.Items
      .Where(x => x.Checked)
      .Select(x => (double)x.Tag)
      .ToArray();

    // Z is rounded to FormatHeights decimals away from zero, so with 2 decimals, 3.004 and 3.001
    // collapse into one 3.00 entry. UpdatePreview repeats this exact rounding so that Tags match.
    var newData = _possiblePoints
      .Where(x => x.Position is not null)
      .Select(x => Math.Round(x.Position!.Z, _iniFile.FormatHeights, MidpointRounding.AwayFromZero))
      .Distinct()
      .OrderBy(x => x)
      .ToArray();

    ElevationSelectModel.Items.Clear();

    foreach (var i in newData)
    {
      // Earlier choices are matched by the rounded value stored in Tag.
      var isChecked = oldChecked.Contains(i) || showAllElevations;
      var e = new SelectModel.Item
      {
        Checked = isChecked, DisplayName = UnitDisplayHelper.ScaleAndRound(DisplayUnitType, i, _iniFile.FormatHeights).ToString($"F{_iniFile.FormatHeights}", CultureInfo.InvariantCulture), Tag = i
      };

      ElevationSelectModel.Items.Add(e);
    }
  }

  public GeometryOptionsModel GeometryOptions { get; private init; }

  /// <summary>
  /// Builds the finder for the current GeometryOptions.Mode; length settings are scaled from
  /// display units to feet. An unknown mode throws, and UpdatePossiblePoints catches that.
  /// </summary>
  private IPointFinder GetPointFinder()
  {
    var scaleFactor = UnitKind.GetScaleFactor(DisplayUnitType, UnitKind.Feet);
    IPointFinder pointFinder = GeometryOptions.Mode switch
    {
      GeometryMode.VertexPoints => new VertexPointFinder(_document, _revitApplication, new VertexPointFinder.Config
      {
        MaxSegmentLength = GeometryOptions.Segmentation.MaxDistance * scaleFactor,
        AmountOfSegments = GeometryOptions.Segmentation.AmountOfSegments,
        SegmentationMode = GeometryOptions.Segmentation.SegmentationMode,
        SegmentVerticalLines = GeometryOptions.Segmentation.SegmentVerticalLines,
        IncludeArcs = GeometryOptions.Arcs,
        IncludeLines = GeometryOptions.Lines,
        IncludeSplines = GeometryOptions.Splines,
      }),
      GeometryMode.Origin => new OriginPointFinder(_document, _revitApplication),
      GeometryMode.CenterPoints => new CenterPointFinder(_document, _revitApplication, new CenterPointFinder.Config()
      {
        IncludeBottomFace = GeometryOptions.BottomFace,
        IncludeTopFace = GeometryOptions.TopFace
      }),
      GeometryMode.CenterLines => new CenterLineFinder(_document, _revitApplication, new CenterLineFinder.Config()
      {
        MaxSegmentLength = GeometryOptions.Segmentation.MaxDistance * scaleFactor,
        AmountOfSegments = GeometryOptions.Segmentation.AmountOfSegments,
        SegmentationMode = GeometryOptions.Segmentation.SegmentationMode,
        SegmentVerticalLines = GeometryOptions.Segmentation.SegmentVerticalLines,
        IncludeVerticalLines = GeometryOptions.VerticalCenterLines,
        IncludeOtherLines = GeometryOptions.OtherCenterLines,
        IncludeArcs = GeometryOptions.Arcs,
        IncludeLines = GeometryOptions.Lines,
        IncludeSplines = GeometryOptions.Splines,
      }),
      _ => throw new ArgumentOutOfRangeException()
    };

    return pointFinder;
  }

  private List<PossiblePoint> _possiblePoints = [];

  private void UpdatePossiblePoints()
  {
    try
    {
      var finder = GetPointFinder();

      // Points keep no parent here; GetPropertyValueAsString and UpdateNaming still walk Parent
      // links when present.
      _possiblePoints = FindPossiblePoints(finder);
    }
    catch (Exception e)
    {
      // Failures are written to the Revit journal and swallowed, so _possiblePoints keeps its
      // previous contents.
      _document.Application.WriteJournalComment(e.ToString(), false);
    }
  }

  private List<PossiblePoint> FindPossiblePoints(IPointFinder finder)
  {
    return finder
      .GetPointData(AutoGeometryInputModel.Elements)
      .ToArray()
      .Select(x => new PossiblePoint
      {
        Position = x.Point,
        Element = x.Element,
        Parent = null,
      })
      .ToList();
  }

  /// <summary>
  /// fills the point preview
  /// </summary>
  public void UpdatePreview()
  {
    // Tags of the checked elevations; only points whose rounded Z is among them reach the preview.
    var selectedElevations = ElevationSelectModel.Items
      .Where(x => x.Checked)
      .Select(x => (double)x.Tag!)
      .ToArray();

    // Points are filtered by elevation, then sorted by the chosen routing order before numbering,
    // so numbers follow that order.
    var points = RerouteThePoints(_possiblePoints
        .Where(x => x.Position is not null)
        .Where(x => selectedElevations.Contains(Math.Round(x.Position!.Z, _iniFile.FormatHeights, MidpointRounding.AwayFromZero)))
        .ToList(), SelectedRouteModel.RoutingOrder)
      .Select(x => new PreviewPoint<PossiblePoint>
      {
        Description = string.Empty,
        Number = string.Empty,
        X = x.Position!.X,
        Y = x.Position.Y,
        Z = x.Position.Z,
        OutputElement = x,
        LocalUnit = DisplayUnitType,
        Rounding = _iniFile.FormatCoordinates,
        RoundingHeights = _iniFile.FormatHeights
      })
      .ToList();

    // pass 1: description
    // description is first, because it does not depend on anything else, it is more like a step
    // also its the first character in the name so its more important than the number
    // write the number after the description
    foreach (var item in points)
    {
      item.Description = ApplyDescription(this, item);
    }

    // Drops points that share both position (within 1E-07) and description with an earlier kept
    // point. Points at the same spot with different descriptions both survive, and the first in
    // routing order wins.
    var first = new List<PreviewPoint<PossiblePoint>>();
    Vec3dEqualityComparer vec3DEqualityComparer = new(1E-07);
    foreach (PreviewPoint<PossiblePoint> previewPoint in points)
    {
      Vec3d v = new(previewPoint.X, previewPoint.Y, previewPoint.Z);
      if (first.All(x =>
        {
          Vec3d vec3d = new(x.X, x.Y, x.Z);
          return !vec3DEqualityComparer.Equals(vec3d, v) || x.Description != previewPoint.Description;
        }))
      {
        first.Add(previewPoint);
      }
    }

    points = first;

    // pass 2: assign the id's according to the rules
    points = ApplyNaming(this, points, out var nextNumber);

    // The preview holds the same objects that are shifted below, so the shifts show up in
    // PointPreviewModel too.
    PointPreviewModel.Points.Clear();
    foreach (var p in points)
    {
      PointPreviewModel.Points.Add(p);
    }

    // Counter value after the last assigned number, for whoever numbers next.
    PointPreviewModel.NextNumber = nextNumber;

    // last step: modify the points
    var scale = UnitKind.GetScaleFactor(DisplayUnitType, UnitKind.Feet);
    var x = PointModifiersModel.ShiftX * scale;
    var y = PointModifiersModel.ShiftY * scale;
    var z = PointModifiersModel.ShiftZ * scale;

    // A disabled axis gets a zero shift, so the loop below leaves it unchanged.
    if (!PointModifiersModel.EnableShiftX)
    {
      x = 0.0;
    }

    if (!PointModifiersModel.EnableShiftY)
    {
      y = 0.0;
    }

    if (!PointModifiersModel.EnableShiftZ)
    {
      z = 0.0;
    }

    foreach (var previewPoint in points)
    {
      previewPoint.X += x;
      previewPoint.Y += y;

      // With the Z shift enabled, any type other than Add replaces Z with the shift value instead of offsetting it.
      if (PointModifiersModel.ShiftZType == ShiftZType.Add || !PointModifiersModel.EnableShiftZ)
      {
        // With the Z shift disabled z is 0, so this branch leaves Z as it is.
        previewPoint.Z += z;
      }
      else
      {
        previewPoint.Z = z;
      }
    }
  }

  /// <summary>
  /// Description comes from the chosen mode. A host-property value is looked up along the point's
  /// parent chain, and an empty value gives an empty description. With PrefixWithPropertyName set
  /// it reads like "Family and Type : value". An unknown mode throws, and UpdatePreview does not
  /// catch it.
  /// </summary>
  private string ApplyDescription(AutoGeometryViewModel model, PreviewPoint<PossiblePoint> p)
  {
    var descriptionFinal = model.SelectNumberingAndDescriptionModel.DescriptionMethodForPointDescription switch
    {
      DescriptionMethod.NoDescription => string.Empty,
      DescriptionMethod.UsePropertyOfHostElement =>
        GetPropertyValueAsString(model.SelectNumberingAndDescriptionModel.SelectedDescriptionParameter, p.OutputElement) is var hostElementDescription &&
        hostElementDescription == string.Empty
          ? string.Empty
          : model.SelectNumberingAndDescriptionModel.PrefixWithPropertyName
            ? $"{model.SelectNumberingAndDescriptionModel.SelectedDescriptionParameter} : {hostElementDescription}"
            : hostElementDescription,
      DescriptionMethod.UseCustomDescription => model.SelectNumberingAndDescriptionModel.CustomDescription,
      _ => throw new ArgumentOutOfRangeException()
    };
    return descriptionFinal;
  }

  /// <summary>
  /// Every named order sorts by ascending Z first, then by X and Y as named, ascending or both
  /// descending. Any other value keeps the incoming order.
  /// </summary>
  private static List<PossiblePoint> RerouteThePoints(List<PossiblePoint> points, RoutingOrder routingOrder)
  {
    return routingOrder switch
    {
      RoutingOrder.ZXY => points
        .OrderBy(item => item.Position!.Z)
        .ThenBy(item => item.Position!.X)
        .ThenBy(item => item.Position!.Y)
        .ToList(),
      RoutingOrder.ZYX => points
        .OrderBy(item => item.Position!.Z)
        .ThenBy(item => item.Position!.Y)
        .ThenBy(item => item.Position!.X)
        .ToList(),
      RoutingOrder.ZXDescYDesc => points
        .OrderBy(item => item.Position!.Z)
        .ThenByDescending(item => item.Position!.X)
        .ThenByDescending(item => item.Position!.Y)
        .ToList(),
      RoutingOrder.ZYDescXDesc => points
        .OrderBy(item => item.Position!.Z)
        .ThenByDescending(item => item.Position!.Y)
        .ThenByDescending(item => item.Position!.X)
        .ToList(),
      _ => points
    };
  }

  public FinishPageViewModel FinishPage { get; private set; }
  public ICommand SaveCommand { get; private set; }
  public ICommand CloseCommand { get; private set; }

  public UnitKind DisplayUnitType { get; set; }

  /// <summary>
  /// Collects all parameter names found on candidate points and their parents, then offers them as
  /// description and host-number choices.
  /// </summary>
  public void UpdateNaming()
  {
    var allPossibleParameters = new List<string>();

    // Breadth-first walk; alreadyChecked stops a shared parent, or a loop of parents, from being
    // visited twice.
    var pending = new Queue<PossiblePoint>(_possiblePoints);
    var alreadyChecked = new List<PossiblePoint>();
    while (pending.Any())
    {
      var item = pending.Dequeue();

      if (alreadyChecked.Contains(item))
      {
        continue;
      }

      alreadyChecked.Add(item);

      if (item.Parent != null)
      {
        pending.Enqueue(item.Parent);
      }

      // Both cases gather names the same way; entries whose Element is null or not a Revit Element
      // add nothing.
      switch (item.Element)
      {
        case FamilyInstance familyInstance:
        {
          foreach (var p in familyInstance.Parameters.OfType<Parameter>())
          {
            if (!allPossibleParameters.Contains(p.Definition.Name))
            {
              allPossibleParameters.Add(p.Definition.Name);
            }
          }

          break;
        }
        case Element element:
        {
          foreach (var p in element.Parameters.OfType<Parameter>())
          {
            if (!allPossibleParameters.Contains(p.Definition.Name))
            {
              allPossibleParameters.Add(p.Definition.Name);
            }
          }

          break;
        }
      }
    }

    // Sorted with the default string comparer, with duplicates already excluded.
    allPossibleParameters = allPossibleParameters.Order().ToList();

    // Each refresh resets numbering to automatic.
    SelectNumberingAndDescriptionModel.NumberingMethodForNumber = NumberingMethod.Automatically;
    SelectNumberingAndDescriptionModel.DescriptionParameterNames = new ReadOnlyCollection<string>(allPossibleParameters);
    SelectNumberingAndDescriptionModel.HostParameterNames = new ReadOnlyCollection<string>(allPossibleParameters);

    // When that parameter exists, the description defaults to its value on the host.
    if (SelectNumberingAndDescriptionModel.DescriptionParameterNames.Contains("Family and Type"))
    {
      SelectNumberingAndDescriptionModel.SelectedDescriptionParameter = "Family and Type";
      SelectNumberingAndDescriptionModel.DescriptionMethodForPointDescription = DescriptionMethod.UsePropertyOfHostElement;
    }
  }

  /// <summary>
  /// Walks from the point up its Parent chain. It skips entries without a Revit Element and returns
  /// the formatted value of the first parameter with exactly this name that has a value and a
  /// storage type. With no match it returns an empty string.
  /// </summary>
  private static string GetPropertyValueAsString(string parameterName, PossiblePoint p)
  {
    while (p is not null)
    {
      if (p.Element is not Element element)
      {
        p = p.Parent;
        continue;
      }

      var parameter = element.GetParameters(parameterName).SingleOrDefault(x => x.Definition.Name == parameterName);

      if (parameter?.HasValue == true && parameter.StorageType != StorageType.None)
      {
        return parameter.AsValueString();
      }

      p = p.Parent;
    }

    return string.Empty;
  }

  /// <summary>
  /// Gives each preview point its number and returns the points minus those dropped by the Skip
  /// rule. nextNumber comes back as the counter value after the last number used.
  /// </summary>
  private static List<PreviewPoint<PossiblePoint>> ApplyNaming(AutoGeometryViewModel model, List<PreviewPoint<PossiblePoint>> items, out int nextNumber)
  {
    // For example, a start of 100 with ShiftNumber 5 gives a first automatic number of 105.
    nextNumber = model.StartNumber.StartingPointNumber + model.PointSettingsModel.ShiftNumber;

    var existingids = model._document
      .GetPoints()
      .Select(x => x.GetPointNumber())
      .ToList();

    // Adding the empty string makes an empty number count as taken.
    existingids.Add(string.Empty);

    // drawnIds holds numbers assigned in this pass; toDelete holds skipped points.
    var drawnIds = new List<string>();
    var toDelete = new List<PreviewPoint<PossiblePoint>>();

    foreach (var item in items)
    {
      var nameFromHost = GetPropertyValueAsString(model.SelectNumberingAndDescriptionModel.SelectedHostParameter, item.OutputElement);

      // The prefix is applied only when both it and the host value are non-blank: prefix "P" and
      // host "12" give "P12".
      if (!string.IsNullOrWhiteSpace(nameFromHost) && !string.IsNullOrWhiteSpace(model.PointSettingsModel.SelectedPrefix))
      {
        nameFromHost = model.PointSettingsModel.SelectedPrefix + nameFromHost;
      }

      switch (model.SelectNumberingAndDescriptionModel.NumberingMethodForNumber, nameFromHost)
      {
        // Automatic numbering, or a blank host value under host numbering, uses the counter.
        case (NumberingMethod.Automatically, _):
        case (_, var host) when string.IsNullOrWhiteSpace(host):
        {
          // With prefix "P" and counter 105 this gives "P105" and advances the counter to 106.
          item.Number = nextNumber.ToString();

          if (!string.IsNullOrWhiteSpace(model.PointSettingsModel.SelectedPrefix))
          {
            item.Number = model.PointSettingsModel.SelectedPrefix + item.Number;
          }

          nextNumber += 1;

          if (!existingids.Contains(item.Number) && !drawnIds.Contains(item.Number))
          {
            drawnIds.Add(item.Number);
            break;
          }

          // oh no, point number is already in use

          switch (model.SelectNumberingAndDescriptionModel.WhenInValidNumbersAreFound)
          {
            // Keeps advancing the counter until a free number appears: if P106 and P107 are taken,
            // the point gets P108.
            case InvalidNumberResolution.AssignNewNumber:
            {
              do
              {
                item.Number = nextNumber.ToString();
                if (!string.IsNullOrWhiteSpace(model.PointSettingsModel.SelectedPrefix))
                {
                  item.Number = model.PointSettingsModel.SelectedPrefix + item.Number;
                }

                nextNumber += 1;
              } while (existingids.Contains(item.Number) || drawnIds.Contains(item.Number));

              drawnIds.Add(item.Number);
              break;
            }
            // A skipped point still uses up a counter value and is removed at the end.
            case InvalidNumberResolution.Skip:
              item.Number = string.Empty;
              toDelete.Add(item);
              break;
            default:
              throw new ArgumentOutOfRangeException();
          }

          break;
        }
        // Host-value numbering, reached only when the host value is not blank.
        case (NumberingMethod.UsePropertyOfHostElement, _):
          // if is not exactly equal: append an index after a dot, because it is not unique, but its in the same group of points
          if (existingids.Contains(nameFromHost))
          {
            // A host value already used by a document point is handled like a clash in the counter
            // path: it either takes a new counter number or skips the point.
            switch (model.SelectNumberingAndDescriptionModel.WhenInValidNumbersAreFound)
            {
              case InvalidNumberResolution.AssignNewNumber:
                do
                {
                  item.Number = nextNumber.ToString();
                  if (!string.IsNullOrWhiteSpace(model.PointSettingsModel.SelectedPrefix))
                  {
                    item.Number = model.PointSettingsModel.SelectedPrefix + item.Number;
                  }

                  nextNumber += 1;
                } while (existingids.Contains(item.Number) || drawnIds.Contains(item.Number));

                drawnIds.Add(item.Number);
                break;
              case InvalidNumberResolution.Skip:
                item.Number = string.Empty;
                toDelete.Add(item);
                break;
              default:
                throw new ArgumentOutOfRangeException();
            }

            break;
          }

          // A host value drawn earlier in this pass gets the first free ".1", ".2", … suffix: P12,
          // P12.1, P12.2 for three points.
          if (drawnIds.Contains(nameFromHost))
          {
            var i = 1;
            do
            {
              item.Number = $"{nameFromHost}.{i}";
              i += 1;
            }
            while (existingids.Contains(item.Number) || drawnIds.Contains(item.Number));

            drawnIds.Add(item.Number);
          }
          else
          {
            item.Number = nameFromHost;
            drawnIds.Add(item.Number);
          }

          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    // Removes the skipped points while keeping the routing order of the rest.
    return items.Except(toDelete).ToList();
  }
}
