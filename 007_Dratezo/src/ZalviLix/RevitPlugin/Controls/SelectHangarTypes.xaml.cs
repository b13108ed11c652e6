using System.Windows.Controls;

namespace Dratezo.ZalviLix.RevitPlugin.Controls;

/// <summary>
///   Choose a number of hangar types from a hardcoded list of available hangar types
/// </summary>
public partial class SelectHangarTypes : UserControl
{
   /// <summary>
   ///   Ctor.
   /// </summary>
   public SelectHangarTypes()
   {
      // No DataContext is assigned here, so one must come from the XAML or the parent.
      InitializeComponent();
   }
}
