/*
 * Saves a view's configuration as a shared content repository item and chooses who it is shared
 * with. The caller passes the view to add through the activator globals. OnEnterView prefills the
 * caption from that view, and OnInitComplete loads the stored SHARED_WITH references into
 * sharedWithUsers and the group check list. OnExitView then builds the configuration, writes it to
 * the edited instance, updates the sharing relations and sends notifications. The user list shown
 * in the dialog is built lazily, cached in a field and edited by the add and remove handlers
 * together with sharedWithUsers.
 */
using AlfaCore.DataWorkbench;
using System;
using System.Collections.Generic;
using System.Linq;
using AlfaCore;
using QuanoLix;
using QuanoLix.ContentArea;
using Newtonsoft.Json;
using PrideRen.DataWorkbench;
using static QuanoLix.ContentArea.ViewOrReportContentItemConfiguration;
using QuanoLix.Utilities;
using Aspose.Cells;
using System.Web;
using AlfaCore.UserNotifications;
using AlfaCore.ContentAreaRepository;

#nullable enable

namespace PrideRen
{
    [AlfaClass("EditorHandler")]
    public class ContentRepositoryItemEditorHandler : AlfaExecutable
    {
        public const string EditorName = "ContentRepositoryItemEditor";
        /// <summary>
        /// Globals key under which the caller stores the view to add; OnExitView removes it whether
        /// or not the dialog was confirmed.
        /// </summary>
        public const string GlobalsViewKeyName = "view_to_add_to_rep";

        public static string EditorClassName
        {
            get { return "ALFA_VIEW_CONFIG"; }
        }

        /// <summary>
        /// Caption and description controls are found in OnEnterView, and OnExitView reads their
        /// Data, so it relies on OnEnterView having run first.
        /// </summary>
        private AlfaControl? edtCapt;
        private AlfaControl? edtDescr;

        /// <summary>
        /// Cached users list for the presentation control. It is built once by CreateUsersDataSet
        /// and then changed row by row by OnAddUser and OnRemoveUser.
        /// </summary>
        private AlfaDataSet? dsUsersDataSet;

        /// <summary>
        /// References of Person instances the item is shared with directly, apart from groups. It
        /// is loaded in OnInitComplete, edited by the add and remove handlers and read by
        /// HandleSharingWithUsers.
        /// </summary>
        private AlfaRefArray sharedWithUsers = new AlfaRefArray();

        /// <summary>
        /// A view qualifies when it is a data workbench, a report view, or a workbench view that
        /// has no content area object view and no selector definition. A workbench view whose
        /// SelectorInfo is set but whose SelectorDef is null still qualifies.
        /// </summary>
        public static bool CanBeAddedToRepository(AlfaView aView)
        {
            return aView.IsDataWorkbench
                || aView.IsReportView
                || ((aView.ViewDef.Type == AlfaViewDef.Types.ViewWorkbench)
                    && (aView.ObjectViewForContenArea == null)
                    && (aView.SelectorInfo == null || aView.SelectorInfo.SelectorDef == null));
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            edtCapt = aView.FindControl("edtCaption") as AlfaControl;
            edtDescr = aView.FindControl("txtComment") as AlfaControl;

            _ = Cntx!.ModelSource; 
            var varView = aView.Activator.Globals[GlobalsViewKeyName] as AlfaView;
            var aInstance = Cntx.ModelSource!.GetInstance(aView.BaseReference!)!;

            // Without a source view there is nothing to prefill, so only the unique key check is
            // switched off before returning.
            if (varView == null)
            {
                aView.CheckUniqueKey = false;
                return;
            }

            // For a content area the caption is taken from the view entry of the first selected
            // tab menu item; otherwise the view's own caption is used.
            var sCap = "";
            if (varView.ObjectViewForContenArea != null)
                sCap = varView.ObjectViewForContenArea.TabRoot.MenuItems.Where(b => b.Selected).Select(b => b.OvRuntimeOptions().ViewEntry).FirstOrDefault()!.Caption;
            else
                sCap = varView.Caption;

            aInstance.PutValue("CAPTION", sCap);
        }

