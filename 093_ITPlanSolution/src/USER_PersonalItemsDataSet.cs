/*
 * Lists the objects of a chosen class for which a person is the responsible user, with each
 * object's deputies, and runs bulk actions on them. OnGetData reads the class name from the
 * context reference and captures the person on the first call. It resolves show and sort
 * properties, then builds the grid either through the business-support join or through a plain
 * query with one deputy query per row. The action handlers work on the selected rows, or on every
 * row through GetDSAllRowReferences. They delete or assign deputies, add responsible users or
 * groups, and hand a temporary instance to deputy substitution.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class USER_PersonalItemsDataSet : ObjectRelationDataSet
    {
        protected AlfaStrArray classNames = new AlfaStrArray();
        /// <summary>
        /// Makes InitPresentationObject run only on the first OnGetData call. personRef and the
        /// replaced definition therefore stay fixed for this handler instance.
        /// </summary>
        protected bool bInit = false;
        protected AlfaReference personRef = AlfaReference.Empty;
        protected string showProps = "";
        protected string sortProps = "";
        /// <summary>
        /// The split form of showProps. It decides which columns get column info in OnGetData.
        /// </summary>
        protected AlfaStrArray showPropsArr = new AlfaStrArray();
        protected string aClassName = "";
        /// <summary>
        /// Person show and sort properties used by GetDeputiesStr. SetClassInfo sets them and falls
        /// back to Name.
        /// </summary>
        protected string persShowProps = "";
        protected string persSortProps = "";
        /// <summary>
        /// Resolved from aClassName in SetClassInfo. A null class, or one without a table, makes
        /// OnGetData stop early.
        /// </summary>
        protected AlfaClass aClass = null;
        /// <summary>
        /// Created on the first substitution edit and reused after that. Its Objects value is
        /// overwritten on each edit.
        /// </summary>
        protected AlfaInstance deputySubstituteCntxInst = null;

        /// <summary>
        /// Captures the person whose items are listed from the base reference. It then sets the
        /// object's definition to the one returned by CopyPresentationDef for the current
        /// definition.
        /// </summary>
        protected virtual void InitPresentationObject(AlfaPresentationObject anObject)
        {
            AlfaPresentationDef presentationDef = anObject.ObjectDef;
            personRef = anObject.BaseReference;
            AlfaPresentationDef anewDef = base.Cntx.ModelSource.ViewManager.CopyPresentationDef(presentationDef);
            anObject.ObjectDef = anewDef;
            for (int i = 0; i < vx.Entries.Count; i++)
            {
                AlfaClassEntry cei = vx.Entries[i];
                bool bIsClassExcluded = base.Cntx.ModelSource.Solution.IsClassExcluded(cei.ClassName);
            }
        }

        /// <summary>
        /// Returns false when no class name is set, or when the class is unknown or has no table;
        /// OnGetData then returns without a data set. Otherwise it fills the show and sort
        /// properties. Only when no show properties are configured do both become Name; a
        /// configured showProps with an empty sort setting keeps sortProps empty.
        /// </summary>
        protected virtual bool SetClassInfo(AlfaPresentationObject anObject)
        {
            if (aClassName == "")
                return false;

            aClass = base.Cntx.ModelSource.FindClassByName(aClassName);
            if (aClass == null || !aClass.HasTable)
                return false;

            showProps = vx.GetClassShowProps(aClassName);
            sortProps = vx.GetClassSortProps(aClassName);
            if (showProps == "")
            {
                showProps = "Name";
                sortProps = "Name";
            }
            showPropsArr = new AlfaStrArray(showProps, ',');

            persShowProps = vx.GetClassShowProps("Person");
            if (persShowProps == "")
                persShowProps = "Name";
            persSortProps = vx.GetClassShowProps("Person");
            if (persSortProps == "")
                persSortProps = "Name";

            return true;
        }

        /// <summary>
        /// Reads the Deputy reference of each given Deputy record and loads those persons with the
        /// person show and sort properties. It joins each row's show-property values with spaces
        /// and returns the captions as one comma-separated string.
        /// </summary>
        protected string GetDeputiesStr(AlfaRefArray aDepRefs)
        {
            AlfaRefArray aPersRefs = base.Cntx.GetDataSet(aDepRefs, "Deputy", "").GetColumnRefArray("Deputy");
            AlfaDataSet dsDeps = base.Cntx.GetDataSet(aPersRefs, persShowProps, persSortProps);
            AlfaStrArray strArr = new AlfaStrArray();
            for (int i = 0; i < dsDeps.Count; i++)
            {
                string sCapt = dsDeps.GetCombinedString(i, persShowProps, " ");
                strArr.Add(sCapt);
            }
            return strArr.ToCommaString();
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Read on every call, so the listed class follows the context's current ClassName
                // value. The person stays as captured on the first call.
                aClassName = base.Cntx.GetStrValue(anObject.ContextReference, "ClassName");
                this.configurableClasses = aClassName;
                ReadDefinition(anObject);

                if (!bInit)
                {
                    this.InitPresentationObject(anObject);
                    bInit = true;
                }
                // Cleared first, so an early return from SetClassInfo leaves no data set rather
                // than the previous one.
                anObject.DataSet = null;
                AlfaDataSet ds = null;

                if (!SetClassInfo(anObject))
                    return;
                this.showProps = showPropsArr.ToCommaString();

                AlfaSql arSql = new AlfaSql("Deputy", "Deputy.Object,Person.Name,Person.FirstName,Person.EMail", "");
                arSql.Join = "INNERJOIN Person ON Deputy.Deputy = Person.REFSTR";
                // Selects Deputy records whose deputy is this person and that point to an object.
                // The join supplies that person's name fields.
                arSql.Where = "(AND Person.REFSTR = '" + this.personRef + "' Deputy.Object IS NOT NULL)";
                ds = base.Cntx.GetDataSet(arSql);

                // obj2name maps each referenced object to a list of combined name strings. An
                // object seen again gets another entry in its existing list, because Hashtable.Add
                // would throw on a duplicate key.
                Hashtable obj2name = new Hashtable();
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaReference objRef = ds.GetReference(i, "Deputy.Object");
                    AlfaStrArray strs = obj2name[objRef] as AlfaStrArray;
                    if(strs == null)
                    {
                        strs = new AlfaStrArray();
                        obj2name.Add(objRef, strs);
                    }
                    strs.Add(ds.GetCombinedString(i, "Person.Name,Person.FirstName,Person.EMail", " "));
                }

                // Business-support classes go through BusinessSupportManager's join. Every other
                // class is queried directly.
                if (aClassName == "BusinessSupport" || aClassName == "TacticalBusinessSupport" ||
                    aClassName == "StrategicBusinessSupport" || aClassName == "SolutionBusinessSupport" ||
                    aClassName == "StrategicBusinessSupport")
                {
                    ds = CreateRespUserBusinessSupportsDataSet(aClassName);
                }
                else
                {
                    AlfaSql arSql2 = new AlfaSql(aClassName, showProps, sortProps);
                    // Rows are the objects of the class whose ResponsibleUser relation holds the
                    // person.
                    arSql2.Where = "ResponsibleUser CONTAINS '" + personRef + "'";
                    ds = base.Cntx.GetDataSet(arSql2);

                    // Deputies is added as an extra string column. Each row runs its own deputy
                    // query, so a grid of n objects issues n deputy queries.
                    ds.AddColumn("Deputies", AlfaValueType.String, false);
                    for (int i = 0; i < ds.Count; i++)
                    {
                        arSql2 = new AlfaSql("Deputy", "Deputy.Object,Person.Name,Person.FirstName,Person.EMail", "");
                        arSql2.Join = "INNERJOIN Person ON Deputy.Deputy = Person.REFSTR";
                        arSql2.Where = "Deputy.Object CONTAINS '" + ds[i].Reference + "'";
                        AlfaDataSet dsDeputies = base.Cntx.GetDataSet(arSql2);
                        AlfaStrArray strArr = new AlfaStrArray();
                        for (int j = 0; j < dsDeputies.Count; j++)
                        {
                            // Each deputy shows as name, first name and email joined by spaces.
                            // The row's list of these is stored with ToText.
                            strArr.Add(dsDeputies.GetCombinedString(j, "Person.Name,Person.FirstName,Person.EMail", " "));
                        }
                        ds.SetValue(i, "Deputies", strArr.ToText());
                    }
                    // Sorting uses the class sort properties. After the fallback in SetClassInfo,
                    // that may be Name alone.
                    ds.SortColumns.Set(sortProps, ',');

                    ds.Info = new AlfaDataSetInfo();
                    ds.Info.FixedColCount = vx.NumberOfFixedColumns;
                    // Column info is created in showPropsArr order, with headings taken from the
                    // property alias. A show property missing from the result columns gets no
                    // column info.
                    for (int sC = 0; sC < showPropsArr.Count; sC++)
                    {
                        string sShowProp = showPropsArr[sC];
                        int colIndex = ds.Columns.IndexOf(sShowProp);
                        if (colIndex != -1)
                        {
                            string sc = vx.GetClassPropertyAlias(aClassName, showPropsArr[sC]);
                            ds.Info.CreateColInfo(SolTr.Translate(sc), colIndex);
                        }
                    }
                    // The Deputies column gets its column info last, after all show properties.
                    ds.Info.CreateColInfo(SolTr.Translate("Deputies"), ds.GetColIndex("Deputies"), 30);

                }
                // Applies to both branches, because ds now holds either the join result or the
                // plain query result.
                ds.Info.ShowRowNumbers = false;
                anObject.DataSet = ds;

                // With no rows, every entry under EditMenuGroup is disabled. Removing editMenu
                // from the collected list first keeps the group button itself enabled.
                if (anObject.DataSet == null || anObject.DataSet.Count == 0)
                {
                    AlfaButton editMenu = anObject.FindButtonByName("EditMenuGroup");
                    if (editMenu != null)
                    {
                        AlfaButtonArray children = new AlfaButtonArray();
                        editMenu.GetAllChildren(children);
                        children.Remove(editMenu);
                        for (int i = 0; i < children.Count; i++)
                        {
                            children[i].Enabled = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
                // Besides the error state, the exception message is shown in the caption bar.
                anObject.CaptionBarString = ex.Message;
            }
        }

        /// <summary>
        /// Builds the grid for business-support classes from BusinessSupportManager's join data
        /// set, whose column names carry the class name as prefix. For example, with aClassName
        /// BusinessSupport and showProps "Name,Status", it requests
        /// "BusinessSupport.Name,BusinessSupport.Status" and filters on
        /// BusinessSupport.ResponsibleUser.
        /// </summary>
        protected AlfaDataSet CreateRespUserBusinessSupportsDataSet(string aClassName)
        {
            AlfaDataSet aDataSet = null;
            AlfaStrArray showPropArr = new AlfaStrArray(this.showProps, ',');
            for (int i = 0; i < showPropArr.Count; i++)
                showPropArr[i] = aClassName + "." + showPropArr[i];

            // Sort properties get the same class prefix, so they match the join's column names.
            AlfaStrArray strArr = new AlfaStrArray(sortProps, ',');
            for (int i = 0; i < strArr.Count; i++)
                strArr[i] = aClassName + "." + strArr[i];

            string sWhere = aClassName + ".ResponsibleUser CONTAINS '" + personRef + "'";
            aDataSet = BusinessSupportManager.GetBusinessSupportJoinDataSet(base.Cntx, showPropArr.ToCommaString(), sWhere, aClassName);

            // Inserted at index 0, ahead of the show columns. Each row's Object cell is then
            // filled with the caption from GetJoinDataSetBusinessSupportCaption.
            aDataSet.InsertColumn(0, "Object", AlfaValueType.Reference, false);
            aDataSet.AddColumn("Deputies", AlfaValueType.String, false);
            for (int i = 0; i < aDataSet.Count; i++)
            {
                string strId = BusinessSupportManager.GetJoinDataSetBusinessSupportCaption(aDataSet, i);
                aDataSet.SetValue(i, "Object", strId);

                // Same per-row deputy lookup as the plain branch, keyed by each join row's
                // reference.
                AlfaSql arSql2 = new AlfaSql("Deputy", "Deputy.Object,Person.Name,Person.FirstName,Person.EMail", "");
                arSql2.Join = "INNERJOIN Person ON Deputy.Deputy = Person.REFSTR";
                arSql2.Where = "Deputy.Object CONTAINS '" + aDataSet[i].Reference + "'";
                AlfaDataSet dsDeputies = base.Cntx.GetDataSet(arSql2);
                AlfaStrArray strArr2 = new AlfaStrArray();
                for (int j = 0; j < dsDeputies.Count; j++)
                {
                    strArr2.Add(dsDeputies.GetCombinedString(j, "Person.Name,Person.FirstName,Person.EMail", " "));
                }
                aDataSet.SetValue(i, "Deputies", strArr2.ToText());

            }
            // Object is added after the prefixed sort properties. Rows with equal sort values are
            // then ordered by that caption.
            strArr.Adjoin("Object");
            aDataSet.SortColumns.Set(strArr);
            aDataSet.Info = new AlfaDataSetInfo();

            // strArrD holds the unprefixed names in the same order as showPropArr. For example, at
            // sC 0 the column is found as BusinessSupport.Name, while the alias is looked up for
            // Name.
            AlfaStrArray strArrD = new AlfaStrArray(showProps, ',');
            // The Object column gets its info first, at index 0, where InsertColumn placed it.
            aDataSet.Info.CreateColInfo(SolTr.Translate("Object"), 0);
            for (int sC = 0; sC < showPropArr.Count; sC++)
            {
                string sShowProp = showPropArr[sC];
                int colIndex = aDataSet.Columns.IndexOf(sShowProp);
                if (colIndex != -1)
                {
                    string sc = vx.GetClassPropertyAlias(aClassName, strArrD[sC]);
                    aDataSet.Info.CreateColInfo(SolTr.Translate(sc), colIndex);
                }
            }
            aDataSet.Info.CreateColInfo(SolTr.Translate("Deputies"), aDataSet.GetColIndex("Deputies"), 30);
            return aDataSet;
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public virtual void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Base handling runs first for every action. The two cases below then delete
                // Deputy records.
                base.OnExecuteAction(anObject, anInfo);
                string ssName = anInfo.Name;
                switch (ssName)
                {
                    case "RemoveObjectsDeputies":
                        AlfaRefArray relRefs = anObject.GetSelection();
                        relRefs.RemoveEmpty();
                        if (relRefs.Count == 0)
                            return;

                        AlfaDeleteSql deleteDeputies = new AlfaDeleteSql("Deputy");
                        // Deletes every Deputy record whose Object is any of the selected
                        // references. An empty selection, after empty references are dropped,
                        // deletes nothing.
                        deleteDeputies.Where = "Object CONTAINSOR '" + relRefs.ToCommaString() + "'";
                        base.Cntx.ModelSource.ExecuteCommandSql(deleteDeputies);
                        break;
                    case "RemoveAllObjectsDeputies":
                        // Same delete, but for the references of every row of the current data set
                        // and of each row's sub-rows.
                        AlfaRefArray refsAll = GetDSAllRowReferences(anObject.DataSet);
                        refsAll.RemoveEmpty();
                        if (refsAll.Count == 0)
                            return;

                        AlfaDeleteSql deleteDeputies2 = new AlfaDeleteSql("Deputy");
                        deleteDeputies2.Where = "Object CONTAINSOR '" + refsAll.ToCommaString() + "'";
                        base.Cntx.ModelSource.ExecuteCommandSql(deleteDeputies2);
                        break;
                }

            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string ssName = anInfo.Name;
                switch (ssName)
                {
                    case "SubstituteObjectsDeputy":
                        // The selection goes into the Objects value of the shared
                        // CntxDeputySubstitute instance, which becomes the instance the action
                        // edits. Unlike the all-rows case, an empty selection is still passed on
                        // as an empty list.
                        AlfaRefArray refs = anObject.GetSelection();
                        refs.RemoveEmpty();
                        if (deputySubstituteCntxInst == null)
                        {
                            deputySubstituteCntxInst = base.Cntx.CreateTmpInstance("CntxDeputySubstitute");
                        }
                        deputySubstituteCntxInst.PutValue("Objects", refs);
                        anInfo.Instance = deputySubstituteCntxInst;
                        break;
                    case "SubstituteAllObjectsDeputy":
                        AlfaRefArray refsAll = GetDSAllRowReferences(anObject.DataSet);
                        // With no rows, it returns without setting anInfo.Instance.
                        if (refsAll.Count == 0)
                            return;

                        if (deputySubstituteCntxInst == null)
                        {
                            deputySubstituteCntxInst = base.Cntx.CreateTmpInstance("CntxDeputySubstitute");
                        }
                        deputySubstituteCntxInst.PutValue("Objects", refsAll);
                        anInfo.Instance = deputySubstituteCntxInst;
                        break;
                }

            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public virtual void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string ssName = anInfo.Name;
                switch (ssName)
                {
                    case "ShowPersonalItems":
                        // Navigation goes to the first selected row. With no selection,
                        // anInfo.Reference is left as it was.
                        AlfaRefArray aPersRef = anObject.GetSelection();
                        if (aPersRef.Count > 0)
                            anInfo.Reference = aPersRef[0];
                        break;
                }

            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// anInfo.Reference carries the picked deputy, responsible user or user group. The action
        /// name decides whether it applies to the selection or to all rows.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public virtual void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string ssName = anInfo.Name;
                switch (ssName)
                {
                    case "SetObjectsDeputy":
                        AlfaReference deputyRef = anInfo.Reference;
                        AlfaRefArray selRefs = anObject.GetSelection();
                        selRefs.RemoveEmpty();
                        if (selRefs.Count == 0)
                            return;

                        AlfaReference userR = base.Cntx.GetCurrentUser().Reference;
                        for (int i = 0; i < selRefs.Count; i++)
                        {
                            // Each selected object gets the picked deputy through
                            // ResponsibilitiesManager.AddDebutyToObject, with personRef passed as
                            // the person whose items are listed.
                            ResponsibilitiesManager.AddDebutyToObject(base.Cntx, deputyRef, selRefs[i], personRef);
                        }
                        break;
                    case "SetAllObjectsDeputy":
                        AlfaReference deputyRef2 = anInfo.Reference;
                        // Uses every row and sub-row reference instead of the selection.
                        AlfaRefArray refsAll = GetDSAllRowReferences(anObject.DataSet);
                        if (refsAll.Count == 0)
                            return;

                        AlfaReference userR2 = base.Cntx.GetCurrentUser().Reference;
                        for (int i = 0; i < refsAll.Count; i++)
                        {
                            ResponsibilitiesManager.AddDebutyToObject(base.Cntx, deputyRef2, refsAll[i], personRef);
                        }
                        break;
                    case "SubstituteObjectsResponsible":
                        AlfaReference responsibleRef = anInfo.Reference;
                        AlfaRefArray selRefs2 = anObject.GetSelection();
                        selRefs2.RemoveEmpty();
                        // No count check here, so an empty selection simply runs no iterations.
                        // Each object gets the picked person added through its ResponsibleUser
                        // relation.
                        for (int i = 0; i < selRefs2.Count; i++)
                        {
                        base.Cntx.AddRelation(selRefs2[i], "ResponsibleUser", responsibleRef);
                        }
                        break;
                    case "SubstituteAllObjectsResponsible":
                        AlfaReference responsibleRef2 = anInfo.Reference;
                        AlfaRefArray refsAll2 = GetDSAllRowReferences(anObject.DataSet);
                        if (refsAll2.Count == 0)
                            return;
                        for (int i = 0; i < refsAll2.Count; i++)
                        {
                            // Same relation update for every row and sub-row reference of the
                            // current data set.
                            base.Cntx.AddRelation(refsAll2[i], "ResponsibleUser", responsibleRef2);
                        }
                        break;
                    case "SetObjectsUserGroup":
                        AlfaReference userGroupRef = anInfo.Reference;
                        AlfaRefArray selRefs3 = anObject.GetSelection();
                        selRefs3.RemoveEmpty();
                        if (selRefs3.Count == 0)
                            return;
                        for (int i = 0; i < selRefs3.Count; i++)
                        {
                            // Adds the picked group through each selected object's
                            // ResponsibleUserGroups relation.
                            base.Cntx.AddRelation(selRefs3[i], "ResponsibleUserGroups", userGroupRef);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Collects the non-empty references of every top-level row and of each row's direct
        /// sub-rows, one level deep, using Adjoin. For example, row R1 plus row R2 with sub-rows S1
        /// and an empty one give R1, R2 and S1.
        /// </summary>
        protected AlfaRefArray GetDSAllRowReferences(AlfaDataSet aDS)
        {
            AlfaRefArray aRefs = new AlfaRefArray();
            for (int i = 0; i < aDS.Count; i++)
            {
                AlfaDataSetRow aRow = aDS.Rows[i];
                if (!aRow.Reference.IsEmpty)
                    aRefs.Adjoin(aRow.Reference);

                if (aRow.Rows != null)
                {
                    for (int j = 0; j < aRow.Rows.Count; j++)
                    {
                        AlfaReference subRef = aRow.Rows[j].Reference;
                        if (!subRef.IsEmpty)
                            aRefs.Adjoin(subRef);
                    }
                }
            }
            return aRefs;
        }

        /// <summary>
        /// Passes the reference of the instance to delete to AlfaUserManager.RemoveUser. On
        /// failure, only the exception message is set as the error.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference aRef = anInfo.Reference;
                AlfaUserManager userMgr = new AlfaUserManager(base.Cntx.ModelSource);
                userMgr.RemoveUser(aRef);
            }
            catch (Exception aE)
            {
                anObject.ErrorState.SetError(aE.Message);
            }
        }
    }
}
