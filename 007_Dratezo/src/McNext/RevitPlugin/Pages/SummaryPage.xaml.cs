/*
 * Orders the summary grid's X and Y columns by the summary view model's swapped flag whenever the
 * data context changes; the header check at index 1 means a repeat call leaves an already ordered
 * grid as it is.
 */
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.ViewModels;

using System.Windows;
using System.Windows.Controls;

namespace Dratezo.McNext.RevitPlugin.Pages;

public partial class SummaryPage : UserControl {
    // Constructors and Destructors
    #region Lifecycle

    public SummaryPage() => InitializeComponent();


    #endregion

    // Methods
    #region

    private void UserControlDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
        if (e.NewValue is not SummaryViewModel viewModel) {
            return;
        }

        if (viewModel.SwappedXy) {
            DataGridColumn column = dataGridPoints.Columns[1];

            if (Dratezo.McNext.RevitPlugin.Properties.Resources.X.Equals(column.Header)) {
                dataGridPoints.Columns.Remove(column);
                // Removing first shifts later columns down one, so inserting at 2 puts the moved
                // column after its neighbour: headers A, X, Y become A, Y, X.
                dataGridPoints.Columns.Insert(2, column);
            }
        }
        else {
            DataGridColumn column = dataGridPoints.Columns[1];

            if (Dratezo.McNext.RevitPlugin.Properties.Resources.Y.Equals(column.Header)) {
                dataGridPoints.Columns.Remove(column);
                dataGridPoints.Columns.Insert(2, column);
            }
        }
    }

    #endregion
}
