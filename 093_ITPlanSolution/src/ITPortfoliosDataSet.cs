/*
 * Supplies a flat, unsorted table of IT portfolios with their axes, and lets users link or unlink
 * user profiles for the portfolios selected in it. OnGetData queries every ITPortfolio with its X,
 * Y and Z axis references and loads the names of the referenced axis objects. It then writes each
 * portfolio row, followed by its axis rows, into the presentation object's data set. OnAddInstance
 * and OnExecuteAction read that same data set back and act only on selected rows whose reference
 * belongs to the ITPortfolio class, so axis rows are skipped. Every handler records exceptions in
 * the object's ErrorState instead of letting them propagate.
 */
using System;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ITPortfoliosDataSet : AlfaExecutable
    {
        public ITPortfoliosDataSet()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaSql sql = new AlfaSql("ITPortfolio", "Name,XAxis,YAxis,ZAxis", "Name");
                AlfaDataSet ds = Cntx.ExecuteQuery(sql);

                // Gathers the axis references of all three columns so their names can be fetched
                // with one GetDataSet call instead of one lookup per row.
                AlfaRefArray axisRefs = ds.GetColumnRefArray("XAxis");
                axisRefs.RemoveDuplications();
                // allAxisRefs keeps the X references; axisRefs is reassigned below, and the Y and
                // Z references are adjoined onto allAxisRefs.
                AlfaRefArray allAxisRefs = axisRefs;
                axisRefs = ds.GetColumnRefArray("YAxis");
                axisRefs.RemoveDuplications();
                allAxisRefs.Adjoin(axisRefs);
                axisRefs = ds.GetColumnRefArray("ZAxis");
                axisRefs.RemoveDuplications();
                allAxisRefs.Adjoin(axisRefs);
                AlfaDataSet axisDS = Cntx.GetDataSet(allAxisRefs, "Name", "");

                string powerCaption = SolTr.Translate("Power");
                // Name is the only column created with true as its third argument; Axis holds the
                // axis letter or caption, and AxisName holds the name of the referenced axis.
                AlfaDataSet resDS = Cntx.CreateDataSet("","");
                resDS.AddColumn("Name", AlfaValueType.String, true);
                resDS.AddColumn("Axis", AlfaValueType.String, false);
                resDS.AddColumn("AxisName", AlfaValueType.String, false);

                for (int i=0; i< ds.Count; i++)
                {
                    // Each portfolio contributes a header row carrying its own reference and name,
                    // then its axis rows. Example: a portfolio with X and Y set and no Z yields
                    // three rows; with all three set it yields four.
                    AlfaDataSetRow row = resDS.AddEmptyRow(ds[i].Reference);
                    row.Values[0].Set(ds.GetString(i, "Name"));

                    int refIx = -1;

                    // X and Y rows are always added, even when the axis reference is empty; such a
                    // row then gets no reference and no name. The Z row, labelled with the
                    // translated Power caption, appears only when ZAxis is set.
                    row = resDS.AddEmptyRow();
                    row.Values[1].Set("X");
                    AlfaReference axisRef = ds.GetReference(i, "XAxis");
                    if (!axisRef.IsEmpty)
                    {
                        row.Reference = axisRef;
                        // refIx is -1 when the axis is absent from axisDS, and the AxisName cell
                        // then stays empty.
                        refIx = axisDS.Rows.IndexOf(axisRef);
                        if (refIx != -1)
                            row.Values[2].Set(axisDS.GetString(refIx, "Name"));
                    }
                    row = resDS.AddEmptyRow();
                    row.Values[1].Set("Y");
                    axisRef = ds.GetReference(i, "YAxis");
                    if (!axisRef.IsEmpty)
                    {
                        row.Reference = axisRef;
                        refIx = axisDS.Rows.IndexOf(axisRef);
                        if (refIx != -1)
                            row.Values[2].Set(axisDS.GetString(refIx, "Name"));
                    }
                    axisRef = ds.GetReference(i, "ZAxis");
                    if (!axisRef.IsEmpty)
                    {
                        row = resDS.AddEmptyRow();
                        row.Values[1].Set(powerCaption);
                        row.Reference = axisRef;
                        refIx = axisDS.Rows.IndexOf(axisRef);
                        if (refIx != -1)
                            row.Values[2].Set(axisDS.GetString(refIx, "Name"));
                    }
                }
                // With sorting off, rows stay in insertion order, so each axis row remains
                // directly below its portfolio row.
                resDS.SortColumns.Clear();
                resDS.IsSortable = false;

                resDS.Info = new AlfaDataSetInfo();
                // The three width arguments 45, 10 and 45 add up to 100.
                resDS.Info.CreateColInfo(SolTr.Translate("Name"), resDS.GetColIndex("Name"), 45);
                resDS.Info.CreateColInfo(SolTr.Translate("Axis"), resDS.GetColIndex("Axis"), 10);
                resDS.Info.CreateColInfo(SolTr.Translate("Axis Name"), resDS.GetColIndex("AxisName"), 45);

                ((PageableDataSetBasedPO)anObject).DataSet = resDS;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only the AddUserProfiles action is handled; any other action name does nothing.
                if (anInfo.Name == "AddUserProfiles")
                {
                    AlfaDataSet ds = ((PageableDataSetBasedPO)(AlfaPresentationDataSet)anObject).DataSet;
                    int clsPortId = Cntx.GetClassId("ITPortfolio");
                    for (int i=0; i<ds.Count;i++)
                    {
                        // The class check excludes axis rows. Every profile in RefBlock is related
                        // to every selected portfolio.
                        if (ds[i].IsSelected && ds[i].Reference.ClassId==clsPortId)
                        {
                            AlfaReference port_ref = ds[i].Reference;
                            for (int j = 0; j < anInfo.RefBlock.Count; j++)
                            {
                                Cntx.AddRelation(port_ref, "UserProfiles", anInfo.RefBlock[j]);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }

        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "ClearUserProfiles")
                {
                    AlfaDataSet ds = ((PageableDataSetBasedPO)(AlfaPresentationDataSet)anObject).DataSet;
                    int clsPortId = Cntx.GetClassId("ITPortfolio");
                    for (int i = 0; i < ds.Count; i++)
                    {
                        if (ds[i].IsSelected && ds[i].Reference.ClassId == clsPortId)
                        {
                            AlfaReference port_ref = ds[i].Reference;
                            // Reads the portfolio's current UserProfiles and removes each
                            // relation, leaving the portfolio with none; unselected portfolios are
                            // untouched.
                            AlfaRefArray rp_rs = Cntx.GetRefArrayValue(port_ref, "UserProfiles");
                            for (int j = 0; j < rp_rs.Count; j++)
                            {
                                Cntx.RemoveRelation(port_ref, "UserProfiles", rp_rs[j]);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }

        }
    }
}
