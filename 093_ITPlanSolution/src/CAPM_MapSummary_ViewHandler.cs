/*
 * Extends the capability map view for a summary page. The aspect list gains a leading Consolidated
 * row. The slider lists the indicator types of the map's summary evaluation type, with weights
 * restored from the context string IndicatorWeight. The update button writes the slider's weights
 * back to that string in the "reference weight;..." form the slider handler parses. The
 * object-state list is preselected from the map's ApplicationState.
 */
namespace ITPlanSolution;

using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Globalization;

[AlfaClass("ViewHandler")]
public class CAPM_MapSummary_ViewHandler : CAPM_Map_ViewHandler
{
    public CAPM_MapSummary_ViewHandler()
    {
    }

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public override void OnGetAspects(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
            ((AlfaControl)aCtrl).ClearData();

            AlfaSql sql = new AlfaSql("CapabilityAspect", "Name");
            sql.Where = "CapabilityMap CONTAINS" + aView.BaseReference.ToSqlString();
            AlfaDataSet dataSet = Cntx.GetDataSet(sql);

            // The Consolidated row goes to position 0 and gets a reference made from the
            // CapabilityAspect class id with -1 and 0, so it can be saved as the chosen aspect and
            // found again by IndexOf.
            dataSet.InsertRow(0);
            dataSet.PutValue(0, "Name", "Consolidated");
            int typeId = Cntx.GetClassId("CapabilityAspect");
            dataSet[0].Reference = new AlfaReference(typeId, -1, 0);
            if (dataSet == null || dataSet.Count == 0)
            {
                Cntx.ClearValue(aView.ContextReference, "Aspect");
                return;
            }

            AlfaReference selectedAspect = Cntx.GetRefValue(aView.ContextReference, "Aspect");
            // A missing or unknown saved aspect falls back to row 0, which is the Consolidated
            // row.
            if (selectedAspect.IsEmpty || dataSet.Rows.IndexOf(selectedAspect) == -1)
            {
                Cntx.PutValue(aView.ContextReference, "Aspect", dataSet[0].Reference);
                dataSet.Select(0, true);
            }
            else
            {
                dataSet.Select(selectedAspect, true);
            }

            aCtrl.DataSet = dataSet;
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e);
        }
    }

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void OnGetSliderDataSet(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
            ((AlfaControl)aCtrl).ClearData();

            AlfaReference evalType = Cntx.GetRefValue(aView.BaseReference, "SummaryEvaluationType");

            // Without a summary evaluation type the slider stays cleared.
            if (evalType.IsEmpty)
                return;

            AlfaSql sql = new AlfaSql("IndicatorType", "Name,ShortName", "Name");
            sql.Where = "EvaluationType CONTAINS '" + evalType + "'";

            AlfaDataSet dataSet = Cntx.GetDataSet(sql);
            // Only the part after the last dot is kept, so "Cost.Total" becomes "Total"; a name
            // with no dot, or ending in one, is unchanged.
            for (int i = 0; i < dataSet.Count; ++i)
            {
                string text = dataSet.GetString(i, "Name");
                int pos = text.LastIndexOf('.');
                if (pos != -1 && pos != text.Length - 1)
                {
                    text = text.Substring(pos + 1);
                    dataSet.PutValue(i, "Name", text);
                }
            }
            dataSet.AddColumn("Weight", AlfaValueType.Real, false);

            // Entries are separated by ';', and each holds a reference and a weight separated by a
            // space.
            AlfaStrArray txts = new AlfaStrArray(Cntx.GetStrValue(aView.ContextReference, "IndicatorWeight"), ';');
            AlfaRefArray refs = new AlfaRefArray();
            AlfaRealArray weights = new AlfaRealArray();
            double wsum = 0;
            for (int i = 0; i < txts.Count; ++i)
            {
                AlfaStrArray components = new AlfaStrArray(txts[i], ' ');
                if (components.Count != 2)
                    continue;

                AlfaReference indRef = AlfaReference.Empty;
                double value = double.MinValue;
                // A part that fails to parse keeps its sentinel (empty reference or
                // double.MinValue) and the entry is skipped, as is any entry whose indicator is
                // not listed.
                try
                {
                    indRef = new AlfaReference(components[0]);
                } catch { }

                try
                {
                    value = double.Parse(components[1], CultureInfo.InvariantCulture);
                } catch { }

                if (!indRef.IsEmpty && value != double.MinValue && dataSet.Rows.IndexOf(indRef) != -1)
                {
                    refs.Add(indRef);
                    weights.Add(value);
                    wsum += value;
                }
            }
            //check the sum
            bool ok = true;
            // Saved weights are used only if they sum to exactly 100 and one entry is kept per
            // row; otherwise each row gets an equal share, for example 100 / 3 = 33.33 for three
            // indicators.
            if (wsum != 100 || refs.Count != dataSet.Count)
                ok = false;

            double basic = 100.0 / (dataSet.Count * 1.0);
            for (int i = 0; i < dataSet.Count; ++i)
            {
                if (ok)
                {
                    int pos = refs.IndexOf(dataSet[i].Reference);
                    dataSet.PutValue(i, "Weight", weights[pos]);
                }
                else
                {
                    dataSet.PutValue(i, "Weight", basic);
                }
            }

            aCtrl.DataSet = dataSet;
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e);
        }
    }

    [AlfaMethod("ViewHandler", "OnButtonClick")]
    public void OnClickUpdate(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
            // The view's Slider control supplies the rows and weights to save.
            aCtrl = aView.FindControl("Slider");
            if (aCtrl == null)
                return;

            AlfaDataSet dataSet = aCtrl.DataSet;
            // Clearing the stored string makes the slider handler fall back to equal shares.
            if (dataSet == null)
            {
                Cntx.ClearValue(aView.ContextReference, "IndicatorWeight");
                return;
            }

            string txt = "";
            for (int i=0; i < dataSet.Count; ++i)
            {
                if (txt != "")
                    txt += ";";

                // Invariant culture keeps the decimal point parseable by OnGetSliderDataSet.
                txt += dataSet[i].Reference + " " + dataSet.GetReal(i, "Weight").ToString(CultureInfo.InvariantCulture);
            }

            Cntx.PutValue(aView.ContextReference, "IndicatorWeight", txt);

        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e);
        }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetObjectStates(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
            AlfaStrArray names = ObjectStateManager.GetStateNames(Cntx);
            AlfaDataSet dataSet = Cntx.CreateStringDataSet(names, false, false, false);
            CommonUtil.TranslateMMDataSet(dataSet);

            // Reads the map's own ApplicationState, not a context value.
            string state = Cntx.GetStrValue(aView.BaseReference, "ApplicationState", false);
            dataSet.Select(state, true);


            aCtrl.DataSet = dataSet;
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e, AppError.Error);
        }
    }
}
