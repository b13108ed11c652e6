/*
 * Holds the Revit version as a const string, which is copied into any calling assembly when that
 * assembly is compiled.
 */
namespace Dratezo.Shared.Utilities
{
	public static class RevitVersion
	{
		public const string Current = "2027";
	}
}
