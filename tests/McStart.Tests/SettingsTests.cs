/*
 * Covers two parts of McStart settings. NeedsUpgrade is true for a fresh document and turns false
 * once a SettingModel-schema entity with StartId and PointSize is stored on the project
 * information in a committed transaction. The theory feeds bad text to the StartId or PointSize
 * setter by reflection. It expects an exception, a message under that property name and a disabled
 * save command.
 */
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Dratezo.McStart.RevitPlugin.Settings;
using Dratezo.Shared.Settings;
using Xunit;

namespace McStart.Tests
{
    /// <summary>
    /// SettingsCommand shows a WPF window and SettingModel needs a RevitApplication, so neither
    /// runs under Mono; these test the upgrader that gates every command on the stored settings,
    /// and the settings screen's validation.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// Binds the base settings view model to a TestSettings built on the same document.
        /// </summary>
        private class SettingsScreen : SettingsViewModelBase<TestSettings>
        {
            public SettingsScreen(Document document) : base(document, new TestSettings(document))
            {
            }
        }

        [Fact]
        public void CommandsWaitForUpgradeUntilTheSettingsEntityIsStored()
        {
            var host = new Host();
            var upgrader = new SettingUpgrader(new UIControlledApplication(new ControlledApplication(host.Application)), null);
            Assert.True(upgrader.NeedsUpgrade(host.Document));

            Schema schema = SettingModel.CreateSchema();
            var entity = new Entity(schema);
            entity.Set(schema.GetField("StartId"), 5);
            // PointSize goes in as 0.5 in feet through the unit-aware Set overload.
            entity.Set(schema.GetField("PointSize"), 0.5, UnitTypeId.Feet);
            using (var transaction = new Transaction(host.Document, "Save Setting"))
            {
                transaction.Start();
                host.Document.ProjectInformation.SetEntity(entity);
                transaction.Commit();
            }

            Assert.False(upgrader.NeedsUpgrade(host.Document));
        }

        [Theory]
        [InlineData("StartId", "abc")]
        [InlineData("StartId", "3000000000")]
        [InlineData("PointSize", "0")]
        [InlineData("PointSize", "x")]
        public void InvalidEntryIsMarkedAndBlocksSave(string property, string text)
        {
            var screen = new SettingsScreen(new Host().Document);

            // PropertyInfo.SetValue wraps a setter's exception in TargetInvocationException, so
            // ThrowsAny is used instead of an exact type.
            Assert.ThrowsAny<Exception>(() => typeof(SettingsScreen).GetProperty(property).SetValue(screen, text));

            // The screen's indexer returns the validation message for a property name.
            Assert.NotEmpty(screen[property]);
            Assert.False(screen.SaveCommand.CanExecute(null));
        }
    }
}
