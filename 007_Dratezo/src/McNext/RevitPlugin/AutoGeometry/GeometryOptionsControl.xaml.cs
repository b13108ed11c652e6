/*
 * Hosts its own geometry options model with centimeter segmentation, assigned after
 * InitializeComponent, and exposes whether the vertex-point controls are shown.
 */
using System.Windows;
using System.Windows.Controls;
using Dratezo.Shared;

namespace Dratezo.McNext.RevitPlugin.AutoGeometry;

public partial class GeometryOptionsControl : UserControl
{
    public GeometryOptionsControl()  {
        InitializeComponent();
        
        DataContext = new GeometryOptionsModel
        {
            Segmentation = new SegmentationControlViewModel
            {
                UnitKind = UnitKind.Centimeters
            }
        };
    }

    /// <summary>
    /// Collapsed hides the vertex section without reserving layout space.
    /// </summary>
    public Visibility VertexVisibility => ((GeometryOptionsModel)DataContext).UseVertexPoints ? Visibility.Visible : Visibility.Collapsed;
}
