/*
 * State that every wizard page model shares: target group name, the working point list and the
 * start number.
 */
using System.Collections.Generic;

using Dratezo.Shared.Points;

namespace Dratezo.McNext.RevitPlugin.Models
{
    public interface IWizardModel
    {
        string GroupName { get; set; }

        List<Point> Points { get; set; }

        int StartNumber { get; set; }
    }
}
