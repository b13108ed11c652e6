/*
 * Base for the plugin's Revit external applications, holding the family, annotation and parameter
 * names used elsewhere. On startup it checks the Revit version and hooks document events that
 * clear CommandBase. It then applies the language from the ini file and keeps the placement combo
 * box in step with the active view. Derived classes supply the product name, transformation
 * matrix, ini file, combo box and built-in symbols. They must set IniFile and PlacementComboBox
 * before the base OnStartup and view activation reach them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Dratezo.McStart.RevitPlugin.Settings;
using Dratezo.Shared.Points;
using Dratezo.Shared.Properties;
using Dratezo.Shared.Utilities;
using Document = Autodesk.Revit.DB.Document;

namespace Dratezo.Shared
{
    public abstract class RevitApplicationBase : IExternalApplication
    {
        public const string AnnotationCoordinatesFileName = "Annotation_Coordinates.rfa";
        public const string AnnotationDescriptionFileName = "Annotation_Description.rfa";
        public const string AnnotationDescriptionCoordinatesFileName = "Annotation_Description_Coordinates.rfa";
        public const string AnnotationMarkFileName = "Annotation_Mark.rfa";
        public const string AnnotationMarkCoordinatesFileName = "Annotation_Mark_Coordinates.rfa";
        public const string AnnotationMarkDescriptionFileName = "Annotation_Mark_Description.rfa";
        public const string AnnotationMarkDescriptionCoordinatesFileName = "Annotation_Mark_Description_Coordinates.rfa";

        /// <summary>
        /// Listed in the same order as AnnotationNames; each file name is the matching name plus
        /// the .rfa extension.
        /// </summary>
        public static readonly string[] AnnotationFileNames = new[]
                                                              {
                                                                  AnnotationCoordinatesFileName,
                                                                  AnnotationDescriptionFileName,
                                                                  AnnotationDescriptionCoordinatesFileName,
                                                                  AnnotationMarkFileName,
                                                                  AnnotationMarkCoordinatesFileName,
                                                                  AnnotationMarkDescriptionFileName,
                                                                  AnnotationMarkDescriptionCoordinatesFileName
                                                              };

        public const string AnnotationCoordinatesName = "Annotation_Coordinates";
        public const string AnnotationDescriptionName = "Annotation_Description";
        public const string AnnotationDescriptionCoordinatesName = "Annotation_Description_Coordinates";
        public const string AnnotationMarkName = "Annotation_Mark";
        public const string AnnotationMarkCoordinatesName = "Annotation_Mark_Coordinates";
        public const string AnnotationMarkDescriptionName = "Annotation_Mark_Description";
        public const string AnnotationMarkDescriptionCoordinatesName = "Annotation_Mark_Description_Coordinates";

        public static readonly string[] AnnotationNames = new[]
                                                              {
                                                                  AnnotationCoordinatesName,
                                                                  AnnotationDescriptionName,
                                                                  AnnotationDescriptionCoordinatesName,
                                                                  AnnotationMarkName,
                                                                  AnnotationMarkCoordinatesName,
                                                                  AnnotationMarkDescriptionName,
                                                                  AnnotationMarkDescriptionCoordinatesName
                                                              };

        /// <summary>
        /// DocumentExtensions finds point families by this exact name.
        /// </summary>
        public const string FamilyName = "Point";

        public const string FamilyFileName = FamilyName + ".rfa";

        /// <summary>
        /// FamilyInstanceExtension.GetPointNumber reads the parameter with this name.
        /// </summary>
        public const string PointNumberPropertyName = "Number";
        public const string PointDescriptionPropertyName = "Point Description";
        public const string PointSizePropertyName = "Size";
        public const string CoordinatesPropertyName = "Coordinates";

        private readonly List<Symbol> _builtInSymbols = new List<Symbol>();

        protected RevitApplicationBase(DratezoProduct product)
        {
            this.Product = product;
        }

        /// <summary>
        /// Used in upgrade, version and configuration messages.
        /// </summary>
        public abstract string ProductName { get; }

        public static string VendorId
        {
            get
            {
                return "DRATEZO";
            }
        }

        /// <summary>
        /// Read by ApplyLocalization during OnStartup for the language setting.
        /// </summary>
        public McIniFileBase IniFile { get; protected set; }

        public DratezoProduct Product { get; private set; }

        public ReadOnlyCollection<Symbol> BuiltInSymbols
        {
            get
            {
                // Wraps the live list rather than copying it, so symbols added later through
                // AddBuiltInSymbol show up in wrappers already handed out.
                return new ReadOnlyCollection<Symbol>(_builtInSymbols);
            }
        }

        public ComboBox PlacementComboBox { get; protected set; }

        public string Supplier
        {
            get
            {
                // GetExecutingAssembly returns the assembly containing this class, so the company
                // comes from the shared library's attributes; without an AssemblyCompanyAttribute
                // the result is an empty string.
                Assembly assembly = Assembly.GetExecutingAssembly();
                try
                {
                    object companyAttribute =
                        assembly.GetCustomAttributes(false).FirstOrDefault(x => x is AssemblyCompanyAttribute);
                    if(companyAttribute != null)
                    {
                        return ((AssemblyCompanyAttribute)companyAttribute).Company;
                    }
                }
                catch(ArgumentNullException)
                {
                }
                return string.Empty;
            }
        }

        protected Assembly SharedAssembly
        {
            get
            {
                return Assembly.GetExecutingAssembly();
            }
        }

        protected LiveDirectoryMonitor Monitor { get; set; }

        public SettingUpgraderBase Upgrader { get; protected set; }

        // IExternalApplication.OnStartup()
        public virtual Result OnStartup(UIControlledApplication application)
        {
            // validate we're at the correct version
           Result res = this.CheckVersion(application);
           if(res != Result.Succeeded)
           {
               return res;
           }

            // Both handlers clear CommandBase, so any document change or newly opened document
            // resets it.
            application.ControlledApplication.DocumentChanged += (sender, args) => CommandBase.Clear();
            application.ControlledApplication.DocumentOpened += (sender, args) => CommandBase.Clear();

            try
            {
                // Runs after the version check and needs IniFile to be set; an
                // InvalidOperationException here is reported as a config file error and startup
                // fails.
                ApplyLocalization(application, IniFile);
            }
            catch(System.InvalidOperationException e)
            {
                return ErrorHandler.HandleException(application.ControlledApplication, e,
                                                                   Resources.ConfigFileError,
                                                                   string.Format(Resources.ConfigFileErrorMessage, ProductName, Supplier));
            }

            // Subscribed only once startup has succeeded; OnShutdown removes it.
            application.ViewActivated += ApplicationViewActivated;

            return Result.Succeeded;
        }        

        // IExternalApplication.OnShutdown()
        public virtual Result OnShutdown(UIControlledApplication application)
        {
            // Removes the handler added at startup so no later view activation reaches this
            // instance.
            application.ViewActivated -= ApplicationViewActivated;
            return Result.Succeeded;
        }

        public Transform GetIdentityTransformationMatrix()
        {
            // A translation by the zero vector is the identity transform.
            return Transform.CreateTranslation(new XYZ());
        }

        public abstract Transform GetTransformationMatrix(Document document);

        protected virtual void ApplyLocalization(UIControlledApplication application, McIniFileBase iniFile)
        {
            CultureInfo cultureInfo = GetCultureInfoByMcLanguage(iniFile.Language);
            // Later lookups through both resource classes use this culture, e.g. German gives
            // de-DE texts, and the journal records the tag.
            Properties.Resources.Culture = cultureInfo;
            Dratezo.Wizard.Resources.Culture = cultureInfo;

            application.ControlledApplication.WriteJournalComment("Localization " + cultureInfo.IetfLanguageTag + " applied", true);
        }

        /// <summary>
        /// Maps the ini file language to a fixed culture, e.g. McLanguage.French to fr-FR.
        /// </summary>
        private static CultureInfo GetCultureInfoByMcLanguage(McLanguage language)
        {
            switch(language)
            {
                case McLanguage.German:
                    return new CultureInfo("de-DE");
                case McLanguage.Dutch:
                    return new CultureInfo("nl-NL");
                case McLanguage.French:
                    return new CultureInfo("fr-FR");
                case McLanguage.Japanese:
                    return new CultureInfo("ja-JP");
                case McLanguage.Spanish:
                    return new CultureInfo("es-ES");
                case McLanguage.Chinese:
                    return new CultureInfo("zh-CN");
                // Any language without a case here falls back to en-US.
                default:
                    return new CultureInfo("en-US");
            }
        }

        protected void AddBuiltInSymbol(Symbol symbol)
        {
            // The order of addition is the order BuiltInSymbols exposes.
            _builtInSymbols.Add(symbol);
        }

        private Result CheckVersion(UIControlledApplication application)
        {
            int version = 0;

            try
            {
                // VersionNumber is parsed as an integer: 2012 or later succeeds, e.g. 2013, while
                // a smaller number fails. Unparsable text leaves version at 0, which then appears
                // in the error message.
                version = int.Parse(application.ControlledApplication.VersionNumber);

                if (version >= 2012)
                {
                    return Result.Succeeded;
                }
            }
            catch (System.ArgumentNullException)
            {
            }
            catch (System.FormatException)
            {
            }
            catch (System.OverflowException)
            {
            }

            string message = string.Format (Resources.RevitVersionNotSupportedErrorMessage, version, ProductName);
            // The failure is reported through ErrorHandler and its result is returned to
            // OnStartup, which stops there.
            return ErrorHandler.HandleException(application.ControlledApplication,
                                                               new System.InvalidOperationException(
                                                                   message),
                                                               Resources.RevitVersionNotSupportedErrorTitle,
                                                               message);
        }

        /// <summary>
        /// Invoked on every view activation once startup has succeeded.
        /// </summary>
        private void ApplicationViewActivated(object sender, ViewActivatedEventArgs e)
        {
            // PlacementComboBox has to be set before the first view activation, since its items
            // are read even when no view is active.
            IList<ComboBoxMember> members = PlacementComboBox.GetItems();
            if (e.CurrentActiveView == null)
            {
                return;
            }

            Autodesk.Revit.ApplicationServices.Application app = e.CurrentActiveView.Document.Application;

            try
            {
                // Plan views select level-based placement and 3D views workplane-based placement;
                // every other view type leaves the current choice as it is.
                switch (e.CurrentActiveView.ViewType)
                {
                    case ViewType.FloorPlan:
                    case ViewType.CeilingPlan:
                    case ViewType.EngineeringPlan:
                    case ViewType.AreaPlan:
                        {
                            // Single throws InvalidOperationException unless exactly one item has
                            // this resource name; that case is reported with the
                            // MultiplePlacementOptions text.
                            PlacementComboBox.Current = members.Single(x => x.Name == Resources.LevelBased);
                        }
                        break;

                    case ViewType.ThreeD:
                        {
                            PlacementComboBox.Current = members.Single(x => x.Name == Resources.PlaceWorkplaneBased);
                        }
                        break;
                }
            }
            catch(System.ArgumentNullException ex)
            {
                // Reached if the item list is null, since Single rejects a null source.
                ErrorHandler.HandleException(app, ex, Resources.SettingPlacementModeFailed, Resources.InvalidPlacementOption);
            }
            catch(System.InvalidOperationException ex)
            {
                // Errors are reported through ErrorHandler, and the combo box keeps its previous
                // selection because the assignment never happens.
                ErrorHandler.HandleException(app, ex, Resources.SettingPlacementModeFailed, Resources.MultiplePlacementOptions);
            }
        }
    }
}
