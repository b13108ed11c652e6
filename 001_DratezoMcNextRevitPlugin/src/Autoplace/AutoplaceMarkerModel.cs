/*
 * Holds the wizard state for marker auto-placement and turns a chosen set of marker groups into
 * numbered points. ApplySelection walks each selected element and its nested subcomponents,
 * collecting instances whose type matches a chosen group. At the same time it grows a bounding box
 * around the selection, which sizes an OcTree. Points that lie within a precision derived from the
 * ini format settings of one already stored are dropped, so each number is given only once. The
 * Number and Description property setters record a model error and throw when a required property
 * name is left blank.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McNext.RevitPlugin.Markers;
using Dratezo.McNext.RevitPlugin.Models;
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
  public class AutoplaceMarkerModel : WizardModelBase, IStartPage, IMarkerGroup, IWizardModel, IProperties, IGroups, ISortOrder, ISummary, IFinishPage
  {
    private string descriptionProperty;
    private readonly Document document;
    private string numberProperty;
    private readonly RevitApplication revitApplication;
    private readonly IEnumerable<Element> selectedElements;
    private readonly SettingModel settingModel;

    /// <summary>
    /// The base receives the group settings and the shared wizard state. Symbol, point size,
    /// rotation and prefix come from the settings, while annotation, corner and shift start at
    /// fixed defaults.
    /// </summary>
    public AutoplaceMarkerModel(SettingModel settingModel, IEnumerable<MarkerGroup> markerGroups, IEnumerable<Element> selectedElements,
      RevitApplication revitApplication, Document document) : base(settingModel.Group, settingModel.Groups, revitApplication.wizardModelState)
    {
      this.document = document;
      this.selectedElements = selectedElements;
      this.revitApplication = revitApplication;
      this.settingModel = settingModel;
      MarkerGroups = markerGroups;

      Symbol = settingModel.Symbol;
      Annotation = Annotation.PointNumber;
      PointSize = settingModel.PointSize;
      Rotation = settingModel.Rotation;
      Prefix = settingModel.Prefix;
      Position = Corner.TopRight;
      ShiftNumber = 0;
    }

    public string FinishPageDescription => Dratezo.McNext.RevitPlugin.Properties.Resources.AutoplaceMarkerFinishPageDescription;

    public string FinishPageSubtext => Dratezo.McNext.RevitPlugin.Properties.Resources.AutoplaceMarkerFinishPageSubtext;

    public IEnumerable<MarkerGroup> MarkerGroups { get; }

    /// <summary>
    /// Each call replaces Points with a new list, so choosing groups again discards the earlier
    /// result.
    /// </summary>
    public void ApplySelection(IEnumerable<MarkerGroup> selectedMarkerGroups)
    {
      Points = new List<Shared.Points.Point>();
      var holderInstances = new List<FamilyInstance>();

      var startNumber = settingModel.Group.StartId;
      var unitKind = (UnitKind)settingModel.UnitType;

      var iniFile = revitApplication.IniFile;

      var transform = revitApplication.GetTransformationMatrix(document);

      // The larger of the coordinate and height decimal counts sets the tolerance in display
      // units. For example, FormatCoordinates 3 and FormatHeights 2 give 10^-3 = 0.001.
      var precision = Math.Pow(10, -Math.Max(iniFile.FormatCoordinates, iniFile.FormatHeights));

      double minX = double.MaxValue;
      double maxX = double.MinValue;
      double minY = double.MaxValue;
      double maxY = double.MinValue;
      double minZ = double.MaxValue;
      double maxZ = double.MinValue;

      // Converts the tolerance into Revit's internal feet. For example, 0.001 mm becomes 0.001 /
      // 304.8 ≈ 3.3e-6 ft. For any other unit the value is left unchanged.
      if (unitKind == UnitKind.Millimeters)
      {
        precision /= 304.8d;
      }
      else if (unitKind == UnitKind.Centimeters)
      {
        precision /= 30.48d;
      }
      else if (unitKind == UnitKind.Meters)
      {
        precision /= 0.3048d;
      }

      foreach (var selectedElement in selectedElements)
      {
        if(selectedElement is FamilyInstance instance)
        {
          if(Shared.Points.Symbol.GetAllFromDocument(document).Any(x => x.Id == instance.GetTypeId()) ||
            revitApplication.DeviationSymbolAboveTolerance.GetFromDocument(document).Id == instance.GetTypeId() ||
            revitApplication.DeviationSymbolBelowTolerance.GetFromDocument(document).Id == instance.GetTypeId())
          {
            continue;
          }
        }

        // Elements without a bounding box are skipped entirely, so their subcomponents are not
        // searched either.
        var bb = selectedElement.get_BoundingBox(null);
        if (bb == null)
          continue;
        var min = bb.Min;
        var max = bb.Max;

        if (min.X < minX)
          minX = min.X;
        if (min.Y < minY)
          minY = min.Y;
        if (min.Z < minZ)
          minZ = min.Z;

        if (max.X > maxX)
          maxX = max.X;
        if (max.Y > maxY)
          maxY = max.Y;
        if (max.Z > maxZ)
          maxZ = max.Z;

        // Depth-first over nested subcomponents. An instance is collected if its type is the
        // symbol of any chosen group, at any nesting depth.
        var stack = new Stack<Element>();
        stack.Push(selectedElement);

        while (stack.Count > 0)
        {
          var currentElement = stack.Pop();
          if (currentElement is FamilyInstance currentInstance)
          {
            if(selectedMarkerGroups.Any(x => x.Symbol.Id == currentInstance.GetTypeId()))
            {
              holderInstances.Add(currentInstance);
            }

            if(currentInstance is FamilyInstance subInstance && subInstance.GetSubComponentIds() != null)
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

      // The bounds are widened by the tolerance on every side, so points on the selection's outer
      // edge still fall inside the tree.
      var tree = new OcTree(minX - precision, maxX + precision, minY - precision, maxY + precision, minZ - precision, maxZ + precision);

      foreach(var instance in holderInstances)
      {
        var point = new Shared.Points.Point(((instance.Location as LocationPoint).Point), unitKind, transform);
        point.Host = instance.SuperComponent as FamilyInstance;

        // A coincident point is dropped without using up a number. For example, with StartId 1 and
        // three holders where the second sits on the first, the numbers given are 1 and 2.
        if (tree.Contains(point.Location, precision) == false)
        {
          point.Number = (startNumber++).ToString();
          tree.Add(point);
        }
      }

      // Points takes the tree's enumeration order, which may differ from the order in which points
      // were added.
      foreach (Shared.Points.Point node in tree)
      {
        Points.Add(node);
      }
    }

    public string DescriptionProperty
    {
      get
      {
        return descriptionProperty;
      }
      set
      {
        // The check reads DescriptionUse at the moment of assignment, so DescriptionUse must be
        // set first. Changing it later does not re-check the stored value. A rejected value leaves
        // the previous one in place.
        if (DescriptionUse == PointDescription.Property && string.IsNullOrWhiteSpace(value))
        {
          AddModelError(nameof(DescriptionProperty), Resources.DescriptionPropertyNotNull);
          throw new ArgumentNullException(Resources.DescriptionPropertyNotNull);
        }
        else
        {
          descriptionProperty = value;
          RemoveModelError(nameof(DescriptionProperty));
        }
      }
    }

    public bool PrefixDescriptionProperty { get; set; }

    public PointDescription DescriptionUse { get; set; }

    public string CustomDescription { get; set; }

    public string NumberProperty
    {
      get
      {
        return numberProperty;
      }
      set
      {
        // As with the description, the rule depends on NumberUseProperty being set before this
        // value is assigned.
        if (NumberUseProperty && string.IsNullOrWhiteSpace(value))
        {
          AddModelError(nameof(NumberProperty), Resources.NumberPropertyNotNull);
          throw new ArgumentNullException(Resources.NumberPropertyNotNull);
        }
        else
        {
          numberProperty = value;
          RemoveModelError(nameof(NumberProperty));
        }
      }
    }

    public bool NumberUseProperty { get; set; }

    public bool SkipInvalid { get; set; }

    public PointSortOrder SortOrder { get; set; }

    public string StartPageDescription => Dratezo.McNext.RevitPlugin.Properties.Resources.AutoplaceMarkerStartPageDescription;

    /// <summary>
    /// MarkerGroups is enumerated again on every read to fill in the count.
    /// </summary>
    public string StartPageSubtext => string.Format(Dratezo.McNext.RevitPlugin.Properties.Resources.AutoplaceMarkerStartPageSubtext, MarkerGroups.Count());

    /// <summary>
    /// Nothing is saved by this model; the command's close handler writes the points through
    /// WritePointsToDocument.
    /// </summary>
    public void Save(Document document)
    {
    }
  }
}
