/*
 * Holds only the constructor, which loads the control's XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Dratezo.McNext.RevitPlugin.Pages
{
    /// <summary>
    /// Interaction logic for MarkerGroupSelectionPage.xaml
    /// </summary>
    public partial class MarkerGroupSelectionPage : UserControl
    {
        public MarkerGroupSelectionPage()
        {
            InitializeComponent();
        }
    }
}
