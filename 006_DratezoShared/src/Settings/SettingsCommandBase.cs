/*
 * Makes sure the active Revit document contains the point family, loading it and its tag families
 * from disk when it is absent. A lookup by family name runs first and returns early on a match.
 * Otherwise a single transaction wraps every load, and the undo flag decides whether it is rolled
 * back or committed. A failure at any stage goes to ErrorHandler, whose result is returned. The
 * found or loaded family is passed back through the ref parameter.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using Dratezo.Shared.Properties;
using Dratezo.Shared.Utilities;

namespace Dratezo.Shared.Settings
{
    public abstract class SettingsCommandBase : CommandBase
    {
        protected SettingsCommandBase() {}

        /// <summary>
        /// With undo true the loads run and then roll back, so the document is left unchanged.
        /// </summary>
        public virtual Result LoadPointFamily(ExternalCommandData commandData, RevitApplicationBase revitApplication, ref Family pointFamily, bool undo)
        {
            Document document;

            Transaction transaction = null;

            try
            {
                var uiDocument = commandData.Application.ActiveUIDocument;
                // With no active document there is nothing to load into, so the command cancels
                // instead of failing.
                if ((null == uiDocument) || (null == uiDocument.Document))
                {
                    return Result.Cancelled;
                }
                document = uiDocument.Document;
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {
                // Reading the active document can throw Revit's InvalidOperationException, which
                // is treated the same as having no document.
                return Result.Cancelled;
            }
            var application = commandData.Application.Application;

            try
            {
                var collector = new FilteredElementCollector(document);
                collector.WherePasses(new ElementClassFilter(typeof(Family)));
                application.WriteJournalComment("Determining whether point family is already loaded into document", true);

                // Families are matched on the exact name "Point". If more than one matches,
                // SingleOrDefault throws, and the catch below reports that as a lookup error.
                var elements = from Element element in collector
                               where element.Name == "Point"
                               select element;

                pointFamily = (Family)elements.SingleOrDefault();
            }
            catch (Exception e)
            {
                return ErrorHandler.HandleException(application, e, Resources.FindFamilyErrorTitle, string.Format(Resources.FindFamilyErrorMessage, revitApplication.Supplier));
            }

            // An already loaded family is reused as it is, and no tag families are loaded in that
            // case.
            if (pointFamily is not null)
            {
                return Result.Succeeded;
            }

            try
            {
                application.WriteJournalComment("point family not loaded into document, loading family", true);
                var applicationDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string fileName = null;
                // Tag files are found relative to the calling assembly's folder, while the point
                // family is taken from the roaming application data folder.
                var directory = Assembly.GetCallingAssembly().Location;
                directory = Path.GetDirectoryName(directory);
                if (directory == null)
                    throw new DirectoryNotFoundException();

                // The transaction is opened before any load because LoadFamily changes the
                // document and needs an open transaction.
                transaction = new Transaction(document, Resources.LoadPointTransaction);
                transaction.Start();
                switch (revitApplication.Product)
                {
                    case DratezoProduct.McStart2013:
                        fileName = Path.Combine(Path.Combine(applicationDataFolder, "DRATEZO Software\\\\MC Start 2026\\\\R1\\\\RevitAddOn\\\\2024\\\\Points\\\\2024\\\\"), "Point.rfa");
                        break;
                    case DratezoProduct.McNext2013:
                        fileName = Path.Combine(Path.Combine(applicationDataFolder, "DRATEZO Software\\\\MC Next 2026\\\\R1\\\\RevitAddOn\\\\2024\\\\Points\\\\2024\\\\"), "Point.rfa");
                        break;
                }

                application.WriteJournalComment($"loading point family {fileName}", true);
                document.LoadFamily(fileName, out pointFamily);
                // A null out value is turned into an exception so control reaches the rollback in
                // the catch.
                if (pointFamily is null)
                {
                    throw new System.InvalidOperationException("Family not loaded correctly");
                }

                // One product loads only Annotation_Mark.rfa. Every other product loads the shared
                // list from RevitApplicationBase.
                var fileNames = (revitApplication.Product == DratezoProduct.McStart2013) ? new string[] { "Annotation_Mark.rfa" } : RevitApplicationBase.AnnotationFileNames;

                foreach (var name in fileNames)
                {
                    fileName = Path.Combine(Path.Combine(directory, "Tags\\2024\\"), name);
                    application.WriteJournalComment($"loading point family {fileName}", true);
                    document.LoadFamily(fileName, out Family tagFamily);
                    // A null tag family is still accepted when a family with the file's base name
                    // already exists. For example, Annotation_Mark.rfa passes if a family named
                    // Annotation_Mark is present.
                    if (tagFamily is null && !new FilteredElementCollector(document).OfClass(typeof(Family)).Any(f => f.Name == Path.GetFileNameWithoutExtension(name)))
                    {
                        throw new System.InvalidOperationException("Family not loaded correctly");
                    }
                }
                if (undo) // only load family,do not save any changes to doc
                {
                    transaction.RollBack();
                }
                else
                {
                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                // The transaction is null when the failure happens before it is created, for
                // example when the assembly folder is missing, hence the null-conditional
                // rollback.
                transaction?.RollBack();
                return ErrorHandler.HandleException(application, e, Resources.LoadFamilyErrorTitle, string.Format(Resources.LoadFamilyErrorMessage, revitApplication.Supplier));
            }
            return Result.Succeeded;
        }
    }
}