        [AlfaMethod("EditorHandler", "OnInitComplete")]
        public void OnInitComplete(IAlfaView aView)
        {
            _ = Cntx!.ModelSource; 
            var aInstance = Cntx.ModelSource!.GetInstance(aView.BaseReference!)!;

            var chkGroups = aView.FindControl("chkGroups") as AlfaControl;

            // SHARED_WITH may mix person and group references. Only those whose class is Person go
            // into sharedWithUsers, while the full list is passed to the group check list so that
            // matching groups show as selected.
            var sharedWithIdentifiers = aInstance.GetRefCValue("SHARED_WITH")!.GetReferences();
            if (sharedWithIdentifiers != null)
            {
                var personClass = Cntx.ModelSource.FindClassByName("Person")!;
                sharedWithUsers = new AlfaRefArray(sharedWithIdentifiers.ToList().FindAll(r => r.ClassId == personClass.Id).ToList());
            }

            if (chkGroups!.DataSet != null)
                chkGroups.DataSet.Select(sharedWithIdentifiers, true);
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // Only a confirmed exit saves; a cancelled exit just clears the globals entry below.
            if (bRes)
            {
                if (string.IsNullOrEmpty(edtCapt!.Data))
                    throw new AlfaSolutionException(Tr.Translate("The Name must be defined"));

                var varView = aView.Activator.Globals[GlobalsViewKeyName] as AlfaView;
                var ms = Cntx!.ModelSource!;
                var instContViewConf = ms.GetInstance(aView.BaseReference!)!;

                var tbl = new ViewConfigurationTable(ms);

                var sFilterConditionVals = "";
                var sObjDefDef = "";
                var sEntryName = "";
                var entType = ViewConfigurationTable.EntryType.None;

                // The stored configuration depends on the source view. A content area page is
                // stored as JSON of its selected view entry, while a data workbench or any other
                // view goes through GetDWBConfig or GetViewConfig. With no source view the entry
                // type stays None, so SaveConfigurationToInst only writes the caption, the
                // description and the flags.
                if (varView != null)
                {
                    if (varView.ObjectViewForContenArea != null)
                    {
                        var avod = varView.ObjectViewForContenArea.ObjectViewDef;
                        var viewEntry = varView.ObjectViewForContenArea.TabRoot.MenuItems.Where(b => b.Selected).Select(b => b.OvRuntimeOptions().ViewEntry).FirstOrDefault();
                        sEntryName = ViewConfigurationTable.GetPageEntryName(avod, viewEntry!);
                        entType = ViewConfigurationTable.EntryType.CAPage;

                        // The sub entries of this copy are edited below. ParentCA records the
                        // content area name, which HandleSharingWithUsers reads back for the
                        // notification text.
                        var prettyViewEntry = viewEntry!.DeepCopy();
                        prettyViewEntry.ParentCA = avod.Name;
                        bool bStartTransaction = false;
                        // Each sub entry with a named configuration gets its own cloned
                        // ALFA_VIEW_CONFIG instance, and all clones are created inside one
                        // in-memory transaction.
                        if (prettyViewEntry!.SubEntries.Count > 0)
                        {
                            ms.StartInMemoryTransaction(true);

                            try
                            {
                                // The loop runs backwards so RemoveAt cannot shift entries not yet
                                // visited. For example, with three sub entries, removing index 2
                                // leaves indexes 1 and 0 where they were.
                                for (int i = prettyViewEntry.SubEntries.Count - 1; i >= 0; i--)
                                {
                                    var subEntry = prettyViewEntry.SubEntries[i];
                                    if (!string.IsNullOrEmpty(subEntry.ConfigName))
                                    {
                                        var instViewConf = tbl.GetConfigurationInstance(ms.User.Reference!.ToString(), subEntry.Name, ViewConfigurationTable.GetConfEntryType(subEntry.Type), subEntry.ConfigName);
                                        // When the current user has no stored configuration for
                                        // this sub entry, the sub entry is dropped from the saved
                                        // page.
                                        if (instViewConf == null)
                                        {
                                            prettyViewEntry.SubEntries.RemoveAt(i);
                                            continue;
                                        }

                                        // The clone copies every property of the user's
                                        // configuration, has USER_REF cleared and takes the name
                                        // derived from the sub entry type with the false flag. The
                                        // sub entry is then pointed at that name.
                                        var sCfgName = ViewConfigurationTable.GetConfigurationName(ViewConfigurationTable.GetConfEntryType(subEntry.Type), false);

                                        //clone subsubentry instance
                                        var clone2 = ms.CreateInstance(ms.FindClassByName("ALFA_VIEW_CONFIG")!);
                                        clone2.Properties.Set(instViewConf.Properties);
                                        clone2.ClearValue("USER_REF", false);
                                        clone2.PutValue("CONFIG_NAME", sCfgName);

                                        subEntry.ConfigName = sCfgName;
                                    }
                                }

                                // This is reached only when every sub entry was handled without an
                                // exception, so the finally block commits the transaction only in
                                // that case and otherwise ends it with false.
                                bStartTransaction = true;
                            }
                            finally
                            {
                                ms!.EndInMemoryTransaction(bStartTransaction, false);
                            }
                        }

                        sObjDefDef = JsonConvert.SerializeObject(prettyViewEntry, Formatting.Indented);
                    }
                    else if (varView.IsDataWorkbench)
                    {
                        (sEntryName, entType, sObjDefDef) = GetDWBConfig(varView);
                    }
                    else
                        (sEntryName, entType, sObjDefDef, sFilterConditionVals) = GetViewConfig(varView);
                }

                // Caption and description come from the dialog controls, and true marks the
                // instance as a content repository item.
                SaveConfigurationToInst(ms, instContViewConf, true, sEntryName, entType, sObjDefDef, sFilterConditionVals, edtCapt!.Data!, edtDescr!.Data!);

                // Sharing is handled after the configuration values are written, and
                // UpdateChildrenData runs last on the saved instance.
                HandleSharingWithUsers(aView);

                tbl!.UpdateChildrenData(instContViewConf);
            }

            //Clean up
            aView.Activator.Globals.Remove(GlobalsViewKeyName);
        }

