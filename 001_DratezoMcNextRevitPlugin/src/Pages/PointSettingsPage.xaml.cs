using System.Windows.Controls;
namespace Dratezo.McNext.RevitPlugin.Pages {
  /// <summary>
  /// Interaction logic for PointSettingsPage.xaml
  /// </summary>
  public partial class PointSettingsPage : UserControl {
    /// <summary>
    /// Only loads the XAML layout; the page adds no behaviour.
    /// </summary>
    public PointSettingsPage() {
      this.InitializeComponent();
    }
  }
}
