/*
 * Upgrades the plugin's settings when a document is opened with them stored in an older schema;
 * the settings live as an extensible-storage entity on the document's ProjectInformation. A
 * subclass registers schemas in order from oldest to newest. Each schema gets a function that
 * converts an entity to the next schema, and can also get an action to run inside the save
 * transaction. On DocumentOpened, the handler calls NeedsUpgrade, which checks only the newest
 * registered schema. If that reports an upgrade, it calls Upgrade, which walks the chain, asks the
 * user to confirm, and writes the converted entity and the matching document actions in one
 * transaction.
 */
namespace Dratezo.McStart.RevitPlugin.Settings
{
    using System;
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.ExtensibleStorage;
    using Autodesk.Revit.UI;
    using Dratezo.Shared;
    using Dratezo.Shared.Properties;
    using Dratezo.Shared.Utilities;

    public class SettingUpgraderBase
    {
        /// <summary>
        /// Supplies ProductName for the confirmation text and Supplier for the error message, and
        /// is passed to each document action.
        /// </summary>
        private readonly RevitApplicationBase revitApplication;
        /// <summary>
        /// Ordered chain of schemas, oldest first. Each entry's function converts an entity from
        /// its schema to the next entry's schema, so the last entry's schema counts as current and
        /// its function is never called.
        /// </summary>
        private readonly LinkedList<Tuple<Schema, Func<Schema, Schema, Entity, Entity>>> upgradeFunctions =
            new LinkedList<Tuple<Schema, Func<Schema, Schema, Entity, Entity>>>();

        /// <summary>
        /// Parallel chain of actions keyed by schema. They run inside the save transaction,
        /// starting from the schema the stored entity was found under.
        /// </summary>
        private readonly LinkedList<Tuple<Schema, Action<Document, RevitApplicationBase>>>
            documentTransactionFunctions = new LinkedList<Tuple<Schema, Action<Document, RevitApplicationBase>>>();

        protected void AddDocumentTransactionFunction(Schema schema, Action<Document, RevitApplicationBase> documentTransactionFunction)
        {
            this.documentTransactionFunctions.AddLast(new Tuple<Schema, Action<Document, RevitApplicationBase>>(schema, documentTransactionFunction));
        }

        /// <summary>
        /// Registration order defines the upgrade chain, so calls must go from the oldest schema to
        /// the newest.
        /// </summary>
        protected void AddUpgradeFunction(Schema schema, Func<Schema, Schema, Entity, Entity> upgradeFunction)
        {
            this.upgradeFunctions.AddLast(new Tuple<Schema, Func<Schema, Schema, Entity, Entity>>(schema, upgradeFunction));
        }

        protected SettingUpgraderBase(UIControlledApplication uiControlledApplication, RevitApplicationBase revitApplication)
        {
            this.revitApplication = revitApplication;
            var controlledApplication = uiControlledApplication.ControlledApplication;
            var currentFile = revitApplication.IniFile;
            // The handler fires only after the subclass constructor has finished, so registrations
            // made there are in place for every opened document.
            controlledApplication.DocumentOpened +=
                (sender, args) =>
                {
                    var document = args.Document;
                    if (document.ProjectInformation == null)
                    {
                        return;
                    }

                    if (this.NeedsUpgrade(document))
                    {
                        this.Upgrade(document);
                    }
                };
        }

