using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

namespace Dratezo.McNext.RevitPlugin.Controls;

/// <summary>
///   Interaction logic for PointSettingsControl.xaml
/// </summary>
public partial class PointSettingsControl : UserControl
{
   public PointSettingsControl()
   {
      // Each control gets a fresh model. Its Prefixes list holds the 26 letters "A" to "Z": 65 + 0
      // gives 'A' and 65 + 25 gives 'Z'. SymbolSize starts at 250 and FamilyTypes starts empty.
      DataContext = new PointSettingsModel();
      InitializeComponent();
   }
}

/// <summary>
///   The model for the <see cref="PointSettingsControl" />.
/// </summary>
public class PointSettingsModel
{
   /// <summary>
   ///   The revit family type which all created points should use.
   /// </summary>
   public string SelectedFamilyType { get; set; }

   /// <summary>
   ///   The rotation of created points.
   /// </summary>
   public double Rotation { get; set; }

   /// <summary>
   ///   All available family types, for which this plugin will build points.
   /// </summary>
   public ReadOnlyCollection<string> FamilyTypes { get; set; } = new System.Collections.Generic.List<string>().AsReadOnly();

   /// <summary>
   ///   The selected numbering prefix.
   /// </summary>
   public string SelectedPrefix { get; set; }

   /// <summary>
   ///   All available prefixes.
   /// </summary>
   public ReadOnlyCollection<string> Prefixes { get; set; } = Enumerable.Range(0, 26).Select(x => ((char) (65 + x)).ToString())
                                                                        .ToList()
                                                                        .AsReadOnly();

   /// <summary>
   ///   The number each point is shifted away from each other.
   /// </summary>
   public int ShiftNumber { get; set; }

   /// <summary>
   ///   The size of the symbol which should be visible for points in the 3D model.
   /// </summary>
   public double SymbolSize { get; set; } = 250;
}
