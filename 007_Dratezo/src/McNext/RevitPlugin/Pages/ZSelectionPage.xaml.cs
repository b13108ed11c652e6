using System.Windows.Controls;

namespace Dratezo.McNext.RevitPlugin.Pages;

public partial class ZSelectionPage : UserControl {
    // Constructors and Destructors
    #region Lifecycle

    public ZSelectionPage() => InitializeComponent();

    #endregion
}
