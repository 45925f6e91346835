/*
 * Lists the evaluation types of a priority scheme and manages their weights. Each weight is stored
 * as a PrioWeight instance related to the scheme and to one type. OnGetData fills the view from
 * PrioScheme.CreateSchemeDataSet, and OnAddInstance creates weight instances for newly chosen
 * types. OnDetachInstance deletes the weight instance found in a row's WeightRef column. The first
 * types added to an empty scheme share 100 through GetWeightDistribution; later additions start at
 * 0.
 */
using System;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PRIOSCH_EvaluationTypesDataSet : AlfaExecutable
    {
        public PRIOSCH_EvaluationTypesDataSet()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaDataSet res = PrioScheme.CreateSchemeDataSet(Cntx, anObject.BaseReference, true);
                ((PageableDataSetBasedPO)anObject).DataSet = res;
                // The EditWeighting button is disabled when the scheme has no types; nothing in
                // this handler enables it.
                if (res.Count == 0)
                {
                    AlfaButton btn = anObject.FindButtonByName("EditWeighting");
                    if (btn != null)
                        btn.Enabled = false;
                }
            }

            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaRefArray refs = new AlfaRefArray(anInfo.RefBlock);
                if (refs.Count == 0)
                    return;
                AlfaRealArray weights = null;
                // With no rows yet, the chosen types get an even split of 100; otherwise types
                // already listed are dropped from refs and the rest get weight 0.
                if (((PageableDataSetBasedPO)anObject).DataSet == null || ((PageableDataSetBasedPO)anObject).DataSet.Count == 0)
                {
                    weights = GetWeightDistribution(refs.Count);
                }
                else
                {
                    // Iterating backwards keeps the remaining indices valid while RemoveAt shifts
                    // later items.
                    for (int i = refs.Count - 1; i >= 0; i--)
                    {
                        if (((PageableDataSetBasedPO)anObject).DataSet.Rows.IndexOf(refs[i]) != -1)
                            refs.RemoveAt(i);
                    }
                    weights = new AlfaRealArray();
                    for (int i = 0; i < refs.Count; i++)
                    {
                        weights.Add(0);
                    }
                }
                // weights has one entry per remaining reference, so weights[i] belongs to refs[i].
                for (int i = 0; i < refs.Count; i++)
                {
                    AlfaReference typeRef = refs[i];
                    double weight = weights[i];
                    CreateWeightInstance(anObject.BaseReference, typeRef, weight);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (((PageableDataSetBasedPO)anObject).DataSet != null)
                {
                    int row = ((PageableDataSetBasedPO)anObject).DataSet.Rows.IndexOf(anInfo.Reference);
                    // A reference not in the table, or a row with an empty WeightRef, leaves
                    // everything unchanged.
                    if (row == -1)
                        return;
                    AlfaReference weightRef = ((PageableDataSetBasedPO)anObject).DataSet.GetReference(row, "WeightRef");
                    if (!weightRef.IsEmpty)
                        Cntx.DeleteInstance(weightRef);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        private void CreateWeightInstance(AlfaReference aSchemeRef, AlfaReference aTypeRef, double aWeight)
        {
            AlfaInstance inst = Cntx.CreateInstance("PrioWeight");
            AlfaReference weightRef = inst.Reference;
            Cntx.PutValue(inst, "Weight", aWeight);
            Cntx.AddRelation(weightRef, "Scheme", aSchemeRef);
            Cntx.AddRelation(weightRef, "Type", aTypeRef);
        }

        /// <summary>
        /// Calculates a weight distribution between the number of indicator types aCount
        /// </summary>
        /// <param name="aCount">The number of indicator types</param>
        private AlfaRealArray GetWeightDistribution(int aCount)
        {
            AlfaRealArray res = new AlfaRealArray(aCount);
            // Returning early for zero avoids dividing by zero below.
            if (aCount == 0)
                return res;
            // Shares 100 among aCount whole numbers. If Round gives the nearest integer: for 3,
            // frac is 33.33, roundedValue is 33 and the shortfall is 1, so the last item gets +1,
            // giving 33, 33, 34. For 6, frac is 16.67, roundedValue is 17 and the excess of -2
            // sets step to -1, so the last two get 16, giving 17, 17, 17, 17, 16, 16.
            double frac = 100.0 / aCount;
            double roundedValue = AlfaMath.Round(frac);
            int incCount = (int)AlfaMath.Round((frac - roundedValue) * aCount);
            int step = 1;
            if (incCount < 0)
            {
                step = -1;
                incCount = -incCount;
            }
            // incCount becomes the first index that receives the step adjustment; every index from
            // there to the end is adjusted.
            incCount = aCount - incCount;
            for (int i=0; i< aCount; i++)
            {
                double val = roundedValue;
                if (i >= incCount)
                    val += step;
                res.Add(val);
            }
            return res;
        }

    }
}
