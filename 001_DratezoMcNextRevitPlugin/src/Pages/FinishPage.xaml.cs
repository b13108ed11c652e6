using System.Windows.Controls;
namespace Dratezo.McNext.RevitPlugin.Pages
{
  /// <summary>
  /// Interaction logic for FinishPage.xaml
  /// </summary>
  public partial class FinishPage : UserControl
  {
    /// <summary>
    /// Only loads the XAML layout; the page adds no behaviour.
    /// </summary>
    public FinishPage()
    {
      InitializeComponent();
    }
  }
}
