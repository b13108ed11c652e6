/*
 * Reads a deviation import file made of key=value settings lines followed by a [Deviations]
 * section, and fills the properties and the deviation list in file order. Keys are handled as they
 * appear, so Unit must come before the group keys and the section. Comparison and
 * ImportAllComparisonPoints must also come before the section, because later lines use the values
 * already set. Each row in the section becomes a Deviation, kept only if it is above tolerance or
 * all comparison points are wanted, and the list is exposed read-only through Deviations.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared;
using Dratezo.Shared.Points;

namespace Dratezo.McNext.RevitPlugin.Deviations
{
    /// <summary>ImportDeviationsModel represents the settings of the Import Deviations dialog</summary>
    public class ImportDeviationsModel
    {
        /// <summary>
        /// Filled only by the constructor; callers see it only through the read-only Deviations
        /// wrapper.
        /// </summary>
        private readonly List<Deviation> deviations = new List<Deviation>();
        /// <summary>
        /// Stays null until a Unit line is read, so groups and deviations parsed before that line
        /// receive null.
        /// </summary>
        public ForgeTypeId Unit { get; set; }
        public bool ThreeDComparison { get; set; }
        public double ToleranceXY { get; set; }
        public double ToleranceZ { get; set; }
        public double DeviationSymbolSize { get; set; }
        public double DeviationTextHeight { get; set; }
        public DeviationGroup GroupAllPoints { get; set; }
        public DeviationGroup GroupPointsAboveToleranceOnly { get; set; }
        public PointGroup GroupMeasuredPoints { get; set; }
        public bool ImportAllComparisonPoints { get; set; }
        public bool ImportMeasuredPoints { get; set; }
        public bool MarkPointsAboveToleranceWithClouds { get; set; }
        public double SymbolSizeCloud { get; set; }
        public Symbol FamilyType { get; set; }
        public double SymbolSize { get; set; }
        public double TextHeight { get; set; }
        public string PointDescription { get; set; }
        public bool UseRotationFromDesignPoint { get; set; }
        public double Rotation { get; set; }
        public Corner TextPosition { get; set; }
        public string Prefix { get; set; }
        public int ShiftNumber { get; set; }
        public ReadOnlyCollection<Deviation> Deviations { get { return this.deviations.AsReadOnly(); } }

        public ImportDeviationsModel(StreamReader reader, Document document, RevitApplication revitApplication, SettingModel settingModel, Transform transform)
        {
            // Each pass reads one settings line; blank lines are skipped, and reaching the section
            // marker consumes the rest of the stream.
            while (!reader.EndOfStream)
            {
                string line = reader.ReadLine().Trim();
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                // The line is split on every '=' and only the second part is used, so 'Prefix =
                // a=b' gives the value 'a'.
                if (line.Contains("="))
                {
                    var parts = line.Split('=');
                    string value = parts[1].Trim();
                    // Keys are matched exactly and case-sensitively after trimming; unknown keys
                    // are ignored.
                    switch (parts[0].Trim())
                    {
                        case "Unit":
                            // Codes 0, 1, 3, 4, 5 and 6 map to units; any other integer, 2
                            // included, throws, and a non-integer fails in int.Parse.
                            switch (int.Parse(value, System.Globalization.CultureInfo.InvariantCulture))
                            {
                                case 0:
                                    Unit = UnitKind.Millimeters;
                                    break;
                                case 1:
                                    Unit = UnitKind.Centimeters;
                                    break;
                                case 3:
                                    Unit = UnitKind.Meters;
                                    break;
                                case 4:
                                    Unit = UnitKind.FeetFractionalInches;
                                    break;
                                case 5:
                                    Unit = UnitKind.Feet;
                                    break;
                                case 6:
                                    Unit = UnitKind.FractionalInches;
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException(Dratezo.Shared.Properties.Resources.UnitsSettingNotValid);
                            }
                            break;
                        case "Comparison":
                            // Only the exact text 3D turns on 3D comparison; any other value,
                            // lowercase 3d included, sets it to false.
                            ThreeDComparison = "3D".Equals(value);
                            break;
                        case "ToleranceXY":
                            // Numbers are parsed in invariant culture, so the decimal separator
                            // must be a dot, as in 0.005.
                            ToleranceXY = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case "ToleranceZ":
                            ToleranceZ = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case "DeviationSymbolSize":
                            DeviationSymbolSize = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case "DeviationTextHeight":
                            DeviationTextHeight = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case "GroupAllPoints":
                            // Group lookups receive the Unit read so far, which is why Unit should
                            // come before these keys.
                            GroupAllPoints = DeviationGroup.FromDocument(document, Unit, revitApplication, value);
                            break;
                        case "GroupPointsAboveToleranceOnly":
                            GroupPointsAboveToleranceOnly = DeviationGroup.FromDocument(document, Unit, revitApplication, value);
                            break;
                        case "GroupMeasuredPoints":
                            GroupMeasuredPoints = PointGroup.FromDocument(document, Unit, revitApplication, value, 1);
                            break;
                        case "ImportMeasuredPoints":
                            // Yes/No flags are true only for the exact text Yes.
                            ImportMeasuredPoints = "Yes".Equals(value);
                            break;
                        case "ImportAllComparisonPoints":
                            ImportAllComparisonPoints = "Yes".Equals(value);
                            break;
                        case "MarkPointsAboveToleranceWithClouds":
                            MarkPointsAboveToleranceWithClouds = "Yes".Equals(value);
                            break;
                        case "SymbolSizeCloud":
                            SymbolSizeCloud = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case "FamilyType":
                            // The value is an integer index into the application's built-in symbol
                            // list.
                            FamilyType = revitApplication.BuiltInSymbols[int.Parse(value, System.Globalization.CultureInfo.InvariantCulture)];
                            break;
                        case "SymbolSize":
                            SymbolSize = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case "TextHeight":
                            TextHeight = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case "PointDescription":
                            PointDescription = value;
                            break;
                        case "UseRotationFromDesignPoint":
                            UseRotationFromDesignPoint = "Yes".Equals(value);
                            break;
                        case "Rotation":
                            Rotation = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case "TextPosition":
                            // The integer is cast straight to Corner without checking that it
                            // names a defined member.
                            TextPosition = (Corner)int.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case "Prefix":
                            Prefix = value;
                            break;
                        case "ShiftNumber":
                            ShiftNumber = int.Parse(value);
                            break;
                    }
                }

                // The marker line contains no '=', so only this check acts on it.
                if ("[Deviations]".Equals(line))
                {
                    // The line right after the marker is read and thrown away, so it is never
                    // parsed as a deviation.
                    reader.ReadLine();
                    // This inner loop reads the whole rest of the file, so no settings after the
                    // section are read and the outer loop then ends.
                    while (!reader.EndOfStream)
                    {
                        // Rows are not checked for blank text here; every remaining line goes to
                        // the Deviation constructor.
                        line = reader.ReadLine().Trim();
                        // Each row is parsed with the Unit, transform and comparison mode in
                        // effect when the section started.
                        var deviation = new Deviation(line, Unit, transform, ThreeDComparison);
                        // When ImportAllComparisonPoints is false, only deviations the constructor
                        // marks as above tolerance are kept.
                        if (deviation.AboveTolerance || ImportAllComparisonPoints)
                        {
                            this.deviations.Add(deviation);
                        }
                    }
                }
            }
        }
    }
}
