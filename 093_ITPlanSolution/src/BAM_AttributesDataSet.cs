/*
 * Edits the attribute values of a model or module object through a data set kept across calls.
 * OnGetData builds that data set once from the object's current values and, for a BusinessModule,
 * the mandatory attributes listed on its model. It also records which attribute definitions are
 * already used. OnAddInstance and the EditAttribute action insert new rows and keep usedAttrs up
 * to date, so the AddNewAttribute selector never offers a definition twice. DeleteAttribute
 * removes rows and frees their definitions. SaveChanges writes the rows against prevValues and
 * then reloads prevValues from the saved data set.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BAM_AttributesDataSet : AlfaExecutable
    {
        protected AlfaInstance baseInst = null;
        /// <summary>
        /// Holds the values as last loaded or saved. It is passed to SaveChanges as the previous
        /// state and refilled from currDS after each save.
        /// </summary>
        protected AttributeValueArray prevValues;
        protected AttributeManager am;
        /// <summary>
        /// When false, the data set ends with an extra suggestor row, and new rows are inserted in
        /// front of it.
        /// </summary>
        protected bool bReadOnly = false;
        /// <summary>
        /// Built on the first OnGetData and returned unchanged on later calls, so unsaved edits
        /// survive a refresh.
        /// </summary>
        protected AlfaDataSet currDS = null;
        /// <summary>
        /// Attribute definitions already present in currDS. Used to filter the selector and to
        /// reject duplicates in EditAttribute.
        /// </summary>
        protected RefHashArray usedAttrs = new RefHashArray();
        protected AlfaReference modelRef = AlfaReference.Empty;

        public BAM_AttributesDataSet()
        {

        }

        [AlfaMethod("PresentationObjectHandler", MetadataDef.OMOnGetData)]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (currDS == null)
                {
                    string className = Cntx.GetClassName(anObject.BaseReference);
                    AlfaRefArray mandAttrs = new AlfaRefArray();
                    // For any other class, modelRef stays empty and the mandatory list stays
                    // empty.
                    switch (className)
                    {
                        case "BAModel":
                            modelRef = anObject.BaseReference;
                            break;
                        case "BusinessModule":
                            modelRef = Cntx.GetRefValue(anObject.BaseReference, "Model");
                            mandAttrs = Cntx.GetRefArrayValue(modelRef, "ModuleMandatoryAttrs");
                            break;
                    }

                    am = new AttributeManager(Cntx);
                    prevValues = am.GetAttributeValues(anObject.BaseReference, mandAttrs);
                    prevValues.SortByDefName();
                    currDS = am.CreateAttributesDataSet(prevValues, bReadOnly);
                    if (!bReadOnly)
                        am.CreateSuggestorRow(currDS, bReadOnly);

                    // At load time, only rows whose reference has CompanyId 0 are recorded as
                    // used.
                    for (int i = 0; i < currDS.Count; i++)
                    {
                        AlfaReference r = currDS[i].Reference;
                        if (!r.IsEmpty)
                        {
                            if (r.CompanyId == 0)
                                usedAttrs.Adjoin(r);
                        }
                    }
                }
                ((PageableDataSetBasedPO)anObject).DataSet = currDS;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Adds rows for the definitions in anInfo.RefBlock; am and currDS must already exist from
        /// OnGetData. With the suggestor row present the insert index starts at Count - 1. For
        /// example, with 5 rows including the suggestor, the first new row goes to index 4 and the
        /// next to index 5, so the suggestor stays last.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", MetadataDef.OMOnAddInstance)]
        public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaRefArray refArr = anInfo.RefBlock;
                AttributeValueArray values = am.CreateAttributeValues(anObject.BaseReference, refArr);
                AlfaDataSet ds = am.CreateAttributesDataSet(values, bReadOnly);
                int n = currDS.Count;
                if (!bReadOnly) n = currDS.Count - 1;

                for (int i = 0; i < ds.Count; i++)
                {
                    currDS.Rows.Insert(n + i, ds[i]);
                    usedAttrs.Adjoin(ds[i].Reference);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", MetadataDef.OMOnGetSelector)]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "AddNewAttribute")
                {
                    AlfaSql sql = new AlfaSql("AttributeDef", "Name,Type,TypeCaption",
                                               "Name");
                    AlfaDataSet ds = Cntx.GetDataSet(sql);
                    // Iterates backwards so that RemoveAt does not shift rows that are still to be
                    // checked.
                    for (int i = ds.Count - 1; i >= 0; i--)
                    {
                        if (usedAttrs.Contains(ds[i].Reference))
                            ds.Rows.RemoveAt(i);
                    }
                    int ixTypeCaption = ds.GetColIndex("TypeCaption");
                    int ixType = ds.GetColIndex("Type");
                    for (int i = ds.Count - 1; i >= 0; i--)
                    {
                        AlfaDataSetRow row = ds[i];
                        // Definitions with a blank TypeCaption show their raw Type in that column
                        // instead.
                        if (row.GetString(ixTypeCaption, true) == "")
                        {
                            string type = row.GetString(ixType, true);
                            row[ixTypeCaption].Set(type);
                        }
                    }
                    // Checked after filtering, so when every definition is already used the
                    // translated message is raised.
                    if (AlfaDataSet.IsNullOrEmpty(ds))
                        throw new AlfaSolutionException(SolTr.Translate("All attributes have already been defined."));

                    ds.Info = new AlfaDataSetInfo();
                    ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 100);
                    ds.Info.CreateColInfo(SolTr.Translate("Type"), ds.GetColIndex("TypeCaption"), 20);
                    anInfo.SelectorInfo.DataSet = ds;
                    anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", MetadataDef.OMOnExecuteAction)]
        public void OnExecuteAction(AlfaAttributeDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string act = anInfo.Name;
                switch (act)
                {
                    case "SaveChanges":
                        // After saving, prevValues is rebuilt from currDS so the next save
                        // compares against what was just written.
                        am.SaveChanges(anObject.BaseReference, currDS, prevValues);
                        prevValues.Clear();
                        am.GetDataSetValues(currDS, prevValues);
                        break;
                    case "DeleteAttribute":
                        {
                            AlfaIntArray ixArr = currDS.SelectedIndexes;
                            if (ixArr.Count > 0)
                            {
                                // RemoveAttributeValues returns the definitions of the removed
                                // rows. Each one is removed from usedAttrs so it can be chosen
                                // again, and the selection is then cleared both in the data set
                                // and on the presentation.
                                AlfaRefArray refArr = am.RemoveAttributeValues(currDS, ixArr);
                                for (int i = 0; i < refArr.Count; i++)
                                {
                                    AlfaReference r = refArr[i];
                                    usedAttrs.RemoveReference(r);
                                }
                                currDS.ClearSelect();
                                anObject.SetSelection(new AlfaRefArray());
                            }
                            break;
                        }
                    case "EditAttribute":
                        // Only edits in the last row are handled here. A definition chosen there
                        // becomes a new attribute row inserted before that last row. An empty
                        // choice is marked handled and adds nothing, and a definition already in
                        // use raises a translated error.
                        if (anInfo.Row == currDS.Count - 1) // Last Row is new Attribute Row
                        {
                            AttributeEditInfo info = (AttributeEditInfo)anInfo.Argument;
                            AlfaReference aDef = ((AlfaRefImage)info.NewValue).Reference;
                            if (aDef.IsEmpty)
                            {
                                info.SolutionHandled = true;
                                return;
                            }

                            if (usedAttrs.Contains(aDef))
                                throw new AlfaSolutionException(SolTr.Translate("The attribute has already been defined for this object."));

                            AlfaRefArray refArr = new AlfaRefArray(aDef);
                            AttributeValueArray values = am.CreateAttributeValues(anObject.BaseReference, refArr);
                            AlfaDataSet ds = am.CreateAttributesDataSet(values, bReadOnly);
                            int n = currDS.Count;
                            if (!bReadOnly) n = currDS.Count - 1;

                            for (int i = 0; i < ds.Count; i++)
                            {
                                currDS.Rows.Insert(n + i, ds[i]);
                                usedAttrs.Adjoin(ds[i].Reference);
                            }
                            // Marks the edit as handled and changed once the rows have been
                            // inserted.
                            info.SolutionHandled = true;
                            info.Changed = true;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

    }

}
