/*
 * WPF user control code-behind whose constructor only builds the control from its XAML markup,
 * setting no data context.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Dratezo.ZalviLix.RevitPlugin.Controls;

/// <summary>
///   Interaction logic for ElevationSelectionControl.xaml
/// </summary>
public partial class ElevationSelectionControl : UserControl
{
   public ElevationSelectionControl()
   {
      InitializeComponent();
   }
}
