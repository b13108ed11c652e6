/*
 * Backs a page where the user chooses how the model's points are ordered, then renumbers them.
 * Each boolean property acts as one radio option. Setting it true writes the matching
 * PointSortOrder into the model; setting it false changes nothing, but still raises a change
 * notice. SortCommand reads the chosen order and sorts by Z first, then by X and Y in the chosen
 * directions, comparing rounded coordinates. It then assigns consecutive numbers starting at the
 * model's StartNumber. The constructor also picks the NoneDescription text from the sort option it
 * is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.ViewModels;

namespace Dratezo.McNext.RevitPlugin.ViewModels
{
    public class SortOrderViewModel : PageViewModelBase<ISortOrder>
    {
        public SortOrderViewModel(ISortOrder model, int epsilonXy, int epsilonZ, SortOption sortOption, SettingModel settings) : base(model)
        {
            this.SortCommand = new DelegateCommand(commandData =>
            {
                // Stays false when no branch produced an ordering, and the command then returns
                // without touching the points or their numbers.
                var sortAll = false;
                IEnumerable<Point> sorted = null;
                switch (model.SortOrder)
                {
                    case PointSortOrder.Zxy:
                        // Keys are rounded before comparison, so coordinates that differ only
                        // beyond epsilonZ or epsilonXy decimals compare equal and the next key
                        // decides. Example with epsilonZ 2: Z values 3.004 and 2.996 both round to
                        // 3.00, so they count as one level and X orders them. Exact ties keep
                        // their input order, because OrderBy is stable.
                        sorted = this.Model.Points.OrderBy(x => Math.Round(x.Z, epsilonZ, MidpointRounding.AwayFromZero)).ThenBy(x => Math.Round(x.X, epsilonXy, MidpointRounding.AwayFromZero)).ThenBy(x => Math.Round(x.Y, epsilonXy, MidpointRounding.AwayFromZero));
                        sortAll = true;
                        break;
                    case PointSortOrder.Zyx:
                        sorted = this.Model.Points.OrderBy(x => Math.Round(x.Z, epsilonZ, MidpointRounding.AwayFromZero)).ThenBy(x => Math.Round(x.Y, epsilonXy, MidpointRounding.AwayFromZero)).ThenBy(x => Math.Round(x.X, epsilonXy, MidpointRounding.AwayFromZero));
                        sortAll = true;
                        break;
                    case PointSortOrder.ZXdescYdesc:
                        // Z stays ascending; only the X and Y tie-breakers run in descending
                        // order.
                        sorted = this.Model.Points.OrderBy(x => Math.Round(x.Z, epsilonZ, MidpointRounding.AwayFromZero)).ThenByDescending(x => Math.Round(x.X, epsilonXy, MidpointRounding.AwayFromZero)).ThenByDescending(x => Math.Round(x.Y, epsilonXy, MidpointRounding.AwayFromZero));
                        sortAll = true;
                        break;
                    case PointSortOrder.ZYdescXdesc:
                        sorted = this.Model.Points.OrderBy(x => Math.Round(x.Z, epsilonZ, MidpointRounding.AwayFromZero)).ThenByDescending(x => Math.Round(x.Y, epsilonXy, MidpointRounding.AwayFromZero)).ThenByDescending(x => Math.Round(x.X, epsilonXy, MidpointRounding.AwayFromZero));
                        sortAll = true;
                        break;
                    // Covers CreationOrder and any other order value. Only with SortOption.None
                    // are the points renumbered in their current order; any other option leaves
                    // the command with nothing to do.
                    default:
                        if (sortOption == SortOption.None)
                        {
                            sorted = this.Model.Points;
                            sortAll = true;
                        }
                        break;
                }

                if (!sortAll)
                {
                    return;
                }

                // Numbers run from StartNumber up by one per point. Example: StartNumber 7 with
                // three points gives "7", "8" and "9". ToList runs the lambda at once, so the
                // numbers are set while the new list is built.
                var pointNumber = this.Model.StartNumber;
                this.Model.Points = sorted.Select(x => { x.Number = (pointNumber++).ToString(); return x; }).ToList();
            });

            // Selects the label text for the non-route option. An option other than the two listed
            // leaves NoneDescription null.
            switch (sortOption)
            {
                case SortOption.None:
                    this.NoneDescription = Resources.NoRoute;
                    break;
                case SortOption.UseGrid:
                    this.NoneDescription = Resources.UseGrid;
                    break;
            }
        }

        public bool CreationOrder
        {
            get
            {
                return this.Model.SortOrder == PointSortOrder.CreationOrder;
            }
            set
            {
                // A false value, such as the one sent when a radio button is unchecked, leaves the
                // order chosen through another option in place.
                if (value)
                {
                    this.Model.SortOrder = PointSortOrder.CreationOrder;
                }
                this.OnPropertyChanged("CreationOrder");
            }
        }

        public string NoneDescription
        {
            get;
            private set;
        }

        public ImageSource Route1Image
        {
            get
            {
                // Every read builds a new BitmapImage from a pack URI that uses the executing
                // assembly's run-time name. The other route images follow the same pattern.
                var dynamicAssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                return new BitmapImage(new Uri($"pack://application:,,,/{dynamicAssemblyName};component/Images/Route1.png"));
            }
        }

        public ImageSource Route2Image
        {
            get
            {
                var dynamicAssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                return new BitmapImage(new Uri($"pack://application:,,,/{dynamicAssemblyName};component/Images/Route2.png"));
            }
        }

        public ImageSource Route3Image
        {
            get
            {
                var dynamicAssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                return new BitmapImage(new Uri($"pack://application:,,,/{dynamicAssemblyName};component/Images/Route3.png"));
            }
        }

        public ImageSource Route4Image
        {
            get
            {
                var dynamicAssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                return new BitmapImage(new Uri($"pack://application:,,,/{dynamicAssemblyName};component/Images/Route4.png"));
            }
        }

        public ICommand SortCommand { get; private set; }
        
        public bool Zxy
        {
            get
            {
                return this.Model.SortOrder == PointSortOrder.Zxy;
            }
            set
            {
                if (value)
                {
                    this.Model.SortOrder = PointSortOrder.Zxy;
                }
                this.OnPropertyChanged("Zxy");
            }
        }

        public bool ZXdescYdesc
        {
            get
            {
                return this.Model.SortOrder == PointSortOrder.ZXdescYdesc;
            }
            set
            {
                if (value)
                {
                    this.Model.SortOrder = PointSortOrder.ZXdescYdesc;
                }
                this.OnPropertyChanged("ZXdescYdesc");
            }
        }

        public bool Zyx
        {
            get
            {
                return this.Model.SortOrder == PointSortOrder.Zyx;
            }
            set
            {
                if (value)
                {
                    this.Model.SortOrder = PointSortOrder.Zyx;
                }
                this.OnPropertyChanged("Zyx");
            }
        }

        public bool ZYdescXdesc
        {
            get
            {
                return this.Model.SortOrder == PointSortOrder.ZYdescXdesc;
            }
            set
            {
                if (value)
                {
                    this.Model.SortOrder = PointSortOrder.ZYdescXdesc;
                }
                this.OnPropertyChanged("ZYdescXdesc");
            }
        }
    }
}
