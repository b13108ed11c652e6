/*
 * Ties the shared settings view-model base to a Revit-specific settings model.
 */
using Autodesk.Revit.DB;
using Dratezo.Shared.Settings;

namespace Dratezo.McStart.RevitPlugin.Settings
{
    public class SettingViewModel : SettingsViewModelBase<SettingModel>
    {
        /// <summary>
        /// Each instance builds its own model, and the base and the model share one document.
        /// </summary>
        public SettingViewModel(Document document, RevitApplication revitApplication) : base(document, new SettingModel(document, revitApplication))
        {
        }
    }
}
