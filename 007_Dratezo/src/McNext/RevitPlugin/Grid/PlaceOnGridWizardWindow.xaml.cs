/*
 * Hosts the place-on-grid wizard. As each page is committed, it passes the model's current points
 * to the next page's undo source, so the pages run in order: point selection, destination, point
 * settings, sort order and summary.
 */
using System.Windows;

namespace Dratezo.McNext.RevitPlugin.Grid;

/// <summary>
/// Interaction logic for PlaceOnGridWizardWindow.xaml
/// </summary>
public partial class PlaceOnGridWizardWindow : Window
{
	public PlaceOnGridWizardWindow(PlaceOnGridViewModel viewModel)
	{
		// Set before InitializeComponent so the XAML bindings find the view model when it loads.
		DataContext = viewModel;
		InitializeComponent();
	}

	private void DestinationWizardPageCommit(object sender, RoutedEventArgs e)
	{
		var viewModel = (PlaceOnGridViewModel)DataContext;
		viewModel.PointSettings.UpdateUndoStepSource(viewModel.Model.Points);
	}

	private void PointSelectionWizardPageCommit(object sender, RoutedEventArgs e)
	{
		var viewModel = (PlaceOnGridViewModel)DataContext;
		// The selection is applied first so Destination receives only the points that were kept.
		viewModel.PointSelection.DoSelection.Execute(this);
		viewModel.Destination.UpdateUndoStepSource(viewModel.Model.Points);
	}

	private void PointSettingsWizardPageCommit(object sender, RoutedEventArgs e)
	{
		var viewModel = (PlaceOnGridViewModel)DataContext;
		viewModel.SortOrder.UpdateUndoStepSource(viewModel.Model.Points);
	}

	private void SortOrderWizardPageCommit(object sender, RoutedEventArgs e)
	{
		var viewModel = (PlaceOnGridViewModel)DataContext;
		// Sorting first gives the summary the points in their final order.
		viewModel.SortOrder.SortCommand.Execute(this);
		viewModel.Summary.UpdateUndoStepSource(viewModel.Model.Points);
	}

	private void WizardCancelled(object sender, RoutedEventArgs e) => ((PlaceOnGridViewModel)DataContext).CloseCommand.Execute(this);

	private void WizardFinished(object sender, RoutedEventArgs e) => ((PlaceOnGridViewModel)DataContext).SaveCommand.Execute(this);
}
