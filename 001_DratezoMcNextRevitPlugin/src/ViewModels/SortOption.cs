/*
 * Initial option for the sort page: None or UseGrid.
 */
namespace Dratezo.McNext.RevitPlugin.ViewModels
{
    public enum SortOption
    {
        None,
        UseGrid,
    }
}
