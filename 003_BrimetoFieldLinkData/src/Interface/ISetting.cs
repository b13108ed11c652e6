/*
 * Readable and writable horizontal and vertical tolerances; JobSetting implements them with change
 * notification.
 */
namespace Brimeto.FieldLink.Data.Interface
{
    public interface ISetting
    {
        double HorizontalTolerance { get; set; }
        double VerticalTolerance { get; set; }
    }
}
