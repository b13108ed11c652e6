/*
 * Wraps the start-page model and exposes its description and subtext read-only, along with a large
 * image. The image is rebuilt from a pack URI that uses the executing assembly's name on every
 * read.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System;
using System.Reflection;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.Shared.MVVM;

namespace Dratezo.McNext.RevitPlugin.ViewModels
{
    public class StartPageViewModel : ViewModelBase<IStartPage>
    {
        public StartPageViewModel(IStartPage startPageModel)
        {
            this.Model = startPageModel;
        }

        public string StartPageDescription
        {
            get
            {
                return this.Model.StartPageDescription;
            }
        }

        public string StartPageSubtext
        {
            get
            {
                return this.Model.StartPageSubtext;
            }
        }

        public ImageSource WizardImageBig
        {
            get
            {
                var dynamicAssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                return new BitmapImage(new Uri($"pack://application:,,,/{dynamicAssemblyName};component/Images/WizardImageBig.png"));
            }
        }
    }
}