        /// <summary>
        /// Brings the SHARED_WITH relations of the edited instance in line with the dialog and
        /// notifies users who gain access. bSharedWithAll is the table's view of the stored item,
        /// and bNowSharedWithAll is the edited SHARED_WITH_ALL flag. When both are true nothing
        /// changes and no one is notified.
        /// </summary>
        private void HandleSharingWithUsers(IAlfaView aView)
        {
            var ms = Cntx!.ModelSource!;

            var instContViewConf = ms.GetInstance(aView.BaseReference!)!;

            var tbl = new ViewConfigurationTable(ms);

            var bSharedWithAll = tbl.IsSharedWithAll(aView.BaseReference);
            var bSharedWithAllFlag = instContViewConf.GetBoolValue("SHARED_WITH_ALL");
            // A missing or undefined flag counts as not shared with all.
            bool bNowSharedWithAll = bSharedWithAllFlag != null && bSharedWithAllFlag.Defined() && bSharedWithAllFlag.Datum;

            if (!(bSharedWithAll && bNowSharedWithAll))
            {
                var newRelations = new AlfaRefArray();
                var previousRelations = new AlfaRefArray();

                AlfaRefArray? usersNewlySharedWith = null;
                // When the item is now shared with all, every user is a candidate recipient and
                // previousRelations stays empty. Otherwise the candidates are the directly chosen
                // users plus the members of the checked groups, and previousRelations collects the
                // chosen users and the checked groups themselves.
                if (bNowSharedWithAll)
                {
                    usersNewlySharedWith = ms.UserManager.GetAllUserRefs();
                }
                else
                {
                    var chkGroups = aView.FindControl("chkGroups") as AlfaControl;
                    usersNewlySharedWith = sharedWithUsers;
                    previousRelations.AddRange(usersNewlySharedWith);
                    var selection = chkGroups!.DataSet!.Selection;
                    previousRelations.AddRange(selection);
                    if (selection.Count > 0)
                    {
                        var sResName = "rr";
                        // Each selected reference is quoted for the SQL IN list with single quotes
                        // doubled. For example, two groups give 'g1','g2', and a reference
                        // containing O'x becomes 'O''x'.
                        var sRefsSelStr = string.Join(",", selection.Select(r => "'" + r.ToString()!.Replace("'", "''") + "'"));
                        var sSql = 
$@"SELECT r.TOREF {sResName} FROM RELATIONS r WHERE r.PROPERTY = 'Persons' AND r.FROMREF IN ({sRefsSelStr})";

                        // The query returns the persons related to the selected groups through the
                        // Persons property, and Adjoin adds each one to the candidates.
                        var ds = ms!.GetDataSetSql(sSql);
                        if (!AlfaDataSet.IsNullOrEmpty(ds))
                        {
                            for (var i = 0; i < ds!.Count; i++)
                            {
                                var uRef = new AlfaReference(ds.GetValue(i, sResName)!.ToString()!);
                                usersNewlySharedWith.Adjoin(uRef);
                            }
                        }
                    }
                }
                // The current user is never notified about their own item.
                usersNewlySharedWith.Remove(ms.User!.Reference!);

                //no need to send notfication to users that had this item already shared
                AlfaRefArray alreadySharedWith = null!;
                // If the item was already shared with all users, every user counts as already
                // having it, so nobody is notified. Otherwise the users reachable through existing
                // relations are subtracted, and newRelations is loaded with the stored SHARED_WITH
                // references.
                if (bSharedWithAll)
                {
                    alreadySharedWith = ms.UserManager.GetAllUserRefs(); // all users had this config as it was originally shared with all users
                }
                else
                {
                    alreadySharedWith = tbl.GetUsersEntrySharedWithVisRelations(aView.BaseReference);
                    newRelations = ((instContViewConf.GetValue("SHARED_WITH") as AlfaRefCValue)!).GetReferences()!;
                }
                foreach (var r in alreadySharedWith)
                {
                    usersNewlySharedWith.Remove(r);
                }

                // The stored SHARED_WITH references are passed as the first list and the dialog's
                // users and groups as the second, so the stored relations are changed to match the
                // dialog. When switching to shared with all, the second list is empty and every
                // stored relation is removed.
                AdjustRelations(ms, aView.BaseReference, newRelations, previousRelations);
                

                // The message names the item caption and type. For a content area page it also
                // names the content area, by its caption when the view definition has one and
                // otherwise by the ParentCA name.
                if (usersNewlySharedWith.Count > 0) //send notifications
                {
                    var ect = ViewConfigurationTable.GetConfigurationType(instContViewConf);
                    var repoItemCaption = ((instContViewConf.GetStrValue("CAPTION"))!).ToString()!;

                    var suffix = "";
                    if (ect == ViewConfigurationTable.EntryType.CAPage)
                    {
                        var viewEntry = tbl.GetViewEntryFromInstance(instContViewConf);
                        if (!string.IsNullOrEmpty(viewEntry.ParentCA))
                        {
                            var sCapOrName = viewEntry.ParentCA;
                            var avCANew = ms.ViewManager.GetObjectViewDef(viewEntry.ParentCA);
                            if (!string.IsNullOrEmpty(avCANew?.Caption))
                                sCapOrName = avCANew.Caption;
                            suffix = string.Format(Tr.Translate(" The page belongs to the content area '{0}'"), sCapOrName);
                        }
                    }

                    var uem = new DefaultUserEventsStorageManager();
                    ((IUserEventsStorageManager)uem).NotifyUsersOnNewRepoItems(ms, usersNewlySharedWith, string.Format(Tr.Translate("The following content has been shared with you: \"{0}\" of type {1}.{2}"), repoItemCaption, ect.GetDescription(), suffix));
                };
            }
        }

