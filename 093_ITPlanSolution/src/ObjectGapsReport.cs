/*
 * Fills a gap report that compares the base object with another object taken from the context.
 * OnGetData reads the "CompareTo" reference, falls back to "Version", builds the caption from both
 * objects' Name and Version, and picks the GAPManager comparison by the base object's class name.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClassAttribute("PresentationObjectHandler")]
    public class ObjectGapsReport : AlfaExecutable
    {
        public ObjectGapsReport()
            : base()
        {
        }

        /// Metodo usato per ottenere i dati associati all'oggetto da visualizzare
        /// Può restituire un oggetto o un dataset
        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first, so a missing comparison reference or an error leaves no stale
                // rows.
                anObject.DataSet = null;

                string className = Cntx.GetClassName(anObject.BaseReference.ClassId);
                AlfaReference compRef = Cntx.GetRefValue(anObject.ContextReference, "CompareTo");
                if (compRef.IsEmpty)
                {
                    compRef = Cntx.GetRefValue(anObject.ContextReference, "Version");
                }

                // With neither reference set, the report stays empty.
                if (compRef.IsEmpty)
                    return;

                AlfaDataSet compDs = Cntx.GetDataSet(compRef, "Name,Version", "");
                AlfaDataSet baseDs = Cntx.GetDataSet(anObject.BaseReference, "Name,Version", "");
                string ret = SolTr.Translate("Compare Objects") + " " + compDs.GetCombinedString(0, "Name,Version", " v.", true) + " - " + baseDs.GetCombinedString(0, "Name,Version", " v.", true);
                anObject.CaptionBarString = ret;
                // Classes other than Application and BusinessProcess keep this empty array, so the
                // report gets a dataset built from no gaps.
                GAPArray gaps = new GAPArray();
                switch (className)
                {
                    case "Application":
                        gaps = GAPManager.CompareApplications(Cntx, compRef, anObject.BaseReference);
                        break;
                    case "BusinessProcess":
                        gaps = GAPManager.CompareBusinessProcesses(Cntx, compRef, anObject.BaseReference);
                        break;
                }

                anObject.DataSet = GAPManager.GetDataSet(Cntx, gaps);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
