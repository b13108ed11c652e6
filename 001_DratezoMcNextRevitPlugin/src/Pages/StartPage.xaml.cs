using System.Windows.Controls;
namespace Dratezo.McNext.RevitPlugin.Pages
{
  /// <summary>
  /// Interaction logic for StartPage.xaml
  /// </summary>
  public partial class StartPage : UserControl
  {
    /// <summary>
    /// Only loads the XAML layout; the page adds no behaviour.
    /// </summary>
    public StartPage()
    {
      InitializeComponent();
    }
  }
}
