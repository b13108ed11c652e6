/*
 * Registers the MC Start add-in with Revit. On startup it loads the configuration file, runs the
 * shared base startup, starts watching the live folder for import files, creates the settings
 * upgrader, registers the two built-in point symbols and builds the ribbon tab whose buttons
 * launch the plugin's commands. Each startup step that can fail reports through ErrorHandler and
 * returns its result, so a later step runs only after the earlier ones succeeded. A file dropped
 * in the live folder becomes an import of design and measurement points into the document the
 * monitor reports. The class also supplies the project-location transform and the assembly's
 * product name and GUID.
 */
using Autodesk.Revit.UI;
using Dratezo.Shared;
using Dratezo.Shared.MVVM;
using System.Reflection;
using Autodesk.Revit.DB;
using System.Runtime.InteropServices;
using Dratezo.McStart.RevitPlugin.Utilities;
using System;
using System.Linq;
using Dratezo.McStart.RevitPlugin.Export;
using Dratezo.Shared.Utilities;
using Dratezo.McStart.RevitPlugin.Import;
using Dratezo.Shared.Points;
using System.Windows.Media.Imaging;

namespace Dratezo.McStart.RevitPlugin
{
    // Interface class to Revit
    public class RevitApplication : RevitApplicationBase
    {
        /// <summary>
        /// Names under which the two built-in symbols are registered in OnStartup. The same strings
        /// name the point groups used for import and visibility, so changing one changes both
        /// lookups.
        /// </summary>
        public const string DesignPointSymbolName = "Design Point";
        public const string MeasurementPointSymbolName = "Measurement Point";


        public RevitApplication() : base(DratezoProduct.McStart2013) { }

        /// <summary>
        /// Read from the assembly's GuidAttribute on every access; Single throws if the assembly
        /// carries no such attribute.
        /// </summary>
        public static Guid ApplicationId
            => new Guid((Assembly.GetExecutingAssembly().GetCustomAttributes(false)
                                                        .Single(x => x is GuidAttribute) as GuidAttribute).Value);
        /// <summary>
        /// Taken from AssemblyProductAttribute on every access. It is formatted into the ribbon tab
        /// title and into error messages, so the attribute must be present or Single throws.
        /// </summary>
        public override string ProductName
            => (Assembly.GetExecutingAssembly().GetCustomAttributes(false)
                                               .Single(x => x is AssemblyProductAttribute) as AssemblyProductAttribute).Product;

        /// <summary>
        /// Looked up by name among the registered built-in symbols. Single throws until OnStartup
        /// has added the symbol, and it also throws if that name was registered twice.
        /// </summary>
        public Symbol DesignSymbol => BuiltInSymbols.Single(x => x.Name == DesignPointSymbolName);

        public Symbol MeasurementSymbol => BuiltInSymbols.Single(x => x.Name == MeasurementPointSymbolName);

        /// <summary>
        /// Builds the transform from internal coordinates to the project's shared position. The
        /// project position taken at the internal origin gives the east/west, north/south and
        /// elevation offsets and the rotation angle. Because the translation is multiplied by the
        /// rotation, a point is first rotated about the Z axis through the origin and then shifted.
        /// For example, with angle 0 and east/west 10, the point (1, 0, 0) maps to (11, 0, 0).
        /// </summary>
        public override Transform GetTransformationMatrix(Document document)
        {
            XYZ basePoint = new XYZ(0, 0, 0);
            var projectPosition = document.ActiveProjectLocation.GetProjectPosition(basePoint);

            return Transform.CreateTranslation(new XYZ(projectPosition.EastWest, projectPosition.NorthSouth, projectPosition.Elevation))
                            .Multiply(Transform.CreateRotationAtPoint(XYZ.BasisZ, projectPosition.Angle, basePoint));
        }

        /// <summary>
        /// Writes a journal entry before handing shutdown to the base class, whose result is
        /// returned.
        /// </summary>
        public override Autodesk.Revit.UI.Result OnShutdown(Autodesk.Revit.UI.UIControlledApplication application)
        {
            application.ControlledApplication.WriteJournalComment("MC Start stopped", true);

            return base.OnShutdown(application);
        }

