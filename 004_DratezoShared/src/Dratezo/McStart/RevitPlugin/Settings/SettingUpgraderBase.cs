/*
 * Upgrades the settings stored as an extensible-storage entity on a document's project information
 * whenever a document is opened. Derived classes register an ordered chain of schemas with
 * AddUpgradeFunction and AddDocumentTransactionFunction, oldest first, and list position defines
 * the upgrade order. On open, NeedsUpgrade looks for a valid entity of the newest schema. If none
 * exists, Upgrade finds the oldest stored schema and converts its entity step by step to the
 * newest one. After the user agrees, one transaction replaces the entity and runs the document
 * actions from the matching schema onward.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Dratezo.Shared;
using Dratezo.Shared.Properties;
using Dratezo.Shared.Utilities;

namespace Dratezo.McStart.RevitPlugin.Settings
{
    public class SettingUpgraderBase
    {
        private readonly RevitApplicationBase revitApplication;

        /// <summary>
        /// Ordered chain of schemas paired with actions that change the document itself; each
        /// action runs inside the transaction that writes the upgraded entity.
        /// </summary>
        private readonly LinkedList<
            System.Tuple<
                Schema,
                System.Action<Document, RevitApplicationBase>
            >
        > documentTransactionFunctions =
            new LinkedList<
                System.Tuple<
                    Schema,
                    System.Action<Document, RevitApplicationBase>
                >
            >();

        /// <summary>
        /// Ordered chain of schemas; the function at a node converts an entity of that node's
        /// schema into one of the next node's schema. The last node's schema is the current one,
        /// and its function is never called.
        /// </summary>
        private readonly LinkedList<
            System.Tuple<
                Schema,
                System.Func<
                    Schema,
                    Schema,
                    Entity,
                    Entity
                >
            >
        > upgradeFunctions =
            new LinkedList<
                System.Tuple<
                    Schema,
                    System.Func<
                        Schema,
                        Schema,
                        Entity,
                        Entity
                    >
                >
            >();

        protected SettingUpgraderBase(UIControlledApplication uiControlledApplication, RevitApplicationBase revitApplication)
        {
            this.revitApplication = revitApplication;

            ControlledApplication app = uiControlledApplication.ControlledApplication;
            // The check runs on every opened document, so the chains only have to be registered
            // before the first document opens, not before this constructor returns.
            app.DocumentOpened += (sender, args) =>
                                      {
                                          Document document = args.Document;

                                          if(document.ProjectInformation == null)
                                          {
                                              // some families do not have project infomration, for example when editing a family, it will load it without it.
                                              return;
                                          }

                                          if(NeedsUpgrade(document))
                                          {
                                              Upgrade(document);
                                          }
                                      };
        }

        protected void AddDocumentTransactionFunction(
            Schema schema,
            System.Action<Document, RevitApplicationBase> documentTransactionFunction)
        {
            documentTransactionFunctions.AddLast(
                                                 new System.Tuple<
                                                     Schema,
                                                     System.Action<Document, RevitApplicationBase>
                                                 >(
                                                   schema,
                                                   documentTransactionFunction));
        }

        protected void AddUpgradeFunction(
            Schema schema,
            System.Func<Schema, Schema, Entity, Entity> upgradeFunction)
        {
            upgradeFunctions.AddLast(
                                     new System.Tuple<
                                         Schema,
                                         System.Func<
                                             Schema,
                                             Schema,
                                             Entity,
                                             Entity
                                         >
                                     >(
                                       schema,
                                       upgradeFunction));
        }

        public bool NeedsUpgrade(Document document)
        {
            try
            {
                if (document.ProjectInformation == null)
                {
                    // some families (family files: typesifyed projects) have weird document where only the geometry is defined and not all the additional information!
                    return false;
                }

                // Only the newest schema, the last registered node, is checked, and a missing or
                // invalid entity means an upgrade is needed. Any exception, including one from an
                // empty chain, is also treated as needing an upgrade.
                Entity entity = document.ProjectInformation.GetEntity(upgradeFunctions.Last.Value.Item1);

                return (entity == null) || (entity.IsValid() == false);
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Returns false when the user declines or an exception is reported. Otherwise it returns
        /// true, including when no stored schema of the chain was found and nothing changed.
        /// </summary>
        public bool Upgrade(Document document)
        {
            Autodesk.Revit.ApplicationServices.Application app = document.Application;

            try
            {
                bool upgraded = false;
                LinkedListNode<
                        System.Tuple<
                            Schema,
                            System.Func<
                                Schema,
                                Schema,
                                Entity,
                                Entity
                            >
                        >
                    > functionNode = upgradeFunctions.First;

                Schema schema = null;
                Entity entity = null;
                // Walks the chain pairwise up to the second-to-last node. Until a stored entity is
                // found, each node's schema is probed; from the first hit on, every step's
                // function is applied. Example: for chain A, B, C with B stored, A yields nothing
                // and B is found. fB(B, C, entity) then produces a C entity, and the loop stops
                // because C has no successor.
                while (functionNode.Next != null)
                {
                    Schema fromSchema = functionNode.Value.Item1;
                    Schema toSchema = functionNode.Next.Value.Item1;
                    System.Func<Schema, Schema, Entity, Entity> upgradeFunction = functionNode.Value.Item2;

                    if (upgraded == false)
                    {
                        try
                        {
                            entity = document.ProjectInformation.GetEntity(fromSchema);
                        }
                        catch (System.Exception)
                        {
                            // exception is thrown when upgrading between 2012 and 2013 as the 2012 schema GUID is invalid
                            // we can simply ignore this fact however.
                        }

                        if ((entity != null) && (entity.IsValid()))
                        {
                            upgraded = true;
                            // Remembers the schema actually stored, because its entity is deleted
                            // later and it selects where the document actions start.
                            schema = fromSchema;
                        }
                    }

                    // A node with a null function passes the entity on unchanged to the next step.
                    if ((upgraded) && (upgradeFunction != null))
                    {
                        entity = upgradeFunction(fromSchema, toSchema, entity);
                    }

                    functionNode = functionNode.Next;
                }

                // A null result from the last function leaves the document untouched and still
                // returns true.
                if ((upgraded) && (entity != null))
                {
                    using(TaskDialog taskDialog = new TaskDialog(Resources.UpgradeReadyTitle) { MainInstruction = string.Format(Resources.UpgradeReadyText, revitApplication.ProductName), CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No, DefaultButton = TaskDialogResult.Yes, AllowCancellation = true })
                    {
                        // Declining or cancelling the dialog leaves the document unchanged.
                        if(taskDialog.Show() != TaskDialogResult.Yes)
                        {
                            return false;
                        }

                        using (Transaction transaction = new Transaction(document, Resources.SaveSettingTransactionName))
                        {
                            transaction.Start();

                            // The old schema's entity is removed before the upgraded one is
                            // stored, so it does not remain beside the new one.
                            document.ProjectInformation.DeleteEntity(schema);
                            document.ProjectInformation.SetEntity(entity);

                            // upgrade geometry
                            LinkedListNode<
                                    System.Tuple<
                                        Schema,
                                        System.Action<Document, RevitApplicationBase>
                                    >
                                > transactionFunctionNode = documentTransactionFunctions.First;

                            // The flag is reused: document actions start at the node whose schema
                            // GUID matches the stored schema and run for every later node except
                            // the last, mirroring the entity chain. If no GUID matches, no action
                            // runs.
                            upgraded = false;
                            while(transactionFunctionNode.Next != null)
                            {
                                Schema fromSchema = transactionFunctionNode.Value.Item1;
                                Schema toSchema = transactionFunctionNode.Next.Value.Item1;
                                System.Action<Document, RevitApplicationBase> upgradeFunction =
                                    transactionFunctionNode.Value.Item2;

                                if(upgraded == false)
                                {
                                    if(fromSchema.GUID == schema.GUID)
                                    {
                                        upgraded = true;
                                    }
                                }

                                if((upgraded) && (upgradeFunction != null))
                                {
                                    upgradeFunction(document, revitApplication);
                                }

                                transactionFunctionNode = transactionFunctionNode.Next;
                            }

                            // The entity swap and all document actions are committed together.
                            transaction.Commit();
                        }
                    }
                }

                return true;
            }
            catch(System.Exception e)
            {
                // Failures are written to the journal and reported through ErrorHandler with the
                // supplier name, which is empty when no application object was given.
                app.WriteJournalComment(string.Format("Document upgrade failed with message {0}", e.Message), true);
                string supplier = (revitApplication != null) ? revitApplication.Supplier : string.Empty;
                ErrorHandler.HandleException(app, e, Resources.UpgradeErrorTitle, string.Format(Resources.UpgradeInitErrorMessage, supplier));
                return false;
            }
        }
    }
}
