/*
 * Stores a prefix for each group name and reads it back.
 */
namespace Dratezo.McNext.RevitPlugin.State
{
    public interface IWizardModelState
    {
        string GetPrefixState(string group);

        void SetPrefixState(string group, string prefix);
    }
}
