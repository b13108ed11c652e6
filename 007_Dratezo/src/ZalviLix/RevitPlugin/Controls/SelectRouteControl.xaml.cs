using System.Windows.Controls;

namespace Dratezo.McNext.RevitPlugin.Controls;

/// <summary>
///   UI control for selecting a determinable route.
/// </summary>
public partial class SelectRouteControl : UserControl
{
   public SelectRouteControl()
   {
      DataContext = new SelectedRouteModel();
      InitializeComponent();
   }
}

/// <summary>
///   UI model for the control allowing a user to select a determinable "route path" or no route.
/// </summary>
public class SelectedRouteModel
{
   public RoutingOrder RoutingOrder { get; set; }
}
