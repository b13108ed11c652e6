/*
 * Watches one file in a folder and raises ImportReady on Revit's idle event once that file has
 * changed. The watcher thread only sets a volatile flag. The Idling handler on Revit's thread
 * polls the flag, waits for an active document and for the import command to report availability,
 * then clears the flag. With an import message it asks the user first; without one it proceeds at
 * once. Handlers are added and removed through a lock-free compare-and-swap loop.
 */
using System;
using System.IO;
using System.Threading;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Dratezo.Shared.Import;
using Dratezo.Shared.Points;
using Dratezo.Shared.Properties;

namespace Dratezo.Shared.Utilities
{
    public class LiveDirectoryMonitor
    {
        /// <summary>
        /// Kept as a field so the watcher stays referenced while this monitor exists.
        /// </summary>
        private readonly FileSystemWatcher watcher;

        /// <summary>
        /// Written on the watcher's event threads and read on Revit's thread in Idling; volatile
        /// makes each read see the latest write.
        /// </summary>
        private volatile bool importReady;

        /// <summary>
        /// Backing delegate for ImportReady; only the event accessors replace it, and they do so
        /// atomically.
        /// </summary>
        private EventHandler<LiveDirectoryEventArgs> importReadyHandler;

        /// <summary>
        /// Passes no import message, so imports start without asking the user.
        /// </summary>
        public LiveDirectoryMonitor(string path, UIControlledApplication application, IImportCommand importCommand, RevitApplicationBase revitApplication, string fileName)
            : this(path, application, importCommand, revitApplication, fileName, null)
        {
        }

        public LiveDirectoryMonitor(string path, UIControlledApplication application, IImportCommand importCommand, RevitApplicationBase revitApplication, string fileName, string importMessage)
        {
            // A blank or whitespace path is also reported as ArgumentNullException.
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            if (importCommand == null)
            {
                throw new ArgumentNullException("importCommand");
            }

            if (revitApplication == null)
            {
                throw new ArgumentNullException("revitApplication");
            }

            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException(Resources.LiveFolderSettingInvalid);
            }

            // Compared by plain string equality against each event's FullPath, so events for other
            // files in the folder are ignored.
            var importFile = Path.Combine(path, fileName);
            this.watcher = new FileSystemWatcher(path);

            FileSystemEventHandler fileChangedEventHandler = (sender, args) =>
            {
                if (args.FullPath == importFile)
                {
                    this.importReady = true;
                }
            };

            // Creation, change and deletion of the target file all set the flag. Renames are not
            // subscribed, so a file renamed onto this name does not trigger an import.
            this.watcher.Created += fileChangedEventHandler;
            this.watcher.Changed += fileChangedEventHandler;
            this.watcher.Deleted += fileChangedEventHandler;

            // Runs on Revit's main thread, where document access and dialogs are allowed. While
            // there is no active document, or the import is unavailable, the flag stays set and
            // the check repeats on each idle call.
            application.Idling += (sender, e) =>
            {
                var applicationData = sender as UIApplication;

                if (applicationData == null || !this.importReady)
                {
                    return;
                }

                var uiDocument = applicationData.ActiveUIDocument;
                if (uiDocument == null)
                {
                    return;
                }

                var document = uiDocument.Document;
                if (document == null || !importCommand.ImportAvailable(applicationData, revitApplication.BuiltInSymbols, importFile))
                {
                    return;
                }

                // Cleared before the prompt, so answering No drops this change. A later file
                // event, including one during the dialog, sets the flag again.
                this.importReady = false;
                if (!string.IsNullOrEmpty(importMessage))
                {
                    applicationData.Application.WriteJournalComment($"{path} updated, showing task dialog", true);
                    // Yes is the default button. Cancelling or closing the dialog returns
                    // something other than Yes and is treated like No.
                    using (var dlg = new TaskDialog(Resources.ImportReadyTitle))
                    {
                        dlg.MainInstruction = importMessage;
                        dlg.CommonButtons = TaskDialogCommonButtons.No | TaskDialogCommonButtons.Yes;
                        dlg.DefaultButton = TaskDialogResult.Yes;
                        dlg.AllowCancellation = true;
                        if (dlg.Show() != TaskDialogResult.Yes)
                        {
                            return;
                        }

                        applicationData.Application.WriteJournalComment("User selected import, starting import event handlers", true);
                        // Copies the delegate to a local so that a concurrent remove between the
                        // null check and the call cannot leave a null delegate to invoke; handlers
                        // run synchronously on this thread.
                        var h = this.importReadyHandler;
                        if (h != null)
                        {
                            h(this, new LiveDirectoryEventArgs(document));
                        }
                    }
                }
                else
                {
                    applicationData.Application.WriteJournalComment("Autoselected import, starting import event handlers", true);
                    var h = this.importReadyHandler;
                    if (h != null)
                    {
                        h(this, new LiveDirectoryEventArgs(document));
                    }
                }
            };

            // Enabled only after the event handlers are attached, so no early change is missed by
            // a half-built monitor.
            this.watcher.EnableRaisingEvents = true;
            application.ControlledApplication.WriteJournalComment("Livemonitor started", true);
        }

        /// <summary>
        /// Each accessor reads the current delegate, builds the combined one and swaps it in only
        /// if no other thread replaced it in between; otherwise it retries with the newer value.
        /// </summary>
        public event EventHandler<LiveDirectoryEventArgs> ImportReady
        {
            add
            {
                EventHandler<LiveDirectoryEventArgs> current = this.importReadyHandler, previous;
                do
                {
                    previous = current;
                    var combined = previous + value;
                    current = Interlocked.CompareExchange(ref this.importReadyHandler, combined, previous);
                }
                while (current != previous);
            }
            remove
            {
                EventHandler<LiveDirectoryEventArgs> current = this.importReadyHandler, previous;
                do
                {
                    previous = current;
                    var combined = previous - value;
                    current = Interlocked.CompareExchange(ref this.importReadyHandler, combined, previous);
                }
                while (current != previous);
            }
        }
    }
}
