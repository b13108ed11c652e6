/*
 * Two abstract bases for the add-in's settings support. SettingsCommandBase.LoadPointFamily makes
 * sure the active document holds a family named "Point". If it is missing, the method loads it
 * from a per-product folder under the roaming application data folder, then loads tag annotation
 * families from the calling assembly's Tags folder, all in one transaction.
 * SettingsViewModelBase<T> wraps a settings model and exposes string properties that parse user
 * input and record validation errors, plus the point size converted to feet and save and close
 * commands. Saving runs Model.Save inside a transaction on the document passed to the constructor
 * and then asks the view to close.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Properties;
using Dratezo.Shared.Utilities;
using JetBrains.Annotations;

namespace Dratezo.Shared.Settings
    {
        /// <summary>
        /// This is a base class for the add-in options.
        /// </summary>
        public abstract class SettingsCommandBase : CommandBase
            {
                /// <summary>
                /// Load point family to document as necessary
                /// </summary>
                /// <param name="commandData">The command data.</param>
                /// <param name="revitApplication">A reference to the running version of Revit in which the command is being executed</param>
                /// <param name="pointFamily">The loaded family</param>
                /// <param name="undo">Whether to cancel the loading of the Family</param>
                /// <returns>The result indicating the state of the command</returns>
                [SuppressMessage("Microsoft.Reliability",
                    "CA2000:Dispose objects before losing scope",
                    Justification = "Transaction will be rolled back in ErrorHandle method as required")]
                public virtual Result LoadPointFamily(
                    ExternalCommandData commandData,
                    RevitApplicationBase revitApplication,
                    [CanBeNull] ref Family pointFamily,
                    bool undo)
                {
                    // The document is assigned inside the try because reading the active document
                    // can throw Revit's InvalidOperationException, which this method also treats
                    // as a cancel.
                    Document document;
                    try
                        {
                            // If there is no currently active document then there's no free beer today
                            // check that there is an open document
                            if ((commandData.Application.ActiveUIDocument == null) ||
                                (commandData.Application.ActiveUIDocument.Document == null))
                            {
                                // With no active document the method returns Cancelled without
                                // calling ErrorHandler and without touching pointFamily.
                                return Result.Cancelled;
                            }

                            // find the document
                            document = commandData.Application.ActiveUIDocument.Document;
                        }
                    catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                    {
                        // Thrown if this is not a document cannot be edited.
                        return Result.Cancelled;
                    }

                    // The Revit application object is used below for journal comments and is
                    // passed to ErrorHandler when a step fails.
                    var application = commandData.Application.Application;
                    try
                    {
                        // The collector is narrowed to Family elements before the name test, so
                        // only families are compared against "Point".
                        var filter = new ElementClassFilter(typeof(Family));
                        var collector = new FilteredElementCollector(document);
                        collector.WherePasses(filter);
                        application.WriteJournalComment(
                            "Determining whether point family is already loaded into document",
                            true);

                        // The name test is an exact, case-sensitive string comparison.
                        // SingleOrDefault yields null when no family matches and throws when two
                        // or more match; that exception lands in the catch below and is reported
                        // with the find-family messages.
                        pointFamily =
                            collector.Where(delegate(Element element) { return element.Name == "Point"; })
                                .Cast<Family>()
                                .SingleOrDefault();
                    }
                    catch (Exception ex)
                    {
                        // Lookup failures return whatever ErrorHandler decides, and no loading is
                        // attempted.
                        return ErrorHandler.HandleException(
                            application,
                            ex,
                            Resources.FindFamilyErrorTitle,
                            String.Format(CultureInfo.CurrentUICulture,
                                Resources.FindFamilyErrorMessage,
                                revitApplication.Supplier));
                    }

                    // Family already loaded right!
                    if (pointFamily != null)
                        return Result.Succeeded;

                    try
                    {
                        application.WriteJournalComment(
                            "point family not loaded into document, loading family",
                            true);

                        // If not, we need to find the family and load it...
                        var applicationData =
                            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                        // The file name is set only by the matching case of the product switch
                        // below.
                        string fileName = null;
                        // The tag folder is resolved from the location of the assembly that called
                        // this method. Path.GetDirectoryName returns null for a root path, and
                        // that case is turned into an exception so it is reported through the
                        // load-family handler.
                        var addInPath = Assembly.GetCallingAssembly().Location;
                        addInPath = Path.GetDirectoryName(addInPath);
                        if (addInPath == null)
                            throw new System.IO.DirectoryNotFoundException();
                        // Start the transaction
                        using (Transaction transaction = new Transaction(document, Resources.LoadPointTransaction))
                        {
                            // The transaction is started before any LoadFamily call because
                            // loading a family changes the document.
                            transaction.Start();
                            // The same Revit version string is used in both the point family path
                            // and the tag folder path.
                            const string revitVersion = RevitVersion.Current;

                            switch (revitApplication.Product)
                            {
                                case DratezoProduct.McStart2013:
                                    // For McStart2013 this gives <ApplicationData>\DRATEZO
                                    // Software\MC Start
                                    // 2026\R1\RevitAddOn\2027\Points\2027\Point.rfa. The point
                                    // family is read from the roaming profile, while the tags are
                                    // read from the add-in folder.
                                    fileName = Path.Combine(
                                            Path.Combine(
                                                    applicationData,
                                                    $@"DRATEZO Software\MC Start 2026\R1\RevitAddOn\{revitVersion}\Points\{revitVersion}\"),
                                            "Point.rfa");
                                    break;
                                // Uses the same folder layout as the McStart2013 case, under the
                                // MC Next folder instead.
                                case DratezoProduct.McNext2013:
                                    fileName = Path.Combine(
                                            Path.Combine(
                                                    applicationData,
                                                    $@"DRATEZO Software\MC Next 2026\R1\RevitAddOn\{revitVersion}\Points\{revitVersion}\"),
                                            "Point.rfa");
                                    break;
                            }
                            application.WriteJournalComment(
                                "loading point family " + fileName,
                                true);
                            // Load the family...
                            document.LoadFamily(fileName, out pointFamily);
                            // A null out-family after loading counts as a failure. The throw
                            // leaves the using block before Commit or RollBack is reached, and the
                            // catch reports it.
                            if (pointFamily == null)
                            {
                                throw new InvalidOperationException("Family not loaded correctly");
                            }
                            // Step Two: Load the point label annotations too...
                            foreach (
                                var annotationName in
                                revitApplication.Product == DratezoProduct.McStart2013
                                    ? new[] {"Annotation_Mark.rfa"}
                                    : RevitApplicationBase.AnnotationFileNames)
                            {
                                fileName = Path.Combine(
                                    Path.Combine(addInPath, @"Tags\" + revitVersion + @"\"),
                                    annotationName);
                                application.WriteJournalComment(
                                    "loading point family " + fileName,
                                    true);
                                Family annotationFamily;
                                // LoadFamily returning false is accepted when a family named after
                                // the file without its extension already exists. For example,
                                // "Annotation_Mark.rfa" passes if a family "Annotation_Mark" is
                                // present. Only a false return with no such family throws.
                                if (!document.LoadFamily(fileName, out annotationFamily) &&
                                    !new FilteredElementCollector(document).OfClass(typeof(Family))
                                        .Any(e => e.Name == Path.GetFileNameWithoutExtension(annotationName)))
                                {
                                    throw new InvalidOperationException("Family not loaded correctly");
                                }
                            }

                            // When undo is true, every family loaded in this transaction is
                            // discarded, but the method still falls through to return Succeeded.
                            if (undo)
                                transaction.RollBack();
                            else
                                transaction.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while building paths or loading families is reported with
                        // the load-family title and message, formatted with the product's
                        // supplier.
                        return ErrorHandler.HandleException(
                            application,
                            ex,
                            Resources.LoadFamilyErrorTitle,
                            String.Format(CultureInfo.CurrentUICulture,
                                Resources.LoadFamilyErrorMessage,
                                revitApplication.Supplier));
                    }
                    return Result.Succeeded;
                }
            }

        /// <summary>
        /// Base Class for Setting View Models
        /// </summary>
        public abstract class SettingsViewModelBase<T> : ViewModelBase<T> where T : SettingModelBase
            {
                /// <summary>
                /// Both commands close over the document passed in here, so saving always writes to
                /// that document regardless of which document is active later.
                /// </summary>
                protected SettingsViewModelBase(Document document, T model)
                {
                    // Set the default model of type T
                    {
                        Model = model;
                        var application = document.Application;

                        // Save Command
                        SaveCommand = new DelegateCommand(
                            delegate(object param)
                            {
                                // create a transaction for setting save
                                using (Transaction transaction = new Transaction(document, Resources.SaveSettingTransactionName))
                                    try
                                        {
                                            // Model.Save runs between Start and Commit, so
                                            // whatever it writes to the document is kept only if
                                            // it completes without throwing.
                                            transaction.Start();
                                            Model.Save();
                                            transaction.Commit();
                                        }
                                    catch (Exception ex)
                                    {
                                        // On failure the error is journaled, the transaction
                                        // rolled back and the exception rethrown. Because of the
                                        // rethrow, OnRequestClose is not reached and the view
                                        // stays open.
                                        application.WriteJournalComment(string.Format("Got error {0}, saving settings to extensible storage", ex), true);
                                        transaction.RollBack();
                                        throw;
                                    }
                                // N.B. This has a nasty knock-on to the parent form to close at the same time
                                // It is necessary here to keep the saved settings consistent with what the user thinks is saved
                                OnRequestClose(false);
                            },
                            delegate(object param)
                            {
                                // The save command can execute only while the view model's
                                // IDataErrorInfo.Error is null or empty.
                                return string.IsNullOrEmpty(((IDataErrorInfo)this).Error);
                            });

                        // Cancel command
                        CloseCommand = new DelegateCommand(
                            delegate(object param)
                            {
                                // Cancel passes true to OnRequestClose, while a successful save
                                // passes false; that flag is the only difference between the two
                                // close paths.
                                OnRequestClose(true);
                            });
                    }
                }

                public ICommand CloseCommand { get; private set; }

            public string PointSize
                {
                    // The value is formatted with the current UI culture to match the parse in the
                    // setter. In a culture that uses a comma decimal separator, 2.5 shows as "2,5"
                    // and must be typed back that way.
                    get { return Model.PointSize.ToString(CultureInfo.CurrentUICulture); }

                    set
                        {
                            try
                            {
                                // If parsing fails, Model.PointSize keeps its old value. The
                                // property error is recorded, and the exception is rethrown with
                                // the resource message and the original as its inner exception. A
                                // null value gives ArgumentNullException, and text that does not
                                // parse gives FormatException.
                                Model.PointSize = Double.Parse(value, CultureInfo.CurrentUICulture);
                                RemoveModelError("PointSize");
                                // The error is cleared and the change announced only after the
                                // model has accepted the parsed value.
                                OnPropertyChanged("PointSize");
                            }
                            catch (ArgumentNullException ex)
                            {
                                AddModelError("PointSize", Resources.PointSizeNull);
                            throw new ArgumentNullException(Resources.PointSizeNull, ex);
                        }
                        catch (FormatException ex)
                        {
                            AddModelError("PointSize", Resources.PointSizeFormat);
                            throw new FormatException(Resources.PointSizeFormat, ex);
                        }
                        catch (OverflowException ex)
                        {
                            AddModelError("PointSize", Resources.PointSizeOutOfRange);
                            // An overflow during parsing surfaces as ArgumentOutOfRangeException
                            // rather than OverflowException, so callers catching by type must
                            // expect that.
                            throw new ArgumentOutOfRangeException(Resources.PointSizeOutOfRange, ex);
                        }
                    }
                }

                /// <summary>
                /// The point size is divided by the number of model units per foot to give Revit's
                /// internal length unit. For example, 152.4 millimetres / 304.8 = 0.5 feet, and 6
                /// inches / 12 = 0.5 feet. Meters and MetersCentimeters share the metre divisor,
                /// FractionalInches shares the inch divisor, and FeetFractionalInches returns the
                /// value unchanged like Feet. Any other unit kind throws.
                /// </summary>
                public double PointSizeInFeet
                {
                    get {
                        if (Model.UnitType == UnitKind.Millimeters)
                            return Model.PointSize / 304.8D;
                        if (Model.UnitType == UnitKind.Centimeters)
                            return Model.PointSize / 30.48D;
                        if (Model.UnitType == UnitKind.MetersCentimeters)
                            return Model.PointSize / 0.3048D;
                        if (Model.UnitType == UnitKind.Meters)
                            return Model.PointSize / 0.3048D;
                        if (Model.UnitType == UnitKind.Inches)
                            return Model.PointSize / 12D;
                        if (Model.UnitType == UnitKind.FractionalInches)
                            return Model.PointSize / 12D;
                        if (Model.UnitType == UnitKind.Feet)
                            return Model.PointSize;
                        if (Model.UnitType == UnitKind.FeetFractionalInches)
                            return Model.PointSize;
                        throw new ArgumentOutOfRangeException(Resources.PointSizeOutOfRange);
                    }
                }

            public ICommand SaveCommand { get; private set;  }

            public string StartId
                {
                    // StartId is read from the model's Group and shown with the current UI
                    // culture, mirroring the parse in the setter.
                    get { return Model.Group.StartId.ToString(CultureInfo.CurrentUICulture); }

                    set
                        {
                            try
                            {
                                // Int32.Parse rejects decimals and out-of-range numbers. "1.5"
                                // raises FormatException, and "2147483648" raises
                                // OverflowException, which is rethrown as
                                // ArgumentOutOfRangeException. In every failure case the model
                                // keeps its previous StartId.
                                Model.Group.StartId = Int32.Parse(value, CultureInfo.CurrentUICulture);
                                RemoveModelError("StartId");
                                OnPropertyChanged("StartId");
                            }
                            catch (ArgumentNullException ex)
                            {
                                AddModelError("StartId", Resources.StartIdNull);
                                throw new ArgumentNullException(Resources.StartIdNull, ex);
                        }
                        catch (FormatException ex)
                        {
                            AddModelError("StartId", Resources.StartIdFormat);
                            throw new FormatException(Resources.StartIdFormat, ex);
                        }
                        catch (OverflowException ex)
                        {
                            AddModelError("StartId", Resources.StartIdOutOfRange);
                            throw new ArgumentOutOfRangeException(Resources.StartIdOutOfRange, ex);
                        }
                    }
                }

            /// <summary>
            /// The property is read-only and maps the model's unit kind to a localized display name
            /// from the resources.
            /// </summary>
            public string UnitType
            {
                    get {
                        if (Model.UnitType == UnitKind.Centimeters)
                            return Resources.DisplayUnitType_Centimeters;
                        if (Model.UnitType == UnitKind.Feet)
                            return Resources.DisplayUnitType_DecimalFeet;
                        if (Model.UnitType == UnitKind.Inches)
                            return Resources.DisplayUnitType_DecimalInches;
                        if (Model.UnitType == UnitKind.FeetFractionalInches)
                            return Resources.DisplayUnitType_FeetFractionalInches;
                        if (Model.UnitType == UnitKind.FractionalInches)
                            return Resources.DisplayUnitType_FractionalInches;
                        if (Model.UnitType == UnitKind.Meters)
                            return Resources.DisplayUnitType_Meters;
                        if (Model.UnitType == UnitKind.MetersCentimeters)
                            return Resources.DisplayUnitType_MetersCentimeters;
                        if (Model.UnitType == UnitKind.Millimeters)
                            return Resources.DisplayUnitType_Millimeters;

                        // A unit kind without a mapped resource falls back to its enum name
                        // instead of throwing, unlike PointSizeInFeet.
                        return Model.UnitType.ToString();
                    }
                }
            }
    }