        /// <summary>
        /// Runs startup in dependency order. The config file must load first because the live
        /// folder path comes from it. The ribbon is built last, after the symbols that the commands
        /// look up have been registered. A failing step returns the error handler's result at once
        /// and leaves the later steps undone.
        /// </summary>
        public override Autodesk.Revit.UI.Result OnStartup(Autodesk.Revit.UI.UIControlledApplication application)
        {
            application.ControlledApplication.WriteJournalComment("MC Start starting", true);

            // Load the config file
            try
            {
                // Only a missing config file is caught here; any other exception from reading it
                // propagates to Revit.
                IniFile = new McStartIniFile();
            }
            catch (System.IO.FileNotFoundException ex) 
            {
                return ErrorHandler.HandleException(application.ControlledApplication, ex,
                                                    Shared.Properties.Resources.ConfigFileError, string.Format(Shared.Properties.Resources.ConfigFileErrorMessage, ProductName, Supplier));
            }

            // Ok continue using the base onstart
            var result = base.OnStartup(application);

            // A base startup that does not succeed stops the add-in before any folder watching,
            // symbol registration or ribbon setup.
            if (result != Result.Succeeded)
            {
                return result;
            }
            
            // Watch for new import files, if any
            try
            {
                MonitorLiveFolder(application);
            }
            catch (Exception ex)
            {
                return ErrorHandler.HandleException(application.ControlledApplication, ex, string.Format(Shared.Properties.Resources.LiveDirectoryTitle, ProductName),
                                                    string.Format(Shared.Properties.Resources.LiveDirectoryError, ProductName, Supplier));
            }

            try
            {
                // VisibilityCommand's availability check asks the upgrader whether a document
                // needs an upgrade, so it must be created before that check can answer.
                Upgrader = new Settings.SettingUpgrader(application, this);
            }
            catch (Exception ex)
            {
                return ErrorHandler.HandleException(application.ControlledApplication, ex,
                                                    string.Format(Shared.Properties.Resources.UpgradeInitErrorTitle, ProductName), string.Format(Shared.Properties.Resources.UpgradeInitErrorMessage, ProductName, Supplier));
            }

            // Loaded as a WPF pack resource from this assembly, which is found by its name at
            // runtime; the image must be compiled into the assembly under Images.
            var designSymbol = new BitmapImage(new Uri($"pack://application:,,,/{Assembly.GetExecutingAssembly().GetName().Name};component/Images/SettingsDlg_ImageSymbol6.png"));
            AddBuiltInSymbol(new Symbol(DesignPointSymbolName, designSymbol));

            var measurementSymbol = new BitmapImage(new Uri($"pack://application:,,,/{Assembly.GetExecutingAssembly().GetName().Name};component/Images/SettingsDlg_ImageSymbol2.png"));
            AddBuiltInSymbol(new Symbol(MeasurementPointSymbolName, measurementSymbol));

            // Create the Revit Ribbon for this addin
            try
            {
                InitializeRibbon(application);
            }
            catch (Exception ex) 
            {
                return ErrorHandler.HandleException(application.ControlledApplication, ex,
                                                    Shared.Properties.Resources.UIActivationErrorTitle, Shared.Properties.Resources.UIActivationErrorMessage);
            }

            application.ControlledApplication.WriteJournalComment("MC Start started", true);

            return Result.Succeeded;
        }

        /// <summary>
        /// Lets the base apply its localization first. It then copies the shared resources' culture
        /// to this plugin's resources, so both resource sets show text in the same language.
        /// </summary>
        protected override void ApplyLocalization(UIControlledApplication application, McIniFileBase iniFile)
        {
            base.ApplyLocalization(application, iniFile);
            McStart.RevitPlugin.Properties.Resources.Culture = Dratezo.Shared.Properties.Resources.Culture;
        }

