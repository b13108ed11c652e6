using System.Windows;

namespace Dratezo.McNext.RevitPlugin.Settings
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// This window has no logic of its own. SettingsCommand sets its DataContext and shows it
        /// modally.
        /// </summary>
        public SettingsWindow()
        {
            InitializeComponent();
        }
    }
}
