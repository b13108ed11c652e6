using System.Windows.Controls;

namespace Dratezo.McNext.RevitPlugin.Pages;

public partial class SortOrderPage : UserControl {
    // Constructors and Destructors
    #region Lifecycle

    public SortOrderPage() => InitializeComponent();

    #endregion
}
