using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Dratezo.McNext.RevitPlugin.Controls;
using Dratezo.Shared.Export;

namespace Dratezo.McNext.RevitPlugin.Export;
/// <summary>
/// Interaction logic for ExportSettingsWindow.xaml
/// </summary>
public partial class ExportSettingsWindow : Window
{
    /// <summary>
    /// Lists every point group, the ignored ones unchecked. An ignored name that no group has any
    /// more stays in the list, so it is kept.
    /// </summary>
    public ExportSettingsWindow(ExportSettingsModel exportSettings, IEnumerable<string> pointGroups)
    {
        foreach (var name in pointGroups.Union(exportSettings.IgnoredGroups).OrderBy(x => x))
        {
            PointGroups.Items.Add(new SelectModel.Item { DisplayName = name, Checked = !exportSettings.IgnoredGroups.Contains(name) });
        }

        DataContext = exportSettings;
        InitializeComponent();
    }

    /// <summary>
    /// Export on (checked) or off of each point group.
    /// </summary>
    public SelectModel PointGroups { get; } = new SelectModel();

    void Cancel_OnClick(object sender, RoutedEventArgs e)
    {
        // ShowDialog returns false, so the caller treats the dialog as cancelled.
        DialogResult = false;
        Close();
    }

    void Ok_OnClick(object sender, RoutedEventArgs e)
    {
        // The unchecked groups are the ones the export leaves out.
        ((ExportSettingsModel)DataContext).IgnoredGroups = PointGroups.Items.Where(x => !x.Checked).Select(x => x.DisplayName).ToList();
        DialogResult = true;
        Close();
    }
}
