using System.Windows.Controls;
namespace Dratezo.McNext.RevitPlugin.Pages
{
  /// <summary>
  /// Interaction logic for GeometryChoicePage.xaml
  /// </summary>
  public partial class GeometryChoicePage : UserControl
  {
    /// <summary>
    /// Only loads the XAML layout; the page binds to its view model and adds no behaviour.
    /// </summary>
    public GeometryChoicePage()
    {
      InitializeComponent();
    }
  }
}
