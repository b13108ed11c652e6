using System;
using System.Windows;

namespace Dratezo.McNext.RevitPlugin.DefineCoordinateSystem
{
    /// <summary>Interaction logic for DefineCoordinateSystemDialog.xaml</summary>
    public partial class DefineCoordinateSystemDialog
    {
        /// <summary>Initializes a new instance of the <see cref="DefineCoordinateSystemDialog" /> class.</summary>
        public DefineCoordinateSystemDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>An event which fires when once the user wants to pick a point in the Revit document</summary>
        public event EventHandler<PointClickedEvent> SelectPointClicked;

        /// <summary>
        /// The event is raised before closing so the command can queue the pick. DialogResult false
        /// lets ShowDialog return, and the command then opens a fresh dialog after the pick instead
        /// of treating this as a cancel.
        /// </summary>
        private void SelectPointAButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.SelectPointClicked?.Invoke(sender, new PointClickedEvent { Point = CoordinateSystemPoint.A });
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Same flow as point A, for point B.
        /// </summary>
        private void SelectPointBButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.SelectPointClicked?.Invoke(sender, new PointClickedEvent { Point = CoordinateSystemPoint.B });
            this.DialogResult = false;
            this.Close();
        }

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
