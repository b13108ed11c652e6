using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.McNext.RevitPlugin.Controls;
using Dratezo.McNext.RevitPlugin.Mep.Wizard;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
using Point = Dratezo.Shared.Points.Point;

namespace Dratezo.McNext.RevitPlugin.Mep
{
    /// <summary>
    /// Places points on the connectors of the fabrication parts (runs and parts), through the
    /// parts wizard. Works as <see cref="PlaceMepHangarPointsCommand"/> does for hanger connectors.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class PlaceMepPartsPointsCommand : IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// Offered where the hangar command is: a document that needs no upgrade and holds
        /// fabrication parts.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories) =>
            new PlaceMepHangarPointsCommand().IsCommandAvailable(applicationData, selectedCategories);

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication application = commandData.Application;
            Document document = application.ActiveUIDocument.Document;
            var revitApplication = application.LoadedApplications.OfType<RevitApplication>().SingleOrDefault() ??
                                   throw new Exception("Application not found");
            SettingModel settingModel = new SettingModel(document, revitApplication);
            McIniFileBase iniFile = revitApplication.IniFile;

            MepPartsPointsViewModel mepModel = CreateMepWizardModel(document, iniFile, settingModel, revitApplication);
            MepPartsPointsWizard mepWizard = new MepPartsPointsWizard(mepModel);
            if (!(mepWizard.ShowDialog() ?? false))
                return Result.Cancelled;

            PlaceMepHangarPointsCommand.PlacePreviewPoints(document, application.Application, revitApplication, settingModel, iniFile,
                mepModel.TargetGroupModel, mepModel.PointSettingsModel, mepModel.PointPreviewModel, "Place Part Points");

            return Result.Succeeded;
        }

        /// <summary>
        /// The end connectors of every fabrication part; hanger connectors (undefined domain) are
        /// left to the hangar command.
        /// </summary>
        private static IEnumerable<HangarConnectorPart> GetAllPartConnectors(Document document)
        {
            var fabs = new FilteredElementCollector(document).WherePasses(new ElementClassFilter(typeof(FabricationPart))).OfType<FabricationPart>();
            foreach (var fab in fabs)
            {
                Connector[] connectors = fab.ConnectorManager.Connectors.OfType<Connector>()
                    .Where(x => x.Domain != Domain.DomainUndefined).ToArray();
                FabricationPartType fabType = document.GetElement(fab.GetTypeId()) as FabricationPartType;
                foreach (Connector c in connectors)
                    yield return new HangarConnectorPart(c, fab, fabType);
            }
        }

        private static MepPartsPointsViewModel CreateMepWizardModel(Document document, McIniFileBase iniFile,
            SettingModel settingModel, RevitApplication revitApplication)
        {
            var displayUnitType = document.GetRevitDisplayUnitOfLength();
            var inputData = GetAllPartConnectors(document).Select(x => new MepPartViewInputElement
            {
                Part = x,
                Elevation = Math.Round(x.Connector.Origin.Z, iniFile.FormatHeights, MidpointRounding.AwayFromZero),
                HangarType = x.FabricationPart.DomainType + " : " + x.FabricationPart.ServiceName + " : " + x.FabType.FamilyName
            }).ToArray();

            MepPartsPointsViewModel mepModel = new MepPartsPointsViewModel
            {
                InputData = inputData, Document = document, DisplayUnitType = displayUnitType
            };
            mepModel.PointSettingsModel.SymbolSize = settingModel.PointSize;
            mepModel.DefineNumberModel.StartingPointNumber = settingModel.Groups.OrderByDescending(x => x.StartId).FirstOrDefault()?.StartId ?? 0;

            // The tags are the literals the wizard looks the two items up by.
            mepModel.RunOrPartSelectModel.Items.Add(new SelectModel.Item { DisplayName = Resources.Mep_Category_Runs, Tag = "include_runs", Checked = true });
            mepModel.RunOrPartSelectModel.Items.Add(new SelectModel.Item { DisplayName = Resources.Mep_Category_Parts, Tag = "include_parts", Checked = true });
            foreach (string type in inputData.Select(x => x.HangarType).Distinct().OrderBy(x => x))
            {
                mepModel.TypeSelectModel.Items.Add(new SelectModel.Item { DisplayName = type, Checked = true });
            }

            var hostParameters = inputData.SelectMany(MepPartViewInputElement.GetParameters)
                .Where(x => x.HasValue && x.StorageType != StorageType.None)
                .OrderBy(x => x.Definition.Name).ToArray();
            mepModel.HostParameters = hostParameters;
            mepModel.SelectNumberingAndDescriptionModel.HostParameterNames = hostParameters.Where(p => p.StorageType != StorageType.Double)
                .Select(p => p.Definition.Name).Distinct().ToList().AsReadOnly();
            mepModel.SelectNumberingAndDescriptionModel.DescriptionParameterNames = hostParameters.Select(p => p.Definition.Name).Distinct().ToList().AsReadOnly();
            mepModel.SelectNumberingAndDescriptionModel.SelectedDescriptionParameter =
                mepModel.SelectNumberingAndDescriptionModel.DescriptionParameterNames.FirstOrDefault();
            mepModel.SelectNumberingAndDescriptionModel.SelectedHostParameter =
                mepModel.SelectNumberingAndDescriptionModel.HostParameterNames.FirstOrDefault();
            if (mepModel.SelectNumberingAndDescriptionModel.DescriptionParameterNames.Contains("Family and Type"))
            {
                mepModel.SelectNumberingAndDescriptionModel.SelectedDescriptionParameter = "Family and Type";
                mepModel.SelectNumberingAndDescriptionModel.DescriptionMethodForPointDescription = DescriptionMethod.UsePropertyOfHostElement;
            }

            mepModel.TargetGroupModel.GroupNames = settingModel.Groups.Select(x => x.Name).ToList().AsReadOnly();
            mepModel.TargetGroupModel.SelectedGroupName = settingModel.Group.Name;
            mepModel.PointSettingsModel.Rotation = settingModel.Rotation;
            mepModel.PointSettingsModel.ShiftNumber = 0;
            mepModel.PointSettingsModel.FamilyTypes = revitApplication.BuiltInSymbols.Select(x => x.Name).ToList().AsReadOnly();
            mepModel.PointSettingsModel.SelectedFamilyType = mepModel.PointSettingsModel.FamilyTypes.First();
            mepModel.SelectedRouteModel.RoutingOrder = RoutingOrder.ByCreation;
            mepModel.PointSettingsModel.SelectedPrefix = settingModel.Prefix;
            return mepModel;
        }
    }
}
