/*
 * Finds the hanger connectors on fabrication parts, lets the user set up hanger points in a
 * wizard, and then places those points as point family instances in the model. The command is
 * offered only when the active document needs no upgrade and contains at least one
 * FabricationPart. Execute builds the wizard model from the document's connectors and the saved
 * settings, shows the wizard, and passes the resulting models to PlacePreviewPoints.
 * GetAllHangarConnectors feeds CreateMepWizardModel, which fills every wizard page with lists and
 * defaults before the dialog opens.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McNext.RevitPlugin.Controls;
using Dratezo.McNext.RevitPlugin.Mep.Wizard;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
using Parameter = Autodesk.Revit.DB.Parameter;
using Point = Dratezo.Shared.Points.Point;

namespace Dratezo.McNext.RevitPlugin.Mep
{
    /// <summary>
    /// Manual mode is needed because PlacePreviewPoints opens and commits its own Transaction, and
    /// Revit only lets a command do that under this mode.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class PlaceMepHangarPointsCommand : IExternalCommand, IExternalCommandAvailability
    {
       public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // Any exception, for example from looking up the external application, simply disables
            // the command rather than surfacing an error.
            try
            {
                if (applicationData.ActiveUIDocument == null || applicationData.ActiveUIDocument.Document == null)
                    return false;
                var revitApplication = applicationData.GetExternalApplication<RevitApplication>();
                var document = applicationData.ActiveUIDocument.Document;
                // Any() stops at the first FabricationPart it finds, so the check stays cheap even
                // in large models.
                return !revitApplication.Upgrader.NeedsUpgrade(document) && new FilteredElementCollector(applicationData.ActiveUIDocument.Document)
                    .OfClass(typeof(FabricationPart)).Any();
            }
            catch
            {
                return false;
            }
        }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            #region Parameter Check

            UIApplication? uiApplication = commandData.Application;
            Document? document = uiApplication.ActiveUIDocument.Document;
            Autodesk.Revit.ApplicationServices.Application application = uiApplication.Application;
            // SingleOrDefault also throws if more than one RevitApplication instance is loaded, so
            // exactly one must be present.
            var revitApplication = uiApplication.LoadedApplications.OfType<RevitApplication>().SingleOrDefault() ??
                                    throw new Exception("Application not found");
            SettingModel settingModel = new SettingModel(document, revitApplication);
            McIniFileBase iniFile = revitApplication.IniFile;
            #endregion Parameter Check
           
                MepHangarPointsViewModel mepModel = CreateMepWizardModel(document, iniFile, settingModel, revitApplication);
           
           MepHangarPointsWizard mepWizard = new MepHangarPointsWizard(mepModel);
           // ShowDialog returns a nullable bool, and both null and false count as a cancel, so
           // nothing is placed or saved.
           if (!(mepWizard.ShowDialog() ?? false))
               return Result.Cancelled;
           
            PlacePreviewPoints(document, application, revitApplication, settingModel, iniFile, mepModel.TargetGroupModel,
                mepModel.PointSettingsModel, mepModel.PointPreviewModel, "Place Hangar Points");
            
            return Result.Succeeded;
        }
        /// <summary>
        /// Places the previewed points in one transaction, in the chosen or a new group, and stores
        /// the group's next number. The parts command places its points the same way.
        /// </summary>
        internal static void PlacePreviewPoints(Document document, Autodesk.Revit.ApplicationServices.Application application,
            RevitApplication revitApplication, SettingModel settingModel, McIniFileBase iniFile, TargetGroupModel targetGroupModel,
            PointSettingsModel pointSettingsModel, PointPreviewModel pointPreviewModel, string transactionName)
        {
            using (Transaction transaction = new Transaction(document, transactionName)) 
            {
                transaction.Start();
                // The symbol is matched by name to the wizard's choice. SingleOrDefault gives null
                // when no symbol matches and throws when two share the name.
                FamilySymbol pointFamily =
                    document.GetPointFamilySymbols().SingleOrDefault(x => x.Name == pointSettingsModel.SelectedFamilyType);
                Transform targetCoordinateSystem = revitApplication.GetTransformationMatrix(document);

                string groupName; 
                if (targetGroupModel.TargetGroupMethod == TargetGroupMethod.CreateNewGroup)
                {
                    groupName = targetGroupModel.NewGroupName;
                    // A new group starts at number 1 and is added before any point is placed, so
                    // the lookup after the loop can find it.
                    settingModel.Groups.Add(new PointGroup(groupName, 1));
                    settingModel.Save();
                }
                else
                {
                    groupName = targetGroupModel.SelectedGroupName;
                }

                foreach (PreviewPoint p in pointPreviewModel.Points)
                {
                    // Preview coordinates are wrapped with the settings' unit type and the
                    // project's transformation matrix. Every point gets the top-left corner and
                    // the same group, rotation and size.
                    Point newPoint = new Point(new XYZ(p.X, p.Y, p.Z), (UnitKind)settingModel.UnitType, targetCoordinateSystem)
                        { Number = p.Number, Corner = Corner.TopLeft, GroupName = groupName, Rotation = pointSettingsModel.Rotation,PointSize = pointSettingsModel.SymbolSize,Description = p.Description};
                    newPoint.AddToDocument(document, pointFamily,Annotation.PointNumber,revitApplication,iniFile.CoordinateOrder,iniFile.FormatCoordinates,iniFile.FormatHeights);
                    // Rotation is applied only when it is nonzero, which skips a needless rotate
                    // call for the default of 0.
                    if (pointSettingsModel.Rotation != 0d)
                    {
                        newPoint.Rotate(application, pointSettingsModel.Rotation);
                    }
                
                }

                // Single requires exactly one group named groupName. The number following the last
                // previewed point becomes that group's StartId, so the next run continues the
                // numbering.
                settingModel.Groups.Single(x => x.Name == groupName).StartId = pointPreviewModel.NextNumber;
                settingModel.Save();
                transaction.Commit();
            }
        }
        /// <summary>
        /// This is a lazy iterator that yields one entry per connector whose Domain is
        /// DomainUndefined, across every fabrication part. It carries the part and its type along
        /// with each connector. CreateMepWizardModel materialises it once with ToArray so the
        /// collector is not run twice.
        /// </summary>
        private static IEnumerable<HangarConnectorPart> GetAllHangarConnectors(Document document)
        {
            var fabs = new FilteredElementCollector(document).WherePasses(new ElementClassFilter(typeof(FabricationPart))).OfType<FabricationPart>();
			foreach (var fab in fabs)
            {
                Connector[]? connectors = fab.ConnectorManager.Connectors.OfType<Connector>()
                    .Where(x => x.Domain == Domain.DomainUndefined).ToArray();
                FabricationPartType? fabType = document.GetElement(fab.GetTypeId()) as FabricationPartType;
                foreach (Connector c in connectors)
                    yield return (new HangarConnectorPart(c, fab, fabType!));
            }
        }
        private MepHangarPointsViewModel CreateMepWizardModel(Document document, McIniFileBase iniFile,
            SettingModel settingModel,RevitApplication revitApplication)
        {
            var displayUnitType = document.GetRevitDisplayUnitOfLength();
            var hangarConnectors = GetAllHangarConnectors(document).ToArray();
            // Only non-primary connectors become wizard input. Each elevation is rounded to
            // FormatHeights digits, so with 3 digits a Z of 10.12345 becomes 10.123.
            var inputData = hangarConnectors.Where(x => !x.Connector.GetMEPConnectorInfo().IsPrimary).Select(x =>
            {
                MepHangarConnectorPartViewInputElement? element = new();
                element.Part = x;
                element.Elevation = Math.Round(x.Connector.Origin.Z, iniFile.FormatHeights, MidpointRounding.AwayFromZero);
                // The hanger type label joins domain type, service name and family name with " :
                // ", and this label is what the hanger type filter groups on.
                element.HangarType = x.FabricationPart.DomainType + " : "+x.FabricationPart.ServiceName +" : "+ x.FabType.FamilyName;
                return element;
            }).ToArray();
            // Elevation choices come from all hanger connectors, primary ones included, and are
            // rounded before Distinct. With 3 digits, 10.1234 and 10.1231 collapse into one item.
            // The label is scaled from feet into the document's display unit, while Tag keeps the
            // rounded feet value. Every item starts checked.
            var elevationItems = hangarConnectors.Select(x => x.Connector.Origin.Z).Select(x =>
                     Math.Round(x, iniFile.FormatHeights, MidpointRounding.AwayFromZero)).Distinct().Select(x =>
                     new Controls.SelectModel.Item() 
                     {DisplayName = (UnitKind.GetScaleFactor(UnitKind.Feet, displayUnitType)*x).ToString(CultureInfo.InvariantCulture), 
                         Checked = true, Tag = x}).ToList();
            MepHangarPointsViewModel mepModel = new MepHangarPointsViewModel()
            {
                InputData = inputData, Document = document
            };
            mepModel.PointSettingsModel.SymbolSize = settingModel.PointSize;
                // Numbering starts at the highest StartId of any saved group, or 0 when no group
                // exists.
                mepModel.DefineNumberModel.StartingPointNumber = settingModel.Groups.OrderByDescending(x => x.StartId).FirstOrDefault()?.StartId ?? 0;
             
            mepModel.ElevationSelectionModel.Items.Clear();
            foreach (var item in elevationItems)
            {
                mepModel.ElevationSelectionModel.Items.Add(item);
            }

            // Parameters are gathered from every input element, and only those that have a value
            // and a real storage type are kept. They are sorted by name so the lists come out
            // alphabetical.
            var hostParameters = inputData.SelectMany(MepHangarConnectorPartViewInputElement.GetParameters)
                .Where(x => x.HasValue && x.StorageType!=StorageType.None)
                .OrderBy(x => x.Definition.Name).ToArray();

            mepModel.HostParameters = hostParameters;
            // Numbering may use only non-Double parameters, while descriptions may use any
            // parameter. Distinct is needed because the same parameter name appears on many parts.
            string[] textHostPara = hostParameters.Where(p => p.StorageType != StorageType.Double)
                .Select(p => p.Definition.Name).Distinct().ToArray();
            var textPara = hostParameters.Select(p => p.Definition.Name).Distinct();
            mepModel.SelectNumberingAndDescriptionModel.HostParameterNames = textHostPara.ToList().AsReadOnly();
            mepModel.SelectNumberingAndDescriptionModel.DescriptionParameterNames = textPara.ToList().AsReadOnly();
            mepModel.SelectNumberingAndDescriptionModel.SelectedDescriptionParameter =
                mepModel.SelectNumberingAndDescriptionModel.DescriptionParameterNames.FirstOrDefault();
            mepModel.SelectNumberingAndDescriptionModel.SelectedHostParameter =
                mepModel.SelectNumberingAndDescriptionModel.HostParameterNames.FirstOrDefault();
            // When the parts expose "Family and Type", it replaces the alphabetical first choice
            // for descriptions, and the description method switches to reading that host property.
            if (mepModel.SelectNumberingAndDescriptionModel.DescriptionParameterNames.Contains("Family and Type"))
            {
                mepModel.SelectNumberingAndDescriptionModel.SelectedDescriptionParameter =  "Family and Type";
                mepModel.SelectNumberingAndDescriptionModel.DescriptionMethodForPointDescription =
                    DescriptionMethod.UsePropertyOfHostElement;
            }

            mepModel.TargetGroupModel.GroupNames = settingModel.Groups.Select(x => x.Name).ToList().AsReadOnly();
            mepModel.TargetGroupModel.SelectedGroupName = settingModel.Group.Name;
            mepModel.PointSettingsModel.Rotation = settingModel.Rotation;
            mepModel.PointSettingsModel.ShiftNumber = 0;
            mepModel.PointSettingsModel.FamilyTypes = revitApplication.BuiltInSymbols.Select(x => x.Name).ToList().AsReadOnly();
            // First throws if the application has no built-in symbols, so at least one must exist
            // before the wizard can open.
            mepModel.PointSettingsModel.SelectedFamilyType = mepModel.PointSettingsModel.FamilyTypes.First();
            mepModel.HangarTypeSelectModel.Items.Clear();
            // Each distinct hanger type label becomes one checked filter item, sorted
            // alphabetically.
            foreach (Controls.SelectModel.Item s in (inputData.Select(x => x.HangarType!).Distinct().OrderBy(x => x)
                         .Select(x => new Controls.SelectModel.Item() {Checked = true, DisplayName = x})))
            {
                mepModel.HangarTypeSelectModel.Items.Add(s);
            }


            mepModel.SelectedRouteModel.RoutingOrder = RoutingOrder.ByCreation;
            mepModel.PointSettingsModel.SelectedPrefix = settingModel.Prefix;
            mepModel.DisplayUnitType = displayUnitType;
            return mepModel;
        }

        public PlaceMepHangarPointsCommand()
        {
        }
    }

/// <summary>
/// This class is an immutable holder that links a connector to its owning fabrication part and that
/// part's type, so later steps need no further document lookups.
/// </summary>
public class HangarConnectorPart(Connector connector, FabricationPart fabricationPart, FabricationPartType fabType)
{
    public Connector Connector { get; } = connector;
    public FabricationPart FabricationPart { get; } = fabricationPart;
    public FabricationPartType FabType { get; } = fabType;
}
}
