/*
 * Holds a point type's name and optional icon, and looks up matching Revit elements by name. The
 * static methods scan the document's Family elements for ones named "Point". The instance methods
 * scan FamilySymbol elements for ones whose name equals this Name. The Get methods wrap lookup
 * failures in InvalidOperationException, while the existence checks return false instead of
 * throwing.
 */
namespace Dratezo.Shared.Points
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;
    using Autodesk.Revit.DB;

    public class Symbol
    {
        public Symbol(string name, ImageSource icon)
        {
            // Whitespace-only names are also rejected as ArgumentNullException; the icon is stored
            // unchecked and may be null.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            this.Name = name;
            this.Icon = icon;
        }

        public ImageSource Icon { get; private set; }

        public string Name { get; private set; }

        public static IEnumerable<FamilySymbol> GetAllFromDocument(Document document)
        {
            try
            {
                var collector = new FilteredElementCollector(document);
                collector.WherePasses(new ElementClassFilter(typeof(Family)));

                // Each matching family adds all of its type ids, each resolved to its element, so
                // two "Point" families yield the types of both.
                return collector
                    .Where(element => element.Name == "Point")
                    .Cast<Family>()
                    .SelectMany(x => x.GetFamilySymbolIds().Select(y => document.GetElement(y)))
                    .Cast<FamilySymbol>();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(Dratezo.Shared.Properties.Resources.FindSymbolErrorMessage, ex);
            }
        }

        public static bool ExistInDocument(Document document)
        {
            try
            {
                var collector = new FilteredElementCollector(document);
                collector.WherePasses(new ElementClassFilter(typeof(Family)));

                return collector
                    .Where(element => element.Name == "Point")
                    .Any();
            }
            catch (Exception)
            {
                // Any error during the scan is reported as absent.
                return false;
            }
        }

        public FamilySymbol GetFromDocument(Document document)
        {
            try
            {
                var collector = new FilteredElementCollector(document);
                collector.WherePasses(new ElementClassFilter(typeof(FamilySymbol)));

                // Single throws when no type or more than one type has this name, and the catch
                // below rethrows either case wrapped.
                return collector
                    .Where(element => element.Name == this.Name)
                    .Cast<FamilySymbol>()
                    .Single();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(Dratezo.Shared.Properties.Resources.FindSymbolErrorMessage, ex);
            }
        }

        public bool ExistsInDocument(Document document)
        {
            try
            {
                var collector = new FilteredElementCollector(document);
                collector.WherePasses(new ElementClassFilter(typeof(FamilySymbol)));

                return collector
                    .Where(element => element.Name == this.Name)
                    .Cast<FamilySymbol>()
                    .Any();
            }
            catch (Exception)
            {
                // Returns true for one or several matching types.
                return false;
            }
        }
    }
}
