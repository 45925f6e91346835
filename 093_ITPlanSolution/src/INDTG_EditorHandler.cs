/*
 * Lets the user choose which IndicatorTimeSeries objects belong to the viewed instance.
 * OnGetTimeSeries builds a cached one-column dataset of every IndicatorTimeSeries once, keyed by
 * reference and showing Name. It preselects the references stored in the instance's
 * comma-separated "IndicatorTimeSeries" value. On confirmed exit OnExitView joins the selected
 * references with commas and stores them back. The cached indTimeSeriesDS connects the two
 * methods.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
   [AlfaClassAttribute("EditorHandler")]
   public class INDTG_EditorHandler : AlfaExecutable
	{
      /// <summary>
      /// Null until the first OnGetTimeSeries call; OnExitView writes nothing while it is null.
      /// </summary>
      protected AlfaDataSet indTimeSeriesDS;

		public INDTG_EditorHandler()
		{
		}

      [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
      public virtual void OnGetTimeSeries(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {
            // The dataset is built only on the first call. Later calls reuse it and copy the
            // control's current selection into it, so the user's choices survive a refresh.
            if (indTimeSeriesDS == null)
            {
               indTimeSeriesDS = Cntx.CreateDataSet();
               indTimeSeriesDS.AddColumn("Name", AlfaValueType.String, false);

               AlfaSql sql = new AlfaSql("IndicatorTimeSeries", "Name", "Name");

               AlfaDataSet ds = Cntx.ModelSource.GetDataSet(sql);

               AlfaInstance inst = Cntx.ModelSource.GetInstance(aView.BaseReference);

               AlfaRefArray arr = new AlfaRefArray();

               for (int i = 0; i < ds.Count; i++)
               {
                  // The reference string is used as the row key, and the reference is also set on
                  // the row so that selection by reference and OnExitView can both use it.
                  AlfaDataSetRow aRow = indTimeSeriesDS.AddRow(ds[i].Reference.ToString());
                  aRow.Reference = ds[i].Reference;

                  // The displayed text comes from the Name column of the query result.
                  aRow.Values[0].TranslatedDatum = ds.GetString(i, "Name");
               }

               if (inst != null)
               {
                  AlfaValue timeSeriesLst = inst.GetValue("IndicatorTimeSeries");

                  if (timeSeriesLst != null && timeSeriesLst.Defined())
                  {
                     // The stored value is split on commas; for example, two references joined by
                     // one comma give two entries.
                     string[] refs = ((string)timeSeriesLst.Datum).Split(',');

                     for (int i = 0; i < refs.Length; i++)
                     {
                        // An entry that cannot be turned into a reference is skipped, so one bad
                        // entry does not stop the others from being selected.
                        try
                        {
                           AlfaReference aRef = new AlfaReference(refs[i]);

                           arr.Add(aRef);
                        }
                        catch (Exception)
                        {
                        }
                     }
                  }
               }

               // Duplicate references are removed before they are used to preselect rows.
               arr.RemoveDuplications();

               indTimeSeriesDS.Select(arr, true);
            }
            else
               indTimeSeriesDS.SelectedIndexes = new AlfaIntArray(aCtrl.DataSet.SelectedIndexes);

            aCtrl.DataSet = indTimeSeriesDS;
         }
         catch (Exception ex)
         {
            aView.ErrorState.Set(ex);
         }
      }

      [AlfaMethodAttribute("EditorHandler", "OnExitView")]
      public virtual void OnExitView(IAlfaView aView, bool bRes)
      {
         try
         {
            // A cancelled view leaves the stored value unchanged.
            if (!bRes)
               return;

            if (indTimeSeriesDS != null)
            {
               string timeSeries = "";

               for (int i = 0; i < indTimeSeriesDS.Count; i++)
               {
                  if (indTimeSeriesDS[i].IsSelected)
                  {
                     AlfaReference rf = indTimeSeriesDS[i].Reference;
                     
                     // A comma goes only between entries; two selected rows give "r1,r2" with no
                     // trailing comma.
                     if (!String.IsNullOrEmpty(timeSeries))
                        timeSeries += ",";

                     timeSeries += rf.ToString();
                  }
               }

               AlfaInstance inst = Cntx.ModelSource.GetInstanceForUpdate(aView.BaseReference);

               // The value is cleared first and written only when the text is non-empty, so with
               // nothing selected it stays undefined rather than holding an empty string.
               inst.ClearValue("IndicatorTimeSeries", false);

               if( !String.IsNullOrEmpty(timeSeries))
                  inst.PutValue("IndicatorTimeSeries", timeSeries);
            }
         }
         catch (Exception ex)
         {
            aView.ErrorState.Set(ex);
         }
      }
   }
}
