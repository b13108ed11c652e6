/*
 * Code-behind for a wizard dialog that turns the connector origins of MEP fabrication parts into
 * numbered, described preview points. All state lives in the MepPartsPointsViewModel given as
 * DataContext, and each page-commit handler reads what earlier pages left there. The run/part page
 * fills the hanger-type list, the type page fills the elevation list, and the modifiers page
 * builds the previews, so the pages have to commit in that order. The preview pipeline filters by
 * type and elevation, sorts by routing order, sets descriptions, merges near-duplicates, assigns
 * numbers, and then applies the coordinate shifts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Controls;
using Dratezo.Shared;
using Dratezo.Wizard;

namespace Dratezo.McNext.RevitPlugin.Mep.Wizard
{
    public partial class MepPartsPointsWizard
    {
        /// <summary>
        /// DataContext is assigned before InitializeComponent, so bindings created while the XAML
        /// loads already see the view model.
        /// </summary>
        public MepPartsPointsWizard(MepPartsPointsViewModel dataContext)
        {
            DataContext = dataContext;

            InitializeComponent();
        }

        private void Wizard_OnCancelled(object sender, RoutedEventArgs e)
        {
            // A false DialogResult tells the caller of ShowDialog that the wizard was cancelled.
            DialogResult = false;
            Close();
        }

        private void Wizard_OnFinished(object sender, RoutedEventArgs e)
        {
            // A true DialogResult tells the caller to take the preview points built on the
            // modifiers page.
            DialogResult = true;
            Close();
        }

        private void WizardPage_OnHangarTypeSelectCommit(object sender, CommitRoutedEventArgs e)
        {
            var model = (MepPartsPointsViewModel) DataContext;

            // Elevations are held in Revit internal feet; the factor converts them to the display
            // unit for the label text only, while Tag keeps the raw feet value for later matching.
            double displayValueScale = UnitKind.GetScaleFactor(UnitKind.Feet, model.DisplayUnitType);

            // This query is lazy, so it re-reads the checked type items each time Contains is
            // called in the next statement.
            var includedHangarTypes = model.TypeSelectModel.Items.Where(x => x.Checked).Select(x => x.DisplayName);

            // Distinct compares the doubles exactly, so elevations that differ only slightly still
            // get separate entries; each new entry starts out checked.
            var elevationItems = model.InputData.Where(x => includedHangarTypes.Contains(x.HangarType)).Select(x => x.Elevation)
                .Distinct().Select(x => new SelectModel.Item
                {
                    DisplayName = (x * displayValueScale).ToString(System.Globalization.CultureInfo.InvariantCulture),
                    Checked = true,
                    Tag = x
                }).ToList();

            // Carries over earlier choices: an elevation the user unchecked before stays unchecked
            // if it is still offered. Matching uses Equals on the boxed Tag values, which compares
            // the doubles by value.
            foreach (SelectModel.Item oldItem in model.ElevationSelectModel.Items.Where(x => !x.Checked))
            {
                SelectModel.Item newItem = elevationItems.SingleOrDefault(x => Equals(x.Tag, oldItem.Tag));
                if (newItem != null)
                {
                    newItem.Checked = false;
                }
            }

            // The list is cleared and refilled in place rather than replaced with a new
            // collection.
            model.ElevationSelectModel.Items.Clear();

            foreach (SelectModel.Item item in elevationItems)
            {
                model.ElevationSelectModel.Items.Add(item);
            }

            // Sorts ascending by the raw feet elevation in Tag, so the order is numeric rather
            // than by label text.
            SelectModel.Item[] items = model.ElevationSelectModel.Items.OrderBy(x => x.Tag).ToArray();

            model.ElevationSelectModel.Items.Clear();

            foreach (SelectModel.Item item in items)
            {
                model.ElevationSelectModel.Items.Add(item);
            }
        }

        /// <summary>
        /// Builds the point preview from every input element whose hanger type and elevation are
        /// both still checked.
        /// </summary>
        private void WizardPage_OnModifiersCommit(object sender, CommitRoutedEventArgs e)
        {
            var model = (MepPartsPointsViewModel) DataContext;

            MepPartViewInputElement[] inputData = model.InputData;

            string[] includedHangarTypes = model.TypeSelectModel.Items.Where(x => x.Checked).Select(x => x.DisplayName).ToArray();
            // The Tags are boxed elevations taken from the input data, so Contains matches
            // x.Elevation by value.
            object[] includedElevations = model.ElevationSelectModel.Items.Where(x => x.Checked).Select(x => x.Tag).ToArray();

            MepPartViewInputElement[] output = inputData
                .Where(x => includedHangarTypes.Contains(x.HangarType))
                .Where(x => includedElevations.Contains(x.Elevation))
                .ToArray();

            var data = new List<MepPartViewOutputElement>();

            foreach (MepPartViewInputElement item in output)
            {
                data.Add(new MepPartViewOutputElement()
                {
                    Element = item
                });
            }

            // Routing order is applied before deduplication, so of each group of duplicates the
            // point that comes first along the route is the one kept.
            data = RerouteThePoints(data, model.SelectedRouteModel.RoutingOrder);

            data = ApplyDescription(model, data);
            // Points with the same description whose coordinates agree after rounding to two
            // decimals in feet are merged, and the first one is kept. For example, Z values 10.004
            // and 10.001 both round to 10.00. The rounding applies to the grouping key only, so
            // the kept point keeps its unrounded coordinates.
            data = data.GroupBy(x => new { x.Description, X = Math.Round(x.X, 2, MidpointRounding.AwayFromZero), Y = Math.Round(x.Y, 2, MidpointRounding.AwayFromZero), Z = Math.Round(x.Z, 2, MidpointRounding.AwayFromZero) })
                .Select(x => x.First()).ToList();

            // Numbering runs after deduplication, so merged duplicates do not use up numbers;
            // items that the Skip resolution drops are not in the returned list.
            data = ApplyNaming(model, data, out int nextNumber);

            // Preview coordinates are copied from the connector origins in feet here; the shifts
            // below change only these copies.
            PreviewPoint<MepPartViewOutputElement>[] preview = data.Select(x => new PreviewPoint<MepPartViewOutputElement>
            {
                Number = x.Name,
                Description = x.Description,
                X = x.X,
                Y = x.Y,
                Z = x.Z,
                OutputElement = x,
                LocalUnit = model.DisplayUnitType
            }).ToArray();

            model.PointPreviewModel.Points.Clear();

            foreach (PreviewPoint<MepPartViewOutputElement> item in preview)
            {
                model.PointPreviewModel.Points.Add(item);
            }

            // nextNumber is the counter value after the last number drawn, which is where further
            // numbering would continue.
            model.PointPreviewModel.NextNumber = nextNumber;


            // Shift values are entered in the display unit and are converted to feet to match the
            // copied connector coordinates.
            double scaler = UnitKind.GetScaleFactor(model.DisplayUnitType, UnitKind.Feet);

            double scaledShiftX = model.PointModifiersModel.ShiftX * scaler;
            double scaledShiftY = model.PointModifiersModel.ShiftY * scaler;
            double scaledShiftZ = model.PointModifiersModel.ShiftZ * scaler;

            // A disabled shift is set to zero. For Z this also makes the branch below add zero,
            // leaving Z unchanged.
            if (!model.PointModifiersModel.EnableShiftX)
                scaledShiftX = 0;
            if (!model.PointModifiersModel.EnableShiftY)
                scaledShiftY = 0;
            if (!model.PointModifiersModel.EnableShiftZ)
                scaledShiftZ = 0;

            foreach (PreviewPoint<MepPartViewOutputElement> previewPoint in preview)
            {
                previewPoint.X += scaledShiftX;
                previewPoint.Y += scaledShiftY;

                // With the Z shift enabled, any mode other than Relative replaces Z by the shift
                // value.
                if (model.PointModifiersModel.ShiftZType == ExtraZType.Relative || !model.PointModifiersModel.EnableShiftZ)
                    previewPoint.Z += scaledShiftZ;
                else
                    previewPoint.Z = scaledShiftZ;
            }
        }

        /// <summary>
        /// Sets each item's description in place and returns the same list instance.
        /// </summary>
        private List<MepPartViewOutputElement> ApplyDescription(MepPartsPointsViewModel model,
            List<MepPartViewOutputElement> items)
        {
            foreach (MepPartViewOutputElement item in items)
            {
                item.Description = GetDescription(model, item);
            }

            return items;
        }

        private List<MepPartViewOutputElement> ApplyNaming(MepPartsPointsViewModel model, List<MepPartViewOutputElement> items,
            out int nextNumber)
        {
            // The counter starts at the starting number plus the shift. For example, a start of
            // 100 with a shift of 5 makes 105 the first candidate.
            nextNumber = model.DefineNumberModel.StartingPointNumber + model.PointSettingsModel.ShiftNumber;
            // Taken numbers are those of the points already in the document plus the numbers
            // assigned earlier in this run.
            var existingPointNumbers = model.Document.GetPoints().Select(x => x.GetPointNumber()).ToList();

            // Adding the empty string makes an empty name count as taken.
            existingPointNumbers.Add(string.Empty);

            var assignedPointNumbers = new List<string>();

            var skippedItems = new List<MepPartViewOutputElement>();

            foreach (MepPartViewOutputElement item in items)
            {
                // The host parameter is read for every item, even in starting-number mode; the
                // prefix is added only when the value is not blank.
                string hostNumbering = GetPropertyValueAsString(model.SelectNumberingAndDescriptionModel.SelectedHostParameter, item.Element);

                if (!string.IsNullOrWhiteSpace(hostNumbering) && !string.IsNullOrWhiteSpace(model.PointSettingsModel.SelectedPrefix))
                    hostNumbering = model.PointSettingsModel.SelectedPrefix + hostNumbering;

                // When the given method does not yield a result
                if (model.SelectNumberingAndDescriptionModel.NumberingMethodForNumber == NumberingMethod.NumberingFromStartingNumber ||
                    string.IsNullOrWhiteSpace(hostNumbering))
                {
                    // This branch handles starting-number mode and also the fallback used when the
                    // host value is blank.
                    item.Name = nextNumber.ToString();

                    if (!string.IsNullOrWhiteSpace(model.PointSettingsModel.SelectedPrefix))
                        item.Name = model.PointSettingsModel.SelectedPrefix + item.Name;

                    nextNumber += 1;

                    // A free candidate is kept as it is; a taken one is handled by the
                    // invalid-number setting.
                    if (!existingPointNumbers.Contains(item.Name) && !assignedPointNumbers.Contains(item.Name))
                    {
                        assignedPointNumbers.Add(item.Name);
                        continue;
                    }

                    switch (model.SelectNumberingAndDescriptionModel.WhenInValidNumbersAreFound)
                    {
                        case InvalidNumberResolution.AssignNewNumber:
                            {
                                // Draws numbers until one is free. For example, with next at 105
                                // and 105 to 107 taken, the item tries 106 and 107 and ends up
                                // with 108, and next becomes 109 (the first 105 was already used
                                // at the earlier step).
                                do
                                {
                                    item.Name = nextNumber.ToString();

                                    if (!string.IsNullOrWhiteSpace(model.PointSettingsModel.SelectedPrefix))
                                        item.Name = model.PointSettingsModel.SelectedPrefix + item.Name;

                                    nextNumber += 1;
                                } while (existingPointNumbers.Contains(item.Name) || assignedPointNumbers.Contains(item.Name));

                                assignedPointNumbers.Add(item.Name);
                            }
                            break;
                        case InvalidNumberResolution.Skip:
                            // The item loses its name and is removed from the result at the end of
                            // the method.
                            item.Name = string.Empty;
                            skippedItems.Add(item);
                            break;
                        default:
                            // Any other resolution value is rejected.
                            throw new ArgumentOutOfRangeException();
                    }

                    continue;
                }

                if (model.SelectNumberingAndDescriptionModel.NumberingMethodForNumber == NumberingMethod.UsePropertyOfHostElement)
                {
                    // The host value clashes with a point already in the document; here the
                    // resolution applies straight away, without first trying the host value.
                    if (existingPointNumbers.Contains(hostNumbering))
                    {
                        switch (model.SelectNumberingAndDescriptionModel.WhenInValidNumbersAreFound)
                        {
                            case InvalidNumberResolution.AssignNewNumber:
                                {
                                    do
                                    {
                                        item.Name = nextNumber.ToString();

                                        if (!string.IsNullOrWhiteSpace(model.PointSettingsModel.SelectedPrefix))
                                            item.Name = model.PointSettingsModel.SelectedPrefix + item.Name;

                                        nextNumber += 1;
                                    } while (existingPointNumbers.Contains(item.Name) || assignedPointNumbers.Contains(item.Name));

                                    assignedPointNumbers.Add(item.Name);
                                }
                                break;
                            case InvalidNumberResolution.Skip:
                                item.Name = string.Empty;
                                skippedItems.Add(item);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    else if (assignedPointNumbers.Contains(hostNumbering))
                    {
                        // The host value was already given out in this run, so a suffix is added.
                        // For example, a second item with host value A12 becomes A12.1, or A12.2
                        // if A12.1 is taken.
                        int i = 1;
                        do
                        {
                            item.Name = $"{hostNumbering}.{i}";
                            i += 1;
                        } while (existingPointNumbers.Contains(item.Name) || assignedPointNumbers.Contains(item.Name));

                        assignedPointNumbers.Add(item.Name);
                    }
                    else
                    {
                        // First use of a free host value, which is used unchanged.
                        item.Name = hostNumbering;
                        assignedPointNumbers.Add(item.Name);
                    }

                    continue;
                }

                // Reached only for a numbering method other than the two handled above.
                throw new ArgumentOutOfRangeException();
            }

            // The shown output class does not override Equals, so Except removes the skipped items
            // by reference and keeps the order of the rest.
            return items.Except(skippedItems).ToList();
        }

        /// <summary>
        /// Returns the parameter's formatted value string. It returns an empty string when the
        /// parameter is absent, has no value, or has storage type None. SingleOrDefault throws if
        /// two parameters share the name.
        /// </summary>
        private string GetPropertyValueAsString(string parameterName, MepPartViewInputElement element)
        {
            IEnumerable<Parameter> parameters = MepPartViewInputElement.GetParameters(element);

            Parameter? parameter = parameters.SingleOrDefault(x => x.Definition.Name == parameterName);

            if (parameter == null || !parameter.HasValue)
                return string.Empty;

            if (parameter.StorageType == StorageType.None)
                return string.Empty;

            return parameter.AsValueString();
        }

        /// <summary>
        /// Picks the point description according to the chosen description method.
        /// </summary>
        private string GetDescription(MepPartsPointsViewModel model, MepPartViewOutputElement mepHangarViewOutputElement)
        {
            switch (model.SelectNumberingAndDescriptionModel.DescriptionMethodForPointDescription)
            {
                case DescriptionMethod.NoDescription:
                    return string.Empty;
                case DescriptionMethod.UsePropertyOfHostElement:
                    string parameterValueAsString = GetPropertyValueAsString(
                        model.SelectNumberingAndDescriptionModel.SelectedDescriptionParameter, mepHangarViewOutputElement.Element);

                    // An empty value gives an empty description even when the property-name prefix
                    // is on.
                    if (parameterValueAsString == string.Empty)
                        return string.Empty;

                    // The result then reads as the parameter name, a colon, and the value, for
                    // example "Size : value".
                    if (model.SelectNumberingAndDescriptionModel.PrefixWithPropertyName)
                        return model.SelectNumberingAndDescriptionModel.SelectedDescriptionParameter +
                               " : " + parameterValueAsString;
                    return parameterValueAsString;
                case DescriptionMethod.UseCustomDescription:
                    return model.SelectNumberingAndDescriptionModel.CustomDescription;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Every known order sorts by ascending Z first and then by the two horizontal axes in the
        /// named order and direction. Because OrderBy is stable, ties keep their input order. Any
        /// other value returns the list unsorted.
        /// </summary>
        private static List<MepPartViewOutputElement> RerouteThePoints(List<MepPartViewOutputElement> allConnectors, RoutingOrder routingOrder)
        {
            switch (routingOrder)
            {
                case RoutingOrder.ZXY:
                    return allConnectors.OrderBy(item => item.Z)
                        .ThenBy(item => item.X).ThenBy(item => item.Y).ToList();
                case RoutingOrder.ZYX:
                    return allConnectors.OrderBy(item => item.Z)
                        .ThenBy(item => item.Y).ThenBy(item => item.X).ToList();
                case RoutingOrder.ZXDescYDesc:
                    return allConnectors.OrderBy(item => item.Z)
                        .ThenByDescending(item => item.X).ThenByDescending(item => item.Y).ToList();
                case RoutingOrder.ZYDescXDesc:
                    return allConnectors.OrderBy(item => item.Z)
                        .ThenByDescending(item => item.Y).ThenByDescending(item => item.X).ToList();
                default:
                    return allConnectors;
            }
        }

        /// <summary>
        /// Rebuilds the hanger-type list from the run/part checkboxes and refuses to commit the
        /// page when neither box is checked.
        /// </summary>
        private void WizardPage_OnRunOrPartSelectCommit(object sender, CommitRoutedEventArgs e)
        {
            MepPartsPointsViewModel model = (MepPartsPointsViewModel) DataContext;

            if (!model.RunOrPartSelectModel.Items.Any(x => x.Checked))
            {
                e.Cancel = true;
                return;
            }

            // The previously checked types are remembered so the rebuilt list keeps the user's
            // choices.
            string[] oldSelected = model.TypeSelectModel.Items.Where(x => x.Checked).Select(x => x.DisplayName).ToArray();

            // A hanger type counts as a run if it appears on any straight part.
            string[] runs = model.InputData
                .Where(x => x.Part.FabricationPart.IsAStraight())
                .Select(x => x.HangarType)
                .Distinct()
                .ToArray();

            // Parts are the types never seen on a straight, so a type found on both straight and
            // other parts is listed only among the runs.
            string[] parts = model.InputData
                .Select(x => x.HangarType)
                .Distinct()
                .Except(runs).ToArray();

            // Single throws unless exactly one item carries each tag.
            bool includeRuns = model.RunOrPartSelectModel.Items.Single(x => (string)x.Tag == "include_runs")
                .Checked;
            bool includeParts = model.RunOrPartSelectModel.Items.Single(x => (string)x.Tag == "include_parts")
                .Checked;

            model.TypeSelectModel.Items.Clear();

            if (includeRuns)
            {
                foreach (string run in runs)
                {
                    model.TypeSelectModel.Items.Add(new SelectModel.Item()
                    {
                        DisplayName = run,
                        Checked = oldSelected.Contains(run)
                    });
                }
            }

            if (includeParts)
            {
                foreach (string part in parts)
                {
                    model.TypeSelectModel.Items.Add(new SelectModel.Item()
                    {
                        DisplayName = part,
                        Checked = oldSelected.Contains(part)
                    });
                }
            }

            // Sorts the combined run and part types by display name, so runs and parts end up
            // interleaved in name order.
            SelectModel.Item[] items = model.TypeSelectModel.Items.OrderBy(x => x.DisplayName)
                .ToArray();

            model.TypeSelectModel.Items.Clear();

            foreach (SelectModel.Item item in items)
            {
                model.TypeSelectModel.Items.Add(item);
            }
        }
    }

    /// <summary>
    /// Wraps an input element for the preview pipeline. X, Y and Z are read live from the part
    /// connector's origin in Revit internal feet, while Name and Description are set by the naming
    /// and description steps.
    /// </summary>
    public class MepPartViewOutputElement
    {
        public MepPartViewInputElement Element { get; set; }

        public double X => Element.Part.Connector.Origin.X;
        public double Y => Element.Part.Connector.Origin.Y;
        public double Z => Element.Part.Connector.Origin.Z;

        public string Name { get; set; }

        public string Description { get; set; }
    }
}
