using System.Windows.Controls;

namespace Dratezo.McNext.RevitPlugin.Pages;

public partial class SelectGroupPage : UserControl {
    // Constructors and Destructors
    #region Lifecycle

    public SelectGroupPage() => InitializeComponent();

    #endregion
}
