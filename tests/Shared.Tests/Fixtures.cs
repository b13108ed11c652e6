/*
 * Gives the Shared tests a SettingModelBase whose document's length format uses a chosen UnitKind.
 * It also provides a lookup that turns UnitKind names from theory data into values. Symbol always
 * reads null and ignores writes, and Save does nothing.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Settings;

namespace Shared.Tests
{
    /// <summary>The point settings of a document whose length unit is the given one.</summary>
    internal sealed class TestSettings : SettingModelBase
    {
        public TestSettings(UnitKind lengthUnit)
            : base(CreateDocument(lengthUnit))
        {
        }

        /// <summary>
        /// Makes the base Document public so tests can pass it to the protected import and export
        /// methods.
        /// </summary>
        public new Document Document => base.Document;

        public override string Description { get; set; }
        public override PointGroup Group { get; set; }
        public override string Prefix { get; set; }
        public override double Rotation { get; set; }

        public override Symbol Symbol
        {
            get => null;
            set { }
        }

        public override void Save()
        {
        }

        private static Document CreateDocument(UnitKind lengthUnit)
        {
            var document = new Document(new Application());
            // This format is what the import and export tests convert coordinates to and pick the
            // unit code from.
            document.GetUnits().SetFormatOptions(SpecTypeId.Length, new FormatOptions(lengthUnit));
            return document;
        }
    }

    internal static class UnitNames
    {
        /// <summary>
        /// UnitKind values are public static properties, so InlineData carries their names and
        /// reflection reads the matching property.
        /// </summary>
        public static UnitKind ByName(string name) => (UnitKind)typeof(UnitKind).GetProperty(name).GetValue(null);
    }
}
