/*
 * Shows any object as indented JSON text in the dialog's text box, serialized with Newtonsoft.Json
 * and set in Courier New so nested levels line up.
 */
using System.Windows;
using Newtonsoft.Json;

namespace Dratezo.McNext.RevitPlugin.Support
{
    /// <summary>
    /// Interaction logic for JsonDialog.xaml
    /// </summary>
    public partial class JsonDialog
    {
        public JsonDialog(object content)
        {
            InitializeComponent();
            TextBox.FontFamily = new System.Windows.Media.FontFamily("Courier New");
            TextBox.AppendText(JsonConvert.SerializeObject(content, Formatting.Indented));
        }
    }
}
