namespace Dratezo.Shared.Settings
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Dratezo.Shared.FamilyManagement;
    using Dratezo.Shared.Properties;
    using Dratezo.Shared.Utilities;

    /// <summary>
    /// Provides a base class for dialog commands.
    /// </summary>
    public abstract class SettingsCommandBase : CommandBase
    {
        /// <summary>
        /// Loads the family file to the document, if it hasn't been loaded already.
        /// </summary>
        /// <param name="commandData">
        /// The command data.
        /// </param>
        /// <param name="revitApplication">
        /// The revit application.
        /// </param>
        /// <param name="pointFamily">
        /// The point family after it has been loaded or the existing point family
        /// if the family had been loaded before.
        /// </param>
        /// <param name="undo">
        /// A value indicating whether to undo this external modification at the end of the command.
        /// This is mainly used for dry runs of the command to determine available dimensions, when
        /// the dialog was cancelled. For dry runs, the family has to be loaded into the document
        /// such that the types in the drop down menu (currently the only property that is df
        /// for each document) are available. Otherwise, the drop down menu would be empty.
        /// </param>
        /// <returns>
        /// An enumerated value, indicating whether the command was successful or cancelled.
        /// </returns>
        public virtual Result LoadPointFamily(
            ExternalCommandData commandData,
            RevitApplicationBase revitApplication,
            ref Family pointFamily,
            bool undo)
        {
            Document document;
            Transaction transaction = null;
            try
            {
                // Returns Cancelled when no document is open, so no error dialog appears.
                if (commandData.Application.ActiveUIDocument == null
                    || commandData.Application.ActiveUIDocument.Document == null)
                {
                    return Result.Cancelled;
                }

                document = commandData.Application.ActiveUIDocument.Document;
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {
                return Result.Cancelled;
            }

            var application = commandData.Application.Application;
            try
            {
                // Get all existing point families and try to find the one with the right name.
                var collector = new FilteredElementCollector(document);
                collector.WherePasses(new ElementClassFilter(typeof(Family)));
                application.WriteJournalComment("Determining whether point family is already loaded into document", true);
                // SingleOrDefault throws if two families share the name; the catch below turns
                // that into the find-family error dialog.
                pointFamily = collector
                    .Where(element => element.Name == RevitApplicationBase.FamilyName)
                    .Cast<Family>()
                    .SingleOrDefault();
            }
            catch (Exception ex)
            {
                return ErrorHandler.HandleException(application, ex, Resources.FindFamilyErrorTitle, string.Format(Resources.FindFamilyErrorMessage, revitApplication.Supplier));
            }

            // A family already in the document is reused: no transaction is opened and the tag
            // families are not loaded again.
            if (pointFamily != null)
            {
                return Result.Succeeded;
            }

            // Family hasn't been loaded into this document yet.
            try
            {
                application.WriteJournalComment("point family not loaded into document, loading family", true);
                var roamingFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string fileName = null;

                // Tag families are resolved next to the calling assembly, whereas the point family
                // comes from the roaming application data folder.
                var codeBaseLocation = Assembly.GetCallingAssembly().Location;
                codeBaseLocation = Path.GetDirectoryName(codeBaseLocation);
                if (codeBaseLocation == null)
                {
                    // GetDirectoryName returns null for a root path; this throw is caught below
                    // and rolls back.
                    throw new DirectoryNotFoundException();
                }

                // Started only after every check that can throw, but the shared catch still rolls
                // it back if a load fails.
                transaction = new Transaction(document, Resources.LoadPointTransaction);
                transaction.Start();

                // Load the family from the roaming directory.
                switch (revitApplication.Product)
                {
                    // For any product not listed, fileName stays null and LoadFamily fails, which
                    // rolls the transaction back.
                    case DratezoProduct.McNext2013:
                        fileName = Path.Combine(Path.Combine(roamingFolder, @"DRATEZO Software\\MC Next 2018\\R1\\RevitAddOn\\2019\\Points\\2019\\"), RevitApplicationBase.FamilyFileName);
                        break;
                    case DratezoProduct.McStart2013:
                        fileName = Path.Combine(Path.Combine(roamingFolder, @"DRATEZO Software\\MC Start 2018\\R1\\RevitAddOn\\2019\\Points\\2019\\"), RevitApplicationBase.FamilyFileName);
                        break;
                }

                application.WriteJournalComment($"loading point family {fileName}", true);
                document.LoadFamily(fileName, out pointFamily);
                if (pointFamily == null)
                {
                    throw new InvalidOperationException("Family not loaded correctly");
                }

                // McStart2013 loads only the mark tag; every other product loads all seven
                // annotation families.
                var fileNames = revitApplication.Product == DratezoProduct.McStart2013
                                    ? new[] { RevitApplicationBase.AnnotationMarkFileName }
                                    : RevitApplicationBase.AnnotationFileNames;
                foreach (var annotationFileName in fileNames)
                {
                    fileName = Path.Combine(Path.Combine(codeBaseLocation, @"Tags\2019\"), annotationFileName);
                    application.WriteJournalComment($"loading point family {fileName}", true);
                    // Uses a separate variable so the caller's ref keeps the point family.
                    Family annotationFamily;
                    document.LoadFamily(fileName, out annotationFamily);

                    if (annotationFamily == null &&
                        !new FilteredElementCollector(document).OfClass(typeof(Family))
                            .Any(e => e.Name == Path.GetFileNameWithoutExtension(annotationFileName)))
                    {
                        throw new InvalidOperationException("Family not loaded correctly");
                    }
                }

                // A dry run rolls back so the document is left unchanged after the loaded types
                // have been read.
                if (undo)
                {
                    transaction.RollBack();
                }
                else
                {
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                // Null only when the failure happened before the transaction was created.
                if (transaction != null)
                {
                    transaction.RollBack();
                }

                return ErrorHandler.HandleException(
                    application,
                    ex,
                    Resources.LoadFamilyErrorTitle,
                    string.Format(Resources.LoadFamilyErrorMessage, revitApplication.Supplier));
            }

            // Reached after both a commit and a rollback, so Succeeded alone does not mean the
            // families remain in the document.
            return Result.Succeeded;
        }
    }
}