        /// <summary>
        /// Removes from baseRef each SHARED_WITH relation found in the first list but not the
        /// second, then adds each one found in the second but not the first. For example, first {A,
        /// B} and second {B, C} removes A, adds C and leaves B.
        /// </summary>
        private void AdjustRelations(AlfaModelSource ms, AlfaReference baseRef, AlfaRefArray oldRelations, AlfaRefArray newRelations)
        {
            for (var i = 0; i < oldRelations.Count; i++)
            {
                if (newRelations.IndexOf(oldRelations[i]) == -1)
                    ms.RemoveRelation(baseRef, "SHARED_WITH", oldRelations[i]);
            }

            for (var i = 0; i < newRelations.Count; i++)
            {
                if ((oldRelations.IndexOf(newRelations[i]) == -1))
                    ms.AddRelation(baseRef, "SHARED_WITH", newRelations[i]);
            }
        }

        /// <summary>
        /// Returns the workbench definition name, the DataWorkbench entry type and the workbench
        /// configuration as XML. If the base reference resolves to a class with a table, the XML is
        /// read back, its BaseClass is set to that class name and it is written out again;
        /// otherwise the XML is returned as first written.
        /// </summary>
        public static (string sEntryName, ViewConfigurationTable.EntryType entType, string sFilterConditionVals) GetDWBConfig(AlfaView viewToConfig)
        {
            var ms = viewToConfig.ModelSource;
            var dwb = viewToConfig.ViewDef.OwnerTag as AlfaDataWorkbench;
            var sFilterConditionVals = dwb!.Cnfg!.WriteXmlContent();
            var sClassName = ms!.GetClassAndStereotypeName(viewToConfig.BaseReference!);
            if (!string.IsNullOrEmpty(sClassName))
            {
                var dwbClass = ms!.FindClassByName(sClassName);
                if (dwbClass != null && dwbClass.HasTable)
                {
                    var dwbCfg = new DataWorkbenchConfig();
                    dwbCfg.ReadXml(sFilterConditionVals);
                    dwbCfg.BaseClass = sClassName;
                    sFilterConditionVals = dwbCfg.WriteXmlContent();
                }
            }
            return (dwb.Def.Name, ViewConfigurationTable.EntryType.DataWorkbench, sFilterConditionVals);
        }

