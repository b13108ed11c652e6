/*
 * Code-behind for a WPF user control that only loads its XAML layout when constructed.
 */
using System.Windows.Controls;

namespace Dratezo.McNext.RevitPlugin.Pages
{
    public partial class FinishPage : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FinishPage()
        {
            InitializeComponent();
        }

    }
}
