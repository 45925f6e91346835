/*
 * Lists the saved guided navigation flows in a presentation data set. On OnGetData it builds a
 * one-column data set with a translated header and fills it from the ALFA_GUIDEDNAV_MODELS records
 * in ascending ALFA_INSTID order. Each row shows the record's NAME and carries its REFSTR
 * reference. On navigation from the list it routes to a graphic view of the flow's steps.
 */
namespace Briritor.Extensions.Core.NavRecommendation.UIHandlers
{
    using QuanoLix;
    using AlfaCore;
    using PrideRen;

    [AlfaClass("PresentationObjectHandler")]
    public class BestNavFlowListHanlder : AlfaExecutable
    {
        private readonly string GuidedNavClass = "ALFA_GUIDEDNAV_MODELS";
        private readonly string GuidedNavClassCol_REFSTR = "REFSTR";

        /// <summary>
        /// Datum is the column name, used both for the data set column and for reading the query
        /// result; TranslatedDatum is the header caption shown to the user.
        /// </summary>
        private readonly AlfaStrValue GuidedNavClassCol_Name = new AlfaStrValue("NAME", Tr.Translate("Available Guided Flows"));

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void GetNavigationFlowsDetail(AlfaPresentationDataSet anObject)
        {
            var dsData = Cntx.CreateDataSet();

            dsData.AddColumn(GuidedNavClassCol_Name.Datum, AlfaValueType.String);

            int iColIdx_GuidedNavClassCol_Name = dsData.GetColIndex(GuidedNavClassCol_Name.Datum);

            dsData.Info = new AlfaDataSetInfo();
            dsData.Info.CreateColInfo(GuidedNavClassCol_Name.TranslatedDatum.ToString(), iColIdx_GuidedNavClassCol_Name, 153, false);

            // When the query yields null, no Rows or zero rows, the method returns before
            // anObject.DataSet is assigned, so no data set is handed to the presentation.
            AlfaDataSet dsRows = GetNavHappyRows();
            if (dsRows == null || dsRows.Rows == null || dsRows.Rows.Count <= 0)
                return;

            for (var i = 0; i < dsRows.Rows.Count; i++)
            {
                var anRow = dsData.AddEmptyRow();
                anRow.Values[iColIdx_GuidedNavClassCol_Name].Set(dsRows.GetString(i, GuidedNavClassCol_Name.Datum));
                // The row keeps the record's REFSTR reference as well as its name, so a selected
                // row identifies the stored flow and not just its text.
                anRow.Reference = dsRows.GetReference(i, GuidedNavClassCol_REFSTR);
            }

            anObject.DataSet = dsData;
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            // The target view is fixed; the row that was picked reaches it only through the
            // presentation's selection and reference, not through anything set here.
            anInfo.View = "GraphicView:anViewGuidedNavigationalSteps";
        }

        private AlfaDataSet GetNavHappyRows()
        {
            AlfaDataSet ds = null;
            // Without a model source no query runs and null is returned, which the caller treats
            // the same as an empty result.
            if (Cntx.ModelSource == null)
                return ds;

            string sql = $"Select {GuidedNavClassCol_Name}, DESCRIPTION, {GuidedNavClassCol_REFSTR} " +
                         $"from {GuidedNavClass} order by ALFA_INSTID asc";

            ds = Cntx.ModelSource.GetDataSetSql(sql);

            return ds;
        }
    }
}
