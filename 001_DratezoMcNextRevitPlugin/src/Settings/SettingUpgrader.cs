using Autodesk.Revit.UI;
using Dratezo.McStart.RevitPlugin.Settings;
using Dratezo.Shared;

namespace Dratezo.McNext.RevitPlugin.Settings
{
    /// <summary>
    /// McNext's settings upgrader. There is one settings schema to keep track of, so no data is
    /// carried between revisions; a document without the entity waits for the settings to be saved.
    /// </summary>
    public class SettingUpgrader : SettingUpgraderBase
    {
        public SettingUpgrader(UIControlledApplication uiControlledApplication, RevitApplicationBase revitApplication)
            : base(uiControlledApplication, revitApplication)
        {
            AddUpgradeFunction(SettingModel.CreateSchema(), null);
        }
    }
}