        /// <summary>
        /// Returns true when no valid entity exists under the newest schema, including documents
        /// with no settings at all, and also when reading throws. Documents without
        /// ProjectInformation never need an upgrade.
        /// </summary>
        public bool NeedsUpgrade(Document document)
        {
            try
            {
                if (document.ProjectInformation == null)
                {
                    return false;
                }

                var entity = document.ProjectInformation.GetEntity(this.upgradeFunctions.Last.Value.Item1);
                return entity == null || !entity.IsValid();
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Returns true when nothing was found to upgrade or the upgrade was saved, and false when
        /// the user declines or an exception is caught.
        /// </summary>
        public bool Upgrade(Document document)
        {
            var application = document.Application;
            try
            {
                var currentFunc = this.upgradeFunctions.First;
                var hasStarted = false;
                Schema fromSchema = null;
                Entity existingEntity = null;
                // Example with schemas A, B and C: an entity found under A goes through fA(A, B)
                // and then fB(B, C), while one found under B gets only fB. C is never searched
                // here, so an entity already in the newest schema leaves hasStarted false and
                // nothing is written.
                while (currentFunc.Next != null)
                {
                    var from = currentFunc.Value.Item1;
                    var to = currentFunc.Next.Value.Item1;
                    var func = currentFunc.Value.Item2;
                    if (!hasStarted)
                    {
                        // A read failure for one schema is ignored, so the search moves on to the
                        // next newer entry.
                        try
                        {
                            existingEntity = document.ProjectInformation.GetEntity(from);
                        }
                        catch (Exception)
                        {
                        }

                        if (existingEntity != null && existingEntity.IsValid())
                        {
                            hasStarted = true;
                            fromSchema = from;
                        }
                    }

                    // Once the upgrade has started, a null function leaves the entity unchanged
                    // and the chain continues with the next step.
                    if (hasStarted && func != null)
                    {
                        existingEntity = func(from, to, existingEntity);
                    }

                    currentFunc = currentFunc.Next;
                }

                // A conversion function that returns null ends the upgrade with no dialog and no
                // change, yet the method still returns true.
                if (hasStarted && existingEntity != null)
                {
                    using (var taskDialog = new TaskDialog(Resources.UpgradeReadyTitle))
                    {
                        taskDialog.MainInstruction = string.Format(Resources.UpgradeReadyText, this.revitApplication.ProductName);
                        taskDialog.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
                        taskDialog.DefaultButton = TaskDialogResult.Yes;
                        taskDialog.AllowCancellation = true;
                        var result = taskDialog.Show();
                        if (result != TaskDialogResult.Yes)
                        {
                            return false;
                        }

                        using (var transaction =
                            new Transaction(document, Resources.SaveSettingTransactionName))
                        {
                            transaction.Start();
                            // The old entity is removed under the schema it was found in before
                            // the converted entity, which carries the newest schema, is stored.
                            document.ProjectInformation.DeleteEntity(fromSchema);
                            document.ProjectInformation.SetEntity(existingEntity);

                            var currentAction = this.documentTransactionFunctions.First;
                            hasStarted = false;
                            while (currentAction.Next != null)
                            {
                                var from = currentAction.Value.Item1;
                                var to = currentAction.Next.Value.Item1;
                                var func = currentAction.Value.Item2;
                                if (!hasStarted)
                                {
                                    // Actions start at the schema the found entity was read from,
                                    // and every action from there on except the last registered one
                                    // runs.
                                    if (from.GUID == fromSchema.GUID)
                                    {
                                        hasStarted = true;
                                    }
                                }

                                if (hasStarted && func != null)
                                {
                                    func(document, this.revitApplication);
                                }

                                currentAction = currentAction.Next;
                            }

                            // The entity replacement and all document actions commit together. An
                            // exception before this point leaves the transaction uncommitted and
                            // is handled by the catch below.
                            transaction.Commit();
                        }
                    }
                }

                return true;
            }
            catch (Exception exception)
            {
                application.WriteJournalComment(string.Format("Document upgrade failed with message {0}", exception.Message), true);
                // Supplier falls back to an empty string, so the message can still be formatted
                // without an application object.
                var supplier = this.revitApplication != null ? this.revitApplication.Supplier : string.Empty;
                ErrorHandler.HandleException(application, exception, Resources.UpgradeErrorTitle, string.Format(Resources.UpgradeInitErrorMessage, supplier));
                return false;
            }
        }
    }
}
