/*
 * Hosts the import wizard. At each page commit it passes the model's current points to the next
 * page's undo source: from destination to point settings, then from point settings to summary.
 */
using System.Windows;

namespace Dratezo.McNext.RevitPlugin.Import;

/// <summary>
/// Interaction logic for ImportFromFileWizardWindow.xaml
/// </summary>
public partial class ImportFromFileWizardWindow : Window
{
	public ImportFromFileWizardWindow(ImportFromFileViewModel model)
	{
		// Assigned before InitializeComponent so the XAML bindings resolve when the window loads.
		DataContext = model;
		InitializeComponent();
	}

	private void DestinationWizardPageCommit(object sender, RoutedEventArgs e)
	{
		var viewModel = (ImportFromFileViewModel)DataContext;
		viewModel.PointSettings.UpdateUndoStepSource(viewModel.Model.Points);
	}

	private void PointSettingsWizardPageCommit(object sender, RoutedEventArgs e)
	{
		var viewModel = (ImportFromFileViewModel)DataContext;
		viewModel.Summary.UpdateUndoStepSource(viewModel.Model.Points);
	}

	/// <summary>
	/// Cancel and Finish go to the view model's close and save commands.
	/// </summary>
	private void WizardCancelled(object sender, RoutedEventArgs e) => ((ImportFromFileViewModel)DataContext).CloseCommand.Execute(this);

	private void WizardFinished(object sender, RoutedEventArgs e) => ((ImportFromFileViewModel)DataContext).SaveCommand.Execute(this);
}
