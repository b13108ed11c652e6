using System.Windows.Controls;

namespace Dratezo.McNext.RevitPlugin.Pages;

public partial class PropertiesPage : UserControl {
    // Constructors and Destructors
    #region Lifecycle

    public PropertiesPage() => InitializeComponent();

    #endregion
}
