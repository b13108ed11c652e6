using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Dratezo.McNext.RevitPlugin.Utilities;
using Dratezo.Shared;

namespace Dratezo.McNext.RevitPlugin.Controls;

/// <summary>
///   Interaction logic for PointPreviewControl.xaml
/// </summary>
public partial class PointPreviewControl : UserControl
{
   public PointPreviewControl()
   {
      InitializeComponent();
   }
}

/// <summary>
///   The model behind the <see cref="PointPreviewControl" />.
/// </summary>
public class PointPreviewModel
{
   /// <summary>
   /// NextNumber is a plain value, and the model does not notify bound views when it changes.
   /// </summary>
   public int NextNumber { get; set; }

   /// <summary>
   /// Adding or removing points updates bound lists. Replacing the whole collection does not,
   /// because this model raises no property notifications.
   /// </summary>
   public ObservableCollection<PreviewPoint> Points { get; set; } = new ObservableCollection<PreviewPoint>();
}

/// <summary>
///   Preview model for a point which will be created.
/// </summary>
/// <remarks>
///   This model allows disconnecting the non-preview version from the UI. Changes to the preview model
///   will not affect the on-going process.
/// </remarks>
public abstract class PreviewPoint
{
   /// <summary>
   ///   X part of the point.
   /// </summary>
   public double X { get; set; }

   /// <summary>
   ///   Y part of the point.
   /// </summary>
   public double Y { get; set; }

   /// <summary>
   ///   Z part of the point.
   /// </summary>
   public double Z { get; set; }

   /// <summary>
   ///   X part of the point converted to the input unit.
   /// </summary>
   public double XInLocalUnit => UnitDisplayHelper.ScaleAndRound(LocalUnit, X, Rounding);

   /// <summary>
   ///   Y part of the point converted to the input unit.
   /// </summary>
   public double YInLocalUnit => UnitDisplayHelper.ScaleAndRound(LocalUnit, Y, Rounding);

   /// <summary>
   ///   Z part of the point converted to the input unit.
   /// </summary>
   public double ZInLocalUnit => UnitDisplayHelper.ScaleAndRound(LocalUnit, Z, RoundingHeights);

   /// <summary>
   ///   The number of the point.
   /// </summary>
   public string Number { get; set; }

   /// <summary>
   ///   The description of the point.
   /// </summary>
   public string Description { get; set; }

   /// <summary>
   ///   The unit this point is defined in.
   /// </summary>
   public UnitKind LocalUnit { get; set; }

   /// <summary>
   /// Rounding applies to X and Y in the local unit, and RoundingHeights applies to Z only. The
   /// LocalUnit values are recomputed on every read, but PreviewPoint raises no notifications, so
   /// edits made after binding are not shown.
   /// </summary>
   public int? Rounding { get; set; }
   public int? RoundingHeights { get; set; }
}

/// <inheritdoc />
public class PreviewPoint<T> : PreviewPoint
{
   /// <summary>
   ///   The element this preview is belonging to.
   /// </summary>
   public T OutputElement { get; set; }
}
