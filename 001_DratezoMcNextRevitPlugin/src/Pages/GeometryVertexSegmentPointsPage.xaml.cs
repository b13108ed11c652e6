using System.Windows.Controls;
namespace Dratezo.McNext.RevitPlugin.Pages
{
  /// <summary>
  /// Interaction logic for GeometryVertexSegmentPointsPage.xaml
  /// </summary>
  public partial class GeometryVertexSegmentPointsPage : UserControl
  {
    /// <summary>
    /// Only loads the XAML layout; the page binds to its view model and adds no behaviour.
    /// </summary>
    public GeometryVertexSegmentPointsPage()
    {
      InitializeComponent();
    }
  }
}
