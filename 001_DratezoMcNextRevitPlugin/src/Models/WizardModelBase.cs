/*
 * Holds the settings a point wizard edits for one group of points: group name, point list, size,
 * rotation, prefix, symbol, shifts and numbering. Each validated setter records a model error and
 * throws when a value is rejected, and clears that error once a valid value is stored. The
 * constructor copies the given groups and picks the start number. When a source group is given, it
 * also loads that group's name and points, and adds the group to the list if no group of that name
 * exists yet. Valid non-default prefixes are also pushed to the shared wizard state under the
 * current group name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Dratezo.Shared.Points;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.State;
using Dratezo.Shared.MVVM;
namespace Dratezo.McNext.RevitPlugin.Models {
  public class WizardModelBase : DataErrorInfoObject, IPointSettings, IWizardModel {
    /// <summary>
    /// Accepts 0 to 50 ASCII letters or underscores, so an empty string also matches.
    /// </summary>
    private static readonly Regex RegexPrefix = new(@"^[a-zA-Z_]{0,50}$", RegexOptions.Compiled);
    private string groupName = string.Empty;
    private List<Point> points;
    private double pointSize;
    private string prefix;
    private double rotation;
    private Symbol symbol;
    public WizardModelBase(PointGroup sourcePointGroup, IEnumerable<PointGroup> groups, IWizardModelState wizardModelState) {
      this.WizardModelState = wizardModelState;
      this.Groups = new List<PointGroup>(groups);
      // Takes the largest StartId among the groups; for example, groups starting at 1 and 101 give
      // 101, and no groups give 1.
      this.StartNumber = this.Groups.Count() > 0 ? this.Groups.Max(x => x.StartId) : 1;
      // Without a source group only Groups and StartNumber are set, so GroupName stays empty and
      // Points stays null.
      if (sourcePointGroup is null) return;
      this.GroupName = sourcePointGroup.Name;
      this.Points = sourcePointGroup.Points.Select(x => x.Value).ToList();
      this.OriginalPointCount = sourcePointGroup.Points.Count;
      // The GroupName setter already throws on null or empty, so the blank check here only catches
      // whitespace-only names; the new entry reuses StartNumber.
      if (!this.Groups.All(x => x.Name != this.GroupName) || string.IsNullOrWhiteSpace(this.GroupName)) return;
      this.Groups.Add(new PointGroup(this.GroupName, this.StartNumber));
    }
    public List<PointGroup> Groups { get; }
    public int OriginalPointCount { get; private set; }
    public double ShiftX { get; set; }
    public double ShiftY { get; set; }
    public double ShiftZ { get; set; }
    public bool ShiftZFixed { get; set; }
    public IWizardModelState WizardModelState { get; }
    public Annotation Annotation { get; set; }
    public string GroupName {
      get => this.groupName;
      set {
        // The error is recorded before throwing, so a bound view can show it even though the
        // assignment fails.
        if (string.IsNullOrEmpty(value)) {
          this.AddModelError(nameof(this.GroupName), Resources.GroupNull);
          throw new ArgumentNullException(nameof(this.GroupName), Resources.GroupNull);
        } else {
          this.groupName = value;
          this.RemoveModelError(nameof(this.GroupName));
        }
      }
    }

    public double PointSize {
      get => this.pointSize;
      set {
        // Zero and negative sizes are both rejected.
        if (value <= 0) {
          this.AddModelError(nameof(this.PointSize), Shared.Properties.Resources.PointSizeOutOfRange);
          throw new ArgumentOutOfRangeException(nameof(this.PointSize), Shared.Properties.Resources.PointSizeOutOfRange);
        } else {
          this.pointSize = value;
          this.RemoveModelError(nameof(this.PointSize));
        }
      }
    }
    public List<Point> Points {
      get => this.points;
      set {
        if (value == null) {
          this.AddModelError(nameof(this.Points), Resources.GroupNull);
          throw new ArgumentNullException(nameof(this.Points), Resources.GroupNull);
        } else {
          this.points = value;
          this.RemoveModelError(nameof(this.Points));
        }
      }
    }
    public bool NewPosition { get; set; }
    public string Description { get; set; }
    public bool IsEditDescriptionEnabled { get; set; }
    public Corner Position { get; set; }
    public string Prefix {
      get => this.prefix;
      set {
        // The "<Default>" marker is allowed even though its angle brackets fail the pattern.
        if (!RegexPrefix.IsMatch(value) && !this.IsDefaultPrefix(value)) {
          this.AddModelError(nameof(this.Prefix), Resources.PrefixFormat);
          throw new FormatException(Resources.PrefixFormat);
        } else {
          this.prefix = value;
          this.RemoveModelError(nameof(this.Prefix));
          // Empty and default prefixes are stored but not saved to the wizard state; other
          // prefixes are saved under the current GroupName, so set GroupName before Prefix.
          if (this.IsDefaultPrefix(this.prefix) || string.IsNullOrEmpty(this.prefix))
            return;
          this.WizardModelState?.SetPrefixState(this.GroupName, this.prefix);
        }
      }
    }
    public double Rotation {
      get => this.rotation;
      set {
        // Valid range is [0, 360): 359.9 is accepted, while a full turn must be given as 0.
        if (value < 0 || value >= 360) {
          this.AddModelError(nameof(this.Rotation), Resources.RotationOutOfRange);
          throw new ArgumentOutOfRangeException(nameof(this.Rotation), Resources.RotationOutOfRange);
        } else {
          this.rotation = value;
          this.RemoveModelError(nameof(this.Rotation));
        }
      }
    }
    public int ShiftNumber { get; set; }
    public int StartNumber { get; set; }
    public Symbol Symbol {
      get => this.symbol;
      set {
        if (value == null) {
          this.AddModelError(nameof(this.Symbol), Resources.SymbolNull);
          throw new ArgumentNullException(nameof(this.Symbol), Resources.SymbolNull);
        } else {
          this.symbol = value;
          this.RemoveModelError(nameof(this.Symbol));
        }
      }
    }
    /// <summary>
    /// Exact, case-sensitive comparison with the literal marker.
    /// </summary>
    public bool IsDefaultPrefix(string value) => value == "<Default>";
  }
}
