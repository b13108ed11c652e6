/*
 * Sets up a Revit add-in for surveying points: on startup it loads settings, watches a live folder
 * for trigger files, registers symbols and builds a ribbon tab of commands. OnStartup runs these
 * steps in a fixed order and stops at the first failing step, returning the result from
 * ErrorHandler. The ini file comes first because MonitorLiveFolder reads its LiveFolder value.
 * Each live-folder monitor gets its own command instance, and the handler attached to that monitor
 * calls the same instance. The transformation matrix turns the document's internal coordinates
 * into project coordinates using the active project location.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AvalonWizard;
using Dratezo.McNext.RevitPlugin.AutoGeometry;
using Dratezo.McNext.RevitPlugin.Edit;
using Dratezo.McNext.RevitPlugin.Mep;
using Dratezo.McNext.RevitPlugin.Import;
using Dratezo.McNext.RevitPlugin.Autoplace;
using Dratezo.McNext.RevitPlugin.Grid;
using Dratezo.McNext.RevitPlugin.Markers;
using Dratezo.McNext.RevitPlugin.PasteFromClipboard;
using Dratezo.McNext.RevitPlugin.Placement;
using Dratezo.McNext.RevitPlugin.Settings;
using Dratezo.McNext.RevitPlugin.State;
using Dratezo.McNext.RevitPlugin.Tags;
using Dratezo.McNext.RevitPlugin.Utilities;
using Dratezo.McNext.RevitPlugin.Visibility;
using Dratezo.Shared;
using Dratezo.Shared.Points;
using Dratezo.Shared.Settings;
using Dratezo.Shared.Utilities;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.Deviations;
using Dratezo.McNext.RevitPlugin.Export;
using Dratezo.Shared.Import;
using SharedResources = Dratezo.Shared.Properties.Resources;
using Dratezo.McStart.RevitPlugin.Settings;

namespace Dratezo.McNext.RevitPlugin
{
    /// <summary>
    /// Application entry point for the add-in, extending the shared base with its own product,
    /// symbols, ribbon and folder monitors.
    /// </summary>
    public class RevitApplication : RevitApplicationBase
    {
        /// <summary>
        /// Created only after the ribbon has been built; holding it in a field keeps the instance
        /// referenced for the life of the application.
        /// </summary>
        private DuplicatePointDetector _duplicatePointDetector;

        /// <summary>
        /// Created once per application instance by the property initializer and never replaced,
        /// because the property has no setter.
        /// </summary>
        public IWizardModelState wizardModelState { get; } = new WizardModelState();
        /// <summary>
        /// Family names paired with their .rfa file names, followed by the parameter names that
        /// deviation elements are read and written through.
        /// </summary>
        public const string MarkerFamilyName = "Marker";
        public const string MarkerFamilyFileName = "Marker.rfa";
        public const string DeviationFamilyName = "Deviation";
        public const string DeviationFamilyFileName = "Deviation.rfa";
        public const string DeviationCoordinatesPropertyName = "Coordinates";
        public const string DeviationNumberPropertyName = "Number";
        public const string DeviationDescriptionPropertyName = "Deviation Description";
        public const string DeviationGroupPropertyName = "Deviation Group";
        public const string DeviationSizePropertyName = "Size";
        public const string OctantPropertyName = "Octant";
        public const string ZVisiblePropertyName = "Z Visible";

        /// <summary>
        /// Public constructor for the default product; it throws when GetAssembly returns null for
        /// the AvalonWizard type.
        /// </summary>
        public RevitApplication()
            : base(DratezoProduct.McNext2013)
        {
            if (Assembly.GetAssembly(typeof(AvalonWizard.Wizard97)) == null)
            {
                throw new Exception("The AvalonWizard must be loaded to ensure all dialogs work");
            }
        }

        /// <summary>
        /// Lets a subclass choose another product, without the wizard assembly check that the
        /// public constructor makes.
        /// </summary>
        protected RevitApplication(DratezoProduct product) : base(product)
        {
        }

        /// <summary>
        /// Builds a new Guid from the assembly's GuidAttribute on every read; Single throws unless
        /// exactly one such attribute is present.
        /// </summary>
        public static Guid ApplicationId => new Guid((Assembly.GetExecutingAssembly().GetCustomAttributes(false).Single(x => x is GuidAttribute) as GuidAttribute)!.Value);

        /// <summary>
        /// Set only by LoadSymbols. It stays null until startup reaches that step, and it is not
        /// added to the built-in symbol list.
        /// </summary>
        public Symbol? DeviationSymbolAboveTolerance
        {
            get;
            private set;
        }

        public Symbol? DeviationSymbolBelowTolerance
        {
            get;
            private set;
        }

        public Symbol? MarkerSymbol
        {
            get;
            private set;
        }

        /// <summary>
        /// Read from the assembly's AssemblyProductAttribute on each access; Single throws unless
        /// exactly one is present.
        /// </summary>
        public override string ProductName => (Assembly.GetExecutingAssembly().GetCustomAttributes(false).Single(x => x is AssemblyProductAttribute)!
            as AssemblyProductAttribute)!.Product;

        /// <summary>
        /// Assigned in MonitorLiveFolder, which also sets the base class's Monitor. These two
        /// properties hold the monitors for measured points and for deviation imports.
        /// </summary>
        private LiveDirectoryMonitor GenerateMonitor
        {
            get;
            set;
        }

        private LiveDirectoryMonitor ImportDeviationsMonitor
        {
            get;
            set;
        }

        /// <summary>
        /// Asks the active project location for its position at the internal origin, then combines
        /// a rotation about Z by the position's angle with a translation by its east-west,
        /// north-south and elevation offsets.
        /// </summary>
        public override Autodesk.Revit.DB.Transform GetTransformationMatrix(Autodesk.Revit.DB.Document document)
        {
            XYZ xyz = new XYZ(0.0, 0.0, 0.0);
            ProjectPosition projectPosition = document.ActiveProjectLocation.GetProjectPosition(xyz);
            // Multiply applies the rotation first and the translation second. For example, with
            // angle π/2 and offsets (10, 0, 0), the point (1, 0, 0) rotates to (0, 1, 0) and then
            // moves to (10, 1, 0).
            return Autodesk.Revit.DB.Transform.CreateTranslation(
                    new XYZ(projectPosition.EastWest, projectPosition.NorthSouth, projectPosition.Elevation)).
                Multiply(Autodesk.Revit.DB.Transform.CreateRotationAtPoint(new XYZ(0.0, 0.0, 1.0), projectPosition.Angle, xyz));
        }

        public override Result OnShutdown(UIControlledApplication application)
        {
            // Writes the journal entry before the base shutdown runs, so the note is recorded even
            // if base cleanup fails.
            application.ControlledApplication.WriteJournalComment("MC Next stopped", true);
            return base.OnShutdown(application);
        }

        public override Result OnStartup(UIControlledApplication application)
        {
            application.ControlledApplication.WriteJournalComment("MC Next starting", true);
            try
            {
                // Only FileNotFoundException is handled here; any other exception from the ini
                // constructor leaves OnStartup uncaught.
                IniFile = new McNextIniFile(Product);
            }
            catch (System.IO.FileNotFoundException e)
            {
                return ErrorHandler.HandleException(application.ControlledApplication, e,
                    SharedResources.ConfigFileError,
                    string.Format(SharedResources.ConfigFileErrorMessage, ProductName, Supplier));
            }
            // The base startup runs only after IniFile is assigned. A non-success result is passed
            // straight back, so no monitors, symbols or ribbon are created.
            Result result = base.OnStartup(application);
            if (result != Result.Succeeded)
            {
                return result;
            }
            try
            {
                // Needs IniFile to be set, since it reads IniFile.LiveFolder with a null-forgiving
                // operator.
                MonitorLiveFolder(application);
            }
            catch (Exception e)
            {
                return ErrorHandler.HandleException(application.ControlledApplication, e,
                    string.Format(SharedResources.LiveDirectoryTitle, ProductName),
                    string.Format(SharedResources.LiveDirectoryError, ProductName, Supplier));
            }
            try
            {
                Upgrader = new SettingUpgrader(application, this);
            }
            catch (Exception e)
            {
                return ErrorHandler.HandleException(application.ControlledApplication, e,
                    string.Format(SharedResources.UpgradeInitErrorTitle, ProductName),
                    string.Format(SharedResources.UpgradeInitErrorMessage, ProductName, Supplier));
            }
            // Runs outside any try block, so an exception from image loading here is not routed
            // through ErrorHandler.
            LoadSymbols();
            try
            {
                InitializeRibbon(application);
            }
            catch (Exception e)
            {
                return ErrorHandler.HandleException(application.ControlledApplication, e,
                    SharedResources.UIActivationErrorTitle, SharedResources.UIActivationErrorMessage);
            }

            // Reached only when every earlier step has succeeded, so the success journal entry is
            // written only after a full startup.
            _duplicatePointDetector = new DuplicatePointDetector(application, this);
            application.ControlledApplication.WriteJournalComment("MC Next started", true);
            return Result.Succeeded;
        }

        /// <summary>
        /// Registers four point symbols as built-in symbols. The two deviation symbols and the
        /// marker symbol are kept in properties and not registered, and all three use the same
        /// image.
        /// </summary>
        private void LoadSymbols()
        {
            AddBuiltInSymbol(CreateSymbol("Design Point", "component/Images/SettingsDlg_ImageSymbol6.png"));
            AddBuiltInSymbol(CreateSymbol("Measurement Point", "component/Images/SettingsDlg_ImageSymbol2.png"));
            AddBuiltInSymbol(CreateSymbol("Design Point Square", "component/Images/SettingsDlg_ImageSymbol8.png"));
            AddBuiltInSymbol(CreateSymbol("Measurement Point Square", "component/Images/SettingsDlg_ImageSymbol4.png"));
            DeviationSymbolAboveTolerance = CreateSymbol("Deviation Above Tolerance", "component/Images/SettingsDlg_ImageSymbol9.png");
            DeviationSymbolBelowTolerance = CreateSymbol("Deviation Below Tolerance", "component/Images/SettingsDlg_ImageSymbol9.png");
            MarkerSymbol = CreateSymbol(MarkerFamilyName, "component/Images/SettingsDlg_ImageSymbol9.png");
        }

        private static Symbol CreateSymbol(string name, string imagePath)
        {
            // Loads the image eagerly, so a bad resource path fails while the symbol is created,
            // not later when it is drawn.
            BitmapImage bitmapImage = CreateBitmapImage(imagePath);
            return new Symbol(name, bitmapImage);
        }

        /// <summary>
        /// Looks for the resource in this plugin's assembly first and then in the assembly that
        /// holds RevitApplicationBase. If both lookups throw, it throws an AggregateException that
        /// wraps both exceptions.
        /// </summary>
        private static BitmapImage CreateBitmapImage(string imagePath)
        {
            try
            {
                return CreateBitmapImage(imagePath, Assembly.GetAssembly(typeof(RevitApplication)));
            }
            catch (Exception e)
            {
                try
                {
                    return CreateBitmapImage(imagePath, Assembly.GetAssembly(typeof(RevitApplicationBase)));
                }
                catch (Exception ex)
                {
                    throw new AggregateException("Failed to find image resource in plugin and sharedbase", new Exception[]
                    {
                        e, ex
                    });
                }
            }
        }

        private static BitmapImage CreateBitmapImage(string imagePath, Assembly assembly)
        {
            return new BitmapImage(new Uri($"pack://application:,,,/{assembly.GetName().Name};{imagePath}"));
        }

        protected override void ApplyLocalization(UIControlledApplication application, McIniFileBase iniFile)
        {
            // The base call runs first, so the plugin's resources then copy whatever culture the
            // shared resources hold at that point.
            base.ApplyLocalization(application, iniFile);
            McNext.RevitPlugin.Properties.Resources.Culture = SharedResources.Culture;
        }

        /// <summary>
        /// Builds one tab titled from a format string that includes ProductName. Every panel must
        /// be created under that exact title, and they are added to the tab in the order written
        /// here.
        /// </summary>
        private void InitializeRibbon(UIControlledApplication application)
        {
            application.ControlledApplication.WriteJournalComment("Initializing Ribbon", true);
            // Each PushButtonData below points at this assembly's file path, so Revit loads each
            // command class by its full name from this assembly.
            string assemblyLocation = Assembly.GetExecutingAssembly().Location;
            var tabTitle = string.Format(McNext.RevitPlugin.Properties.Resources.RibbonTabTitle, ProductName);
            application.CreateRibbonTab(tabTitle);
            RibbonPanel settingsPanel = application.CreateRibbonPanel(tabTitle, string.Format(McNext.RevitPlugin.Properties.Resources.Settings, ProductName));
            RibbonPanel editPanel = application.CreateRibbonPanel(tabTitle, McNext.RevitPlugin.Properties.Resources.Edit);
            RibbonPanel placementPanel = application.CreateRibbonPanel(tabTitle, SharedResources.Placement);
            RibbonPanel visibilityPanel = application.CreateRibbonPanel(tabTitle, McNext.RevitPlugin.Properties.Resources.Visibility);
            RibbonPanel autoPlacementPanel = application.CreateRibbonPanel(tabTitle, McNext.RevitPlugin.Properties.Resources.AutoPlacement);
            RibbonPanel tagPanel = application.CreateRibbonPanel(tabTitle, SharedResources.Tag);
            RibbonPanel mepPanel = application.CreateRibbonPanel(tabTitle, SharedResources.Mep);
            RibbonPanel deviationPanel = application.CreateRibbonPanel(tabTitle, McNext.RevitPlugin.Properties.Resources.Deviations);
            RibbonPanel exportPanel = application.CreateRibbonPanel(tabTitle, McNext.RevitPlugin.Properties.Resources.Export);
            RibbonPanel markerPanel = application.CreateRibbonPanel(tabTitle, McNext.RevitPlugin.Properties.Resources.Markers);
            
            CreatePushButton<SettingsCommand>(settingsPanel, "Settings", SharedResources.SettingsButtonText, "component/Images/Settings.png");
            CreatePushButton<ImportFromFileCommand>(settingsPanel, "UpdateProject", SharedResources.UpdateProjectButtonText, "component/Images/UpdateProject.png");
            CreatePushButton<EditPointsCommand>(editPanel, "EditPoints", McNext.RevitPlugin.Properties.Resources.EditPointsButtonText, "component/Images/EditPoints.png");
            
            CreatePushButton<PasteFromClipboardCommand>(placementPanel, "InsertPointsFromClipboard", McNext.RevitPlugin.Properties.Resources.InsertPointsFromClipboardButtonText, "component/Images/InsertPointsFromClipboard.png");
            CreatePushButton<PlaceTopRightCommand>(placementPanel, "InsertPointsTopRight", SharedResources.InsertPointsButtonText, "component/Images/InsertPoints.png");
            // The combo box gets two members whose name and display text are the same resource
            // string.
            PlacementComboBox = (ComboBox)placementPanel.AddItem(new ComboBoxData(SharedResources.Placement));
            PlacementComboBox.AddItem(new ComboBoxMemberData(SharedResources.PlaceWorkplaneBased, SharedResources.PlaceWorkplaneBased));
            PlacementComboBox.AddItem(new ComboBoxMemberData(SharedResources.LevelBased, SharedResources.LevelBased));

            CreatePushButton<VisibilityCommand>(visibilityPanel, "PointGroupVisibilityWindow", McNext.RevitPlugin.Properties.Resources.VisibilityWindow, "component/Images/hide.png");

            CreatePushButton<AutoplaceCommand>(autoPlacementPanel, "AutoInsertPoints", McNext.RevitPlugin.Properties.Resources.AutoInsertPointsButtonText, "component/Images/AutoInsertPoints.png");
            CreatePushButton<AutoplaceMarkerCommand>(autoPlacementPanel, "AutoInsertMarkers", McNext.RevitPlugin.Properties.Resources.AutoInsertMarkersButtonText, "component/Images/AutoInsertMarkers.png");
            CreatePushButton<AutoGeometryCommand>(autoPlacementPanel, "AutoInsertGeometry", McNext.RevitPlugin.Properties.Resources.AutoInsertGeometryButtonText, "component/Images/AutoInsertGeometry.png");

            CreatePushButton<PlaceOnGridCommand>(autoPlacementPanel, "PlacePointsGrid", McNext.RevitPlugin.Properties.Resources.AutoInsertPointsGridButtonText, "component/Images/AutoInsertGrid.png");

            // Split buttons are built by hand instead of through CreatePushButton, because their
            // items are added to the split button with AddPushButton and not to the panel.
            // IsSynchronizedWithCurrentItem makes the split button show the item that was used
            // last.
            var tagSplitButton = tagPanel.AddItem(new SplitButtonData("Tag", SharedResources.Tag)) as SplitButton;
            tagSplitButton!.IsSynchronizedWithCurrentItem = true;
            var tagPoints = tagSplitButton.AddPushButton(new PushButtonData("Tag", SharedResources.TagButtonText, assemblyLocation, typeof(TagCommand).FullName));
            tagPoints.LargeImage = CreateBitmapImage("component/Images/Tag.png");
            tagPoints.AvailabilityClassName = typeof(TagCommand).FullName;
            var tagDeviations = tagSplitButton.AddPushButton(new PushButtonData("TagDeviations", McNext.RevitPlugin.Properties.Resources.TagDeviationsButtonText, assemblyLocation, typeof(TagDeviationsCommand).FullName));
            tagDeviations.LargeImage = CreateBitmapImage("component/Images/Tag.png");
            tagDeviations.AvailabilityClassName = typeof(TagDeviationsCommand).FullName;

            var placeMepSplitButton = mepPanel.AddItem(new SplitButtonData("Mep", SharedResources.MepFabricationHangersButtonText)) as SplitButton;
            placeMepSplitButton!.IsSynchronizedWithCurrentItem = true;
            var placeMepHangar = placeMepSplitButton.AddPushButton(new PushButtonData("MepHangar", SharedResources.MepFabricationHangersButtonText, assemblyLocation, typeof(PlaceMepHangarPointsCommand).FullName));
            placeMepHangar.AvailabilityClassName = typeof(PlaceMepHangarPointsCommand).FullName;
            placeMepHangar.LargeImage = CreateBitmapImage("component/Images/AutoInsertFabrication.png");
            var placeMepParts = placeMepSplitButton.AddPushButton(new PushButtonData("MepParts", SharedResources.MepFabricationPartsButtonText, assemblyLocation, typeof(PlaceMepPartsPointsCommand).FullName));
            placeMepParts.AvailabilityClassName = typeof(PlaceMepPartsPointsCommand).FullName;
            placeMepParts.LargeImage = CreateBitmapImage("component/Images/AutoInsertFabrication.png");
           

            CreatePushButton<GenerateDeviationsCommand>(deviationPanel, "GenerateDeviationsGrid", McNext.RevitPlugin.Properties.Resources.GenerateDeviations, "component/Images/GenerateDeviations.png");

            var exportSplitButton = exportPanel.AddItem(new SplitButtonData("Export", SharedResources.ExportSplitButtonText)) as SplitButton;
            exportSplitButton!.IsSynchronizedWithCurrentItem = true;
            var exportPoints = exportSplitButton.AddPushButton(new PushButtonData("ExportPoints", SharedResources.ExportPointsButtonText, assemblyLocation, typeof(ExportToFileCommand).FullName));
            exportPoints.LargeImage = CreateBitmapImage("component/Images/ExportPoints.png");
            exportPoints.AvailabilityClassName = typeof(ExportToFileCommand).FullName;
            var exportBackgroundfileAndPoints = exportSplitButton.AddPushButton(new PushButtonData("ExportBackgroundfileAndPoints", SharedResources.ExportBackgroundfileAndPointsButtonText, assemblyLocation, typeof(ExportBackgroundfileAndPointsCommand).FullName));
            exportBackgroundfileAndPoints.LargeImage = CreateBitmapImage("component/Images/ExportBackgroundfile.png");
            exportBackgroundfileAndPoints.AvailabilityClassName = typeof(ExportBackgroundfileAndPointsCommand).FullName;
            // Items added to the panel after AddSlideOut go into its slide-out area, so only the
            // export settings button appears there.
            exportPanel.AddSlideOut();
            CreatePushButton<ExportSettingsCommand>(exportPanel, "ExportSettings", SharedResources.ExportSettings, "component/Images/ExportSettings.png");

            // The marker panel starts out hidden. It is passed to the visibility controller in its
            // own group, apart from the other nine panels.
            markerPanel.Visible = false;
            CreatePushButton<PlaceMarkerCommand>(markerPanel, "PlaceMarker", McNext.RevitPlugin.Properties.Resources.PlaceMarker, "component/Images/PlaceMarker.png");

            // Update ribbon tabpanels visibilities
            new PanelVisibilityController(
            new RibbonPanel[] { settingsPanel, editPanel, placementPanel, visibilityPanel, 
                                autoPlacementPanel, tagPanel, mepPanel, deviationPanel, exportPanel },
            new RibbonPanel[] { markerPanel },
            application,
            this);

            application.ControlledApplication.WriteJournalComment("Ribbon Initialized", true);
        }

        /// <summary>
        /// The constraint requires T to implement both interfaces, so one class serves as the
        /// command and as its availability check, and both names are set to T's full name.
        /// </summary>
        private static void CreatePushButton<T>(RibbonPanel panel, string name, string text, string imagePath)
            where T : IExternalCommand, IExternalCommandAvailability
        {
            PushButton pushButton = (PushButton)panel.AddItem(new PushButtonData(name, text, Assembly.GetExecutingAssembly().Location, typeof(T).FullName));
            pushButton.LargeImage = CreateBitmapImage(imagePath);
            pushButton.AvailabilityClassName = typeof(T).FullName;
        }

        /// <summary>
        /// Three monitors watch the same live folder and are told apart only by the trigger file
        /// name. The TPC product (Tpc2013) uses the "tpc" prefix; every other product uses
        /// "mc".
        /// </summary>
        private void MonitorLiveFolder(UIControlledApplication application)
        {
            // The null-forgiving operator relies on OnStartup having assigned IniFile before this
            // method runs.
            string livefolder = IniFile!.LiveFolder;
            // Each command instance is passed to its monitor and also captured by that monitor's
            // handler, so both use the same object.
            var importCommand = new ImportFromFileCommand();
            var generateCommand = new GenerateDeviationsCommand();
            var importDeviationsCommand = new ImportDeviationsCommand();
            application.ControlledApplication.WriteJournalComment($@"Start monitoring Live Folder {livefolder}", true);
            bool isTpc = Product == DratezoProduct.Tpc2013;
            // Assigns the base class's Monitor property, unlike the other two monitors, which are
            // kept in this class's private properties.
            Monitor = new LiveDirectoryMonitor(livefolder, application, importCommand, this,
                isTpc ? "tpcImport.txt" : "mcImport.txt", SharedResources.ImportReadyMessage);
            Monitor!.ImportReady += (sender, e) =>
            {
                // Each handler catches its own exceptions and reports them through ErrorHandler,
                // so a failed import does not propagate out of the ImportReady event.
                try
                {
                    // A new SettingModel is built from the event's document each time, so units
                    // and groups reflect that document at the moment the trigger fires.
                    SettingModel settingModel = new SettingModel(e.Document, this);
                    // Reads the points currently in the document, using the setting's unit type
                    // and groups, before the import compares them with the file.
                    var points = PointGroup.FromDocument(e.Document, settingModel.UnitType, this, settingModel.Groups);
                    importCommand.ImportFromFile(e.Document, points, settingModel, this);
                }
                catch (Exception ex)
                {
                    ErrorHandler.HandleException(application.ControlledApplication, ex,
                        string.Format(SharedResources.LiveDirectoryTitle, ProductName), string.Format(SharedResources.LiveDirectoryError, ProductName, Supplier));
                }
            };

            GenerateMonitor = new LiveDirectoryMonitor(livefolder, application, generateCommand, this,
                isTpc ? "tpcMeasuredPoints.txt" : "mcMeasuredPoints.txt", McNext.RevitPlugin.Properties.Resources.DeviationsReadyMessage);
            GenerateMonitor.ImportReady += (sender, e) =>
            {
                try
                {
                    SettingModel settingModel = new SettingModel(e.Document, this);
                    // Passes the live folder path to the command. This handler reads no points
                    // from the document first, unlike the two import handlers.
                    generateCommand.GenerateDeviations(e.Document, e.Document.Application, this, settingModel, livefolder);
                }
                catch (Exception ex)
                {
                    ErrorHandler.HandleException(application.ControlledApplication, ex,
                        string.Format(SharedResources.LiveDirectoryTitle, ProductName), string.Format(SharedResources.LiveDirectoryError, ProductName, Supplier));
                }
            };

            // No ready message is passed to this monitor, unlike the other two.
            ImportDeviationsMonitor = new LiveDirectoryMonitor(livefolder, application, importDeviationsCommand, this,
                isTpc ? "tpcImportDeviations.txt" : "mcImportDeviations.txt");
            ImportDeviationsMonitor.ImportReady += (sender, e) =>
            {
                try
                {
                    SettingModel settingModel = new SettingModel(e.Document, this);
                    // Same sequence as the first import handler, with the deviation import command
                    // in place of the point import command.
                    var points = PointGroup.FromDocument(e.Document, settingModel.UnitType, this, settingModel.Groups);
                    importDeviationsCommand.ImportFromFile(e.Document, points, settingModel, this);
                }
                catch (Exception ex)
                {
                    ErrorHandler.HandleException(application.ControlledApplication, ex,
                        string.Format(SharedResources.LiveDirectoryTitle, ProductName), string.Format(SharedResources.LiveDirectoryError, ProductName, Supplier));
                }
            };
        }
    }
}
