/*
 * WPF user control whose constructor only loads its XAML markup, paired with a plain model holding
 * one starting point number without change notification.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Dratezo.McNext.RevitPlugin.Controls;

/// <summary>
///   Interaction logic for DefineNumberControl.xaml
/// </summary>
public partial class DefineNumberControl : UserControl
{
   public DefineNumberControl()
   {
      InitializeComponent();
   }
}

public class DefineNumberModel
{
   public int StartingPointNumber { get; set; }
}
