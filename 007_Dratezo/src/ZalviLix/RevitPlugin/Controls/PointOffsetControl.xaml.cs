using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Dratezo.McNext.RevitPlugin.Properties;

namespace Dratezo.McNext.RevitPlugin.Controls;

/// <summary>
///   Interaction logic for PointOffsetControl.xaml
/// </summary>
public partial class PointOffsetControl : UserControl
{
   public PointOffsetControl()
   {
      // The model is assigned before InitializeComponent so bindings created while the XAML loads
      // resolve against it. Each control instance gets its own model.
      DataContext = new PointModifiersModel();
      InitializeComponent();
   }
}

/// <summary>
///   The model for this control.
/// </summary>
public class PointModifiersModel : INotifyPropertyChanged
{
   /// <summary>
   /// All fields start at their defaults: shifting is off, offsets are 0 and ShiftZType holds the
   /// enum's default value.
   /// </summary>
   private bool _enableShiftInGeneral;
   private bool _enableShiftX;
   private double _shiftX;

   private bool _enableShiftY;
   private double _shiftY;

   private bool _enableShiftZ;
   private double _shiftZ;
   private ZShiftType _shiftZType;

   /// <summary>
   ///   Property to enable shifting points in general.
   /// </summary>
   public bool EnableShiftInGeneral
   {
      get => _enableShiftInGeneral;

      set
      {
         // ShiftVisibility is derived from this flag and has no setter, so its bindings must be
         // told whenever the flag changes.
         if (value == _enableShiftInGeneral)
            return;
         if (SetField(ref _enableShiftInGeneral, value))
            OnPropertyChanged(nameof(ShiftVisibility));
         OnPropertyChanged();
         OnPropertyChanged(nameof(ShiftVisibility));
      }
   }

   /// <summary>
   ///   Property indicating if user wants to shift points in the north direction in model space.
   /// </summary>
   public bool EnableShiftX
   {
      get => _enableShiftX;
      set => SetField(ref _enableShiftX, value);
   }

   /// <summary>
   ///   The x value to shift towards north if confirmed by user
   /// </summary>
   public double ShiftX
   {
      get => _shiftX;
      set => SetField(ref _shiftX, value);
   }

   /// <summary>
   ///   Property indicating if user wants to shift points in the east direction in model space.
   /// </summary>
   public bool EnableShiftY
   {
      get => _enableShiftY;
      set => SetField(ref _enableShiftY, value);
   }

   /// <summary>
   ///   The y value to shift towards east if confirmed by user
   /// </summary>
   public double ShiftY
   {
      get => _shiftY;
      set => SetField(ref _shiftY, value);
   }

   /// <summary>
   ///   Property indicating if user wants to shift points in the up direction in model space.
   /// </summary>
   public bool EnableShiftZ
   {
      get => _enableShiftZ;
      set => SetField(ref _enableShiftZ, value);
   }

   /// <summary>
   ///   The z value to shift upwards if confirmed by user
   /// </summary>
   public double ShiftZ
   {
      get => _shiftZ;
      set => SetField(ref _shiftZ, value);
   }

   /// <summary>
   ///   The type of shift that should be applied if the user confirms.
   /// </summary>
   public ZShiftType ShiftZType
   {
      get => _shiftZType;
      set => SetField(ref _shiftZType, value);
   }

   /// <summary>
   ///   Helper property to enable UI element visibility.
   /// </summary>
   public System.Windows.Visibility ShiftVisibility => EnableShiftInGeneral ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

   #region INotifyPropertyChanged Implementation

   /// <inheritdoc />
   public event PropertyChangedEventHandler PropertyChanged;

   protected virtual void OnPropertyChanged([CallerMemberName]
                                            string propertyName = null)
   {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
   }

   /// <summary>
   /// Returns false and raises nothing when the values are equal under the default comparer, e.g.
   /// setting ShiftX from 1.5 to 1.5.
   /// </summary>
   protected bool SetField<T>(        ref T field, T value, [CallerMemberName]
                              string propertyName = null)
   {
      if (EqualityComparer<T>.Default.Equals(field, value))
         return false;
      field = value;
      OnPropertyChanged(propertyName);
      return true;
   }

   #endregion
}

/// <summary>
///   Converter for getting a nice name for displayed point settings.
///   The axis, which is shifted.
/// </summary>
public class ZShiftTypeNameConverter : IValueConverter
{
   public object Convert(      object value,
                               Type targetType,
                               object parameter,
                               System.Globalization.CultureInfo culture)
   {
      // Anything that is not a ZShiftType, including null, yields an empty name.
      var zShiftType = value as ZShiftType?;

      if (zShiftType == null)
         return "";

      switch (zShiftType.Value)
      {
         case ZShiftType.Relative:
            return Resources.ZShiftRelative;

         case ZShiftType.Fixed:
            return Resources.ZShiftFixed;

         // A value outside the enum's named members throws rather than showing a blank.
         default:
            throw new ArgumentOutOfRangeException(nameof(zShiftType), zShiftType, null);
      }
   }

   public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
   {
      // This cast throws InvalidCastException if the bound value is not a string.
      var input = (string) value;

      // Only the current localized resource texts map back to a value. Any other text, including
      // null, throws.
      if (input == Resources.ZShiftRelative)
      {
         return ZShiftType.Relative;
      }

      if (input == Resources.ZShiftFixed)
      {
         return ZShiftType.Fixed;
      }

      throw new ArgumentOutOfRangeException(nameof(value), value, null);
   }
}
