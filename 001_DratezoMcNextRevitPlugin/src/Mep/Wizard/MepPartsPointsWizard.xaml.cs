/*
 * Code-behind for a wizard that turns MEP fabrication parts into preview points. Each page-commit
 * handler reads the shared MepPartsPointsViewModel and refills the next page's lists. The run/part
 * choice fills the hangar types, and the type choice fills the elevations. The modifiers commit
 * filters InputData, orders it by the chosen route, then describes, merges, numbers and shifts the
 * points into PointPreviewModel. Handlers stop a page change by setting e.Cancel, and when they
 * rebuild lists they keep earlier check marks for items that remain.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Controls;
using static Dratezo.McNext.RevitPlugin.Controls.SelectModel;
using Dratezo.Shared;
using Parameter = Autodesk.Revit.DB.Parameter;

namespace Dratezo.McNext.RevitPlugin.Mep.Wizard;

public partial class MepPartsPointsWizard
{
    /// <summary>
    /// DataContext is set before InitializeComponent, so bindings created while the XAML loads find
    /// the view model at once.
    /// </summary>
    public MepPartsPointsWizard(MepPartsPointsViewModel dataContext)
    {
        DataContext = dataContext;
        InitializeComponent();
    }

    private void Wizard_OnCancelled(object sender, RoutedEventArgs e)
    {
        // The DialogResult set here is what ShowDialog returns to the caller; false marks a
        // cancelled run.
        DialogResult = false;
        Close();
    }

    private void Wizard_OnFinished(object sender, RoutedEventArgs e)
    {
        // True lets the caller go on and read the points left in PointPreviewModel.
        DialogResult = true;
        Close();
    }

    private void WizardPage_OnHangarTypeSelectCommit(object sender,
        AvalonWizard.WizardPageConfirmEventArgs e)
    {
        MepPartsPointsViewModel model = (MepPartsPointsViewModel)DataContext;
        // Only the label is scaled, while Tag keeps the raw elevation. For example, with a factor
        // of 0.3048 an elevation of 10 shows as "3.048", written with the invariant culture so the
        // decimal mark does not depend on the user's locale.
        double displayValueScale = UnitKind.GetScaleFactor(UnitKind.Feet, model.DisplayUnitType);
        // This query is deferred, so it runs again for each Contains call below and reads the
        // current check marks.
        IEnumerable<string> selectedHangars = model.TypeSelectModel.Items.Where(x => x.Checked)
                                                   .Select(x => x.DisplayName);
        // Makes one item per distinct elevation among parts whose hangar type is checked, and
        // every new item starts checked.
        List<Item> elevations = model.InputData
                                     .Where(x => selectedHangars.Contains(x.HangarType))
                                     .Select(x => x.Elevation).Distinct().Select(x => new Item
                                     {
                                         DisplayName = (x * displayValueScale).ToString(CultureInfo.InvariantCulture),
                                         Checked = true,
                                         Tag = x
                                     }).ToList();

        // Only unchecks are carried over. An elevation the user had cleared stays cleared if it
        // still exists, matched by the raw value in Tag, and elevations new to the list come in
        // checked. SingleOrDefault cannot meet two matches because the elevations were made
        // distinct.
        foreach (Item oldItem in model.ElevationSelectModel.Items.Where(x => x.Checked is false))
        {
            Item items = elevations.SingleOrDefault(x => Equals(x.Tag, oldItem.Tag));
            if (items is not null)
            {
                items.Checked = false;
            }
        }

        model.ElevationSelectModel.Items.Clear();
        foreach (Item item in elevations)
        {
            model.ElevationSelectModel.Items.Add(item);
        }

        // Sorts by the raw elevation value rather than the label text, so 9.5 comes before 10
        // where a text sort would put it after; the collection is then refilled in that order.
        Item[] newElevation = model.ElevationSelectModel.Items.OrderBy(x => x.Tag).ToArray();
        model.ElevationSelectModel.Items.Clear();
        foreach (Item item in newElevation)
        {
            model.ElevationSelectModel.Items.Add(item);
        }
    }

    private void WizardPage_OnModifiersCommit(object sender,
        AvalonWizard.WizardPageConfirmEventArgs e)
    {
        MepPartsPointsViewModel model = (MepPartsPointsViewModel)DataContext;
        // The page stays until a new group has a name that no group has yet.
        if (!model.TargetGroupModel.CanContinue)
        {
            e.Cancel = true;

            return;
        }

        MepPartViewInputElement[] inputItems = model.InputData;

        string[] includedHangarTypes = model.TypeSelectModel.Items.Where(x => x.Checked)
                                            .Select(x => x.DisplayName)
                                            .ToArray();
        // The elevation filter compares boxed doubles with Equals, so a part passes only on an
        // exact match. That holds because the tags were taken from the same InputData.
        object[] includedElevations = model.ElevationSelectModel.Items.Where(x => x.Checked)
                                           .Select(x => x.Tag)
                                           .ToArray();

        MepPartViewInputElement[] mepHangarViewInputElements = inputItems.Where(x => includedHangarTypes.Contains(x.HangarType))
                                                                        .Where(x => includedElevations.Contains(x.Elevation))
                                                                        .ToArray();

        // Each output element wraps one filtered input part.
        List<MepPartViewOutputElement> output = new();
        foreach (MepPartViewInputElement inputElement in mepHangarViewInputElements)
        {
            output.Add(new MepPartViewOutputElement
            {
                Element = inputElement
            });
        }

        // Order matters in this pipeline. Routing sets the order, and descriptions come next, so
        // points at one spot with different descriptions stay apart. Points that share a
        // description and coordinates rounded to two decimals then collapse to the first in route
        // order; for example, X values 1.004 and 1.001 both become 1.00. Names are given only
        // after that, so dropped duplicates use up no numbers.
        output = RerouteThePoints(output, model.SelectedRouteModel.RoutingOrder);

        // Apply Description
        output = ApplyDescription(model, output);

        // Merge same point locations
        output = output.GroupBy(x => new
                            {
                                x.Description,
                                X = Math.Round(x.X, 2, MidpointRounding.AwayFromZero),
                                Y = Math.Round(x.Y, 2, MidpointRounding.AwayFromZero),
                                Z = Math.Round(x.Z, 2, MidpointRounding.AwayFromZero),
                            })
                       .Select(x => x.First())
                       .ToList();

        // Apply Name
        output = ApplyNaming(model,
                             output,
                             out int nextNumber);

        // Preview points copy the coordinates, so the shifts applied below change only the preview
        // and not the output elements they carry.
        PreviewPoint<MepPartViewOutputElement>[] previewPoints = output.Select(x =>
                                                                        new PreviewPoint<MepPartViewOutputElement>
                                                                        {
                                                                            Number = x.Name,
                                                                            Description = x.Description,
                                                                            X = x.X,
                                                                            Y = x.Y,
                                                                            Z = x.Z,
                                                                            OutputElement = x,
                                                                            LocalUnit = model.DisplayUnitType
                                                                        }).ToArray();

        // populate preview points
        model.PointPreviewModel.Points.Clear();
        foreach (PreviewPoint<MepPartViewOutputElement> x in previewPoints)
        {
            model.PointPreviewModel.Points.Add(x);
        }

        // This is the counter value after the last one ApplyNaming used up, including values
        // passed over during conflicts and skips.
        model.PointPreviewModel.NextNumber = nextNumber;

        // Apply Shift
        double scaleFactor = UnitKind.GetScaleFactor(model.DisplayUnitType, UnitKind.Feet);
        // The shift is entered in display units and converted with GetScaleFactor(display unit,
        // Feet), the reverse of the call used for the elevation labels.
        double shiftX = model.PointModifiersModel.ShiftX * scaleFactor;
        double shiftY = model.PointModifiersModel.ShiftY * scaleFactor;
        double shiftZ = model.PointModifiersModel.ShiftZ * scaleFactor;
        if (model.PointModifiersModel.EnableShiftX is false)
        {
            shiftX = 0;
        }

        if (model.PointModifiersModel.EnableShiftY is false)
        {
            shiftY = 0;
        }

        if (model.PointModifiersModel.EnableShiftZ is false)
        {
            shiftZ = 0;
        }

        foreach (PreviewPoint<MepPartViewOutputElement> previewPoint in previewPoints)
        {
            previewPoint.X += shiftX;
            previewPoint.Y += shiftY;

            // With the Z shift enabled, any other Z shift type sets every Z to the shift value.
            if (model.PointModifiersModel.ShiftZType ==
                ZShiftType.Relative || !model.PointModifiersModel.EnableShiftZ)
            {
                // When the Z shift is disabled, shiftZ is already 0, so this branch leaves Z
                // unchanged.
                previewPoint.Z += shiftZ;
            }
            else
            {
                previewPoint.Z = shiftZ;
            }
        }
    }

    /// <summary>
    /// Sets each element's description in place and returns the same list instance.
    /// </summary>
    private List<MepPartViewOutputElement>
        ApplyDescription(MepPartsPointsViewModel model, List<MepPartViewOutputElement> items)
    {
        foreach (MepPartViewOutputElement item in items)
        {
            item.Description = GetDescription(model, item);
        }

        return items;
    }

    private List<MepPartViewOutputElement>
        ApplyNaming(MepPartsPointsViewModel model,
                    List<MepPartViewOutputElement> items,
                    out int nextNumber)
    {
        // Numbering begins at StartingPointNumber plus ShiftNumber; for example, 100 and 5 give
        // 105 for the first automatic name.
        nextNumber = model.DefineNumberModel.StartingPointNumber +
                     model.PointSettingsModel.ShiftNumber;

        // These are the names of points already in the document, and a new name that matches one
        // of them counts as a conflict. The empty string is added as well, so an empty name is
        // also treated as taken.
        List<string> existingNumbers = model.Document.GetPoints()
                                            .Select(x => x.GetPointNumber())
                                            .ToList();
        existingNumbers.Add(string.Empty);

        // usedNumbers holds the names given in this run, so two new points never share a name;
        // exclude collects the points dropped by Skip.
        List<string> usedNumbers = new();
        List<MepPartViewOutputElement> exclude = new();

        foreach (MepPartViewOutputElement item in items)
        {
            // The host parameter value is read for every item, even when numbering is automatic.
            // The prefix is added only when the value is not blank; for example, prefix "P" and
            // value "12" give "P12".
            string parameterValue = GetPropertyValueAsString(model.SelectNumberingAndDescriptionModel
                                                                  .SelectedHostParameter,
                                                             item.Element);

            if (!string.IsNullOrWhiteSpace(parameterValue) &&
                !string.IsNullOrWhiteSpace(model.PointSettingsModel.SelectedPrefix))
            {
                parameterValue = model.PointSettingsModel.SelectedPrefix + parameterValue;
            }

            // Automatic numbering also covers the host-property method when the value is blank, so
            // such points get a counter number instead.
            if (model.SelectNumberingAndDescriptionModel
                     .NumberingMethodForNumber
             == NumberingMethod.Automatically ||
                string.IsNullOrWhiteSpace(parameterValue))
            {
                // For example, with prefix "P" and counter 105 the name is "P105", and the counter
                // moves to 106 whether or not the name is kept.
                item.Name = nextNumber.ToString();
                if (!string.IsNullOrWhiteSpace(model.PointSettingsModel.SelectedPrefix))
                {
                    item.Name = model.PointSettingsModel.SelectedPrefix + item.Name;
                }

                nextNumber++;
                // check if number is not in existing
                if (!existingNumbers.Contains(item.Name) && !usedNumbers.Contains(item.Name))
                {
                    usedNumbers.Add(item.Name);
                    continue;
                }

                // resolve
                switch (model.SelectNumberingAndDescriptionModel.WhenInValidNumbersAreFound)
                {
                    case InvalidNumberResolution.AssignNewNumber:
                        // The loop keeps taking counter values until the prefixed name is in
                        // neither list. For example, if "P106" exists in the document but "P107"
                        // does not, the point becomes "P107" and the counter ends at 108.
                        do
                        {
                            item.Name = nextNumber.ToString();
                            if (!string.IsNullOrWhiteSpace(model.PointSettingsModel
                                                                .SelectedPrefix))
                            {
                                item.Name =
                                    model.PointSettingsModel.SelectedPrefix + item.Name;
                            }

                            nextNumber++;
                        } while (existingNumbers.Contains(item.Name) ||
                                 usedNumbers.Contains(item.Name));

                        usedNumbers.Add(item.Name);
                        break;

                    case InvalidNumberResolution.Skip:
                        // Skip blanks the name and drops the point from the result; the counter
                        // value it took is not given back.
                        item.Name = string.Empty;
                        exclude.Add(item);
                        break;

                    // An unknown resolution value stops the whole commit with an exception.
                    default: throw new ArgumentOutOfRangeException();
                }
            }
            else if (model.SelectNumberingAndDescriptionModel.NumberingMethodForNumber ==
                     NumberingMethod.UsePropertyOfHostElement)
            {
                // A property value already used by a point in the document is handled like an
                // automatic conflict: the point gets a counter number or is skipped.
                if (existingNumbers.Contains(parameterValue))
                {
                    switch (model.SelectNumberingAndDescriptionModel
                                 .WhenInValidNumbersAreFound)
                    {
                        case InvalidNumberResolution.AssignNewNumber:
                            do
                            {
                                item.Name = nextNumber.ToString();
                                if (!string.IsNullOrWhiteSpace(model.PointSettingsModel
                                                                    .SelectedPrefix))
                                {
                                    item.Name = model.PointSettingsModel.SelectedPrefix +
                                                item.Name;
                                }

                                nextNumber++;
                            } while (existingNumbers.Contains(item.Name) ||
                                     usedNumbers.Contains(item.Name));

                            usedNumbers.Add(item.Name);
                            break;

                        case InvalidNumberResolution.Skip:
                            item.Name = string.Empty;
                            exclude.Add(item);
                            break;

                        default: throw new ArgumentOutOfRangeException();
                    }
                }
                else if (usedNumbers.Contains(parameterValue))
                {
                    // A value repeated within this run keeps its text and gets a numeric suffix,
                    // skipping suffixes already taken. For example, a second "A5" becomes "A5.1"
                    // and a third becomes "A5.2".
                    int additive = 1;

                    do
                    {
                        item.Name = $"{parameterValue}.{additive}";
                        additive++;
                    } while (existingNumbers.Contains(item.Name) ||
                             usedNumbers.Contains(item.Name));

                    usedNumbers.Add(item.Name);
                }
                else
                {
                    // The first use of a free property value becomes the name unchanged.
                    item.Name = parameterValue;
                    usedNumbers.Add(item.Name);
                }
            }
            else
            {
                // Any other numbering method throws, which aborts the page commit.
                throw new ArgumentOutOfRangeException();
            }
        }

        // Except compares by reference here because MepPartViewOutputElement does not override
        // Equals, and it keeps the order of the remaining items.
        return items.Except(exclude).ToList();
    }

    private string GetPropertyValueAsString(string parameterName,
                                            MepPartViewInputElement element)
    {
        // The parameter is matched by its definition name; SingleOrDefault throws if the element
        // yields two parameters with that name.
        Parameter parameter = MepPartViewInputElement
                             .GetParameters(element)
                             .SingleOrDefault(x => x.Definition.Name == parameterName);
        // A missing parameter, an unset value or a parameter with no storage gives an empty
        // string, which callers treat as no value.
        if (parameter is null || parameter.HasValue is false)
        {
            return string.Empty;
        }

        if (parameter.StorageType == StorageType.None)
        {
            return string.Empty;
        }

        // AsValueString returns the value as Revit formats it for display, not the raw stored
        // number.
        return parameter.AsValueString();
    }

    private string GetDescription(MepPartsPointsViewModel model,
                                  MepPartViewOutputElement mepHangarViewOutputElement)
    {
        switch (model.SelectNumberingAndDescriptionModel.DescriptionMethodForPointDescription
        )
        {
            case DescriptionMethod.NoDescription:
                return string.Empty;

            case DescriptionMethod.UsePropertyOfHostElement:
                string parameterValue =
                    GetPropertyValueAsString(model.SelectNumberingAndDescriptionModel
                                                  .SelectedDescriptionParameter,
                                             mepHangarViewOutputElement.Element
                    );

                // An empty value gives an empty description even when the property-name prefix is
                // on, so no point gets a bare "Name : ".
                if (parameterValue == string.Empty)
                {
                    return string.Empty;
                }

                if (model.SelectNumberingAndDescriptionModel.PrefixWithPropertyName)
                {
                    // For example, parameter "Mark" with value "H1" gives "Mark : H1". The number
                    // prefix from PointSettingsModel is not applied to descriptions.
                    return model.SelectNumberingAndDescriptionModel
                                .SelectedDescriptionParameter +
                           " : " +
                           parameterValue;
                }

                return parameterValue;

            case DescriptionMethod.UseCustomDescription:
                // Every point gets the same custom text, so with this method the merge step
                // collapses points only by coordinates.
                return model.SelectNumberingAndDescriptionModel.CustomDescription;

            default: throw new ArgumentOutOfRangeException();
        }
    }

    private static List<MepPartViewOutputElement>
        RerouteThePoints(List<MepPartViewOutputElement> allConnectors,
                         RoutingOrder routingOrder)
    {
        // Z always sorts ascending first, then the two plan axes. OrderBy and ThenBy are stable,
        // so points tied on all keys keep their input order.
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

            // An unlisted order returns the list as given, in input order.
            default: return allConnectors;
        }
    }

    private void WizardPage_OnRunOrPartSelectCommit(object sender,
        AvalonWizard.WizardPageConfirmEventArgs e)
    {
        MepPartsPointsViewModel model = (MepPartsPointsViewModel)DataContext;
        // The page cannot be left until at least one of runs or parts is checked.
        if (model.RunOrPartSelectModel.Items.Any(x => x.Checked) is false)
        {
            e.Cancel = true;

            return;
        }

        // These are the hangar types checked before this commit, used to restore their check marks
        // on the rebuilt list.
        string[] previousRoutes = model.TypeSelectModel.Items.Where(x => x.Checked)
                                       .Select(x => x.DisplayName)
                                       .ToArray();

        // Hangar types that occur on at least one straight fabrication part count as runs.
        string[] newStraightRoutes = model.InputData
                                          .Where(x => x.Part.FabricationPart.IsAStraight())
                                          .Select(x => x.HangarType)
                                          .Distinct()
                                          .ToArray();

        // A type goes here only if no straight part uses it, so a type found on both straight and
        // other parts is listed only under runs.
        string[] newNonStraightRoutes = model.InputData.Select(x => x.HangarType)
                                             .Distinct()
                                             .Except(newStraightRoutes)
                                             .ToArray();

        // The options are found by reference, so each Tag must be the same string instance as
        // these literals; Single throws unless exactly one item matches.
        bool includedRuns = model.RunOrPartSelectModel.Items
                                 .Single(x => ReferenceEquals(x.Tag, "include_runs")).Checked;

        bool includedParts =
            model.RunOrPartSelectModel.Items
                 .Single(x => ReferenceEquals(x.Tag, "include_parts"))
                 .Checked;

        // Types from a group that is now unchecked drop out, and a checked type that drops out
        // comes back unchecked if it is listed again later.
        model.TypeSelectModel.Items.Clear();
        if (includedRuns)
        {
            foreach (string itemDisplayName in newStraightRoutes)
            {
                model.TypeSelectModel.Items.Add(new Item
                {
                    DisplayName = itemDisplayName,
                    Checked = previousRoutes.Contains(itemDisplayName)
                });
            }
        }

        if (includedParts)
        {
            foreach (string itemDisplayName in newNonStraightRoutes)
            {
                model.TypeSelectModel.Items.Add(new Item
                {
                    DisplayName = itemDisplayName,
                    Checked = previousRoutes.Contains(itemDisplayName)
                });
            }
        }

        // Sorts by display name as text, so types from both groups end up in one alphabetical
        // list.
        Item[] orderedItems = model.TypeSelectModel.Items.OrderBy(x => x.DisplayName)
                                   .ToArray();
        model.TypeSelectModel.Items.Clear();
        foreach (Item item in orderedItems)
        {
            model.TypeSelectModel.Items.Add(item);
        }
    }
}
