using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace Dratezo.McNext.RevitPlugin.Controls;

/// <summary>
///   Lets the user select the desired <see cref="NumberingMethod" />.
/// </summary>
public partial class SelectNumberingAndDescriptionMethod : UserControl
{
   public SelectNumberingAndDescriptionMethod()
   {
      // Each control gets a fresh model. Its properties raise no change notifications, so values
      // set from code after binding are not shown.
      DataContext = new SelectNumberingAndDescriptionModel();
      InitializeComponent();
   }
}

/// <summary>
///   The model for the <see cref="SelectNumberingAndDescriptionMethod" /> control.
/// </summary>
public class SelectNumberingAndDescriptionModel
{
   /// <summary>
   ///   The method used to determine the point numbers.
   /// </summary>
   public NumberingMethod NumberingMethodForNumber { get; set; }


   public InvalidNumberResolution WhenInValidNumbersAreFound { get; set; }


   /// <summary>
   /// The parameter name lists start empty rather than null, so bindings show an empty choice until
   /// the lists are filled.
   /// </summary>
   public ReadOnlyCollection<string> HostParameterNames { get; set; } = new List<string>().AsReadOnly();

   public string SelectedHostParameter { get; set; }


   /// <summary>
   ///   The method used to determine the point descriptions.
   /// </summary>
   public DescriptionMethod DescriptionMethodForPointDescription { get; set; }

   public ReadOnlyCollection<string> DescriptionParameterNames { get; set; } = new List<string>().AsReadOnly();

   public string SelectedDescriptionParameter { get; set; }

   /// <summary>
   ///   For each point number injected from host or description injected from description parameter, prefix the value with the parameter
   ///   name.
   /// </summary>
   public bool PrefixWithPropertyName { get; set; }

   public string CustomDescription { get; set; }
}
