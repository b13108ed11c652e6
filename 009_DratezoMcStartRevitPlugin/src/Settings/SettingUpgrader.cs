namespace Dratezo.McStart.RevitPlugin.Settings
{
    using Autodesk.Revit.DB.ExtensibleStorage;

    /// <summary>
    /// This class is used when a new revision of data is required.  If all the user has to do 
    /// is add a schema (or remove a schema) then the only work required in this class is to override
    /// SchemaChange and handle what to do if a schema is removed.
    /// 
    /// If between revisions there is a change to a schema the upgrade function needs to override
    /// DataChange and do the work of moving the data from oldEntity to newEntity.
    /// </summary>
    public class SettingUpgrader : SettingUpgraderBase
    {
        /// <summary>
        /// Registers only the current settings schema. The null upgrade function means no data is
        /// carried between revisions of that schema.
        /// </summary>
        public SettingUpgrader(Autodesk.Revit.UI.UIControlledApplication uiControlledApplication, Shared.RevitApplicationBase revitApplication)
                                : base(uiControlledApplication, revitApplication)
        {
            // there is only one schema we need to keep track of
            this.AddUpgradeFunction(SettingModel.CreateSchema(), null);
        }
    }
}
