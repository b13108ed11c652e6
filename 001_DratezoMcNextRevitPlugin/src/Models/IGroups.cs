/*
 * Adds the list of available point groups to the wizard model.
 */
using System.Collections.Generic;

using Dratezo.Shared.Points;

namespace Dratezo.McNext.RevitPlugin.Models
{
    public interface IGroups : IWizardModel
    {
        List<PointGroup> Groups { get; }
    }
}
