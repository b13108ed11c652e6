namespace Dratezo.Shared.Utilities
{
    using System;
    using System.IO;
    using Autodesk.Revit.UI;
    using Dratezo.Shared.Import;
    using Dratezo.Shared.Properties;

    /// <summary>
    /// The live directory monitor class.
    /// </summary>
    public class LiveDirectoryMonitor
    {
        /// <summary>
        /// The file system watcher.
        /// </summary>
        private readonly FileSystemWatcher watcher;

        /// <summary>
        /// Gets or sets a value indicating whether import is ready.
        /// </summary>
        private volatile bool importReady;

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveDirectoryMonitor"/> class.
        /// </summary>
        /// <param name="path">The exact path to monitor.</param>
        /// <param name="application">The controlled application.</param>
        /// <param name="importCommand">The import command.</param>
        /// <param name="revitApplication">The revit application.</param>
        /// <param name="fileName">The fileName to monitor.</param>
        public LiveDirectoryMonitor(string path, UIControlledApplication application, IImportCommand importCommand, RevitApplicationBase revitApplication, string fileName)
            : this(path, application, importCommand, revitApplication, fileName, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveDirectoryMonitor"/> class.
        /// </summary>
        /// <param name="path">The exact path to monitor.</param>
        /// <param name="application">The controlled application.</param>
        /// <param name="importCommand">The import command.</param>
        /// <param name="revitApplication">The revit application.</param>
        /// <param name="fileName">The fileName to monitor.</param>
        /// <param name="importMessage">Message to show when import occurs.</param>
        public LiveDirectoryMonitor(string path, UIControlledApplication application, IImportCommand importCommand, RevitApplicationBase revitApplication, string fileName, string importMessage)
        {
            // Sanity checks
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (application is null)
            {
                throw new ArgumentNullException(nameof(application));
            }

            if (importCommand == null)
            {
                throw new ArgumentNullException(nameof(importCommand));
            }

            if (revitApplication == null)
            {
                throw new ArgumentNullException(nameof(revitApplication));
            }

            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            // Checked here so that a missing folder gives the localized message instead of the
            // exception FileSystemWatcher would raise.
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException(Resources.LiveFolderSettingInvalid);
            }

            // FullPath is compared to this value with an exact, case-sensitive string match, so
            // fileName must be spelled as the file system reports it.
            string importFile = Path.Combine(path, fileName);

            // Set the live folder monitor.
            this.watcher = new FileSystemWatcher(path);
            // Watcher events arrive on a thread-pool thread, so this handler only sets a volatile
            // flag. All Revit API work waits for Idling.
            FileSystemEventHandler watcherHandler = (sender, args) =>
            {
                if (args.FullPath == importFile)
                {
                    this.importReady = true;
                }
            };

            // Handlers are attached before EnableRaisingEvents is set below, so no event is raised
            // without them.
            this.watcher.Created += watcherHandler;
            this.watcher.Changed += watcherHandler;
            // Deletion also sets the flag. ImportAvailable decides whether a missing file can be
            // imported.
            this.watcher.Deleted += watcherHandler;

            // Idling fires repeatedly. The flag stays set until a document is open and
            // ImportAvailable accepts the file, so the check repeats on later idle calls.
            application.Idling += (sender, e) =>
            {
                UIApplication app = sender as UIApplication;
                if (app is null || !this.importReady)
                {
                    return;
                }

                UIDocument uidoc = app.ActiveUIDocument;
                if (uidoc is null)
                {
                    return;
                }

                var document = uidoc.Document;
                if (document is null || !importCommand.ImportAvailable(app, revitApplication.BuiltInSymbols, importFile))
                {
                    return;
                }

                // The flag is cleared before the prompt, so answering No drops this change until
                // the next file event. Several changes before one idle call collapse into a single
                // import.
                this.importReady = false;
                // A null or empty importMessage skips the prompt and raises ImportReady at once.
                if (string.IsNullOrEmpty(importMessage))
                {
                    app.Application.WriteJournalComment("Autoselected import, starting import event handlers", true);
                    this.ImportReady?.Invoke(this, new LiveDirectoryEventArgs(document));
                    return;
                }

                app.Application.WriteJournalComment($"{path} updated, showing task dialog", true);
                using var dialog = new TaskDialog(Resources.ImportReadyTitle)
                {
                    MainInstruction = importMessage,
                    CommonButtons =
                        TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No,
                    DefaultButton = TaskDialogResult.Yes,
                    AllowCancellation = true,
                };

                // AllowCancellation is set, so closing the dialog counts the same as No.
                if (dialog.Show() != TaskDialogResult.Yes)
                {
                    return;
                }

                app.Application.WriteJournalComment(
                    "User selected import, starting import event handlers", true);

                this.ImportReady?.Invoke(this, new LiveDirectoryEventArgs(document));
            };

            // Enable the watcher.
            this.watcher.EnableRaisingEvents = true;
            application.ControlledApplication.WriteJournalComment("Livemonitor started", true);
        }

        /// <summary>
        /// Event triggered when the watched file changes in the live directory.
        /// </summary>
        public event EventHandler<LiveDirectoryEventArgs> ImportReady;
    }
}
