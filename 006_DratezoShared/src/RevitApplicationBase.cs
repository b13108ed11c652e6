namespace Dratezo.Shared
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Media;
    using Autodesk.Revit.DB.Events;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Events;
    using Dratezo.McStart.RevitPlugin.Settings;
    using Dratezo.Shared.FamilyManagement;
    using Dratezo.Shared.Hasp;
    using Dratezo.Shared.Points;
    using Dratezo.Shared.Properties;
    using Dratezo.Shared.Settings;
    using Dratezo.Shared.Utilities;

    /// <summary>
    /// A base class for Revit external applications.
    /// </summary>
    public abstract class RevitApplicationBase : IExternalApplication
    {
        #region Annotation family name constructs.

        /// <summary>
        /// The name of the annotation coordinates family file in the assembly manifest.
        /// </summary>
        public const string AnnotationCoordinatesFileName = "Annotation_Coordinates.rfa";

        /// <summary>
        /// The name of the annotation description family file in the assembly manifest.
        /// </summary>
        public const string AnnotationDescriptionFileName = "Annotation_Description.rfa";

        /// <summary>
        /// The name of the annotation description coordinates family file in the assembly manifest.
        /// </summary>
        public const string AnnotationDescriptionCoordinatesFileName = "Annotation_Description_Coordinates.rfa";

        /// <summary>
        /// The name of the annotation mark family file in the assembly manifest.
        /// </summary>
        public const string AnnotationMarkFileName = "Annotation_Mark.rfa";

        /// <summary>
        /// The name of the annotation mark coordinates family file in the assembly manifest.
        /// </summary>
        public const string AnnotationMarkCoordinatesFileName = "Annotation_Mark_Coordinates.rfa";

        /// <summary>
        /// The name of the annotation mark description family file in the assembly manifest.
        /// </summary>
        public const string AnnotationMarkDescriptionFileName = "Annotation_Mark_Description.rfa";

        /// <summary>
        /// The name of the annotation mark description coordinates family file in the assembly manifest.
        /// </summary>
        public const string AnnotationMarkDescriptionCoordinatesFileName = "Annotation_Mark_Description_Coordinates.rfa";

        /// <summary>
        /// The name of the annotation coordinates family in the annotation manager.
        /// </summary>
        public const string AnnotationCoordinatesName = "Annotation_Coordinates";

        /// <summary>
        /// The name of the annotation description family in the annotation manager.
        /// </summary>
        public const string AnnotationDescriptionName = "Annotation_Description";

        /// <summary>
        /// The name of the annotation description coordinates family in the annotation manager.
        /// </summary>
        public const string AnnotationDescriptionCoordinatesName = "Annotation_Description_Coordinates";

        /// <summary>
        /// The name of the annotation mark family in the annotation manager.
        /// </summary>
        public const string AnnotationMarkName = "Annotation_Mark";

        /// <summary>
        /// The name of the annotation mark coordinates family in the annotation manager.
        /// </summary>
        public const string AnnotationMarkCoordinatesName = "Annotation_Mark_Coordinates";

        /// <summary>
        /// The name of the annotation mark description family in the annotation manager.
        /// </summary>
        public const string AnnotationMarkDescriptionName = "Annotation_Mark_Description";

        /// <summary>
        /// The name of the annotation mark description coordinates family in the annotation manager.
        /// </summary>
        public const string AnnotationMarkDescriptionCoordinatesName = "Annotation_Mark_Description_Coordinates";

        /// <summary>
        /// The file names of all annotation families in the assembly manifest.
        /// </summary>
        public static readonly string[] AnnotationFileNames =
        {
            AnnotationCoordinatesFileName,
            AnnotationDescriptionFileName,
            AnnotationDescriptionCoordinatesFileName,
            AnnotationMarkFileName,
            AnnotationMarkCoordinatesFileName,
            AnnotationMarkDescriptionFileName,
            AnnotationMarkDescriptionCoordinatesFileName
        };

        /// <summary>
        /// The names of all annotation families in the annotation manager.
        /// </summary>
        public static readonly string[] AnnotationNames =
        {
            AnnotationCoordinatesName,
            AnnotationDescriptionName,
            AnnotationDescriptionCoordinatesName,
            AnnotationMarkName,
            AnnotationMarkCoordinatesName,
            AnnotationMarkDescriptionName,
            AnnotationMarkDescriptionCoordinatesName
        };

        #endregion

        #region Family name constructs.

        /// <summary>
        /// The name of the point Revit family.
        /// </summary>
        public const string FamilyName = "Point";

        /// <summary>
        /// The name of the point Revit family file.
        /// </summary>
        public const string FamilyFileName = "Point.rfa";

        #endregion

        #region Point family parameter names.

        /// <summary>
        /// The name of the number (or ID) parameter of the point Revit family.
        /// </summary>
        public const string PointNumberPropertyName = "Number";

        /// <summary>
        /// The name of the description parameter of the point Revit family.
        /// </summary>
        public const string PointDescriptionPropertyName = "Point Description";

        /// <summary>
        /// The name of the size parameter of the point Revit family.
        /// </summary>
        public const string PointSizePropertyName = "Size";

        /// <summary>
        /// The name of the coordinates parameter of the point Revit family.
        /// </summary>
        public const string CoordinatesPropertyName = "Coordinates";

        #endregion

        /// <summary>
        /// Filled only through AddBuiltInSymbol; callers see it through BuiltInSymbols as a
        /// read-only wrapper, so they cannot add or remove entries.
        /// </summary>
        private readonly List<Symbol> builtInSymbols = new List<Symbol>();

        /// <summary>
        /// Protection for the plugin.
        /// </summary>
        private HaspProtection haspProtection;

        /// <summary>
        /// Initializes a new instance of the RevitApplicationBase class.
        /// </summary>
        /// <param name="product">
        /// The DRATEZO product of this instance.
        /// </param>
        protected RevitApplicationBase(DratezoProduct product)
        {
            // Product is fixed for the life of the instance; LoadPointFamily branches on it to
            // pick the point family path and the set of tag families.
            this.Product = product;
        }

        /// <summary>
        /// Gets the product name of this plugin.
        /// </summary>
        public abstract string ProductName { get; }

        /// <summary>
        /// Gets this plugin's vendor ID.
        /// </summary>
        public static string VendorId
        {
            get
            {
                // Resolves to the assembly that contains this base class, not to the derived
                // add-in's assembly, so the vendor attribute has to be declared on the shared
                // assembly.
                var executingAssembly = Assembly.GetExecutingAssembly();
                try
                {
                    if (executingAssembly != null)
                    {
                        // Only the first VendorAttribute is used; if there is none, the getter
                        // falls through and returns an empty string.
                        if (executingAssembly.GetCustomAttributes(false).FirstOrDefault(x => x is VendorAttribute) is VendorAttribute vendorAttribute)
                        {
                            return vendorAttribute.VendorId;
                        }
                    }
                }
                catch (ArgumentNullException)
                {
                }

                // An empty string signals that no vendor attribute was found; callers have to
                // handle this value.
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the ini file of the external application
        /// </summary>
        public McIniFileBase IniFile { get; protected set; }

        /// <summary>
        /// Gets this DRATEZO product.
        /// </summary>
        public DratezoProduct Product { get; private set; }

        /// <summary>
        /// Gets the built in symbols for this DRATEZO product.
        /// </summary>
        public ReadOnlyCollection<Symbol> BuiltInSymbols
        {
            get
            {
                // Each get wraps the live list, so symbols added later still appear through a
                // wrapper obtained earlier.
                return new ReadOnlyCollection<Symbol>(this.builtInSymbols);
            }
        }

        /// <summary>
        /// Gets the the placement mode combo box of the application.
        /// </summary>
        public ComboBox PlacementComboBox { get; protected set; }

        /// <summary>
        /// Gets this plugin's company name.
        /// </summary>
        public string Supplier
        {
            get
            {
                // Reads the company attribute of the shared assembly; this text fills the error
                // messages that name the supplier.
                var executingAssembly = Assembly.GetExecutingAssembly();
                try
                {
                    if (executingAssembly != null)
                    {
                        if (executingAssembly.GetCustomAttributes(false).FirstOrDefault(x => x is AssemblyCompanyAttribute) is AssemblyCompanyAttribute copyrightAttribute)
                        {
                            return copyrightAttribute.Company;
                        }
                    }
                }
                catch (ArgumentNullException)
                {
                }

                // Without a company attribute the error messages show an empty supplier name.
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the DRATEZO assembly.
        /// </summary>
        protected Assembly SharedAssembly => Assembly.GetExecutingAssembly();

        /// <summary>
        /// Gets or sets the live directory monitor for the application.
        /// </summary>
        protected LiveDirectoryMonitor Monitor { get; set; }

        /// <summary>
        /// Gets the settings upgrader.
        /// </summary>
        public SettingUpgraderBase Upgrader { get; protected set; }

        /// <summary>
        /// Called when the application is starting.
        /// </summary>
        /// <param name="application">
        /// Controlled application upon which this plugin is started.
        /// </param>
        /// <returns>
        /// An enumerated value, indicating whether this plugin has been successfully loaded.
        /// </returns>
        public virtual Result OnStartup(UIControlledApplication application)
        {
            // The version check runs before any handler is attached, so an unsupported host leaves
            // no event subscriptions behind.
            var result = this.CheckVersion(application);
            if (result != Result.Succeeded)
            {
                return result;
            }

            // This anonymous handler cannot be detached in OnShutdown, because no reference to it
            // is kept.
            application.ControlledApplication.DocumentChanged += (sender, args) =>
                {
                    // Invalidate the target cache whenever a document changes.
                    CommandBase.Clear();
                };

            try
            {
                // IniFile must be set by the derived class before base.OnStartup runs;
                // ApplyLocalization reads iniFile.Language with no null check.
                this.ApplyLocalization(application, this.IniFile);
            }
            catch (InvalidOperationException ex)
            {
                // A config failure aborts startup with Failed, and ViewActivated is never
                // attached.
                return ErrorHandler.HandleException(
                    application.ControlledApplication,
                    ex,
                    Resources.ConfigFileError,
                    string.Format(Resources.ConfigFileErrorMessage, this.ProductName, this.Supplier));
            }

            // Attached last so the handler only runs once localization has succeeded; it needs
            // PlacementComboBox to be set already.
            application.ViewActivated += this.ApplicationViewActivated;
            return Result.Succeeded;
        }

        /// <summary>
        /// Called when the application is shutting down.
        /// </summary>
        /// <param name="application">
        /// Controlled application upon which this plugin has been started.
        /// </param>
        /// <returns>
        /// An enumerated value, indicating whether this plugin has been successfully shut down.
        /// </returns>
        public virtual Result OnShutdown(UIControlledApplication application)
        {
            // Detaches only the ViewActivated handler; the DocumentChanged lambda stays attached.
            application.ViewActivated -= this.ApplicationViewActivated;
            return Result.Succeeded;
        }

        /// <summary>
        /// Gets an identity transformation matrix that maps directly the x, y and z coordinates or RWCS to model points.
        /// </summary>
        /// <returns>
        /// The identity transformation matrix.
        /// </returns>
        public Autodesk.Revit.DB.Transform GetIdentityTransformationMatrix()
        {
            // A translation by the zero vector leaves every point unchanged.
            return Autodesk.Revit.DB.Transform.CreateTranslation(new Autodesk.Revit.DB.XYZ());
        }

        /// <summary>
        /// Gets the transformation matrix that will transform from RWCS to PBS coordinates.
        /// </summary>
        /// <param name="document">
        /// Document to retrieve transformation matrix from.
        /// </param>
        /// <returns>
        /// Transformation matrix.
        /// </returns>
        public abstract Autodesk.Revit.DB.Transform GetTransformationMatrix(Autodesk.Revit.DB.Document document);

        /// <summary>
        /// Applies a localization of the external command user interface based on the ini file settings.
        /// </summary>
        /// <param name="application">
        /// Controlled application upon which this plugin is started.
        /// </param>
        /// <param name="iniFile">
        /// The ini file to use.
        /// </param>
        protected virtual void ApplyLocalization(UIControlledApplication application, McIniFileBase iniFile)
        {
            // Any language other than German, Dutch or French, including one added to McLanguage
            // later, falls back to en-US.
            var language = iniFile.Language;
            switch (language)
            {
                case McLanguage.German:
                    // Setting Resources.Culture changes every localized string taken from
                    // Resources afterwards, including the placement names that
                    // ApplicationViewActivated compares against.
                    Resources.Culture = new CultureInfo("de-DE");
                    application.ControlledApplication.WriteJournalComment("Localization de-DE applied", true);
                    break;
                case McLanguage.Dutch:
                    Resources.Culture = new CultureInfo("nl-NL");
                    application.ControlledApplication.WriteJournalComment("Localization nl-NL applied", true);
                    break;
                case McLanguage.French:
                    Resources.Culture = new CultureInfo("fr-FR");
                    application.ControlledApplication.WriteJournalComment("Localization fr-FR applied", true);
                    break;
                default:
                    Resources.Culture = new CultureInfo("en-US");
                    application.ControlledApplication.WriteJournalComment("Localization en-US applied", true);
                    break;
            }
        }

        /// <summary>
        /// Adds a built in symbol.
        /// </summary>
        /// <param name="name">
        /// Name of the symbol.
        /// </param>
        /// <param name="icon">
        /// Icon of the symbol.
        /// </param>
        protected void AddBuiltInSymbol(string name, ImageSource icon)
        {
            var symbol = new Symbol(name, icon);
            this.builtInSymbols.Add(symbol);
        }

        /// <summary>
        /// Checks whether the current Revit version is supported.
        /// </summary>
        /// <param name="application">
        /// Controlled application upon which this plugin is started.
        /// </param>
        /// <returns>
        /// The result of the check.
        /// </returns>
        private Result CheckVersion(UIControlledApplication application)
        {
            // Stays 0 if parsing fails, so the error message then reports version 0.
            var revitVersion = 0;
            try
            {
                // VersionNumber is expected to be a plain integer such as "2019"; any other text
                // falls through to the unsupported path.
                revitVersion = int.Parse(application.ControlledApplication.VersionNumber);
                // Any version from 2012 upward is accepted; there is no upper bound.
                if (revitVersion >= 2012)
                {
                    return Result.Succeeded;
                }
            }
            catch (ArgumentNullException)
            {
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }

            // Every parse failure and every version below 2012 ends here and returns Failed
            // through the dialog helper.
            string message = string.Format(Resources.RevitVersionNotSupportedErrorMessage, revitVersion, this.ProductName);
            return ErrorHandler.HandleException(
                application.ControlledApplication,
                new InvalidOperationException(message),
                Resources.RevitVersionNotSupportedErrorTitle,
                message);
        }

        /// <summary>
        /// Fired when the user opens a different view.
        /// </summary>
        /// <param name="sender">
        /// The event sender.
        /// </param>
        /// <param name="e">
        /// Event parameters.
        /// </param>
        private void ApplicationViewActivated(object sender, ViewActivatedEventArgs e)
        {
            // Dereferences PlacementComboBox before the null view check, so the combo box must
            // exist before any view is activated.
            var items = this.PlacementComboBox.GetItems();
            if (e.CurrentActiveView == null)
            {
                return;
            }

            // Taken before the switch so the error handlers have an application to log to.
            var application = e.CurrentActiveView.Document.Application;
            try
            {
                // View types not listed here leave the current placement mode unchanged.
                switch (e.CurrentActiveView.ViewType)
                {
                    case Autodesk.Revit.DB.ViewType.ThreeD:
                        // Single throws InvalidOperationException when no item, or more than one
                        // item, matches the localized name.
                        this.PlacementComboBox.Current = items.Single(x => x.Name == Resources.PlaceWorkplaneBased);
                        break;
                    case Autodesk.Revit.DB.ViewType.FloorPlan:
                    case Autodesk.Revit.DB.ViewType.CeilingPlan:
                    case Autodesk.Revit.DB.ViewType.AreaPlan:
                    case Autodesk.Revit.DB.ViewType.EngineeringPlan:
                        // All plan-like views share the level-based mode.
                        this.PlacementComboBox.Current = items.Single(x => x.Name == Resources.LevelBased);
                        break;
                }
            }
            catch (ArgumentNullException ex)
            {
                // Errors are reported through a dialog and not rethrown, because this runs inside
                // a Revit event.
                ErrorHandler.HandleException(application, ex, Resources.SettingPlacementModeFailed, Resources.InvalidPlacementOption);
            }
            catch (InvalidOperationException ex)
            {
                ErrorHandler.HandleException(application, ex, Resources.SettingPlacementModeFailed, Resources.MultiplePlacementOptions);
            }
        }
    }
}
