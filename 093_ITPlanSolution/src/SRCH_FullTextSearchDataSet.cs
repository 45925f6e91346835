/*
 * Serves full-text search hits as a table for a data-set presentation object. OnGetData runs the
 * base search. AfterSearch then either installs an empty two-column table or adds a CLASS_NAME
 * column and column info to the hit data set and shows it. OnGetDetailsHtml maps a clicked row
 * back to its index and asks the search manager for that hit's HTML from the stored result.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class SRCH_FullTextSearchDataSet : SRCH_FullTextSearch
    {
        public SRCH_FullTextSearchDataSet()
        { }
        //*******************************************************************
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // An empty data set is assigned first, so the object still has one when the search
                // throws.
                anObject.DataSet = new AlfaDataSet();

                DoSearch(anObject);
                AfterSearch(anObject);
                EnableButtons(anObject);

                // When result is null, the empty two-column table set by AfterSearch stays in
                // place.
                if (this.result != null)
                    anObject.DataSet = this.result.DataSet;
            }
            catch (Exception e)
            {
                // Errors go to the object's error state instead of propagating.
                anObject.ErrorState.Set(e, AppError.None);
            }
        }
        protected override void EnableButtons(AlfaPresentationObject anObject)
        {
            anObject.EnableAllButtons(true);
        }
        //*******************************************************************
        protected override void AfterSearch(AlfaPresentationObject anObject)
        {
            base.AfterSearch(anObject);
            if (this.result == null)
            {
                // No search result exists because the group was unknown, so an empty table with
                // only the Class and Object columns is shown.
                AlfaDataSet dataSet1 = new AlfaDataSet();
                dataSet1.AddColumn(SolTr.Translate("Class"), AlfaValueType.String,true);
                dataSet1.AddColumn(SolTr.Translate("Object"), AlfaValueType.String, true);
                ((AlfaPresentationDataSet)anObject).DataSet= dataSet1;
                return;
            }
            AlfaDataSet dataSet = this.result.DataSet;
            // Info acts as a marker that the extra column and column info were already built, so
            // each data set is prepared only once.
            if (dataSet.Info==null)
            {
                dataSet.AddColumn("CLASS_NAME", AlfaValueType.String, true);
                int ndxParcel = dataSet.Columns.IndexOf("CLASS_NAME");
                for (int i = 0; i < dataSet.Count; i++)
                {
                    string className = Cntx.GetClassName(dataSet[i].Reference);
                    // Each row keeps the raw class name as Datum and the translated caption as
                    // TranslatedDatum.
                    string className2 = CommonUtil.GetClassTrCaption(Cntx, className);
                    ((AlfaStrValue)dataSet[i][ndxParcel]).Datum = className;
                    ((AlfaStrValue)dataSet[i][ndxParcel]).TranslatedDatum = className2;
                }
                dataSet.Info = new AlfaDataSetInfo();
                dataSet.Info.CreateColInfo(SolTr.Translate("Class"), dataSet.Columns.IndexOf("CLASS_NAME"), 10);

                // The Object column, of width 40, uses IMAGE_NATIVE when the data set has it and
                // IMAGE otherwise; it sits next to the Class column of width 10.
                if (dataSet.Columns.IndexOf("IMAGE_NATIVE") > -1)
                    dataSet.Info.CreateColInfo(SolTr.Translate("Object"), dataSet.Columns.IndexOf("IMAGE_NATIVE"), 40);
                else
                    dataSet.Info.CreateColInfo(SolTr.Translate("Object"), dataSet.Columns.IndexOf("IMAGE"), 40);

            }
            ((AlfaPresentationDataSet)anObject).DataSet= dataSet;
            EnableButtons(anObject);
        }
        //*******************************************************************
        [AlfaMethod("PresentationObjectHandler", "OnGetDetailsHtml")]
        public string OnGetDetailsHtml(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // After OnGetData the shown data set is result's data set, so a row index found
                // here is also a position in result.
                int ndx = ((AlfaPresentationDataSet)anObject).DataSet.Rows.IndexOf(anInfo.Reference);
                if (ndx != -1)
                    return (Cntx.ModelSource.SearchManager.GetDocumentHtml(Cntx.ModelSource, result, ndx));
                return "";
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.None);
                return "";
            }
        }
    }
}
