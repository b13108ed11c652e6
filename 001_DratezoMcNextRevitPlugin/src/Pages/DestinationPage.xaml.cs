using System.Windows.Controls;
namespace Dratezo.McNext.RevitPlugin.Pages {
  /// <summary>
  /// Interaction logic for DestinationPage.xaml
  /// </summary>
  public partial class DestinationPage : UserControl {
    /// <summary>
    /// Only loads the XAML layout; the page adds no behaviour.
    /// </summary>
    public DestinationPage() {
      this.InitializeComponent();
    }
  }
}
