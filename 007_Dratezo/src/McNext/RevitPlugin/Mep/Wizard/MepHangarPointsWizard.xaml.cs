/*
 * Turns the hangar wizard's page commits into numbered survey points. After the hangar-type page
 * commits, the elevation list is rebuilt from the input connectors of the ticked types. After the
 * modifiers page commits, the ticked connectors are routed, described, de-duplicated, named
 * against the document's existing point numbers and loaded into the preview with their shifts
 * applied. The view model in DataContext carries all state between pages and is read and mutated
 * directly. Finish and cancel only set DialogResult, so the caller reads the view model
 * afterwards.
 */
using System.Windows;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Controls;
using Dratezo.Shared;
using Dratezo.Wizard;

namespace Dratezo.McNext.RevitPlugin.Mep.Wizard;

using System;
using System.Collections.Generic;

using System.Linq;

/// <summary>
///     Interaction logic for MepHangarPointsWizard.xaml
/// </summary>
public partial class MepHangarPointsWizard : Window
{
    public MepHangarPointsWizard(
        MepHangarPointsViewModel dataContext)
    {
        // DataContext is set before InitializeComponent, so XAML bindings resolve against the view
        // model as soon as they are created.
        DataContext = dataContext;
        InitializeComponent();
    }

    private void Wizard_OnCancelled(object sender,
        RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    private void Wizard_OnFinished(object sender,
        RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    private void WizardPage_OnHangarTypeSelectCommit(object sender,
        CommitRoutedEventArgs e)
    {
        // DataContext must be a MepHangarPointsViewModel, or this cast throws.
        var model = (MepHangarPointsViewModel)DataContext;

        // Elevations are held in feet and scaled only for the label. For example, 10 ft with a
        // metre display unit shows as about 3.048, while Tag keeps the raw 10.
        var displayValueScale = UnitKind.GetScaleFactor(UnitKind.Feet,
            model.DisplayUnitType);

        var selectedHangars = model.HangarTypeSelectModel.Items
            .Where(x => x.Checked)
            .Select(x => x.DisplayName);

        // Distinct gives one entry per elevation among connectors of the ticked hangar types, and
        // each entry starts checked.
        var elevations = model.InputData
            .Where(x => selectedHangars.Contains(x.HangarType))
            .Select(x => x.Elevation)
            .Distinct()
            .Select(x => new Controls.SelectModel.Item
            {
                DisplayName = (x * displayValueScale).ToString(System.Globalization.CultureInfo.InvariantCulture),
                Checked = true,
                Tag = x
            })
            .ToList();

        // Carries over earlier unticks: an elevation the user had unchecked stays unchecked if it
        // still appears. Equals on the boxed Tag values compares by value.
        foreach (var oldItem in model.ElevationSelectionModel.Items.Where(x => !x.Checked))
        {
            var sameOld = elevations.SingleOrDefault(x => Equals(x.Tag, oldItem.Tag));

            if (sameOld != null)
            {
                sameOld.Checked = false;
            }
        }

        model.ElevationSelectionModel.Items.Clear();

        foreach (var addingItems in elevations)
        {
            model.ElevationSelectionModel.Items.Add(addingItems);
        }


        // The items are re-added in ascending Tag order, so the list shows elevations from lowest
        // to highest.
        var orderer = model.ElevationSelectionModel.Items
            .OrderBy(x => x.Tag)
            .ToArray();

        model.ElevationSelectionModel.Items.Clear();

        foreach (var addingItems in orderer)
        {
            model.ElevationSelectionModel.Items.Add(addingItems);
        }
    }

    private void WizardPage_OnModifiersCommit(object sender,
        CommitRoutedEventArgs e)
    {
        var model = (MepHangarPointsViewModel)DataContext;

        var allHangarConnectos = model.InputData;

        var includedHangarTypes = model.HangarTypeSelectModel.Items
            .Where(x => x.Checked)
            .Select(x => x.DisplayName)
            .ToArray();


        var includedElevations = model.ElevationSelectionModel.Items
            .Where(x => x.Checked)
            .Select(x => x.Tag)
            .ToArray();

        // Only connectors whose hangar type and elevation are both still ticked go on.
        var practicalConnectors = allHangarConnectos
            .Where(x => includedHangarTypes.Contains(x.HangarType))
            .Where(x => includedElevations.Contains(x.Elevation))
            .ToArray();

        var allConnectors = new List<MepHangarViewOutputElement>();
        foreach (var p in practicalConnectors)
        {
            allConnectors.Add(new MepHangarViewOutputElement
            {
                Element = p
            });
        }

        // The order of steps matters. Routing comes first, so the de-duplication below keeps the
        // first point in route order. Descriptions come next, so points differing only in
        // description stay separate. Naming comes last, so dropped duplicates consume no numbers.
        allConnectors = RerouteThePoints(allConnectors, model.SelectedRouteModel.RoutingOrder);
        allConnectors = ApplyDescription(model,
            allConnectors);
        // Points with the same description and coordinates equal to 10 decimals collapse to the
        // first one.
        allConnectors = allConnectors
            .GroupBy(x => new
            {
                x.Description,
                X = Math.Round(x.X, 10, MidpointRounding.AwayFromZero),
                Y = Math.Round(x.Y, 10, MidpointRounding.AwayFromZero),
                Z = Math.Round(x.Z, 10, MidpointRounding.AwayFromZero)
            })
            .Select(x => x.First())
            .ToList();
        allConnectors = ApplyNaming(model,
            allConnectors,
            out var nextNumber);

        var pointsOfAllElements = allConnectors
            .Select(x => new PreviewPoint<MepHangarViewOutputElement>
            {
                Number = x.Name,
                Description = x.Description,
                X = x.X,
                Y = x.Y,
                Z = x.Z,
                OutputElement = x,

                LocalUnit = model.DisplayUnitType
            })
            .ToArray();

        // The preview is replaced wholesale on each commit, not merged.
        model.PointPreviewModel.Points.Clear();
        foreach (var p in pointsOfAllElements)
        {
            model.PointPreviewModel.Points.Add(p);
        }

        // This is the first number naming did not consume, so later numbering continues from it.
        model.PointPreviewModel.NextNumber = nextNumber;

        // Shifts are entered in the display unit and converted to feet to match the point
        // coordinates.
        var desiredScale = UnitKind.GetScaleFactor(model.DisplayUnitType,
            UnitKind.Feet);

        var shiftX = model.PointModifiersModel.ShiftX * desiredScale;
        var shiftY = model.PointModifiersModel.ShiftY * desiredScale;
        var shiftZ = model.PointModifiersModel.ShiftZ * desiredScale;

        // A disabled axis contributes a zero shift.
        if (!model.PointModifiersModel.EnableShiftX)
        {
            shiftX = 0;
        }

        if (!model.PointModifiersModel.EnableShiftY)
        {
            shiftY = 0;
        }

        if (!model.PointModifiersModel.EnableShiftZ)
        {
            shiftZ = 0;
        }

        // The shifts mutate the PreviewPoint objects already in the preview collection.
        foreach (var point in pointsOfAllElements)
        {
            point.X += shiftX;
            point.Y += shiftY;
            // With Z shifting disabled, shiftZ is 0, so the add path leaves Z unchanged. In
            // replace mode with shiftZ = 3 ft, every point gets Z = 3.
            if (model.PointModifiersModel.ShiftZType == ShiftZType.AddToValue || !model.PointModifiersModel.EnableShiftZ)
            {
                point.Z += shiftZ;
            }
            else
            {
                // In this mode Z is replaced by the shift value itself.
                point.Z = shiftZ;
            }
        }
    }


    /// <summary>
    /// Sets Description on each item in place and returns the same list.
    /// </summary>
    private List<MepHangarViewOutputElement> ApplyDescription(MepHangarPointsViewModel model,
        List<MepHangarViewOutputElement> items)
    {
        foreach (var item in items)
        {
            item.Description = GetDescription(model, item);
        }

        return items;
    }

    /// <summary>
    /// Assigns Name to each item, in list order, from a host parameter or a running counter. Names
    /// are checked against the document's point numbers and those already generated here. Items
    /// whose names are rejected under the Skip resolution are dropped from the returned list.
    /// </summary>
    private List<MepHangarViewOutputElement> ApplyNaming(MepHangarPointsViewModel model,
        List<MepHangarViewOutputElement> items,
        out int nextNumber)
    {
        // For example, a starting number of 100 and a shift of 5 start the counter at 105.
        nextNumber = model.DefineNumberModel.StartingPointNumber + model.PointSettingsModel.ShiftNumber;
        var existingPointNumbers = model.Document
            .GetPoints()
            .Select(x => x.GetPointNumber())
            .ToList();
        // Adding the empty string makes an empty name count as already taken.
        existingPointNumbers.Add(string.Empty);

        var generatedPointNumbers = new List<string>();
        var skipItems = new List<MepHangarViewOutputElement>();
        foreach (var item in items)
        {
            var value = GetPropertyValueAsString(model.SelectNumberingAndDescriptionModel.SelectedHostParameter, item.Element);

            if (!string.IsNullOrWhiteSpace(value) && !string.IsNullOrWhiteSpace(model.PointSettingsModel.SelectedPrefix))
            {
                value = model.PointSettingsModel.SelectedPrefix + value;
            }

            // Counter numbering is used either when chosen or when the host parameter gives no
            // value. For example, with prefix "P" and the counter at 105, the name is "P105".
            if (model.SelectNumberingAndDescriptionModel.NumberingMethodForNumber ==
                NumberingMethod.UseRandomNumber || string.IsNullOrWhiteSpace(value))
            {
                item.Name = nextNumber.ToString();
                if (!string.IsNullOrWhiteSpace(model.PointSettingsModel.SelectedPrefix))
                {
                    item.Name = model.PointSettingsModel.SelectedPrefix + item.Name;
                }

                nextNumber++;

                // If "P105" already exists, it is not accepted here and falls to the resolution
                // below.
                if (!existingPointNumbers.Contains(item.Name) &&
                    !generatedPointNumbers.Contains(item.Name))
                {
                    generatedPointNumbers.Add(item.Name);
                }
                else
                {
                    switch (model.SelectNumberingAndDescriptionModel.WhenInValidNumbersAreFound)
                    {
                        case InvalidNumberResolution.AssignNewNumber:
                            // This keeps advancing the counter until a prefixed number is free in
                            // both lists. If P106 is also taken, the loop goes on to P107.
                            do
                            {
                                item.Name = nextNumber.ToString();
                                if (!string.IsNullOrWhiteSpace(model.PointSettingsModel.SelectedPrefix))
                                {
                                    item.Name = model.PointSettingsModel.SelectedPrefix + item.Name;
                                }

                                nextNumber++;
                            } while (existingPointNumbers.Contains(item.Name) ||
                                     generatedPointNumbers.Contains(item.Name));
                            generatedPointNumbers.Add(item.Name);

                            break;
                        // The empty name marks the item, and the Except at the end removes it.
                        case InvalidNumberResolution.Skip:
                            item.Name = string.Empty;
                            skipItems.Add(item);
                            break;
                        default: throw new ArgumentOutOfRangeException();
                    }
                }
            }
            else
            {
                if (model.SelectNumberingAndDescriptionModel.NumberingMethodForNumber ==
                    NumberingMethod.UsePropertyOfHostElement)
                {
                    // A clash with a number already in the document is handled by the chosen
                    // resolution. A clash only with a name generated in this run gets a dotted
                    // suffix instead.
                    if (existingPointNumbers.Contains(value))
                    {
                        switch (model.SelectNumberingAndDescriptionModel.WhenInValidNumbersAreFound)
                        {
                            case InvalidNumberResolution.AssignNewNumber:
                                do
                                {
                                    item.Name = nextNumber.ToString();
                                    if (!string.IsNullOrWhiteSpace(model.PointSettingsModel.SelectedPrefix))
                                    {
                                        item.Name = model.PointSettingsModel.SelectedPrefix + item.Name;
                                    }

                                    nextNumber++;
                                } while (existingPointNumbers.Contains(item.Name) ||
                                         generatedPointNumbers.Contains(item.Name));
                                generatedPointNumbers.Add(item.Name);
                                break;
                            case InvalidNumberResolution.Skip:
                                item.Name = string.Empty;
                                skipItems.Add(item);
                                break;
                            default: throw new ArgumentOutOfRangeException();
                        }
                    }
                    else if (generatedPointNumbers.Contains(value))
                    {
                        // For example, a second "12" becomes "12.1", or "12.2" if "12.1" is taken.
                        var count = 1;
                        do
                        {
                            item.Name = value + "." + count;
                            count++;
                        }
                        while (existingPointNumbers.Contains(item.Name) ||
                               generatedPointNumbers.Contains(item.Name));
                        generatedPointNumbers.Add(item.Name);
                    }
                    else
                    {
                        item.Name = value;
                        generatedPointNumbers.Add(item.Name);
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException(); // Should not happen
                }
            }
        }

        // Except compares by reference, so only the skipped items themselves are removed.
        return items.Except(skipItems)
            .ToList();
    }

    /// <summary>
    /// Returns an empty string when the element has no parameter with that name, no value, or no
    /// storage. Otherwise it returns Revit's display-formatted value.
    /// </summary>
    private string GetPropertyValueAsString(string parameterName,
        MepHangarConnectorPartViewInputElement element)
    {
        var pA = MepHangarConnectorPartViewInputElement.GetParameters(element)
            .SingleOrDefault(x => x.Definition.Name == parameterName);

        if (pA is null)
        {
            return string.Empty;
        }

        if (!pA.HasValue)
        {
            return string.Empty;
        }

        if (pA.StorageType == StorageType.None)
        {
            return string.Empty;
        }

        return pA.AsValueString();
    }

    private string GetDescription(MepHangarPointsViewModel model,
        MepHangarViewOutputElement mepHangarViewOutputElement)
    {
        switch (model.SelectNumberingAndDescriptionModel.DescriptionMethodForPointDescription)
        {
            case DescriptionMethod.NoDescription:
                return string.Empty;

            case DescriptionMethod.UsePropertyOfHostElement:
            {
                var pA = GetPropertyValueAsString(model.SelectNumberingAndDescriptionModel.SelectedDescriptionParameter,
                    mepHangarViewOutputElement.Element);
                // An empty value yields an empty description, without the property-name prefix.
                if (pA == string.Empty)
                {
                    return string.Empty;
                }

                if (model.SelectNumberingAndDescriptionModel.PrefixWithPropertyName)
                {
                    return model.SelectNumberingAndDescriptionModel.SelectedDescriptionParameter +
                           " : " +
                           pA;
                }
                else
                {
                    return pA;
                }
            }
            case DescriptionMethod.UseCustomDescription:
                return model.SelectNumberingAndDescriptionModel.CustomDescription;

            default: throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Every mode sorts by Z ascending first. The two Desc modes then walk X and Y from high to
    /// low.
    /// </summary>
    private static List<MepHangarViewOutputElement> RerouteThePoints(List<MepHangarViewOutputElement> allConnectors,
        RoutingOrder routingOrder)
    {
        switch (routingOrder)
        {
            case RoutingOrder.ZXY:
                return allConnectors.OrderBy(item => item.Z)
                    .ThenBy(item => item.X)
                    .ThenBy(item => item.Y)
                    .ToList();
            case RoutingOrder.ZYX:
                return allConnectors.OrderBy(item => item.Z)
                    .ThenBy(item => item.Y)
                    .ThenBy(item => item.X)
                    .ToList();
            case RoutingOrder.ZXDescYDesc:
                return allConnectors.OrderBy(item => item.Z)
                    .ThenByDescending(item => item.X)
                    .ThenByDescending(item => item.Y)
                    .ToList();
            case RoutingOrder.ZYDescXDesc:
                return allConnectors.OrderBy(item => item.Z)
                    .ThenByDescending(item => item.Y)
                    .ThenByDescending(item => item.X)
                    .ToList();
            // An unrecognised order leaves the incoming order unchanged.
            default:
                return allConnectors;
        }
    }
}
