/*
 * Turns hangar connector elements into numbered, described points for a preview list inside a
 * wizard dialog. Committing the hangar-type page rebuilds the elevation choices from the checked
 * types. Committing the modifiers page then filters the connectors by the checked types and
 * elevations, sorts them by the routing order, and adds descriptions. It also drops duplicates by
 * description and rounded position, numbers the points against the document's existing point
 * numbers, and shifts the preview copies. All state is shared through the view model held as
 * DataContext, so the modifiers commit reads the elevation items that the hangar-type commit
 * built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using AvalonWizard;
using Dratezo.McNext.RevitPlugin.Controls;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.Shared;

namespace Dratezo.McNext.RevitPlugin.Mep.Wizard
{
    /// <summary>
    /// Pairs one input connector element with the point number and description given during the
    /// modifiers commit. Its coordinates are read live from the connector origin, in the feet units
    /// that the scale factors in this file treat as internal.
    /// </summary>
    public class MepHangarViewOutputElement
    {
        public double X => Element.Part.Connector.Origin.X;
        public double Y => Element.Part.Connector.Origin.Y;
        public double Z => Element.Part.Connector.Origin.Z;

        /// <summary>
        /// Point number with any prefix included. ApplyNaming sets it, and leaves it empty for
        /// points that the Skip resolution drops.
        /// </summary>
        public string Name { get; set; }
        public string Description { get; set; }
        public MepHangarConnectorPartViewInputElement Element { get; set; }
    }

    /// <summary>
    /// Interaction logic for MepHangarPointsWizard.xaml
    /// </summary>
    public partial class MepHangarPointsWizard
    {
        public MepHangarPointsWizard(MepHangarPointsViewModel dataContext)
        {
            DataContext = dataContext;
            // The view model is assigned first, so it is already the DataContext while the XAML
            // content is created.
            InitializeComponent();
        }

        private void Wizard_OnCancelled(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Wizard_OnFinished(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Rebuilds the elevation choices each time the hangar-type page is committed, so they only
        /// offer elevations that occur among the checked hangar types.
        /// </summary>
        private void WizardPage_OnHangarTypeSelectCommit(object sender, WizardPageConfirmEventArgs e)
        {
            var model = (MepHangarPointsViewModel) DataContext;

            // Elevations are kept in feet, and this factor converts them to display units for the
            // labels only. Tag keeps the raw feet value that the later filtering compares against.
            var displayValueScale = UnitKind.GetScaleFactor(Shared.UnitKind.Feet, model.DisplayUnitType);

            // This is a deferred query, so it is re-evaluated for every input element tested in
            // the next statement.
            var selectedHangars = model.HangarTypeSelectModel.Items.Where(x => x.Checked).Select(x => x.DisplayName);

            // InvariantCulture keeps the label format independent of the machine's locale. Every
            // elevation starts checked.
            var selectedElevations = (from x in model.InputData where selectedHangars.Contains(x.HangarType) select x.Elevation).Distinct().Select(x => new SelectModel.Item{ DisplayName= (x* displayValueScale).ToString(CultureInfo.InvariantCulture), Checked = true, Tag = x}).ToList();

            // Carries earlier choices over from a previous visit to the page. An elevation that
            // was unchecked before and is still offered stays unchecked, while newly offered
            // elevations stay checked.
            foreach (var oldItem in model.ElevationSelectionModel.Items.Where(x => !x.Checked))
            {
                // Tags are boxed doubles, so Equals compares their values. After Distinct there is
                // at most one match, so SingleOrDefault finds a single item or none.
                var found = selectedElevations.SingleOrDefault(x => Equals(x.Tag, oldItem.Tag));
                if (found != null)
                {
                    found.Checked = false;
                }
            }

            // The existing collection is emptied and refilled rather than replaced, so anything
            // holding this Items collection sees the new entries.
            model.ElevationSelectionModel.Items.Clear();
            foreach (var t in selectedElevations)
            {
                model.ElevationSelectionModel.Items.Add(t);
            }
        }

        /// <summary>
        /// Builds the preview points from the current selections, then applies the coordinate
        /// shifts to the preview copies only.
        /// </summary>
        private void WizardPage_OnModifiersCommit(object sender, WizardPageConfirmEventArgs e)
        {
            var model = (MepHangarPointsViewModel) DataContext;
            // The page stays until a new group has a name that no group has yet.
            if (!model.TargetGroupModel.CanContinue)
            {
                e.Cancel = true;

                return;
            }

            var allConnectors = model.InputData;

            var includedHangarTypes = model.HangarTypeSelectModel.Items.Where(x => x.Checked).Select(x => x.DisplayName).ToArray();
            // Elevations are matched on the raw feet Tag values, not on the display labels.
            var includedElevations = model.ElevationSelectionModel.Items.Where(x => x.Checked).Select(x => x.Tag).ToArray();

            var items = allConnectors.Where(x => includedHangarTypes.Contains(x.HangarType))
                                     .Where(x => includedElevations.Contains(x.Elevation))
                                     .ToArray();

            var points = new List<MepHangarViewOutputElement>();

            foreach (var item in items)
            {
                points.Add(new MepHangarViewOutputElement{Element = item});
            }

            // Sorting happens first, so the de-duplication below keeps the first point in route
            // order and numbers are handed out along the route.
            points = RerouteThePoints(points, model.SelectedRouteModel.RoutingOrder);
            points = ApplyDescription(model, points);
            // Points with the same description whose coordinates round to the same hundredth of a
            // foot collapse into the first one. For example, (1.004, 2, 3) and (1.003, 2, 3) both
            // become (1.00, 2, 3), so only the earlier point survives.
            points = points.GroupBy(x => new
                           {
                               x.Description,
                               X = Math.Round(x.X, 2, MidpointRounding.AwayFromZero),
                               Y = Math.Round(x.Y, 2, MidpointRounding.AwayFromZero),
                               Z = Math.Round(x.Z, 2, MidpointRounding.AwayFromZero)
                           })
                           .Select(x => x.First())
                           .ToList();
            // Naming runs after de-duplication, so dropped duplicates use up no numbers. The
            // nextNumber returned is the counter value after the last one used.
            points = ApplyNaming(model, points, out var nextNumber).ToList();

            // The preview points copy the coordinates. The shifts below change these copies, not
            // the output elements they reference.
            var previewPoints = (from x in points
                                 select new PreviewPoint<MepHangarViewOutputElement>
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
            foreach (var x in previewPoints)
            {
                model.PointPreviewModel.Points.Add(x);
            }

            model.PointPreviewModel.NextNumber = nextNumber;

            // Shift inputs are entered in display units, and this factor converts them to feet to
            // match the coordinates.
            var scale = UnitKind.GetScaleFactor(model.DisplayUnitType, UnitKind.Feet);

            var shiftX = model.PointModifiersModel.ShiftX * scale;
            var shiftY = model.PointModifiersModel.ShiftY * scale;
            var shiftZ = model.PointModifiersModel.ShiftZ * scale;
            if (!model.PointModifiersModel.EnableShiftX)
                shiftX = 0;
            if (!model.PointModifiersModel.EnableShiftY)
                shiftY = 0;
            if (!model.PointModifiersModel.EnableShiftZ)
                shiftZ = 0;

            foreach (var item in previewPoints)
            {
                item.X += shiftX;
                item.Y += shiftY;
                // A disabled Z shift also takes this branch with shiftZ at zero, which leaves Z
                // unchanged instead of overwriting it.
                if (model.PointModifiersModel.ShiftZType == ZShiftType.Relative || !model.PointModifiersModel.EnableShiftZ)
                {
                    item.Z += shiftZ;
                }
                else
                {
                    // With the Z shift enabled, in any Z mode other than Relative, every point's Z is
                    // replaced by the shift value itself.
                    item.Z = shiftZ;
                }
            }
        }

        /// <summary>
        /// Mutates the given elements and returns the same list.
        /// </summary>
        private List<MepHangarViewOutputElement> ApplyDescription(MepHangarPointsViewModel model, List<MepHangarViewOutputElement> items)
        {
            foreach (var item in items)
            {
                item.Description = GetDescription(model, item);
            }

            return items;
        }

        /// <summary>
        /// Gives each point a unique name that differs from every point number already in the
        /// document and from every name given earlier in this run. Points dropped by the Skip
        /// resolution are left out of the returned list, which keeps the input order.
        /// </summary>
        private List<MepHangarViewOutputElement> ApplyNaming(MepHangarPointsViewModel model, List<MepHangarViewOutputElement> items, out int nextNumber)
        {
            // For example, a starting number of 100 and a shift of 5 make the first automatic
            // number 105.
            nextNumber = model.DefineNumberModel.StartingPointNumber + model.PointSettingsModel.ShiftNumber;

            var existingNumbers = model.Document.GetPoints().Select(x => x.GetPointNumber()).ToList();
            existingNumbers.Add(string.Empty);

            var newNumbers = new List<string>();
            var points = new List<MepHangarViewOutputElement>();

            foreach (var item in items)
            {
                // The prefix is added before any comparison, so document numbers are matched with
                // the prefix included.
                var numberInput = GetPropertyValueAsString(model.SelectNumberingAndDescriptionModel.SelectedHostParameter, item.Element);
                if (!string.IsNullOrWhiteSpace(numberInput) && !string.IsNullOrWhiteSpace(model.PointSettingsModel.SelectedPrefix))
                {
                    numberInput = model.PointSettingsModel.SelectedPrefix + numberInput;
                }

                // The automatic branch also serves as the fallback when the host parameter is
                // empty, even in host-property mode.
                if (model.SelectNumberingAndDescriptionModel.NumberingMethodForNumber == NumberingMethod.Automatically || string.IsNullOrWhiteSpace(numberInput))
                {
                    item.Name = nextNumber.ToString();
                    
                    if (!string.IsNullOrWhiteSpace(model.PointSettingsModel.SelectedPrefix))
                    {
                        item.Name = model.PointSettingsModel.SelectedPrefix + item.Name;
                    }

                    // The counter advances before the uniqueness check, so a retry starts at the
                    // next value. With prefix "P", start 100 and "P100" already in the document,
                    // the item ends up as "P101" and the counter at 102.
                    nextNumber++;

                    if (!existingNumbers.Contains(item.Name) && !newNumbers.Contains(item.Name))
                    {
                        newNumbers.Add(item.Name);
                        continue;
                    }

                    switch (model.SelectNumberingAndDescriptionModel.WhenInValidNumbersAreFound)
                    {
                        case InvalidNumberResolution.AssignNewNumber:
                        {
                            do
                            {
                                item.Name = nextNumber.ToString();
                    
                                if (!string.IsNullOrWhiteSpace(model.PointSettingsModel.SelectedPrefix))
                                {
                                    item.Name = model.PointSettingsModel.SelectedPrefix + item.Name;
                                }

                                nextNumber++;
                            } while (existingNumbers.Contains(item.Name) || newNumbers.Contains(item.Name));

                            newNumbers.Add(item.Name);
                            continue;
                        }
                        // Skipped points get an empty name and are collected in points, which is
                        // used only to exclude them from the result.
                        case InvalidNumberResolution.Skip:
                        {
                            item.Name = string.Empty;
                            points.Add(item);
                            continue;
                        }
                        default:
                        {
                            throw new ArgumentOutOfRangeException();
                        }
                    }
                }
                
                if (model.SelectNumberingAndDescriptionModel.NumberingMethodForNumber == NumberingMethod.UsePropertyOfHostElement)
                {
                    // Only the document's numbers count as conflicts here. Clashes with names
                    // given earlier in this run are resolved by the suffix below.
                    if (existingNumbers.Contains(numberInput))
                    {
                        switch (model.SelectNumberingAndDescriptionModel.WhenInValidNumbersAreFound)
                        {
                            case InvalidNumberResolution.AssignNewNumber:
                            {
                                do
                                {
                                    item.Name = nextNumber.ToString();
                    
                                    if (!string.IsNullOrWhiteSpace(model.PointSettingsModel.SelectedPrefix))
                                    {
                                        item.Name = model.PointSettingsModel.SelectedPrefix + item.Name;
                                    }

                                    nextNumber++;
                                } while (existingNumbers.Contains(item.Name) || newNumbers.Contains(item.Name));

                                newNumbers.Add(item.Name);
                                continue;
                            }
                            case InvalidNumberResolution.Skip:
                            {
                                item.Name = string.Empty;
                                points.Add(item);
                                continue;
                            }
                            default:
                            {
                                throw new ArgumentOutOfRangeException();
                            }
                        }
                    }

                    // Adds a suffix counting from 1 until the name is free. Three elements whose
                    // parameter reads "A5" become "A5", "A5.1" and "A5.2".
                    if (newNumbers.Contains(numberInput))
                    {
                        var i = 1;
                        do
                        {
                            item.Name = $"{numberInput}.{i}";
                            i++;
                        } while (existingNumbers.Contains(item.Name) || newNumbers.Contains(item.Name));
                        
                        newNumbers.Add(item.Name);
                    }
                    else
                    {
                        item.Name = numberInput;
                        newNumbers.Add(item.Name);
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException();
                }
            }

            // Except compares by reference, since the element class does not override Equals, and
            // keeps the order of items.
            return items.Except(points).ToList();
        }

        /// <summary>
        /// Returns an empty string when the named parameter is missing, has no value, or has
        /// storage type None. Otherwise it returns the value as Revit formats it for display.
        /// </summary>
        private string GetPropertyValueAsString(string parameterName, MepHangarConnectorPartViewInputElement element)
        {
            // SingleOrDefault throws if two parameters of the element share this name.
            var parameter = MepHangarConnectorPartViewInputElement.GetParameters(element).SingleOrDefault(x => x.Definition.Name == parameterName);
            if (parameter == null || !parameter.HasValue)
                return string.Empty;

            if (parameter.StorageType == Autodesk.Revit.DB.StorageType.None)
                return string.Empty;

            return parameter.AsValueString();
        }

        /// <summary>
        /// Builds the point description from the chosen method. For example, a parameter "Size"
        /// reading "50 mm" gives "Size : 50 mm" when the property-name prefix is on.
        /// </summary>
        private string GetDescription(MepHangarPointsViewModel model, MepHangarViewOutputElement mepHangarViewOutputElement)
        {
            switch (model.SelectNumberingAndDescriptionModel.DescriptionMethodForPointDescription)
            {
                case DescriptionMethod.NoDescription:
                {
                    return string.Empty;
                }
                case DescriptionMethod.UsePropertyOfHostElement:
                {
                    var hostParameterValue = GetPropertyValueAsString(model.SelectNumberingAndDescriptionModel.SelectedDescriptionParameter, mepHangarViewOutputElement.Element);
                    // An empty value gets no property-name prefix.
                    if (hostParameterValue == string.Empty) return string.Empty;

                    if (model.SelectNumberingAndDescriptionModel.PrefixWithPropertyName)
                        return model.SelectNumberingAndDescriptionModel.SelectedDescriptionParameter + " : " + hostParameterValue;
                    
                    return hostParameterValue;
                }
                case DescriptionMethod.UseCustomDescription:
                {
                    return model.SelectNumberingAndDescriptionModel.CustomDescription;
                }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Sorts by Z ascending first, then by X and Y in the chosen direction. OrderBy is stable,
        /// so ties keep their input order, and an unknown order returns the list unchanged.
        /// </summary>
        private static List<MepHangarViewOutputElement> RerouteThePoints(List<MepHangarViewOutputElement> allConnectors, RoutingOrder routingOrder)
        {
            switch (routingOrder)
            {
                case RoutingOrder.ZXY:
                {
                    return allConnectors.OrderBy(item => item.Z).ThenBy(item => item.X).ThenBy(item => item.Y).ToList();
                }
                case RoutingOrder.ZYX:
                {
                    return allConnectors.OrderBy(item => item.Z).ThenBy(item => item.Y).ThenBy(item => item.X).ToList();
                }
                case RoutingOrder.ZXDescYDesc:
                {
                    return allConnectors.OrderBy(item => item.Z).ThenByDescending(item => item.X).ThenByDescending(item => item.Y).ToList();
                }
                case RoutingOrder.ZYDescXDesc:
                {
                    return allConnectors.OrderBy(item => item.Z).ThenByDescending(item => item.Y).ThenByDescending(item => item.X).ToList();
                }
                default:
                {
                    return allConnectors;
                }
            }
        }
    }
}
