using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Controls;

namespace Dratezo.McNext.RevitPlugin.Controls;

/// <summary>
///   Interaction logic for TargetGroupControl.xaml
/// </summary>
public partial class TargetGroupControl : UserControl
{
   public TargetGroupControl()
   {
      DataContext = new TargetGroupModel();
      InitializeComponent();
   }
}

/// <summary>
///   UI model for the <see cref="TargetGroupControl" />.
/// </summary>
public class TargetGroupModel : INotifyPropertyChanged, IDataErrorInfo
{
   private string _newGroupName;
   private TargetGroupMethod _targetGroupMethod;

   /// <summary>
   ///   All existing group names.
   /// </summary>
   public ReadOnlyCollection<string> GroupNames { get; set; }

   /// <summary>
   ///   The select method of group.
   /// </summary>
   public TargetGroupMethod TargetGroupMethod
   {
      get => _targetGroupMethod;
      set
      {
         // Switching the method turns the duplicate-name check on or off, so CanContinue must be
         // re-read.
         if (value == _targetGroupMethod)
            return;
         _targetGroupMethod = value;
         OnPropertyChanged();
         OnPropertyChanged(nameof(CanContinue));
      }
   }

   /// <summary>
   ///   The selected group name if user wants to use existing group.
   /// </summary>
   public string SelectedGroupName { get; set; }

   /// <summary>
   ///   New group name if user creates a new group.
   /// </summary>
   public string NewGroupName
   {
      get => _newGroupName;
      set
      {
         // Each edit of the name can create or clear a duplicate, so CanContinue is refreshed as
         // well.
         if (value == _newGroupName)
            return;
         _newGroupName = value;
         OnPropertyChanged();
         OnPropertyChanged(nameof(CanContinue));
      }
   }

   /// <summary>
   /// True when Error is null or blank, which holds unless a new group name is blank or duplicates
   /// an existing one.
   /// </summary>
   public bool CanContinue => string.IsNullOrWhiteSpace(Error);

   #region INotifyPropertyChanged Implementation

   /// <inheritdoc />
   public event PropertyChangedEventHandler PropertyChanged;

   protected virtual void OnPropertyChanged([CallerMemberName]
                                            string propertyName = null)
   {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
   }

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

   #region IDataErrorInfo Implementation

   public string this[string columnName]
   {
      get
      {
         // Only the new group name is validated, and only in create mode. Contains uses default
         // string equality, so "Group1" and "group1" count as different. A null GroupNames reports
         // no duplicate.
         if (columnName == nameof(NewGroupName) && TargetGroupMethod == TargetGroupMethod.CreateNewGroup)
         {
            if (string.IsNullOrWhiteSpace(NewGroupName))
            {
               return Properties.Resources.GroupNull;
            }

            bool groupExists = GroupNames?.Contains(NewGroupName) ?? false;

            if (groupExists)
            {
               return "Group already exists";
            }
         }

         return null;
      }
   }

   public string Error
   {
      get
      {
         // Collects per-property messages, e.g. "NewGroupName : Group already exists" followed by
         // a line break. Returns null when none apply.
         var errors = new StringBuilder();
         var newGroupNameError = this[nameof(NewGroupName)];

         if (!string.IsNullOrWhiteSpace(newGroupNameError))
         {
            errors.AppendLine($"{nameof(NewGroupName)} : {newGroupNameError}");
         }

         return errors.Length == 0
                   ? null
                   : errors.ToString();
      }
   }

   #endregion
}
