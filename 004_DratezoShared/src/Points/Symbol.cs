using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Dratezo.Shared.Properties;

namespace Dratezo.Shared.Points
{
    /// <summary>
    /// Represents the Point Hand family symbol directly loaded into the assembly.
    /// </summary>
    public class Symbol
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Symbol" /> class using the given
        /// <see cref="Name" /> and <see cref="Icon" />.
        /// </summary>
        public Symbol(string name, ImageSource icon)
        {
            // Whitespace-only names are rejected as well as null and empty ones, all with
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            Name = name;
            Icon = icon;
        }

        /// <summary>
        /// Gets the icon using its predefined type.
        /// </summary>
        public ImageSource Icon { get; private set; }

        /// <summary>
        /// Gets the name of this symbol.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets all available family symbols defined in the given <paramref name="document" />.
        /// </summary>
        public static IEnumerable<FamilySymbol> GetAllFromDocument(Document document)
        {
            try
            {
                // Matches families, not types, and only those named exactly "Point" with a
                // case-sensitive comparison.
                FilteredElementCollector collector = new FilteredElementCollector(document).WherePasses(new ElementClassFilter(typeof(Family)));
                IEnumerable<Element> matches = collector.Where(element => element.Name == "Point");
                // Each matching family contributes all of its types. The sequence is lazy, so the
                // collector is only walked when the caller enumerates it.
                IEnumerable<FamilySymbol> types = matches.Cast<Family>()
                                                         .SelectMany(x => x.GetFamilySymbolIds()
                                                                           .Select(document.GetElement)
                                                                           .Cast<FamilySymbol>());
                return types;
            }
            catch(Exception e)
            {
                throw new InvalidOperationException(Resources.FindSymbolErrorMessage, e);
            }
        }

        /// <summary>
        /// Returns whether any symbol exists in the given <paramref name="document" />.
        /// </summary>
        public static bool ExistInDocument(Document document)
        {
            try
            {
                FilteredElementCollector collector = new FilteredElementCollector(document).WherePasses(new ElementClassFilter(typeof(Family)));
                // True as soon as one family named "Point" exists. Any failure, including a null
                // document, reads as false.
                return collector.Where(element => element.Name == "Point").Any();
            }
            catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the matching symbol in the given <paramref name="document" />.
        /// </summary>
        /// <exception cref="InvalidOperationException">No unique symbol found.</exception>
        public FamilySymbol GetFromDocument(Document document)
        {
            try
            {
                FilteredElementCollector collector = new FilteredElementCollector(document).WherePasses(new ElementClassFilter(typeof(FamilySymbol)));
                IEnumerable<Element> matches = collector.Where(element => element.Name == Name);
                // Single throws when no type, or more than one type in any family, carries this
                // name. Both cases become InvalidOperationException.
                FamilySymbol type = matches.Cast<FamilySymbol>().Single();

                return type;
            }
            catch(Exception e)
            {
                throw new InvalidOperationException(Resources.FindSymbolErrorMessage, e);
            }
        }

        /// <summary>
        /// Returns whether the matching symbol exists in the given <paramref name="document" />.
        /// </summary>
        public bool ExistsInDocument(Document document)
        {
            try
            {
                FilteredElementCollector collector = new FilteredElementCollector(document).WherePasses(new ElementClassFilter(typeof(FamilySymbol)));
                IEnumerable<Element> matches = collector.Where(element => element.Name == Name);
                // Unlike GetFromDocument, several types sharing the name still count as present.
                bool available = matches.Cast<FamilySymbol>().Any();

                return available;
            }
            catch(Exception)
            {
                return false;
            }
        }
    }
}
