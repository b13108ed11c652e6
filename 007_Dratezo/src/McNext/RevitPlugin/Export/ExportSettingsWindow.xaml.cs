using System.Windows;

namespace Dratezo.McNext.RevitPlugin.Export;
/// <summary>
/// Interaction logic for ExportSettingsWindow.xaml
/// </summary>
public partial class ExportSettingsWindow : Window
{
    public ExportSettingsWindow()
    {
        InitializeComponent();
    }

    void Cancel_OnClick(object sender, RoutedEventArgs e)
    {
        // ShowDialog returns false, so the caller treats the dialog as cancelled.
        DialogResult = false;
        Close();
    }

    void Ok_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }
}
