/*
 * Language choices, with Default as the zero value.
 */
namespace Dratezo.Shared.Utilities
{
	public enum McLanguage
	{
		Default,
		German,
		Dutch,
		French,
		English,
		Japanese,
		Spanish,
		Chinese,
	}
}
