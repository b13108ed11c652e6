/*
 * Code-behind for a WPF dialog whose confirm and cancel buttons set DialogResult to true or false
 * and then close the window.
 */
using System.Windows;

namespace Dratezo.Shared.Dialogs
{
	public partial class MoveDuplicatePointsToNewGroupDialog
	{
		public MoveDuplicatePointsToNewGroupDialog()
		{
			InitializeComponent();
		}

		private void Confirm_OnClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}

		private void Cancel_OnClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}
	}
}
