/*
 * Remembers the last number prefix entered for each point group, keyed by group name, in memory
 * for the instance's lifetime. An unknown group reads back as an empty string, and setting a
 * prefix again overwrites it.
 */
using System.Collections.Generic;

namespace Dratezo.McNext.RevitPlugin.State
{
    public class WizardModelState : IWizardModelState
    {
        private readonly Dictionary<string, string> groupPrefixes = new Dictionary<string, string>();

        public string GetPrefixState(string group)
        {
            return groupPrefixes.ContainsKey(group) ? groupPrefixes[group] : string.Empty;
        }

        public void SetPrefixState(string group, string prefix)
        {
            groupPrefixes[group] = prefix;
        }
    }
}
