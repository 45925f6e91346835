/*
 * Edits the evaluation types of a prioritization scheme together with their weights. The scheme
 * stores two parallel values: the "EvaluationTypes" reference array and the "Weights" real array,
 * where weight i belongs to type i. OnGetData shows both as a name and weight grid. The add and
 * detach handlers change both arrays together and write them back through an instance fetched for
 * update, so positions stay aligned.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
    public class PrioritizationSchemeDataSet : AlfaExecutable
    {
        public PrioritizationSchemeDataSet()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaRefArray oTypeRefList = Cntx.GetRefArrayValue(anObject.BaseReference, "EvaluationTypes");
                // The dataset's row order may differ from the stored list, so each row's weight is
                // found by the position of its reference in oTypeRefList rather than by row index.
                AlfaDataSet oDS = Cntx.GetDataSet(oTypeRefList, "Name", "");

                oDS.AddColumn("Weight", AlfaValueType.Real, false);
                oDS.Info = new AlfaDataSetInfo();
                oDS.Info.CreateColInfo(SolTr.Translate("Name"), 0, 50, true);
                oDS.Info.CreateColInfo(SolTr.Translate("Weight"), 1, 10, true);

                AlfaValue oWeights = Cntx.GetValue(anObject.BaseReference, "Weights");
                AlfaRealArray oWeightArray = new AlfaRealArray();
                // An undefined Weights value leaves the array empty, and then no row shows a
                // weight.
                if (oWeights.Defined())
                {
                    oWeightArray.Set(((AlfaRealCValue)oWeights).Datum);
                }

                for (int i = 0; i < oDS.Count; i++)
                {
                    int pos = oTypeRefList.IndexOf(oDS[i].Reference);

                    // A type with no weight entry keeps an empty Weight cell. For example, the
                    // fourth type has none when only three weights are stored.
                    if (pos != -1 && pos < oWeightArray.Count)
                    {
                        oDS[i].Values[1].Set(oWeightArray[pos]);
                    }
                }

                anObject.DataSet = oDS;

                // With no evaluation types, the EditWeighting button is disabled if the view has
                // one.
                if (oDS.Count == 0)
                {
                    AlfaButton p = anObject.FindButtonByName("EditWeighting");
                    if (p != null)
                    {
                        p.Enabled = false;
                    }

                }

            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaInstance oSchemeInstance = Cntx.GetInstanceForUpdate(anObject.BaseReference);
                AlfaRefArray oTypeRefList = Cntx.GetRefArrayValue(anObject.BaseReference, "EvaluationTypes");
                AlfaValue oWeights = Cntx.GetValue(anObject.BaseReference, "Weights");
                AlfaRealArray oWeightArray = new AlfaRealArray();
                if (oWeights.Defined())
                {
                    oWeightArray.Set(((AlfaRealCValue)oWeights).Datum);
                }

                // Adding a type that is already listed changes nothing. The first type gets weight
                // 100 and later types get 0, so adding a type leaves the existing total unchanged;
                // for example, adding B to A(100) gives weights 100 and 0.
                if (oTypeRefList.IndexOf(anInfo.Reference) == -1)
                {
                    oTypeRefList.Add(anInfo.Reference);
                    if (oWeightArray.Count == 0)
                    {
                        oWeightArray.Add(100);
                    }
                    else
                    {
                        oWeightArray.Add(0);
                    }
                    oSchemeInstance.PutValue("EvaluationTypes", oTypeRefList);
                    oSchemeInstance.PutValue("Weights", new AlfaRealCValue(oWeightArray));
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaInstance oSchemeInstance = Cntx.GetInstanceForUpdate(anObject.BaseReference);
                AlfaRefArray oTypeRefList = Cntx.GetRefArrayValue(anObject.BaseReference, "EvaluationTypes");
                AlfaValue oWeights = Cntx.GetValue(anObject.BaseReference, "Weights");
                AlfaRealArray oWeightArray = new AlfaRealArray();
                if (oWeights.Defined())
                {
                    oWeightArray.Set(((AlfaRealCValue)oWeights).Datum);
                }

                // A removed type's weight is added to the first remaining type, so the total is
                // kept. For example, weights 60, 30, 10 with the second removed become 90, 10.
                // Removing the only type leaves both arrays empty.
                int pos = oTypeRefList.IndexOf(anInfo.Reference);
                if (pos != -1)
                {
                    oTypeRefList.RemoveAt(pos);
                    double extraWeight = oWeightArray[pos];
                    oWeightArray.RemoveAt(pos);
                    if (oWeightArray.Count > 0)
                    {
                        oWeightArray[0] += extraWeight;
                    }
                    oSchemeInstance.PutValue("EvaluationTypes", oTypeRefList);
                    oSchemeInstance.PutValue("Weights", new AlfaRealCValue(oWeightArray));
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

    }
}
