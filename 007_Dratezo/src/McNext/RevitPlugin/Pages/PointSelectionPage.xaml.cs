using System.Windows.Controls;

namespace Dratezo.McNext.RevitPlugin.Pages;

public partial class PointSelectionPage : UserControl {
    // Constructors and Destructors
    #region Lifecycle

    public PointSelectionPage() => InitializeComponent();

    #endregion
}
