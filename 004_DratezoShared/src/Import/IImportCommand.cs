using System.Collections.Generic;
using Autodesk.Revit.UI;
using Dratezo.Shared.Points;

namespace Dratezo.Shared.Import
{
	/// <summary>
	/// Availability is decided from the running application, the built-in symbols and the import
	/// file.
	/// </summary>
	public interface IImportCommand
	{
		/// <summary>
		/// Returns a value indicating whether this command is able to handle executing
		/// an import with the instance of Revit that the model is hosted in.
		/// </summary>
		bool ImportAvailable(
			UIApplication applicationData,
			IEnumerable<Symbol> builtInSymbols,
			string importFile);
	}
}
