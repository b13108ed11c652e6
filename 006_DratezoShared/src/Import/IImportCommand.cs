/*
 * Defines the check an import command offers so a caller can ask, for a given file and set of
 * built-in symbols, whether an import can start now.
 */
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Dratezo.Shared.Points;

namespace Dratezo.Shared.Import
{
    public interface IImportCommand
    {
        bool ImportAvailable(UIApplication applicationData, IEnumerable<Symbol> builtInSymbols, string importFile);
    }
}
