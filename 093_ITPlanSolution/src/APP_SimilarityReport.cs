/*
 * Builds a report of other applications that share business services with the base application.
 * OnGetData reads the base application's provided services and finds each other application that
 * provides any of the same functions. For each such application it calls GetOverlap, which fills
 * three name lists and returns an overlap percentage. The rows are then sorted, and the base
 * application is inserted on top. Any exception is recorded in the presentation object's error
 * state.
 */
namespace ITPlanSolution
{
    using QuanoLix;
    using AlfaCore;
    using PrideRen;

    ///<Summary>
    ///</Summary>
    [AlfaClass("PresentationObjectHandler")]
    public class APP_SimilarityReport : AlfaExecutable
    {
        public APP_SimilarityReport() : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                int nApp = Cntx.GetClassId("Application");
                AlfaDataSet dsApp = Cntx.GetDataSet(anObject.BaseReference, "Name,Version", "Name,Version");
                // If the base reference yields no Name/Version row, the handler returns without
                // assigning any dataset.
                if (dsApp.Count == 0) return;
                string appMainCaption = dsApp.GetString(0, "Name") + " " + dsApp.GetString(0, "Version");
                AlfaDataSet dsServiceProviders = BusinessServiceManager.GetObjectProvidedServices(Cntx, anObject.BaseReference);
                AlfaDataSet result = Cntx.CreateDataSet("", "");
                result.AddColumn("SourceApplication", AlfaValueType.String, false);
                result.AddColumn("TargetApplication", AlfaValueType.String, false);
                result.AddColumn("Overlap", AlfaValueType.Real, true);
                result.AddColumn("CommonServices", AlfaValueType.String, false);
                result.AddColumn("SourceServices", AlfaValueType.String, false);
                result.AddColumn("TargetServices", AlfaValueType.String, false);
                result.Info = new AlfaDataSetInfo();
                result.Info.CreateColInfo(SolTr.Translate("Source Application"), 0, 50);
                result.Info.CreateColInfo(SolTr.Translate("Target Application"), 1, 50);
                result.Info.CreateColInfo(SolTr.Translate("Overlap %"), 2, 15);
                result.Info.CreateColInfo(SolTr.Translate("Common Business Services"), 3, 50);
                result.Info.CreateColInfo(SolTr.Translate("Business Services Offered by Source"), 4, 50);
                result.Info.CreateColInfo(SolTr.Translate("Business Services Offered by Target"), 5, 50);

                AlfaRefArray aRefArray = new AlfaRefArray();
                for (int i = 0; i < dsServiceProviders.Count; i++)
                {
                    AlfaReference fref = dsServiceProviders.GetReference(i, "Function");
                    AlfaSql sql = new AlfaSql("BusinessService", "Provider", "");
                    // Selects business services whose Function contains the current function
                    // reference and whose Provider is an Application instance, so only application
                    // providers become comparison targets.
                    sql.Where = "(AND Function Contains '" + fref + "' Provider TypeOf '" + nApp + "')";
                    AlfaRefArray aRef = Cntx.GetDataSet(sql).GetColumnRefArray("Provider");
                    // Duplicates are removed, and then the base application is removed so that it
                    // is never compared with itself.
                    aRef.RemoveDuplications();
                    aRef.Remove(anObject.BaseReference);
                    aRefArray.Adjoin(aRef);
                }

                dsApp = Cntx.GetDataSet(aRefArray, "Name,Version", "Name,Version");
                for (int k = 0; k < dsApp.Count; k++)
                {
                    // Each row is keyed by the target application's reference. Column 0 is filled
                    // only on the root row inserted later.
                    AlfaDataSetRow row = result.AddEmptyRow(dsApp[k].Reference);
                    row[1].Set(dsApp.GetString(k, "Name") + " " + dsApp.GetString(k, "Version"));
                    AlfaDataSet dsServiceConsumers = BusinessServiceManager.GetObjectProvidedServices(Cntx, dsApp[k].Reference);
                    AlfaStrArray commonServices = new AlfaStrArray();
                    AlfaStrArray sourceServices = new AlfaStrArray();
                    AlfaStrArray targetServices = new AlfaStrArray();
                    // The three arrays are output collections: GetOverlap appends service names to
                    // them, and each is then written to its own column as a string.
                    float overlap = GetOverlap(dsServiceProviders, dsServiceConsumers, commonServices, sourceServices, targetServices);
                    row[2].Set(overlap.ToString("F2"));
                    row[3].Set(commonServices.ToString());
                    row[4].Set(sourceServices.ToString());
                    row[5].Set(targetServices.ToString());
                }

                // Sorting happens before the root row is inserted, so the base application stays
                // at index 0 and is not sorted among the targets.
                result.Sort(true);
                AlfaDataSetRow rootRow = result.InsertRow(0, anObject.BaseReference);
                rootRow[0].Set(appMainCaption);
                result.Caption = Cntx.GetInstanceImage(anObject.BaseReference) + " Similar Applications";
                anObject.DataSet = result;
            }
            catch (System.Exception appException)
            {
                anObject.ErrorState.Set(appException, AppError.Error);
            }
        }

        /// <summary>
        /// Matches services by Function reference; names are only collected for display. For
        /// example, if the source has functions A, B, C and D and the target has B, D and E, then
        /// common is {B, D}, source is {A, C}, target is {E}, and the overlap is 50.
        /// </summary>
        private float GetOverlap(AlfaDataSet dsSourceServices, AlfaDataSet dsTargetServices, AlfaStrArray common, AlfaStrArray source, AlfaStrArray target)
        {
            AlfaRefArray rSource = dsSourceServices.GetColumnRefArray("Function");
            AlfaRefArray rTarget = dsTargetServices.GetColumnRefArray("Function");
            AlfaRefArray rCommon = rSource.Intersection(rTarget);
            for (int i = 0; i < dsSourceServices.Count; i++)
            {
                string n = dsSourceServices.GetString(i, "Name");
                AlfaReference r = dsSourceServices.GetReference(i, "Function");
                if (rCommon.Contains(r)) common.Add(n);
                else source.Add(n);
            }
            for (int i = 0; i < dsTargetServices.Count; i++)
            {
                string n = dsTargetServices.GetString(i, "Name");
                AlfaReference r = dsTargetServices.GetReference(i, "Function");
                // Target services that are also in the common set are skipped, because the source
                // loop has already listed them under common.
                if (!rCommon.Contains(r)) target.Add(n);
            }
            // The percentage is relative to the source's function count only. A target that offers
            // many extra services therefore does not lower the value: 2 common out of 4 source
            // functions gives 50 whatever the target's size.
            return (rCommon.Count * 1.0F / rSource.Count * 1.0F) * 100;
        }
    }
}
