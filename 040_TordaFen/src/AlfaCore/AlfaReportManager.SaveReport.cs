namespace AlfaCore
{
    public partial class AlfaReportManager
    {
        /// <summary>
        /// Stores a report changed outside the designer: it is marked changed and the model
        /// source's report manager saves its changed reports (bTranslate: with their captions'
        /// and descriptions' translations).
        /// </summary>
        public static void SaveIntoDatabase(IAlfaContext aCntx, AlfaReport aReport, bool bTranslate)
        {
            aReport.Changed = true;
            aCntx.ModelSource.ReportManager.SaveIntoDatabase(bTranslate);
        }
    }
}
