/*
 * Turns the user's Revit selection into numbered survey points, one per marker family instance
 * found in it. ApplySelection walks each selected element and its nested sub-components
 * depth-first. It widens a shared extent from each element's bounding box and collects instances
 * whose type belongs to a chosen marker group. It then fills an octree sized to that padded
 * extent, and drops any instance lying within the rounding tolerance of a point already stored.
 * The rest are numbered from the group's start id and copied into Points. The two property-name
 * setters reject a blank name while that mode is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
namespace Dratezo.McNext.RevitPlugin.Autoplace;
/// <summary>
/// Wizard model shared by every page of the autoplace wizard; the pages read and write its settings
/// and its Points.
/// </summary>
public class AutoplaceMarkerModel : WizardModelBase, IStartPage, IMarkerGroup, IWizardModel, IProperties, IGroups, ISortOrder, ISummary, IFinishPage {
    private string? descriptionProperty;
    private readonly Document                         document;
    private string?                                 numberProperty;
    private readonly RevitApplication               revitApplication;
    private readonly IEnumerable<Element>           selectedElements;
    private readonly SettingModel                   settingModel;

    /// <summary>
    /// Symbol, size, rotation and prefix come from the saved settings, while annotation, corner and
    /// number shift always start at fixed defaults.
    /// </summary>
    public AutoplaceMarkerModel(SettingModel settingModel, IEnumerable<Markers.MarkerGroup> markerGroups, IEnumerable<Element> selectedElements, RevitApplication revitApplication, Document document) : base(settingModel.Group, settingModel.Groups, revitApplication.wizardModelState) {
        this.document         = document;
        this.selectedElements = selectedElements;
        this.revitApplication = revitApplication;
        this.settingModel     = settingModel;
        MarkerGroups          = markerGroups;
        Symbol                = settingModel.Symbol;
        Annotation            = Dratezo.Shared.Points.Annotation.Cross;
        PointSize             = settingModel.PointSize;
        Rotation              = settingModel.Rotation;
        Prefix                = settingModel.Prefix;
        Position              = Corner.TopRight;
        ShiftNumber           = 0;
    }
    public string FinishPageDescription => Properties.Resources.AutoplaceMarkerFinishPageDescription;
    public string FinishPageSubtext     => Properties.Resources.AutoplaceMarkerFinishPageSubtext;
    public IEnumerable<Markers.MarkerGroup> MarkerGroups { get; }
    public void ApplySelection(IEnumerable<Markers.MarkerGroup> selectedMarkerGroups) {
        var                          instances          = new List<FamilyInstance>();
        var                          pointNumber        = settingModel.Group.StartId;
        var                          revitUnitKind      = (UnitKind)settingModel.UnitType;
        McIniFileBase                iniFile            = revitApplication.IniFile;
        Transform                    transform          = revitApplication.GetTransformationMatrix(document);
        // The tolerance is one unit in the finest decimal place shown. For example, 3 coordinate
        // digits and 2 height digits give 10^-3 = 0.001 in the chosen unit.
        int                          lastOrderPrecision = Math.Max(iniFile.FormatCoordinates, iniFile.FormatHeights);
        var                          buffer             = Math.Pow(10, -lastOrderPrecision);
        // Extremes start inverted so the first bounding box read replaces them.
        double                       minimumX           = double.MaxValue;
        double                       maximumX           = double.MinValue;
        double                       minimumY           = double.MaxValue;
        double                       maximumY           = double.MinValue;
        double                       minimumZ           = double.MaxValue;
        double                       maximumZ           = double.MinValue;
        // Converts the tolerance into Revit's internal feet. For example, 0.001 mm / 304.8 ≈
        // 3.28e-6 ft; any other unit kind leaves it unscaled.
        switch (revitUnitKind) {
            case UnitKind.Millimeters:
                buffer /= 304.8;
                break;
            case UnitKind.Centimeters:
                buffer /= 30.48;
                break;
            case UnitKind.Meters:
                buffer /= 0.3048;
                break;
        }
        foreach (Element element in selectedElements) {
            // Instances of the configured marker symbol or either deviation symbol are placed
            // markers, not sources. The continue skips the whole element, so neither its box nor
            // its sub-components are used.
            if (element is FamilyInstance familyInstance) {
                if (Symbol.GetAllFromDocument(document).Any(x => x.Id == familyInstance.GetTypeId()) ||
                    revitApplication.DeviationSymbolAboveTolerance.GetFromDocument(document).Id == familyInstance.GetTypeId() ||
                    revitApplication.DeviationSymbolBelowTolerance.GetFromDocument(document).Id == familyInstance.GetTypeId())
                    continue;
            }
            // Elements without a model bounding box are skipped entirely, including any marker
            // instances nested in them.
            BoundingBoxXYZ nub     = element.get_BoundingBox(null);
            if (nub is null)
                continue;
            XYZ?           minimum = nub.Min;
            XYZ?           maximum = nub.Max;
            if (minimum.X < minimumX)
                minimumX = minimum.X;
            if (minimum.Y < minimumY)
                minimumY = minimum.Y;
            if (minimum.Z < minimumZ)
                minimumZ = minimum.Z;
            if (maximum.X > maximumX)
                maximumX = maximum.X;
            if (maximum.Y > maximumY)
                maximumY = maximum.Y;
            if (maximum.Z > maximumZ)
                maximumZ = maximum.Z;
            // The element itself is pushed first, so a top-level instance is matched as well as
            // its nested sub-components; popped items that are not family instances are dropped.
            var stack = new Stack<Element>();
            stack.Push(element);
            while (stack.Count > 0) {
                Element item = stack.Pop();
                if (item is FamilyInstance) {
                    var instance = item as FamilyInstance;
                    // A match is made by type id against the symbols of the marker groups the user
                    // ticked.
                    if (selectedMarkerGroups.Any(x => x.Symbol.Id == instance.GetTypeId()))
                        instances.Add(instance);
                    if (instance is not null && instance.GetSubComponentIds() is not null)
                        foreach (Element subelement in instance.GetSubComponentIds().Select(x => document.GetElement(x))) {
                            if (subelement is not null)
                                stack.Push(subelement);
                        }
                }
            }
        }
        // The tolerance pads every side, so points lying on the outermost bounding faces still
        // fall inside the tree.
        var octtree = new OcTree(minimumX - buffer, maximumX + buffer, minimumY - buffer, maximumY + buffer,
                                 minimumZ - buffer, maximumZ + buffer);
        foreach (FamilyInstance instance in instances) {
            // The location is converted by unit kind and document transform. Host is the parent
            // instance for a nested component and null for a top-level one.
            var point = new Point((instance.Location as LocationPoint).Point, revitUnitKind, transform) {
                Host = instance.SuperComponent as FamilyInstance
            };
            // A duplicate within tolerance is dropped without using a number. For example, start
            // id 100 with the second of three instances coinciding with the first gives numbers
            // 100 and 101.
            if (!octtree.Contains(point.Location, buffer)) {
                point.Number = pointNumber++.ToString();
                octtree.Add(point);
            }
        }
        // Points are appended in the octree's enumeration order, not in selection order.
        foreach (Point item in octtree) {
            Points.Add(item);
        }
    }
    public string? DescriptionProperty {
        get => descriptionProperty;
        // The check reads DescriptionUse as it is now, so DescriptionUse must be set first. A
        // rejected value records the error and throws, leaving the old value in place.
        set {
            if (DescriptionUse == PointDescription.Property && string.IsNullOrWhiteSpace(value)) {
                AddModelError(nameof(DescriptionProperty), Properties.Resources.DescriptionPropertyNotNull);
                throw new ArgumentNullException(Properties.Resources.DescriptionPropertyNotNull);
            }
            descriptionProperty = value;
            RemoveModelError(nameof(DescriptionProperty));
        }
    }
    public bool              PrefixDescriptionProperty { get; set; }
    public PointDescription  DescriptionUse            { get; set; }
    public string?           CustomDescription         { get; set; }
    public string? NumberProperty {
        get => numberProperty;
        set {
            // Same rule as the description setter: the error is recorded and the old name is kept
            // when property numbering is on and the name is blank.
            if (NumberUseProperty && string.IsNullOrWhiteSpace(value)) {
                AddModelError(nameof(NumberProperty), Properties.Resources.NumberPropertyNotNull);
                throw new ArgumentNullException(Properties.Resources.NumberPropertyNotNull);
            }
            numberProperty = value;
            RemoveModelError(nameof(NumberProperty));
        }
    }
    public bool           NumberUseProperty { get; set; }
    public bool           SkipInvalid       { get; set; }
    public PointSortOrder SortOrder         { get; set; }
    public string StartPageDescription => Properties.Resources.AutoplaceMarkerStartPageDescription;
    /// <summary>
    /// The placeholder in the resource text is filled with the number of marker groups offered.
    /// </summary>
    public string StartPageSubtext     => string.Format(Properties.Resources.AutoplaceMarkerStartPageSubtext, MarkerGroups.Count());

    public void Save(Document document) {
    }
}
