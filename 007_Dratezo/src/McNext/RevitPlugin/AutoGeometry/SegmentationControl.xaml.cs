/*
 * Sets a centimetre-based view model as DataContext before InitializeComponent, so XAML bindings
 * resolve against it from the start.
 */
using System.Windows.Controls;
using Dratezo.Shared;
using Dratezo.Wizard;

namespace Dratezo.McNext.RevitPlugin.AutoGeometry;

public partial class SegmentationControl : UserControl 
{
    public SegmentationControl()
    {
        DataContext = new SegmentationControlViewModel
        {
            UnitKind = UnitKind.Centimeters,
        };
        InitializeComponent();
    }
}