        /// <summary>
        /// Builds one ribbon tab named from ProductName, with panels in this order: settings,
        /// placement, visibility, tag and export. Each push button points at a command class in
        /// this assembly by its full type name. The same class is used as the button's availability
        /// check, so Revit asks that class whether the button is enabled.
        /// </summary>
        private void InitializeRibbon(UIControlledApplication application)
        {
            application.ControlledApplication.WriteJournalComment("Initializing Ribbon", true);

            // Create a custom ribbon tab
            var revitTab = string.Format(McStart.RevitPlugin.Properties.Resources.RibbonTabTitle, ProductName);
            // Any exception from creating the tab or its items is caught by OnStartup and reported
            // as a UI activation error.
            application.CreateRibbonTab(revitTab);

            // Create a panel in custom Ribbon tab
            var revitSetupPanel = application.CreateRibbonPanel(revitTab, string.Format(McStart.RevitPlugin.Properties.Resources.RibbonPanelTitle, ProductName));

            // add the settings dlg button to the panel
            var settingBtnData = new PushButtonData("Settings", Shared.Properties.Resources.SettingsButtonText,
                                                     Assembly.GetExecutingAssembly().Location, typeof(Settings.SettingsCommand).FullName);
            var settingsBtn = revitSetupPanel.AddItem(settingBtnData) as PushButton;
            settingsBtn.LargeImage = new BitmapImage(new Uri($"pack://application:,,,/{Assembly.GetExecutingAssembly().GetName().Name};component/Images/Settings.png"));
            settingsBtn.AvailabilityClassName = typeof(McStart.RevitPlugin.Settings.SettingsCommand).FullName;

            // Create a panel in custom Ribbon tab
            var placementPanel = application.CreateRibbonPanel(revitTab, Shared.Properties.Resources.Placement);
            var placeInstanceBtn = placementPanel.AddItem(new PushButtonData("InsertPoints", McStart.RevitPlugin.Properties.Resources.InsertPointsButtonText,
                                                          Assembly.GetExecutingAssembly().Location, typeof(Placement.PlaceInstanceCommand).FullName)) as PushButton;
            placeInstanceBtn.LargeImage = new BitmapImage(new Uri($"pack://application:,,,/{Assembly.GetExecutingAssembly().GetName().Name};component/Images/InsertPoints.png"));
            placeInstanceBtn.AvailabilityClassName = typeof(Placement.PlaceInstanceCommand).FullName;

            // Kept in the PlacementComboBox property rather than in a local, so the chosen
            // placement mode stays reachable after startup. Each of its two members uses the same
            // localized text as both name and label.
            PlacementComboBox = placementPanel.AddItem(new ComboBoxData(Shared.Properties.Resources.Placement)) as ComboBox;
            PlacementComboBox.AddItem(new ComboBoxMemberData(Shared.Properties.Resources.PlaceWorkplaneBased, Shared.Properties.Resources.PlaceWorkplaneBased));
            PlacementComboBox.AddItem(new ComboBoxMemberData(Shared.Properties.Resources.LevelBased, Shared.Properties.Resources.LevelBased));

            // Create a panel in custom Ribbon tab
            CreateVisibilityPanel(application);

            // Create a panel in custom Ribbon tab
            var tagPanel = application.CreateRibbonPanel(revitTab, Shared.Properties.Resources.Tag);

            var tagPointsBtn = tagPanel.AddItem(new PushButtonData("Tag", Shared.Properties.Resources.TagButtonText, 
                                                Assembly.GetExecutingAssembly().Location, typeof(Tags.TagCommand).FullName)) as PushButton;
            tagPointsBtn.LargeImage = new BitmapImage(new Uri($"pack://application:,,,/{Assembly.GetExecutingAssembly().GetName().Name};component/Images/Tag.png"));
            tagPointsBtn.AvailabilityClassName = typeof(Tags.TagCommand).FullName;

            var exportPanel = application.CreateRibbonPanel(revitTab, McStart.RevitPlugin.Properties.Resources.Export);
            var splitButtonData = new SplitButtonData("Export", Properties.Resources.ExportSplitButtonText);
            var splitButton = exportPanel.AddItem(splitButtonData) as SplitButton;
            // Makes the split button's face show the last export command that was used.
            splitButton.IsSynchronizedWithCurrentItem = true;

            var exportPointsBtn = splitButton.AddPushButton(new PushButtonData("ExportPoints", McStart.RevitPlugin.Properties.Resources.ExportPointsButtonText,
                                                            Assembly.GetExecutingAssembly().Location, typeof(ExportToFileCommand).FullName)) as PushButton;
            exportPointsBtn.LargeImage = new BitmapImage(new Uri($"pack://application:,,,/{Assembly.GetExecutingAssembly().GetName().Name};component/Images/ExportPoints.png"));
            exportPointsBtn.AvailabilityClassName = typeof(ExportToFileCommand).FullName;

            var exportBackgroundPointsbtn = splitButton.AddPushButton(new PushButtonData("ExportBackgroundfileAndPoints", Properties.Resources.ExportBackgroundfileAndPointsButtonText,
                                                        Assembly.GetExecutingAssembly().Location, typeof(ExportBackgroundfileAndPointsCommand).FullName)) as PushButton;
            exportBackgroundPointsbtn.LargeImage = new BitmapImage(new Uri($"pack://application:,,,/{Assembly.GetExecutingAssembly().GetName().Name};component/Images/ExportBackgroundfile.png"));
            exportBackgroundPointsbtn.AvailabilityClassName = typeof(ExportBackgroundfileAndPointsCommand).FullName;

            application.ControlledApplication.WriteJournalComment("Ribbon Initialized", true);
        }

