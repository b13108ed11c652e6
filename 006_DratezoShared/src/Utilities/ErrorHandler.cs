namespace Dratezo.Shared.Utilities
{
    using System;
    using Autodesk.Revit.UI;

    /// <summary>
    /// Contains helper methods for handling errors in Autodesk Revit.
    /// </summary>
    public class ErrorHandler
    {
        /// <summary>
        /// Displays a dialog with an exception in a controlled application context and logs the information to the Autodesk Revit journal.
        /// </summary>
        /// <param name="application">
        /// Application which encountered the exception.
        /// </param>
        /// <param name="ex">
        /// Exception which needs to be logged.
        /// </param>
        /// <param name="title">
        /// The title of the dialog.
        /// </param>
        /// <param name="localizedMessage">
        /// Localized message to be displayed in the dialog.
        /// </param>
        /// <returns>
        /// An enumerated value indicating that the operation failed.
        /// </returns>
        public static Result HandleException(
            Autodesk.Revit.ApplicationServices.Application application,
            Exception ex,
            string title,
            string localizedMessage)
        {
            // Arguments are checked before anything is logged, so a blank title or message throws
            // in place of reporting the original error.
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            if (string.IsNullOrWhiteSpace(title))
            {
                throw new ArgumentNullException("title");
            }

            if (string.IsNullOrWhiteSpace(localizedMessage))
            {
                throw new ArgumentNullException("localizedMessage");
            }

            // Everything is written to the journal before the dialog is shown, so the details are
            // kept even if the dialog cannot appear.
            application.WriteJournalComment(string.Format("Caught exception: {0}", ex.Message), true);
            try
            {
                application.WriteJournalComment(string.Format("Exception Source: {0}", ex.Source), true);
            }
            catch (ArgumentException)
            {
                // Source is null
            }

            application.WriteJournalComment(string.Format("Exception StackTrace: {0}", ex.StackTrace), true);
            // Reuses ex to walk the chain; only the inner messages are logged, not their stack
            // traces.
            for (ex = ex.InnerException; ex != null; ex = ex.InnerException)
            {
                application.WriteJournalComment(string.Format("Inner exception: {0}", ex.Message), true);
            }

            using (var taskDialog = new TaskDialog(title))
            {
                taskDialog.MainInstruction = localizedMessage;
                taskDialog.CommonButtons = TaskDialogCommonButtons.Ok;
                taskDialog.DefaultButton = TaskDialogResult.Ok;
                taskDialog.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
                try
                {
                    // Show can throw when Revit cannot display dialogs; that case is logged and
                    // Failed is still returned.
                    taskDialog.Show();
                }
                catch (Autodesk.Revit.Exceptions.InvalidOperationException ioe)
                {
                    application.WriteJournalComment(string.Format("Unable to show error dialog: {0}", ioe.Message), true);
                }
            }

            return Result.Failed;
        }

        /// <summary>
        /// Displays a dialog with an exception in the startup controlled application context and logs the information to the Autodesk Revit journal.
        /// </summary>
        /// <param name="application">
        /// Application which encountered the exception.
        /// </param>
        /// <param name="ex">
        /// Exception which needs to be logged.
        /// </param>
        /// <param name="title">
        /// The title of the dialog.
        /// </param>
        /// <param name="localizedMessage">
        /// Localized message to be displayed in the dialog.
        /// </param>
        /// <returns>
        /// An enumerated value indicating that the operation failed.
        /// </returns>
        public static Result HandleException(Autodesk.Revit.ApplicationServices.ControlledApplication application, Exception ex, string title, string localizedMessage)
        {
            // Same as the Application overload, but for use during startup, when only the
            // ControlledApplication is available.
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            if (string.IsNullOrWhiteSpace(title))
            {
                throw new ArgumentNullException("title");
            }

            if (string.IsNullOrWhiteSpace(localizedMessage))
            {
                throw new ArgumentNullException("localizedMessage");
            }

            application.WriteJournalComment(string.Format("Caught exception: {0}", ex.Message), true);
            try
            {
                application.WriteJournalComment(string.Format("Exception Source: {0}", ex.Source), true);
            }
            catch (ArgumentException)
            {
                // Source is null
            }

            application.WriteJournalComment(string.Format("Exception StackTrace: {0}", ex.StackTrace), true);
            // Logs the message of each nested inner exception, outermost first.
            for (ex = ex.InnerException; ex != null; ex = ex.InnerException)
            {
                application.WriteJournalComment(string.Format("Inner exception: {0}", ex.Message), true);
            }

            using (var taskDialog = new TaskDialog(title))
            {
                taskDialog.MainInstruction = localizedMessage;
                taskDialog.CommonButtons = TaskDialogCommonButtons.Ok;
                taskDialog.DefaultButton = TaskDialogResult.Ok;
                taskDialog.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
                try
                {
                    taskDialog.Show();
                }
                catch (Autodesk.Revit.Exceptions.InvalidOperationException ioe)
                {
                    application.WriteJournalComment(string.Format("Unable to show error dialog: {0}", ioe.Message), true);
                }
            }

            return Result.Failed;
        }
    }
}
