/*
 * Exposes a finish page model's description and subtext to a WPF view and supplies the large
 * wizard image, which is loaded from a pack URI built from the running assembly's name.
 */
using System;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.Shared.MVVM;

namespace Dratezo.McNext.RevitPlugin.ViewModels
{
    public class FinishPageViewModel : ViewModelBase<IFinishPage>
    {
        public FinishPageViewModel(IFinishPage finishPageModel)
        {
            Model = finishPageModel;
        }

        public string FinishPageDescription
        {
            get { return Model.FinishPageDescription; }
        }

        public string FinishPageSubtext
        {
            get { return Model.FinishPageSubtext; }
        }

        public ImageSource WizardImageBig
        {
            get
            {
                // The assembly name is read at run time, so the URI resolves
                // Images/WizardImageBig.png inside whichever assembly holds this class; every read
                // of the property builds a new BitmapImage.
                var uri = new Uri(string.Format("pack://application:,,,/{0};component/Images/WizardImageBig.png", Assembly.GetExecutingAssembly().GetName().Name));
                return new BitmapImage(uri);
            }
        }
    }
}
