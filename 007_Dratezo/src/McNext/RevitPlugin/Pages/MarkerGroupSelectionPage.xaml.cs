using System.Windows.Controls;

namespace Dratezo.McNext.RevitPlugin.Pages;

public partial class MarkerGroupSelectionPage : UserControl {
    // Constructors and Destructors
    #region Lifecycle

    public MarkerGroupSelectionPage() => InitializeComponent();

    #endregion
}