        /// <summary>
        /// Starts watching the live folder named in the config file for the import file
        /// mcsImport.txt. One ImportFromFileCommand instance is shared by the monitor and the
        /// ImportReady handler.
        /// </summary>
        private void MonitorLiveFolder(UIControlledApplication application)
        {
            string liveDir = IniFile.LiveFolder;
            Import.ImportFromFileCommand importCommand = new Import.ImportFromFileCommand();
            application.ControlledApplication.WriteJournalComment($"Start monitoring Live Folder {liveDir}", true);

            Monitor = new LiveDirectoryMonitor(liveDir, application, importCommand, this, "mcsImport.txt", Shared.Properties.Resources.ImportReadyMessage);

            // Runs for each ready import. Settings are read from the event's document, and the
            // points already in that document are passed to the import. Design points are numbered
            // from the settings' start id and measurement points from 1. Exceptions are reported
            // here and are not rethrown to the monitor.
            Monitor.ImportReady += (sender, e) =>
            {
                try
                {
                    var settingModel = new Settings.SettingModel(e.Document, this);

                    var options = new PointGroup[]
                                  {
                                      new PointGroup(DesignPointSymbolName, settingModel.Group.StartId),
                                      new PointGroup(MeasurementPointSymbolName, 1)
                                  };

                    // Points are read in the document's length unit, the unit the file is read in.
                    var points = PointGroup.FromDocument(e.Document, settingModel.UnitType, this, options);

                    importCommand.ImportFromFile(e.Document, points, settingModel, this);
                }
                catch (Exception ex)
                {
                    ErrorHandler.HandleException(application.ControlledApplication, ex, string.Format(Shared.Properties.Resources.LiveDirectoryTitle, ProductName),
                                                 string.Format(Shared.Properties.Resources.LiveDirectoryError, ProductName, Supplier));
                }
            };
        }

        /// <summary>
        /// Formats the tab title the same way InitializeRibbon does; the panel only lands in that
        /// tab while both strings match.
        /// </summary>
        private void CreateVisibilityPanel(UIControlledApplication application)
        {
            var visibilityPanel = application.CreateRibbonPanel(string.Format(McStart.RevitPlugin.Properties.Resources.RibbonTabTitle, ProductName), McStart.RevitPlugin.Properties.Resources.Visibility);
            var visibilityBtn = visibilityPanel.AddItem(new PushButtonData("VisibilityWindow", McStart.RevitPlugin.Properties.Resources.VisibilityWindow,
                                              Assembly.GetExecutingAssembly().Location, typeof(Visibility.VisibilityCommand).FullName)) as PushButton;
            visibilityBtn.LargeImage = new BitmapImage(new Uri($"pack://application:,,,/{Assembly.GetExecutingAssembly().GetName().Name};component/Images/Hide.png"));
            visibilityBtn.AvailabilityClassName = typeof(Visibility.VisibilityCommand).FullName;
        }
    }
}
