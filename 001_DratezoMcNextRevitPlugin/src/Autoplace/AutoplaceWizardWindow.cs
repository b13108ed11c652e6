/*
 * Code-behind for a WPF wizard window that passes page events to its view model. Each page commit
 * runs that page's action and then gives the model's current Points to the next page's
 * UpdateUndoStepSource, so that page records the state it starts from. The Z-selection page picks
 * the next page at runtime, and cancel and finish map to the close and save commands.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AvalonWizard;
using Dratezo.McNext.RevitPlugin.Markers;
using Dratezo.McNext.RevitPlugin.Pages;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
using System.Windows;
using System.Windows.Controls;

namespace Dratezo.McNext.RevitPlugin.Autoplace
{
  /// <summary>Interaction logic for AutoplaceWizardWindow.xaml</summary>
  public partial class AutoplaceWizardWindow : Window
  {
    public AutoplaceWizardWindow(AutoplaceViewModel model)
    {
      // The DataContext is set before InitializeComponent, so the XAML bindings resolve against
      // the model as the window loads.
      DataContext = model;
      InitializeComponent();
    }

    private void DestinationWizardPageCommit(object sender, WizardPageConfirmEventArgs e)
    {
      var model = (AutoplaceViewModel)DataContext;
      model.PointSettings.UpdateUndoStepSource(model.Model.Points);
    }

    private void PointSettingsWizardPageCommit(object sender, WizardPageConfirmEventArgs e)
    {
      var model = (AutoplaceViewModel)DataContext;
      model.ZSelection.UpdateUndoStepSource(model.Model.Points);
    }

    /// <summary>
    /// Properties are assigned before the destination page records its source, so that source
    /// already includes them.
    /// </summary>
    private void PropertiesPageCommit(object sender, WizardPageConfirmEventArgs e)
    {
      var model = (AutoplaceViewModel)DataContext;
      model.Properties.AssignPropertiesCommand.Execute(this);
      model.Destination.UpdateUndoStepSource(model.Model.Points);
    }

    private void SortOrderWizardPageCommit(object sender, WizardPageConfirmEventArgs e)
    {
      var model = (AutoplaceViewModel)DataContext;
      model.SortOrder.SortCommand.Execute(this);
      model.Summary.UpdateUndoStepSource(model.Model.Points);
    }

    private void WizardCancelled(object sender, RoutedEventArgs e)
    {
      ((AutoplaceViewModel)DataContext).CloseCommand.Execute(this);
    }

    private void WizardFinished(object sender, RoutedEventArgs e)
    {
      ((AutoplaceViewModel)DataContext).SaveCommand.Execute(this);
    }

    /// <summary>
    /// After the Z selection runs, the sort-order page is skipped when point numbers come from a
    /// property. Whichever page comes next records the current points as its starting state.
    /// </summary>
    private void ZSelectionWizardPageCommit(object sender, WizardPageConfirmEventArgs e)
    {
      var model = (AutoplaceViewModel)DataContext;
      model.ZSelection.DoSelection.Execute(this);
      if (model.Properties.NumberUseProperty)
      {
        zSelectionWizardPage.NextPage = summaryWizardPage;
        model.Summary.UpdateUndoStepSource(model.Model.Points);
      }
      else
      {
        zSelectionWizardPage.NextPage = sortOrderWizardPage;
        model.SortOrder.UpdateUndoStepSource(model.Model.Points);
      }
    }
  }
}
