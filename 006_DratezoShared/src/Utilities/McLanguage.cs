/*
 * Language codes from the INI language setting, whose numbers must stay fixed.
 */
namespace Dratezo.Shared.Utilities
{
    public enum McLanguage
    {
        Default = 0,
        German = 1,
        Dutch = 2,
        French = 3,
        English = 4,
    }
}
