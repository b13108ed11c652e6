namespace Dratezo.Wizard
{
    /// <summary>
    /// The resources of the wizard pages. Only the culture is used: RevitApplicationBase.ApplyLocalization
    /// gives it the same culture as Dratezo.Shared.Properties.Resources.
    /// </summary>
    public class Resources
    {
        public static System.Globalization.CultureInfo Culture { get; set; }
    }
}
