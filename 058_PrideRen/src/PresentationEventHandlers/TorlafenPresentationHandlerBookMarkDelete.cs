/*
 * Deletes bookmark folders, and the bookmarks under them, after confirmation. For a pageable data
 * set sender, Start builds a delete message from the selection. It then either runs the semantic
 * action directly, for an enabled action or when there is no message, or shows a dialog whose
 * answer returns as Message_Close. On a confirmed close it works inside a transaction. It deletes
 * the data set's selected instances, then collects the action's reference, its direct sub-folders
 * and their bookmarks. It clears any stored view configuration for each bookmark and deletes them.
 * Finally it adds a refreshed main navigation menu to the response.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.ContentAreaRepository;
using MibeNor.Model.Response;
using System;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using Microsoft.Extensions.DependencyInjection;
using PrideRen.Model;

namespace PrideRen.PresentationEventHandlers
{
    public class AlfaPresentationHandlerBookMarkDelete : AlfaPresentationHandler
    {
        public AlfaPresentationHandlerBookMarkDelete(AlfaPresentationManager aMngr, IPresentationObject anObj) :
            base(aMngr, null)
        {
        }

        public override void HandleEvent(PresentationEvent e)
        {
            curEvent = e;
            switch (e.Type)
            {
                case PresentationEventType.Start:
                    //Check selection
                    var hset = new HashSet<AlfaReference>();
                    string delMessage = string.Empty;
                    if (e.Sender is PageableDataSetBasedPO)
                    {
                        PageableDataSetBasedPO pageableDataSetBasedPO = e.Sender as PageableDataSetBasedPO;
                        for (int i = 0; i < pageableDataSetBasedPO.DataSet.Count; i++)
                        {
                            AlfaDataSetRow dr = pageableDataSetBasedPO.DataSet.Rows[i];
                            // Example: one selected top-level group with two child rows adds the
                            // two children, then the group itself (Parent null, not yet in the
                            // set). That gives 3 and the multiple-groups message with count 3.
                            if (dr.HasChildren && dr.IsSelected)
                            {
                                AlfaDataSetRowArray child = new AlfaDataSetRowArray();
                                dr.GetAllChildRows(child);
                                for (int j = 0; j < child.Count; j++)
                                {
                                    hset.Add(child[j].Reference);
                                }
                            }
                            // A selected row that has a parent is not added here itself; it counts
                            // only when reached as a descendant of a selected row with children.
                            if (dr.IsSelected && dr.Parent == null && !hset.Contains(dr.Reference))
                            {
                                hset.Add(dr.Reference);
                            }
                        }

                        if (hset.Count > 1)
                        {
                            // The multiple-groups text receives the count and a line break as its
                            // format arguments.
                            delMessage = string.Format(Tr.Translate(AlfaUIControlTexts.DWBBookmarksMsgDeleteMultipleGroups.GetDescription()), hset.Count, "\r\n");
                        }
                        else
                        {
                            delMessage = Tr.Translate(AlfaUIControlTexts.DWBBookmarksMsgDeleteOnlyGroup.GetDescription());
                        }
                        e.Message = delMessage;
                    }
                    PreprocessEvent(e);
                    // With an enable check, no dialog is shown. On success the event is marked as
                    // a confirmed Message_Close and the semantic action runs directly, but only
                    // the Message_Close case performs the deletions.
                    if (e.ActionInfo.Button != null && e.ActionInfo.Button.EnableAction)
                    {
                        try
                        {
                            EnableSemantcAction(e);
                        }
                        catch (ActionEnableException ex)
                        {
                            e.ActionInfo.Message = ex.Message;
                            e.Type = PresentationEventType.Message_Show;
                            e.EventMessage = new EventMessage(ex.Message, MessageType.Question, MessageBoxButtons.OKCancel,"");
                            SetModalEvent(e);
                            break;
                        }
                        e.Type = PresentationEventType.Message_Close;
                        e.Arg = true;
                        ExecuteSemanticAction(e);
                        RescanObject(e);
                        e.Stop = true;
                        break;
                    }
                    // A plain message with no EventMessage becomes an OK/Cancel question.
                    if (!string.IsNullOrEmpty(e.Message) && e.EventMessage == null)
                    {
                        e.Type = PresentationEventType.Message_Show;
                        e.EventMessage = new EventMessage(e.Message, MessageType.Question, MessageBoxButtons.OKCancel,"");
                        e.CreateNextEvent(PresentationEventType.Message_Close);
                        SetModalEvent(e);
                        break;
                    }
                    // An EventMessage that is already set is shown as an info dialog with only OK.
                    if (!string.IsNullOrEmpty(e.EventMessage?.Message))
                    {
                        e.Type = PresentationEventType.Message_Show;
                        e.EventMessage = new EventMessage(e.EventMessage.Message, MessageType.Info, MessageBoxButtons.OK,"");
                        e.CreateNextEvent(PresentationEventType.Message_Close);
                        SetModalEvent(e);
                        break;
                    }
                    // With no message at all, the semantic action runs as if the close had been
                    // confirmed.
                    e.Type = PresentationEventType.Message_Close;
                    e.Arg = true;
                    ExecuteSemanticAction(e);
                    RescanObject(e);
                    e.Stop = true;
                    break;

                case PresentationEventType.Message_Close:
                    {
                        // The dialog result is read before e.Set restores the stored modal event,
                        // and written back afterwards.
                        var confirmed = (bool)e.Arg;
                        e.Set(modalEvent, false);
                        e.Type = PresentationEventType.Message_Close;
                        e.Arg = confirmed;
                        if (confirmed)
                        {
                            var realUser = ms.Context.GetCurrentUser().Reference;
                            StartTransactionIfAny(e);
                            AlfaRefArray arAll = new AlfaRefArray();
                            AlfaRefArray arSelection = new AlfaRefArray();
                            // The selected rows of a pageable data set sender are deleted first,
                            // one instance each.
                            if (e.Sender is PageableDataSetBasedPO)
                            {
                                arSelection = (e.Sender as PageableDataSetBasedPO).DataSet.Selection;
                                for (int index = 0; index < arSelection.Count; index++)
                                {
                                    ms.Context.DeleteInstance(arSelection[index]);
                                }
                            }
                            // The action's reference starts the list. The folder query matches
                            // that reference and folders belonging directly to it. The bookmark
                            // query then adds every bookmark belonging to any reference collected
                            // so far.
                            AlfaReference delref = e.ActionInfo.Reference;
                            arAll.Add(delref);
                            AlfaSql sql = new AlfaSql(AppBookMark.FolderClass, "REFSTR", "NAME");
                            sql.Where = $"(OR REFSTR={delref.ToSqlString()} BELONGSTO = {delref.ToSqlString()})";
                            AlfaDataSet ds = ms.GetDataSet(sql);

                            for (var index = 0; index < ds.Count; index++)
                            {
                                var row = ds[index];
                                arAll.Add(row.Reference);
                            }

                            sql = new AlfaSql(AppBookMark.BookmarkClass, "REFSTR", "NAME");
                            sql.Where = $"(BELONGSTO IN {arAll.ToString_AQL()})";
                            ds = ms.GetDataSet(sql);
                            for (var index = 0; index < ds.Count; index++)
                            {
                                var row = ds[index];
                                arAll.Add(row.Reference);
                            }

                            for (int index = 0; index < arAll.Count; index++)
                            {
                                AlfaReference aRef = arAll[index];
                                // For each collected reference that reads as a bookmark with a
                                // view configuration name, the stored view configuration for the
                                // current user is cleaned up before the instance is deleted.
                                AppBookMark appBM = AppBookMarkManager.ReadBookmark(ms, aRef);
                                if (appBM != null)
                                {
                                    string configName = AppBookMark.GetViewConfigName(ms, appBM.BookmarkRef);
                                    if (!string.IsNullOrEmpty(configName))
                                    {
                                        var vct = new ViewConfigurationTable(ms);
                                        vct.CleanUpDWBBookmarkConfig(appBM.View, ms.User.Reference, configName);
                                    }
                                }
                                ms.Context.DeleteInstance(aRef);
                            }

                            // The semantic action runs after all deletions, still inside the
                            // transaction.
                            ExecuteSemanticAction(e);
                            if (!e.ActionInfo.IsNextOperationEdit())
                            {
                                EndTransaction(true, false);
                                SetNeedRescan(e);
                                e.Stop = true;
                                RescanObject(e);
                                // After the rescan, the main navigation menu model is rebuilt and
                                // appended to the response.
                                ResponseModelPart rm = manager.BriritorServicesProvider.GetRequiredService<MainNavigationMenuModelFactory>().Create();
                                e.ResponseParts.Add(rm);
                            }
                            else
                            {
                                // If the next operation is edit, the base handler continues with
                                // the transaction still open.
                                base.HandleEvent(e);
                            }
                        }
                        else
                        {
                            // Cancelled: nothing is deleted; the post operation is cleared and the
                            // event stops.
                            ClearPostOperation(e);
                            e.Stop = true;
                        }
                    }
                    break;
                default:
                    {
                        base.HandleEvent(e);
                        break;
                    }
            }
        }
    }
}
