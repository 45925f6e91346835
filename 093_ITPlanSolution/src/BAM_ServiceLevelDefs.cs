/*
 * Builds a two-level tree for a BA Model, with business functions as parents (filtered by the
 * context's search string) and that model's service level definitions as their children, and
 * creates definitions for evaluation types added to selected functions. OnGetData stores the model
 * in modelRef, and OnAddInstance links new definitions to whatever model the last OnGetData
 * stored. Both handlers report failures through the presentation object's error state instead of
 * throwing.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BAM_ServiceLevelDefs : AlfaExecutable
    {
        protected string searchStr = "";
        protected AlfaReference modelRef = AlfaReference.Empty;

        public BAM_ServiceLevelDefs()
        { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Caption and data are cleared first, so an early return leaves an empty view
                // instead of the previous result.
                anObject.CaptionBarString = "";
                anObject.DataSet = null;
                // Without the BusinessFunction class there is nothing to list or to build the
                // search filter from, so the handler stops with the cleared view.
                AlfaClass cl = Cntx.FindClassByName("BusinessFunction");
                if (cl == null)
                    return;

                // modelRef is set from the base object when it is a BAModel and cleared for a
                // base of any other class.
                if (Cntx.GetClassName(anObject.BaseReference) == "BAModel")
                    modelRef = anObject.BaseReference;
                else
                    modelRef = AlfaReference.Empty;

                // Empty unless the current base is a BAModel, so the view then shows only this
                // caption.
                if (modelRef.IsEmpty)
                {
                    anObject.CaptionBarString = "This view is available only for BA Model";
                    return;
                }

                string searchStr = Cntx.GetStrValue(anObject.ContextReference, "SearchString");
                searchStr = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(searchStr);
                AlfaSql aSql = null;
                aSql = new AlfaSql("BusinessFunction", "Name", "Name");
                // When the adjusted search string is empty, no Where clause is set and every
                // business function is listed.
                if (searchStr != "")
                    aSql.Where = SqlUtil.CreateSearchItem(cl, "Name", searchStr);

                AlfaDataSet ds1 = Cntx.GetDataSet(aSql);
                // These two columns are filled only on child rows: EvTypeRef holds the evaluation
                // type reference that OnAddInstance reads back, and EvType holds its name for
                // display.
                ds1.AddColumn("EvTypeRef", AlfaValueType.Reference);
                ds1.AddColumn("EvType", AlfaValueType.String);

                // Maps each function row's reference to its index so each definition finds its
                // parent row directly; Hashtable.Add throws on a repeated key, which would end in
                // the catch.
                Hashtable ht1 = new Hashtable();
                for (int i = 0; i < ds1.Count; i++)
                    ht1.Add(ds1[i].Reference, i);

                //load evtype data
                aSql = new AlfaSql("ServiceLevelDef ", "EvaluationType.Name,ServiceLevelDef.Type,ServiceLevelDef.Function", "EvaluationType.Name");
                aSql.Join = " InnerJoin EvaluationType ON ServiceLevelDef.Type = EvaluationType.RefStr";
                aSql.Where = "ServiceLevelDef.Model Contains " + modelRef.ToSqlString();
                AlfaDataSet evDS = Cntx.GetDataSet(aSql);
                for (int i = 0; i < evDS.Count; i++)
                {
                    AlfaReference bfRef = evDS.GetReference(i, "ServiceLevelDef.Function");
                    // A definition whose function was left out by the search has no entry, the
                    // indexer returns null, and it is skipped.
                    if (ht1[bfRef] != null)//it should belong to the tree
                    {
                        int pos1 = (int)ht1[bfRef];
                        AlfaDataSetRow ds1Row = ds1[pos1];
                        AlfaReference ref1 = evDS.GetReference(i, "ServiceLevelDef.Type");
                        string et1 = evDS.GetString(i, "EvaluationType.Name");
                        // Each definition becomes a child row keyed by its ServiceLevelDef
                        // reference; a function with two definitions in this model gets two
                        // sub-rows, ordered by evaluation type name as the query sorts them.
                        AlfaDataSetRow newRow = ds1Row.CreateSubRow();
                        newRow.Reference = evDS[i].Reference;
                        ds1.SetValue(newRow, "EvType", et1);
                        ds1.SetValue(newRow, "EvTypeRef", ref1);
                    }
                }

                ds1.Info = new AlfaDataSetInfo();
                ds1.Info.CreateColInfo(SolTr.Translate("Business Function"), ds1.GetColIndex("Name"), 50);
                ds1.Info.CreateColInfo(SolTr.Translate("Evaluation Type"), ds1.GetColIndex("EvType"), 50);

                ds1.IsTree = true;
                ds1.Info.TreeLevel = 2;

                anObject.DataSet = ds1;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // RefBlock holds the evaluation types chosen for the add action, to be applied to
                // every selected function found in the data set.
                AlfaRefArray refs = anInfo.RefBlock;
                AlfaDataSet ds = anObject.DataSet;
                AlfaRefArray sels = ds.Selection;
                int evIndex = ds.GetColIndex("EvTypeRef");
                for (int i = 0; i < sels.Count; i++)
                {
                    AlfaReference bf = sels[i];
                    int pos = ds.Rows.IndexOf(bf);
                    if (pos != -1)
                    {
                        AlfaDataSetRow row = ds[pos];
                        AlfaRefArray existEvs = new AlfaRefArray();
                        // Collects the evaluation types already attached to this function from its
                        // child rows; a function with no definitions has null Rows and leaves the
                        // list empty.
                        if (row.Rows != null)
                        {
                            for (int j = 0; j < row.Rows.Count; j++)
                            {
                                AlfaReference subRef = row.Rows[j].GetReference(evIndex);
                                if (!subRef.IsEmpty)
                                    existEvs.Add(subRef);
                            }
                        }

                        // Only the chosen types not already present remain, so choosing A, B and C
                        // for a function that already has B creates definitions for A and C.
                        AlfaRefArray difRefs = refs.Difference(existEvs);
                        for (int j = 0; j < difRefs.Count; j++)
                        {
                            AlfaReference evRef = difRefs[j];
                            AlfaReference newRef = Cntx.CreateInstance("ServiceLevelDef").Reference;
                            Cntx.AddRelation(newRef, "Function", bf);
                            Cntx.AddRelation(newRef, "Type", evRef);
                            Cntx.AddRelation(newRef, "Model", modelRef);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