        /// <summary>
        /// Entry name and type come from the view definition. The filter values are the first item
        /// of the current user's stored configuration for this view and config name. The
        /// presentation part is filled only when the base reference points to a class with a table;
        /// otherwise it stays an empty string.
        /// </summary>
        public static (string sEntryName, ViewConfigurationTable.EntryType entType, string sObjDefDef, string sFilterConditionVals) GetViewConfig(AlfaView viewToConfig)
        {
            var ms = viewToConfig.ModelSource;
            var tbl = new ViewConfigurationTable(ms);
            var sEntryName = ViewConfigurationTable.GetEntryName(viewToConfig.ViewDef)!;
            var entType = ViewConfigurationTable.GetEntryType(viewToConfig.ViewDef);

            var sObjDefDef = "";
            var sFilterConditionVals = tbl.ReadConfigFromDb(ms.User!.Reference!, ViewConfigurationTable.GetEntryName(viewToConfig.ViewDef)!, ViewConfigurationTable.GetEntryType(viewToConfig.ViewDef), viewToConfig.ConfigName)!.Item1;

            AlfaReference refClassData = viewToConfig.BaseReference;
            if (!AlfaReference.IsNullOrEmpty(refClassData))
            {
                var cls = ms.FindClassById(refClassData.ClassId);
                if (cls != null && cls.HasTable)
                {
                    sObjDefDef = JsonUtils.SerializeObject(new ViewOrReportContentItemConfiguration(cls.Name), false, false);
                }
            }

            return (sEntryName, entType, sObjDefDef, sFilterConditionVals);
        }

        public static void SaveConfigurationToInst(AlfaModelSource ms, AlfaInstance inst, bool bContItem, string entryName, ViewConfigurationTable.EntryType entryType, string objDefStr, string filterVals, string caption = "", string description = "")
        {
            // With a None entry type, only caption, description, USER_REF and CONT_REP_ITEM
            // are written. The view fields and CREATOR keep their previous values.
            if (entryType != ViewConfigurationTable.EntryType.None)
            {
                // CONFIG_NAME depends on both the entry type and whether the instance is a
                // repository item, and CREATOR is set to the current user whenever a typed entry
                // is saved.
                var sCfgName = ViewConfigurationTable.GetConfigurationName(entryType, bContItem);
                inst.PutValue("CONFIG_NAME", sCfgName);
                inst.PutValue("VIEW_NAME", entryName);
                inst.PutValue("VIEW_TYPE", entryType);
                inst.PutValue("CREATOR", ms.User!.Reference!.ToString());

                // Empty filter or presentation strings leave the stored fields unchanged rather
                // than clearing them, and the same holds for caption and description below.
                if (!string.IsNullOrEmpty(filterVals))
                    inst.PutValue("VIEW_CONFIG", filterVals);
                if (!string.IsNullOrEmpty(objDefStr))
                    inst.PutValue("PRES_OBJ_CONFIG", objDefStr);
            }

            if (!string.IsNullOrEmpty(caption))
                inst.PutValue("CAPTION", caption);
            if (!string.IsNullOrEmpty(description))
                inst.PutValue("DESCRIPTION", description);
            inst.PutValue("USER_REF", new AlfaRefValue()); //propagate default user
            // CONT_REP_ITEM records bContItem, so callers passing false store an ordinary
            // configuration through the same helper.
            inst.PutValue("CONT_REP_ITEM", new AlfaBoolValue(bContItem));
        }

