using System.Windows.Controls;

namespace Dratezo.McNext.RevitPlugin.Pages;

public partial class StartPage : UserControl {
    // Constructors and Destructors
    #region Lifecycle

    public StartPage() => InitializeComponent();

    #endregion
}
