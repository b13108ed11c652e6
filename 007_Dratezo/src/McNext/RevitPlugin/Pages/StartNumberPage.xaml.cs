using System.Windows.Controls;

namespace Dratezo.McNext.RevitPlugin.Pages;

public partial class StartNumberPage : UserControl {
    // Constructors and Destructors
    #region Lifecycle

    public StartNumberPage() => InitializeComponent();

    #endregion
}
