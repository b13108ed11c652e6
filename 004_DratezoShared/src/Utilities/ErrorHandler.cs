namespace Dratezo.Shared.Utilities
{
    using System;
    using Autodesk.Revit.UI;
    using Application = Autodesk.Revit.ApplicationServices.Application;
    using ControlledApplication = Autodesk.Revit.ApplicationServices.ControlledApplication;

    /// <summary>
    /// Error handler class providing basic exception handling convinience.
    /// </summary>
    public class ErrorHandler
    {
        /// <summary>
        /// Handles the exception.
        /// </summary>
        /// <param name="application">The Revit application.</param>
        /// <param name="ex">The exception to handle.</param>
        /// <param name="title">The title of the warning dialog.</param>
        /// <param name="localizedMessage">The warning dialog message.</param>
        /// <returns>The revit result.</returns>
        /// <exception cref="System.ArgumentNullException">
        ///     application
        ///     or
        ///     ex
        ///     or
        ///     title.
        /// </exception>
        /// <exception cref="System.ArgumentNullException">localizedMessage.</exception>
        public static Result HandleException(Application application, Exception ex, string title, string localizedMessage)
        {
            // All arguments are checked before anything reaches the journal, so a bad call throws
            // instead of returning Failed.
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            // A whitespace-only title or message is rejected like null, also as
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(title))
            {
                throw new ArgumentNullException("title");
            }

            if (string.IsNullOrWhiteSpace(localizedMessage))
            {
                throw new ArgumentNullException("localizedMessage");
            }

            // The message is journaled before Source is read, so it is kept even if reading Source
            // throws.
            application.WriteJournalComment(string.Format("Caught exception: {0}", ex.Message), true);
            try
            {
                application.WriteJournalComment(string.Format("Exception Source: {0}", ex.Source), true);
            }
            catch (ArgumentException)
            {
                // If the source is a string or an object the OM cannot retrive it, hence we have written the
                // message to the journal.
            }

            // Only the outermost stack trace is written. Inner exceptions contribute their
            // messages alone.
            application.WriteJournalComment(string.Format("Exception StackTrace: {0}", ex.StackTrace), true);
            // Walks the whole InnerException chain from outermost to innermost. ex is reassigned,
            // so after the loop it holds the innermost exception.
            while (ex.InnerException is not null)
            {
                ex = ex.InnerException;
                application.WriteJournalComment(string.Format("Inner exception: {0}", ex.Message), true);
            }

            // The dialog is disposed when Show returns or throws.
            using (TaskDialog errorDialog = new TaskDialog(title))
            {
                errorDialog.MainInstruction = localizedMessage;
                errorDialog.CommonButtons = TaskDialogCommonButtons.Ok;
                errorDialog.DefaultButton = TaskDialogResult.Ok;
                errorDialog.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
                // A failure to show the dialog is journaled rather than rethrown, so the method
                // still reaches its Failed result.
                try
                {
                    errorDialog.Show();
                }
                catch (Autodesk.Revit.Exceptions.InvalidOperationException wex)
                {
                    application.WriteJournalComment(string.Format("Unable to show error dialog: {0}", wex.Message), true);
                }
            }

            // Always Failed, so a command's catch block can return this call directly.
            return Result.Failed;
        }

        /// <summary>
        /// Handles the exception.
        /// </summary>
        /// <param name="application">The Revit application.</param>
        /// <param name="ex">The exception to handle.</param>
        /// <param name="title">The title of the warning dialog.</param>
        /// <param name="localizedMessage">The warning dialog message.</param>
        /// <returns>The revit result.</returns>
        /// <exception cref="System.ArgumentNullException">
        ///     application
        ///     or
        ///     ex
        ///     or
        ///     title.
        /// </exception>
        /// <exception cref="System.ArgumentNullException">localizedMessage.</exception>
        public static Result HandleException(ControlledApplication application, Exception ex, string title, string localizedMessage)
        {
            // Same steps as the overload above, for code that only has the controlled application,
            // such as during startup. Keep both overloads in step when changing the log format.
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
                // If the source is a string or an object the OM cannot retrive it, hence we have written the
                // message to the journal.
            }

            application.WriteJournalComment(string.Format("Exception StackTrace: {0}", ex.StackTrace), true);
            while (!(ex.InnerException is null))
            {
                ex = ex.InnerException;
                application.WriteJournalComment(string.Format("Inner exception: {0}", ex.Message), true);
            }

            using (TaskDialog errorDialog = new TaskDialog(title))
            {
                errorDialog.MainInstruction = localizedMessage;
                errorDialog.CommonButtons = TaskDialogCommonButtons.Ok;
                errorDialog.DefaultButton = TaskDialogResult.Ok;
                errorDialog.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
                try
                {
                    errorDialog.Show();
                }
                catch (Autodesk.Revit.Exceptions.InvalidOperationException wex)
                {
                    application.WriteJournalComment(string.Format("Unable to show error dialog: {0}", wex.Message), true);
                }
            }

            return Result.Failed;
        }
    }
}
