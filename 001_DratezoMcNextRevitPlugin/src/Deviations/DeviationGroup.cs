using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
using Transform = Autodesk.Revit.DB.Transform;

namespace Dratezo.McNext.RevitPlugin.Deviations
{
    /// <summary>
    /// The deviations that carry one "Deviation Group" name, keyed by their Number. Deviations
    /// above and below tolerance are instances of two types of the one deviation family.
    /// </summary>
    public class DeviationGroup
    {
        public DeviationGroup(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            Name = name;
        }

        public string Name { get; }

        public Dictionary<string, Deviation> Deviations { get; } = new Dictionary<string, Deviation>();

        /// <summary>
        /// Every deviation group in the document, by the group names its deviations carry.
        /// </summary>
        public static IEnumerable<DeviationGroup> FromDocument(Document document, UnitKind units, RevitApplication revitApplication)
        {
            try
            {
                Transform transformation = revitApplication.GetTransformationMatrix(document);
                return GetInstances(document, revitApplication)
                    .Select(instance => new Deviation(instance, units, transformation, revitApplication))
                    .GroupBy(deviation => deviation.GroupName)
                    .Select(group => Fill(new DeviationGroup(group.Key), group))
                    .ToList();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(Properties.Resources.LocateExistingDeviationsErrorMessage, ex);
            }
        }

        /// <summary>
        /// The group of the given name, empty when the document holds no deviation of it.
        /// </summary>
        public static DeviationGroup FromDocument(Document document, UnitKind units, RevitApplication revitApplication, string name)
        {
            return FromDocument(document, units, revitApplication).SingleOrDefault(x => x.Name == name) ?? new DeviationGroup(name);
        }

        /// <summary>
        /// Loads the deviation family from the add-in folder (Deviations\2027\Deviation.rfa) when
        /// the document lacks it, and makes sure it has a type for each tolerance symbol. Runs
        /// inside the caller's transaction.
        /// </summary>
        public static void LoadFamily(Document document, RevitApplication revitApplication)
        {
            Family family = new FilteredElementCollector(document).WherePasses(new ElementClassFilter(typeof(Family)))
                .Cast<Family>().FirstOrDefault(x => x.Name == RevitApplication.DeviationFamilyName);
            if (family == null)
            {
                string fileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!,
                    @"Deviations\" + RevitVersion.Current, RevitApplication.DeviationFamilyFileName);
                if (!document.LoadFamily(fileName, out family) || family == null)
                {
                    throw new InvalidOperationException("Family not loaded correctly");
                }
            }

            var symbols = family.GetFamilySymbolIds().Select(document.GetElement).Cast<FamilySymbol>().ToList();
            foreach (Symbol symbol in new[] { revitApplication.DeviationSymbolAboveTolerance, revitApplication.DeviationSymbolBelowTolerance })
            {
                if (symbols.All(x => x.Name != symbol.Name))
                {
                    symbols.Add((FamilySymbol)symbols.First().Duplicate(symbol.Name));
                }
            }
        }

        private static IEnumerable<FamilyInstance> GetInstances(Document document, RevitApplication revitApplication)
        {
            var names = new[] { revitApplication.DeviationSymbolAboveTolerance.Name, revitApplication.DeviationSymbolBelowTolerance.Name };
            return new FilteredElementCollector(document).WherePasses(new ElementClassFilter(typeof(FamilyInstance)))
                .Cast<FamilyInstance>()
                .Where(x => x.Symbol.Family.Name == RevitApplication.DeviationFamilyName && names.Contains(x.Symbol.Name))
                .ToList();
        }

        private static DeviationGroup Fill(DeviationGroup group, IEnumerable<Deviation> deviations)
        {
            foreach (Deviation deviation in deviations)
            {
                group.Deviations[deviation.Number] = deviation;
            }

            return group;
        }
    }
}
