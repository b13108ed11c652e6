/*
 * Points go into an existing group or into a newly created one.
 */
namespace Dratezo.McNext.RevitPlugin.Controls
{
    public enum TargetGroupMethod
    {
        UseExistingGroup,
        CreateNewGroup,
    }
}