        /// <summary>
        /// Fills the share-with control with all Person instances and joins the image property
        /// columns into one Name column separated by spaces. Any failure is recorded in the view's
        /// error state instead of being thrown.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void GetShareWithUsersData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                var clSettings = Cntx!.GetClassSettings("Person");
                var aSql = new AlfaSql("Person", clSettings!.ImageProperties!);
                var aDataSet = Cntx.GetDataSet(aSql)!;
                aDataSet.JoinColumns(clSettings.ImageProperties!, "Name", " ");
                aCtrl.DataSet = aDataSet;
            }
            catch (Exception anException)
            {
                aView.ErrorState.Set(anException, AppError.Error);
            }
        }

        /// <summary>
        /// The users list is built on the first request and the cached set is returned afterwards,
        /// so rows added or removed by the handlers below persist across requests. Errors go to the
        /// caption bar.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetSqlUsersDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (dsUsersDataSet == null)
                {
                    CreateUsersDataSet(anObject);
                }
                anObject.DataSet = dsUsersDataSet;
            }
            catch (Exception anException)
            {
                anObject.CaptionBarException = anException;
            }
        }

        /// <summary>
        /// Queries the Person class for rows whose REFSTR is in the item's stored SHARED_WITH list,
        /// joining the image columns into Name as GetShareWithUsersData does.
        /// </summary>
        private void CreateUsersDataSet(AlfaPresentationDataSet anObject)
        {
            var sharedWithIdentifiers = Cntx!.ModelSource!.GetInstance(anObject.View.BaseReference!)!.GetRefCValue("SHARED_WITH")!.GetReferences()!;
            if (dsUsersDataSet == null)
            {
                var clSettings = Cntx.GetClassSettings("Person");
                var aSql = new AlfaSql("Person", clSettings!.ImageProperties!);
                aSql.Where = "REFSTR IN " + sharedWithIdentifiers.ToString_AQL();
                dsUsersDataSet = Cntx.GetDataSet(aSql)!;
                dsUsersDataSet.JoinColumns(clSettings.ImageProperties!, "Name", " ");
            }
        }

        /// <summary>
        /// Adds either the single clicked reference or every reference of a multi selection, then
        /// clears the row selection. Errors are shown on the presentation object.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnAddInstance")]
        public void OnAddUser(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (!anInfo.Button.MultiSelect)
                {
                    HandleAddUser(anInfo.Reference);
                }
                else
                {
                    for (var i = 0; i < anInfo.RefBlock.Count; i++)
                    {
                        HandleAddUser(anInfo.RefBlock[i]);
                    }
                }
                anObject.SelectedRow = -1;
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }

        /// <summary>
        /// Ignores a user already in the list. Otherwise it reads the user, adds the reference to
        /// sharedWithUsers and appends a row to the cached data set, putting the reference image
        /// into the first column if there is one. It relies on OnGetSqlUsersDataSet having built
        /// dsUsersDataSet first.
        /// </summary>
        private void HandleAddUser(AlfaReference aUserRef)
        {
            if (sharedWithUsers.Contains(aUserRef))
            {
                return;
            }

            var user = Cntx!.ModelSource!.UserManager!.ReadUser(aUserRef);
            sharedWithUsers.Add(user.Reference!);

            var refImage = Cntx.ModelSource.GetRefImage(user.Reference!);

            dsUsersDataSet!.AddEmptyRow();
            dsUsersDataSet[dsUsersDataSet.Count - 1].Reference = user.Reference;
            if (dsUsersDataSet.Columns.Count > 0)
            {
                dsUsersDataSet.PutValue(dsUsersDataSet.Count - 1, dsUsersDataSet.Columns[0], refImage.Image);
            }
        }

        /// <summary>
        /// Removes the reference from both the shared user list and the cached data set, keeping
        /// them in step. The stored relations change only when the dialog is confirmed, through
        /// HandleSharingWithUsers.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnDetachInstance")]
        public void OnRemoveUser(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                sharedWithUsers.Remove(anInfo.Reference);
                dsUsersDataSet!.RemoveRow(anInfo.Reference);
                anObject.SelectedRow = -1;
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }
    }
}
