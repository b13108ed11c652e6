/*
 * Reorders the X and Y columns of the points grid when the page receives a SummaryViewModel, so
 * the column order follows that view model's SwappedXy flag.
 */
using System.Windows;
using System.Windows.Controls;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.ViewModels;
namespace Dratezo.McNext.RevitPlugin.Pages {
  /// <summary>
  /// Interaction logic for SummaryPage.xaml
  /// </summary>
  public partial class SummaryPage : UserControl {
    public SummaryPage() {
      this.InitializeComponent();
    }
    private void UserControlDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
      if (e.NewValue is not SummaryViewModel viewModel) return;
      if (viewModel.SwappedXy) {
        var columnX = this.dataGridPoints.Columns[1];
        // If column 1 is no longer X, the swap has already been done, so nothing moves.
        if (Properties.Resources.X != columnX.Header as string) return;

        // Removing column 1 and inserting it at index 2 swaps columns 1 and 2.
        _ = this.dataGridPoints.Columns.Remove(columnX);
        this.dataGridPoints.Columns.Insert(2, columnX);
      } else {
        var columnY = this.dataGridPoints.Columns[1];
        if (Properties.Resources.Y != columnY.Header as string) return;

        _ = this.dataGridPoints.Columns.Remove(columnY);
        this.dataGridPoints.Columns.Insert(2, columnY);
      }
    }
  }
}
