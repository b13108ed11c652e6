using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Dratezo.McNext.RevitPlugin.Controls;

/// <summary>
///   A list view model with check box support.
/// </summary>
public class SelectModel : INotifyPropertyChanged
{
   /// <summary>
   ///   All items in this view model.
   /// </summary>
   public ObservableCollection<Item> Items { get; } = new ObservableCollection<Item>();

   /// <summary>
   /// Hooks each added item so a change to its Checked state refreshes AllSelected. Removed items
   /// are unhooked so they stop raising it.
   /// </summary>
   public SelectModel()
   {
      Items.CollectionChanged += (sender, e) =>
      {
         if (e.NewItems != null)
            foreach (INotifyPropertyChanged item in e.NewItems.OfType<INotifyPropertyChanged>())
               item.PropertyChanged += OnListItemPropertyChanged;
         if (e.OldItems != null)
            foreach (INotifyPropertyChanged item in e.OldItems.OfType<INotifyPropertyChanged>())
               item.PropertyChanged -= OnListItemPropertyChanged;
      };
   }

   /// <summary>
   /// Any property change on an item re-evaluates the tri-state. Only Checked raises notifications
   /// on Item.
   /// </summary>
   private void OnListItemPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
   {
      OnPropertyChanged(nameof(AllSelected));
   }

   /// <summary>
   /// Tri-state: null when items are mixed, true when all are checked, false when none are checked
   /// or the list is empty.
   /// </summary>
   public bool? AllSelected
   {
      get
      {
         var any = Items.Any(x => x.Checked);
         var anyNot = Items.Any(x => !x.Checked);

         if (any && anyNot)
            return null;

         if (any)
            return true;

         return false;
      }
      set
      {
         // A null assignment, such as an indeterminate check box state, leaves every item
         // unchanged.
         if (!value.HasValue)
            return;

         // Each item's change already raises AllSelected through its handler. The calls after the
         // loop raise it once more, including when the list is empty.
         foreach (var item in Items)
         {
            item.Checked = value.Value;
         }

         OnPropertyChanged();
         OnPropertyChanged(nameof(Items));
      }
   }

   #region INotifyPropertyChanged Implementation

   /// <inheritdoc />
   public event PropertyChangedEventHandler PropertyChanged;

   /// <inheritdoc />
   protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
   {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
   }

   protected bool SetField<T>(        ref T field, T value, [CallerMemberName] string propertyName = null)
   {
      if (EqualityComparer<T>.Default.Equals(field, value))
         return false;
      field = value;
      OnPropertyChanged(propertyName);
      return true;
   }

   #endregion

   /// <summary>
   ///   A single item wrapper providing basic functionality for the whole lists capabilities.
   /// </summary>
   public class Item : INotifyPropertyChanged
   {
      private bool _checked;

      /// <summary>
      ///   The name as shown internally.
      /// </summary>
      public string DisplayName { get; set; }

      /// <summary>
      ///   A tag for this item. Exists for convenience and avoiding unnecessary mapping functionality.
      /// </summary>
      public object Tag { get; set; }

      /// <summary>
      ///   Checked if this item should be part of what happens.
      /// </summary>
      public bool Checked
      {
         get => _checked;
         set => SetField(ref _checked, value);
      }

      #region INotifyPropertyChanged Implementation

      /// <inheritdoc />
      public event PropertyChangedEventHandler PropertyChanged;

      protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }

      protected bool SetField<T>(        ref T field, T value, [CallerMemberName] string propertyName = null)
      {
         if (EqualityComparer<T>.Default.Equals(field, value))
            return false;
         field = value;
         OnPropertyChanged(propertyName);
         return true;
      }

      #endregion
   }
}
