/*
 * Code-behind for the automatic geometry wizard: it takes its view model as DataContext and turns
 * wizard page commits into view model refreshes, saving or closing. Committing the geometry choice
 * in origin mode refreshes elevations and naming, then jumps straight to the destination page.
 */
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.Shared;
using Dratezo.Wizard;
using DataGrid = System.Windows.Controls.DataGrid;
using WizardPage = Dratezo.Wizard.WizardPage;

namespace Dratezo.McNext.RevitPlugin.AutoGeometry;

public partial class AutoGeometryWizardWindow : Window
{
    /// <summary>
    /// Casts DataContext back to the view model, so it relies on the constructor's assignment.
    /// </summary>
    private AutoGeometryViewModel ViewModel => (AutoGeometryViewModel) DataContext;
    public AutoGeometryWizardWindow(AutoGeometryViewModel viewModel)  {
        DataContext = viewModel;
        InitializeComponent();
    }

    private void WizardCancelled(object sender, RoutedEventArgs e)  {
        DialogResult = false;
        Close();
    }
    
    private void WizardFinished(object sender, RoutedEventArgs e)  {
        ViewModel.SaveCommand.Execute(this);
    }

    private void GeometryOptions_OnCommit(object sender, CommitRoutedEventArgs e)  {
        ViewModel.UpdateElevations();
        ViewModel.UpdateNaming();
    }

    private void OnCommit_PointOffset(object sender, CommitRoutedEventArgs e)  {
        ViewModel.UpdatePreview();
    }

    private void Finished_OnCommit(object sender, CommitRoutedEventArgs e) {
        // Reports success to the caller that opened this window as a dialog.
        DialogResult = true;
        Close();
    }
    
    private void GeometryChoice_OnCommit(object sender, CommitRoutedEventArgs e) {
        if (ViewModel.GeometryOptions.Mode == GeometryMode.Origin)  {
            ViewModel.UpdateElevations();
            ViewModel.UpdateNaming();

            // Overrides the wizard's next page; other modes follow the default page order.
            e.NextPageKey = "destinationWizardPage";
        }
    }
}
