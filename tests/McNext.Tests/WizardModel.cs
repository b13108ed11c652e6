/*
 * Tests get a concrete model from WizardModelBase, which holds the behaviour under test. The
 * page-interface members here are plain auto-properties with no checks. NewPoint builds a
 * millimetre point with an identity transform from a number and coordinates.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.State;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Point = Dratezo.Shared.Points.Point;

namespace McNext.Tests
{
    /// <summary>
    /// A wizard model the way the add-in's own models are made: WizardModelBase with the page
    /// interfaces it serves.
    /// </summary>
    internal class WizardModel : WizardModelBase, IGroups, ISortOrder, ISummary, IProperties
    {
        /// <summary>
        /// A null state is replaced by a new WizardModelState, so a model built without one
        /// remembers nothing from another model.
        /// </summary>
        public WizardModel(PointGroup source, IEnumerable<PointGroup> groups, IWizardModelState state = null)
            : base(source, groups, state ?? new WizardModelState())
        {
        }

        public PointSortOrder SortOrder { get; set; }

        public string DescriptionProperty { get; set; }

        public bool PrefixDescriptionProperty { get; set; }

        public PointDescription DescriptionUse { get; set; }

        public string CustomDescription { get; set; }

        public string NumberProperty { get; set; }

        public bool NumberUseProperty { get; set; }

        public bool SkipInvalid { get; set; }

        public static Point NewPoint(string number, double x, double y, double z) =>
            new Point(UnitKind.Millimeters, Transform.Identity) { Number = number, X = x, Y = y, Z = z };
    }
}
