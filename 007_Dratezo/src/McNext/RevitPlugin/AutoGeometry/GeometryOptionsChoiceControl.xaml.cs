/*
 * Gives the control its own geometry options model with segmentation in centimeters, set before
 * InitializeComponent so XAML bindings resolve against it from the start.
 */
using System.Windows.Controls;
using EditorBrowsableState = System.ComponentModel.EditorBrowsableState;
using Dratezo.Shared;

namespace Dratezo.McNext.RevitPlugin.AutoGeometry;

public partial class GeometryOptionsChoiceControl : UserControl
{
    public GeometryOptionsChoiceControl()  {
        var model = new GeometryOptionsModel
        {
            Segmentation = new SegmentationControlViewModel
            {
                UnitKind = UnitKind.Centimeters
            }
        };
        
        DataContext = model;
        InitializeComponent();
    }
}
