using System.Windows.Controls;

namespace Dratezo.McNext.RevitPlugin.Pages;

public partial class PointSettingsPage : UserControl {
    // Constructors and Destructors
    #region Lifecycle

    public PointSettingsPage() => InitializeComponent();

    #endregion
}
