/*
 * Two presentation handlers for standard platforms. SPL_UsageReport builds a grouped tree of the
 * objects reached through Platform records that consist of the base standard platform, together
 * with local-component owners and containing standard platforms, and marks which entries are
 * substitutable or own local components. Its actions relink selected objects to another standard
 * platform, detach them, or delete their local components, all through ChangeSPLRelations and
 * DeleteAssociatedLocalComponents. SPL_UserStandardPlatforms lists standard platforms for a user
 * group or for the current person, mirrors the MyObjectsFlag context value in its SetPropagation
 * button and toggles it on that action, and routes version creation and multi-edit preparation.
 * Every handler that catches an exception records it in the presentation object's ErrorState
 * instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class SPL_UsageReport : AlfaSolutionPresentationObject
    {
        public SPL_UsageReport()
        {
        }

        /// <summary>
        /// Builds a tree with up to three bold group rows (Applications, Components, Standard
        /// Platforms), each left out when it has no children, and assigns it to anObject.DataSet
        /// only at the very end; a failure anywhere goes to ErrorState and this call assigns no
        /// data set.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                //Restrict to substitutable objects only.
                bool bRestrictToSubstitutableApps = Cntx.GetBoolValue(anObject.ContextReference, "RestrictToSubstitutableUsages");

                // Filled only from the first, direct query, before refArray is widened to parent
                // standard platforms, so objects found only through a parent are never flagged
                // SUBST.
                Dictionary<AlfaReference, AlfaReference> appPackageSubstitutedApps = new Dictionary<AlfaReference, AlfaReference>();
                // Owners of local components pointing at this standard platform; used later only
                // to add the LOCCOMP category.
                Dictionary<AlfaReference, AlfaReference> localComponents = new Dictionary<AlfaReference, AlfaReference>();

                AlfaRefArray refArray = new AlfaRefArray(anObject.BaseReference);
                AlfaSql sql = null;
                AlfaDataSet ds = null;

                //get substituted apps
                sql = new AlfaSql("Platform", "Object");
                // Column 0 of each row is Object, the first and only selected column, which holds
                // the item the Platform record refers to.
                sql.Where = "ConsistsOf ContainsOR '" + refArray.ToCommaString() + "'";
                ds = Cntx.GetDataSet(sql);
                foreach (AlfaDataSetRow row in ds.Rows)
                {
                    AlfaReference objRef = row.GetReference(0);
                    // Empty Object references are skipped so the set holds only real items.
                    if (!objRef.IsEmpty)
                    {
                        appPackageSubstitutedApps[objRef] = objRef;
                    }
                }
                if (bRestrictToSubstitutableApps == false)
                {
                    // Widens the search to the standard platforms above the base one; their rows
                    // are appended to ds, so the Object column read next covers both levels.
                    refArray = PlatformManager.GetParentStandardPlatforms(Cntx, refArray);
                    sql = new AlfaSql("Platform", "Object");
                    sql.Where = "ConsistsOf ContainsOR '" + refArray.ToCommaString() + "'";
                    AlfaDataSet ds2 = Cntx.GetDataSet(sql);
                    ds.AddDataSet(ds2, false);
                }

                AlfaRefArray baseRefs = ds.GetColumnRefArray("Object");
                // The same object can be reached through several platforms or through both levels,
                // so duplicates are removed before the class split.
                baseRefs.RemoveDuplications();

                if (bRestrictToSubstitutableApps == false)
                {
                    // Local Components
                    sql = new AlfaSql("LocalComponent", "Owner");
                    // Owner holds the object that owns the local component; each non-empty owner
                    // joins baseRefs so it is listed even without a Platform link.
                    sql.Where = "StandardPlatform Contains '" + anObject.BaseReference + "'";
                    ds = Cntx.GetDataSet(sql);
                    AlfaRefArray refs = new AlfaRefArray();
                    foreach (AlfaDataSetRow row in ds.Rows)
                    {
                        AlfaReference objRef = row.GetReference(0);
                        if (!objRef.IsEmpty)
                        {
                            localComponents[objRef] = objRef;
                            refs.Add(objRef);
                        }
                    }
                    baseRefs.Adjoin(refs);
                    // Owners may already be in baseRefs from the Platform queries, so duplicates
                    // are removed again.
                    baseRefs.RemoveDuplications();
                }

                // Standard platforms that themselves consist of the base one, sorted by Name and
                // then Version.
                sql = new AlfaSql("StandardPlatform", "ID,Name,Version", "Name,Version");
                sql.Where = "ConsistsOf Contains '" + anObject.BaseReference + "'";
                AlfaDataSet splDS = Cntx.GetDataSet(sql);
                splDS.AddColumn("SubstitutionPossible", AlfaValueType.Integer, false);

                // Add Applications
                AlfaRefArray appsRefs = new AlfaRefArray(baseRefs);
                appsRefs.RemoveIfClass(Cntx.GetClassId("Application"), false);

                // Add Components
                baseRefs.RemoveIfClass(Cntx.GetClassId("Component"), false);

                AlfaDataSet appsDs = Cntx.GetDataSet(appsRefs, "ID,Name,Version", "Name,Version");
                AlfaDataSet componentsDs = Cntx.GetDataSet(baseRefs, "ID,Name,Version", "Name,Version");

                appsDs.AddColumn("SubstitutionPossible", AlfaValueType.Integer, false);
                componentsDs.AddColumn("SubstitutionPossible", AlfaValueType.Integer, false);

                // The result is built by hand as a tree: bold group rows at the top level, fetched
                // rows added beneath them as children.
                ds = Cntx.CreateDataSet("", "");
                ds.AddColumn("ID");
                ds.AddColumn("Name");
                ds.AddColumn("Version");
                ds.AddColumn("SubstitutionPossible", AlfaValueType.Integer, false);

                ds.IsTree = true;

                // Bold Node
                AlfaDataSetRowInfo info = DSStyle.GetBoldInfo(ds);
                AlfaDataSetRow row2 = null;

                if (appsDs.Count > 0)
                {
                    row2 = ds.AddEmptyRow();
                    // The group label carries the child count, for example three applications give
                    // the translated prefix followed by " - 3".
                    ds.SetValue(row2, "Name", SolTr.Translate("Applications") + " - " + appsDs.Count);
                    row2.RowInfo = info;
                    for (int cc = 0; cc < appsDs.Count; cc++)
                    {
                        row2.AddRow(appsDs[cc]);
                        // Category is assigned, replacing any earlier value, before LOCCOMP is
                        // added, so an item that is both substitutable and a local-component owner
                        // keeps both categories.
                        if (appPackageSubstitutedApps.ContainsKey(appsDs[cc].Reference))
                        {
                            appsDs.SetValue(appsDs[cc], "SubstitutionPossible", true);
                            appsDs[cc].Category = "SUBST";
                        }

                        if (localComponents.ContainsKey(appsDs[cc].Reference))
                        {
                            appsDs[cc].AddCategory("LOCCOMP");
                        }
                    }
                }
                if (componentsDs.Count > 0)
                {
                    row2 = ds.AddEmptyRow();
                    ds.SetValue(row2, "Name", SolTr.Translate("Components") + " - " + componentsDs.Count);
                    row2.RowInfo = info;
                    for (int cc = 0; cc < componentsDs.Count; cc++)
                    {
                        row2.AddRow(componentsDs[cc]);
                        // Components follow the same marking rule as applications.
                        if (appPackageSubstitutedApps.ContainsKey(componentsDs[cc].Reference))
                        {
                            componentsDs.SetValue(componentsDs[cc], "SubstitutionPossible", true);
                            componentsDs[cc].Category = "SUBST";
                        }

                        if (localComponents.ContainsKey(componentsDs[cc].Reference))
                        {
                            componentsDs[cc].AddCategory("LOCCOMP");
                        }
                    }
                }
                if (splDS.Count > 0)
                {
                    row2 = ds.AddEmptyRow();
                    ds.SetValue(row2, "Name", SolTr.Translate("Standard Platforms") + " - " + splDS.Count);
                    row2.RowInfo = info;
                    for (int cc = 0; cc < splDS.Count; cc++)
                    {
                        row2.AddRow(splDS[cc]);
                        // Every standard platform that contains the base one is marked
                        // substitutable without any lookup.
                        splDS.SetValue(splDS[cc], "SubstitutionPossible", true);
                        splDS[cc].Category = "SUBST";
                    }
                }

                ds.Info = new AlfaDataSetInfo();
                ds.Info.ShowRowNumbers = false;
                // Widths 80, 10, 10 and 15 for Name, Version, ID and Substitution Possible; row
                // numbers are hidden.
                ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.Columns.IndexOf("Name"), 80);
                ds.Info.CreateColInfo(SolTr.Translate("Version"), ds.Columns.IndexOf("Version"), 10);
                ds.Info.CreateColInfo(SolTr.Translate("ID"), ds.Columns.IndexOf("ID"), 10);
                ds.Info.CreateColInfo(SolTr.Translate("Substitution Possible"), ds.GetColIndex("SubstitutionPossible"), 15);

                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// For SubstituteSPL, anInfo.Reference is the standard platform chosen as the replacement
        /// and the selection is moved from the base standard platform to it; other action names do
        /// nothing here.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "SubstituteSPL")
                {
                    AlfaRefArray refs = anObject.GetSelection();
                    ChangeSPLRelations(anObject.BaseReference, anInfo.Reference, refs);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            AlfaPresentationDataSet anDS = (AlfaPresentationDataSet)anObject;
            try
            {
                string name = anInfo.Name;
                switch (name)
                {
                    // An empty new reference makes ChangeSPLRelations only remove the link to the
                    // base standard platform.
                    case "DetachSPL":
                        {
                            AlfaRefArray refs = anObject.GetSelection();
                            ChangeSPLRelations(anObject.BaseReference, AlfaReference.Empty, refs);
                            break;
                        }
                    // Removes local components owned by the selected objects that belong to the
                    // base standard platform.
                    case "DeleteLC":
                        {
                            AlfaRefArray refs = anObject.GetSelection();
                            DeleteAssociatedLocalComponents(anObject.BaseReference, refs);
                            break;
                        }
                    default:
                        base.OnExecuteAction(anDS, anInfo);
                        break;

                }
            }
            catch (Exception e)
            {
                anDS.ErrorState.Set(e);
            }
        }

        private void DeleteAssociatedLocalComponents(AlfaReference aCurrSPLRef, AlfaRefArray ownerRefs)
        {
            AlfaDeleteSql sql = new AlfaDeleteSql("LocalComponent");
            // Both conditions must hold, so local components of the same owners under other
            // standard platforms are kept.
            sql.Where = "(AND Owner ContainsOR " + ownerRefs.ToSqlString() + " StandardPlatform = " + aCurrSPLRef.ToSqlString() + ")";
            Cntx.ModelSource.ExecuteCommandSql(sql);
        }

        /// <summary>
        /// Replaces each selected object's ConsistsOf link to aCurrSPLRef with one to aNewSPLRef,
        /// or only removes it when aNewSPLRef is empty. Selected standard platforms are relinked
        /// directly; for any other selected object the change is made on the Platform records that
        /// refer to it, not on the object itself. An empty selection returns at once.
        /// </summary>
        private void ChangeSPLRelations(AlfaReference aCurrSPLRef, AlfaReference aNewSPLRef, AlfaRefArray ownerRefs)
        {
            if (ownerRefs.Count == 0) return;

            int stdPlatformClassId = Cntx.GetClassId("StandardPlatform");
            //seperate DS and SPL, in case of DS, the platform -> DS relation needs to be changed and not DS.
            AlfaRefArray splRefs = ownerRefs.GetArrayIfClass(stdPlatformClassId, true);
            ownerRefs.RemoveIfClass(stdPlatformClassId, true);


            if (ownerRefs.Count > 0)
            {
                AlfaSql sql = new AlfaSql("Platform", "");
                sql.Where = "Object ContainsOR" + ownerRefs.ToSqlString();
                // Platform records whose Object is one of the remaining selected items; these are
                // the records relinked below.
                AlfaDataSet ds = Cntx.GetDataSet(sql);

                // Platforms that directly consist of the current standard platform.
                Dictionary<AlfaReference, AlfaReference> linkedPlatforms = new Dictionary<AlfaReference, AlfaReference>();
                AlfaSql linkSql = new AlfaSql("Platform", "");
                // Same filter plus ConsistsOf containing the current standard platform; only these
                // had the link before any change, so only they get it back after the check.
                linkSql.Where = "(AND Object ContainsOR " + ownerRefs.ToSqlString() + " ConsistsOf Contains " + aCurrSPLRef.ToSqlString() + ")";
                foreach (AlfaDataSetRow row in Cntx.GetDataSet(linkSql).Rows)
                {
                    linkedPlatforms[row.Reference] = row.Reference;
                }

                // Every platform is checked before any of them is changed; the old link is
                // restored after each check.
                if (!aNewSPLRef.IsEmpty)
                {
                    foreach (AlfaDataSetRow row in ds.Rows)
                    {
                        AlfaReference platformRef = row.Reference;
                        // The current link is removed before the recursive check, so the new
                        // standard platform is not counted as embedded merely because it is
                        // reachable through the one being replaced. Example: if A consists of B
                        // and A is substituted by B, a platform reaching B only via A passes.
                        Cntx.RemoveRelation(platformRef, "ConsistsOf", aCurrSPLRef);
                        bool embedded = Cntx.GetAllObjectsRecursive(platformRef, "ConsistsOf").Contains(aNewSPLRef);
                        if (linkedPlatforms.ContainsKey(platformRef))
                        {
                            // Restored before a possible throw, so a refused row keeps its
                            // original link; platforms not in linkedPlatforms get nothing added.
                            Cntx.AddRelation(platformRef, "ConsistsOf", aCurrSPLRef);
                        }
                        if (embedded)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("A standard platform has already been embedded."));
                        }
                    }
                }

                //change DS -> SPL relation to platfrom -> SPL relation
                foreach (AlfaDataSetRow row in ds.Rows)
                {
                    AlfaReference platformRef = row.Reference;

                    // Removal happens for every row, also when only detaching.
                    Cntx.RemoveRelation(platformRef, "ConsistsOf", aCurrSPLRef);
                    if (!aNewSPLRef.IsEmpty)
                    {
                        // Adding the new standard platform is refused if it is already reachable
                        // through ConsistsOf at any depth. All rows were already checked above,
                        // before any of them was relinked.
                        if (Cntx.GetAllObjectsRecursive(platformRef, "ConsistsOf").Contains(aNewSPLRef))
                        {
                            throw new AlfaSolutionException(SolTr.Translate("A standard platform has already been embedded."));
                        }
                        Cntx.AddRelation(platformRef, "ConsistsOf", aNewSPLRef);
                    }
                }
            }

            if (splRefs.Count > 0)
            {
                // Unlike the platform rows, standard platforms are checked and relinked one at a
                // time with no pre-pass, so a refusal here leaves earlier entries of this loop and
                // all platform rows above already changed.
                foreach (AlfaReference splRef in splRefs)
                {
                    Cntx.RemoveRelation(splRef, "ConsistsOf", aCurrSPLRef);
                    if (!aNewSPLRef.IsEmpty)
                    {
                        if (Cntx.GetAllObjectsRecursive(splRef, "ConsistsOf").Contains(aNewSPLRef))
                        {
                            throw new AlfaSolutionException(SolTr.Translate("A standard platform has already been embedded."));
                        }
                        Cntx.AddRelation(splRef, "ConsistsOf", aNewSPLRef);
                    }
                }
            }

        }
    }

    [AlfaClass("PresentationObjectHandler")]
    public class SPL_UserStandardPlatforms : ObjectRelationDataSet
    {
        public SPL_UserStandardPlatforms()
        {
            // Clipboard operations are turned off for this list.
            bAllowClipboard = false;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first, so if anything below throws the view is left with no data rather
                // than the previous set.
                anObject.DataSet = null;

                ReadDefinition(anObject);

                AlfaReference userRef = AlfaReference.Empty;
                // Without a rights manager userRef stays empty, and the non-group query then has
                // no Where clause, returning every standard platform allowed by the mandate mask.
                if (Cntx.RightsManager != null)
                {
                    userRef = Cntx.RightsManager.PersonRef;
                }
                bool isMyObjects = Cntx.GetBoolValue(anObject.ContextReference, "MyObjectsFlag");
                // The button's checked state mirrors MyObjectsFlag, which OnExecuteAction toggles
                // under the same action name.
                AlfaButton btn = anObject.FindButtonByName("SetPropagation");
                if (btn != null)
                {
                    btn.Checked = isMyObjects;
                }

                AlfaDataSet ds;
                AlfaStrArray arrCols = new AlfaStrArray(vx.GetDataSetColumns(), ',');
                // Previous and next version columns are always appended to the configured columns
                // and passed on to CreateDataSetInfo.
                AlfaStrArray versionCols = new AlfaStrArray("PreviousVersion,NextVersion", ',');

                arrCols.Adjoin(versionCols);

                // A user-group base lists standard platforms naming that group among their
                // responsible groups; any other base lists those whose responsible user is the
                // person from the rights manager.
                if (Cntx.GetClassName(anObject.BaseReference) == "UserGroup")
                {

                    AlfaSql sql = new AlfaSql("StandardPlatform", arrCols.ToCommaString(), vx.SortProps);
                    sql.Where = "ResponsibleUserGroups ContainsOR '" + anObject.BaseReference + "'";
                    sql.Mandates = Cntx.UserMandateMask;
                    ds = Cntx.GetDataSet(sql);


                }
                else
                {
                    AlfaSql sql = new AlfaSql("StandardPlatform", arrCols.ToCommaString(), vx.SortProps);
                    if (!userRef.IsEmpty)
                    {
                        sql.Where = "ResponsibleUser Contains '" + userRef + "'";
                    }
                    sql.Mandates = Cntx.UserMandateMask;
                    ds = Cntx.GetDataSet(sql);
                }
                CommonUtil.TranslateStereotype(Cntx, ds);
                vx.CreateDataSetInfo(ds, versionCols);

                ICTObjectVersionManager.SetCategoryForInterimOperations(ds, string.Empty);

                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Wrapped only so a failure in the base creation is recorded in ErrorState instead
                // of propagating.
                base.OnCreateInstance(anObject, anInfo);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // Each version action creates the new version first and then runs the base
                // duplication; action names not listed here do nothing, and the base handler is
                // not called for them.
                switch (anInfo.Name)
                {
                    case "CreateNewVersion":
                    case "CreateNewVersionSimple":
                        StandardPlatformManager.CreateNewVersion(Cntx, aSrcRef, anInfo.Reference);
                        base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                        break;
                    // Predecessor and successor differ only in the flag passed to
                    // CreateNewInterimVersion: true for predecessor, false for successor.
                    case "CreateNewVersionPredecessor":
                        StandardPlatformManager spm = new StandardPlatformManager(Cntx);
                        spm.CreateNewInterimVersion(aSrcRef, anInfo.Reference, true);
                        base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                        break;
                    case "CreateNewVersionSuccessor":
                        StandardPlatformManager spm2 = new StandardPlatformManager(Cntx);
                        spm2.CreateNewInterimVersion(aSrcRef, anInfo.Reference, false);
                        base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                        break;
                }

            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // No try/catch here, so exceptions from the base handler reach the caller rather than
            // ErrorState.
            base.OnDeleteInstance(anObject, anInfo);
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string name = anInfo.Name;

                switch (name)
                {
                    // Refuses to start on a missing or empty data set; the whole current data set
                    // is stored in Globals under MultiEditDataSet for the edit that follows.
                    case "&MultiEdit":
                        {
                            AlfaDataSet dataSet = anObject.DataSet;
                            if (dataSet == null || dataSet.Count == 0)
                            {
                                throw new AlfaSolutionException(SolTr.Translate("There are no objects to edit."));
                            }
                            // With no base reference a temporary CntxDummy instance becomes the
                            // edit target.
                            if (anObject.BaseReference.IsEmpty)
                            {
                                AlfaInstance inst = Cntx.CreateTmpInstance("CntxDummy");
                                anInfo.Instance = inst;
                            }
                            anObject.Globals["MultiEditDataSet"] = dataSet;
                        }
                        break;
                    // Same as &MultiEdit but without the data set check or the Globals entry; with
                    // a base reference nothing is done.
                    case "&MultiEdit2":
                        {
                            if (!anObject.BaseReference.IsEmpty)
                            {
                                break;
                            }
                            AlfaInstance inst2 = Cntx.CreateTmpInstance("CntxDummy");
                            anInfo.Instance = inst2;
                        }
                        break;
                    // &Edit and &Editsimple are handled as no-ops: the base handler is not called
                    // for them.
                    case "&Edit":
                        break;
                    case "&Editsimple":
                        break;
                    default:
                        base.OnBeforeEdit(anObject, anInfo);
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string name = anInfo.Name;

                switch (name)
                {
                    case "ShiftTime":
                        // The current selection and the action info are handed to
                        // ObjectLifeCycleManagerHelper to prepare the shift.
                        ObjectLifeCycleManagerHelper.PrepareShiftOperation(Cntx, anObject.GetSelection(), anInfo);
                        break;
                    case "SetPropagation":
                        {
                            // Inverts MyObjectsFlag in the context instance and refreshes the
                            // view's context; OnGetData reads the flag back to set the button's
                            // checked state.
                            bool isMyObjects = Cntx.GetBoolValue(anObject.ContextReference, "MyObjectsFlag");
                            Cntx.PutValue(
                                anObject.ContextReference,
                                "MyObjectsFlag",
                                !isMyObjects);
                            anObject.View.UpdateContextInstance();
                        }
                        break;
                    default:
                        base.OnExecuteAction(anObject, anInfo);
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }
    }
}
