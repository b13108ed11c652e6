using System.Windows.Controls;

namespace Dratezo.McNext.RevitPlugin.Pages;

public partial class SimplePointSettingsPage : UserControl {
    // Constructors and Destructors
    #region Lifecycle

    public SimplePointSettingsPage() => InitializeComponent();

    #endregion
}
