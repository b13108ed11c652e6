/*
 * View model for the plugin settings dialog, wrapping a SettingModel. Most setters write through
 * to the model, raise change notifications, and add or clear validation errors. Group and symbol
 * lists are exposed as observable copies for binding. The groups copy stays in step with
 * Model.Groups through two CollectionChanged handlers: one mirrors additions into the model, and
 * the other moves the current Group selection to the changed position. The constructor makes sure
 * a current group exists and picks a default symbol. Two commands add a uniquely named group and
 * raise the current group's start number to the highest in use.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;
using Dratezo.Shared.Settings;
using PointGroup = Dratezo.Shared.Points.PointGroup;
using Symbol = Dratezo.Shared.Points.Symbol;

namespace Dratezo.McNext.RevitPlugin.Settings
{
    public class SettingViewModel : SettingsViewModelBase<SettingModel>, IPointGroupViewModel, ISymbolViewModel
    {
        /// <summary>
        /// Bindable copy of Model.Groups. The handler below copies additions back into the model.
        /// </summary>
        private readonly ObservableCollection<PointGroup> groups;
        private string groupToAdd = string.Empty;
        private readonly ObservableCollection<Symbol> symbols;

        public SettingViewModel(Document document, RevitApplication revitApplication) : base(
            document,
            new SettingModel(document, revitApplication))
        {
            groups = new ObservableCollection<PointGroup>(Model.Groups);
            symbols = new ObservableCollection<Symbol>(revitApplication.BuiltInSymbols);

            groups.CollectionChanged +=
                (sender, e) =>
                {
                    // Only Add actions reach Model.Groups. Removals, moves and replacements made
                    // through this collection leave the model list as it was.
                    if (e.Action == NotifyCollectionChangedAction.Add)
                    {
                        Model.Groups.AddRange(e.NewItems.Cast<PointGroup>());
                    }
                };
            
            // After an add, the group at the new index becomes current. Otherwise the old index is
            // used: removing index 1 of 4 leaves Count 3 and selects groups[1], the item that
            // moved into that slot. Removing index 3 of 4 leaves Count 3, and because 3 is not
            // below 3, Group is left unchanged.
            groups.CollectionChanged += (sender, args) =>
                                        {
                                            if (groups.Count > 0)
                                            {
                                                if (args.NewStartingIndex >= 0 && args.NewStartingIndex < groups.Count)
                                                {
                                                    Group = groups[args.NewStartingIndex];
                                                }
                                                else if (args.OldStartingIndex < groups.Count)
                                                {
                                                    Group = groups[args.OldStartingIndex];
                                                }
                                            }
                                        };

            // If the model has no current group, the first listed group is used. With no groups at
            // all, "Group1" starting at 1 is created. Adding it fires both handlers above, so it
            // also lands in Model.Groups and is selected.
            if (Group == null)
            {
                if (Groups.Any())
                {
                    Group = Groups.First();
                }
                else
                {
                    Group = new PointGroup("Group1", 1);
                    Groups.Add(Group);
                }
            }
            
            // An ArgumentNullException while choosing the default symbol is swallowed, leaving
            // Symbol as it was.
            try
            {
                if (Symbol == null)
                {
                    Symbol = Symbols.FirstOrDefault();
                }
            }
            catch (ArgumentNullException) { }
            
            AddGroupCommand = new DelegateCommand(
                x =>
                {
                    // Assigning the field's own value through the property only raises a
                    // GroupToAdd change notification.
                    GroupToAdd = groupToAdd;
                    var group = new PointGroup(GroupToAdd, 1);
                    Groups.Add(group);
                    GroupToAdd = string.Empty;
                    // The new group has been added, so the selection handler has already made it
                    // current. It then takes the highest StartId of all groups, itself included.
                    // For example, existing starts of 1 and 250 give the new group 250.
                    group.StartId = Groups.Select(y => y.StartId).Max();
                    OnPropertyChanged("StartId");
                },
                x => !string.IsNullOrWhiteSpace(GroupToAdd) && !Groups.Any(y => y.Name.ToLower() == GroupToAdd.ToLower()));
            HighestNumberCommand = new DelegateCommand(
                x =>
                {
                    // The current group takes the highest start number among all groups. For
                    // example, starts of 1, 40 and 120 set it to 120.
                    Model.Group.StartId = Groups.Select(y => y.StartId).Max();
                    OnPropertyChanged("StartId");
                },
                x => Groups.Any() && Group != null);
        }

        public ICommand HighestNumberCommand { get; private set; }

        public string Description
        {
            get => Model.Description;
            set
            {
                Model.Description = value;
                // Storing a new value clears any recorded validation error for Description. No
                // change notification is raised here.
                RemoveModelError("Description");
            }
        }

        public string Prefix
        {
            get => Model.Prefix;

            set
            {
                Model.Prefix = value;
                RemoveModelError("Prefix");
                OnPropertyChanged("Prefix");
            }
        }

        public string Rotation
        {
            // Rotation is shown and parsed with the current UI culture, so under a culture using a
            // comma separator, "12,5" reads as 12.5.
            get => Model.Rotation.ToString(CultureInfo.CurrentUICulture);
            set
            {
                try
                {
                    // On null, badly formatted or overflowing input, the model keeps its previous
                    // rotation and an error is recorded for the property. The exception is then
                    // rethrown with the resource message. An overflow surfaces as
                    // ArgumentOutOfRangeException.
                    Model.Rotation = double.Parse(value, CultureInfo.CurrentUICulture);
                    RemoveModelError("Rotation");
                    OnPropertyChanged("Rotation");
                }
                catch (ArgumentNullException ex)
                {
                    AddModelError("Rotation", Properties.Resources.RotationNull);
                    throw new ArgumentNullException(Properties.Resources.RotationNull, ex);
                }
                catch (FormatException ex)
                {
                    AddModelError("Rotation", Properties.Resources.RotationFormat);
                    throw new FormatException(Properties.Resources.RotationFormat, ex);
                }
                catch (OverflowException ex)
                {
                    AddModelError("Rotation", Properties.Resources.RotationOutOfRange);
                    throw new ArgumentOutOfRangeException(Properties.Resources.RotationOutOfRange, ex);
                }
            }
        }

        /// <summary>
        /// Each read builds a new BitmapImage from a pack URI inside the executing assembly, so
        /// every read loads the image again.
        /// </summary>
        public ImageSource SettingsDlgHighestNumber =>
            new BitmapImage(
                new Uri(
                    string.Format(
                        "pack://application:,,,/{0};component/Images/SettingsDlg_HighestNumber.png",
                        Assembly.GetExecutingAssembly().GetName().Name)));

        public ImageSource SettingsDlgCurrentGroup =>
            new BitmapImage(
                new Uri(
                    string.Format(
                        "pack://application:,,,/{0};component/Images/SettingsDlg_CurrentGroup.png",
                        Assembly.GetExecutingAssembly().GetName().Name)));

        public ImageSource SettingsDlgDrawingUnits =>
            new BitmapImage(
                new Uri(
                    string.Format(
                        "pack://application:,,,/{0};component/Images/SettingsDlg_DrawingUnits.png",
                        Assembly.GetExecutingAssembly().GetName().Name)));

        /// <summary>
        /// Matches the HighestNumberCommand condition: a start number can only be edited when a
        /// group is selected.
        /// </summary>
        public bool StartIdEnabled
        {
            get { return Groups.Any() && Group != null; }
        }

        public ICommand AddGroupCommand { get; }

        public PointGroup Group
        {
            get => Model.Group;
            set
            {
                // StartId is raised as well, because the start number shown belongs to the
                // selected group.
                Model.Group = value;
                OnPropertyChanged("Group");
                OnPropertyChanged("StartId");
            }
        }

        public string GroupToAdd
        {
            get => groupToAdd;
            set
            {
                groupToAdd = value;
                OnPropertyChanged("GroupToAdd");
            }
        }

        public ObservableCollection<PointGroup> Groups => groups;

        public Symbol Symbol
        {
            get => Model.Symbol;
            set
            {
                Model.Symbol = value;
                OnPropertyChanged("Symbol");
            }
        }

        public ObservableCollection<Symbol> Symbols => symbols;
    }
}
