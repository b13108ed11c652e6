/*
 * A generic base that adds a small image property to ViewModelBase. Each read creates a new bitmap
 * from a pack URI that uses the executing assembly's run-time name.
 */
using System;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Dratezo.Shared.MVVM;

namespace Dratezo.McNext.RevitPlugin.ViewModels
{
    public class WizardViewModelBase<T> : ViewModelBase<T>
    {
        public ImageSource WizardImageSmall
        {
            get
            {
                var dynamicAssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                return new BitmapImage(new Uri($"pack://application:,,,/{dynamicAssemblyName};component/Images/WizardImageSmall.png"));
            }
        }
    }
}
