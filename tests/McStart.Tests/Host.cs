using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Dratezo.McStart.RevitPlugin;
using Dratezo.Shared.Points;
using Dratezo.Shared.Settings;

namespace McStart.Tests
{
    /// <summary>
    /// What Revit would hold: a document with the point family and its two McStart types, each
    /// carrying the parameters the point code reads.
    /// </summary>
    internal class Host
    {
        public Host()
        {
            Application = new Application();
            Document = new Document(Application);
            var family = new Family { Name = "Point" };
            Document.AddElement(family);
            Design = AddType(family, RevitApplication.DesignPointSymbolName);
            Measurement = AddType(family, RevitApplication.MeasurementPointSymbolName);
        }

        public Application Application { get; }

        public Document Document { get; }

        public FamilySymbol Design { get; }

        public FamilySymbol Measurement { get; }

        /// <summary>Places an instance at a location in feet, as the user does in Revit.</summary>
        public FamilyInstance Place(FamilySymbol symbol, XYZ location, string number)
        {
            var instance = new FamilyInstance(symbol, location);
            Document.AddElement(instance);
            instance.GetOrderedParameters()[0].Set(number);
            return instance;
        }

        private FamilySymbol AddType(Family family, string name)
        {
            var symbol = new FamilySymbol(family) { Name = name };
            symbol.AddParameter(new Parameter("Number", string.Empty));
            symbol.AddParameter(new Parameter("Point Description", string.Empty));
            symbol.AddParameter(new Parameter("Size", 0.0));
            symbol.AddParameter(new Parameter("Coordinates", string.Empty));
            Document.AddElement(symbol);
            return symbol;
        }
    }

    /// <summary>
    /// The settings the rules below read. McStart's SettingModel needs a RevitApplication, which
    /// does not load under Mono (its List&lt;Symbol&gt; drags in WPF's ImageSource).
    /// </summary>
    internal class TestSettings : SettingModelBase
    {
        public TestSettings(Document document) : base(document)
        {
            PointSize = 100;
        }

        public override string Description { get; set; } = string.Empty;

        public override PointGroup Group { get; set; } = new PointGroup(RevitApplication.DesignPointSymbolName, 1);

        public override string Prefix { get; set; } = string.Empty;

        public override double Rotation { get; set; }

        public override Symbol Symbol { get; set; }

        public override void Save()
        {
        }
    }
}
