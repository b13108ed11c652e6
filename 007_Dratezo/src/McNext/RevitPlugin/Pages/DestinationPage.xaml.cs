/*
 * Code-behind for a WPF user control. Its only logic is loading the XAML layout in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Dratezo.Shared.Points;
using Dratezo.McNext.RevitPlugin.ViewModels;
using Dratezo.McNext.RevitPlugin.Properties;

namespace Dratezo.McNext.RevitPlugin.Pages
{
    public partial class DestinationPage : UserControl
    {
        public DestinationPage()
        {
            InitializeComponent();
        }
    }
}
