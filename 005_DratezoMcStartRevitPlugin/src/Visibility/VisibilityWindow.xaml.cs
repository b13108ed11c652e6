namespace Dratezo.McStart.RevitPlugin.Visibility
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for VisibilityWindow.xaml
    /// </summary>
    public partial class VisibilityWindow : Window
    {
        /// <summary>
        /// This window has no logic of its own. VisibilityCommand sets its DataContext and shows it
        /// modally.
        /// </summary>
        public VisibilityWindow()
        {
            this.InitializeComponent();
        }
    }
}
