/*
 * Fills a version choice for the base application with every other version and variant related to
 * it, sorted by name and version, with a blank first row; the Version stored in the view context
 * is selected, or the blank row when none is stored.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class ApplicationGapsViewHandler : AlfaExecutable
    {
        public ApplicationGapsViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetApplications(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Versions are followed recursively in both directions, through PreviousVersion
                // and NextVersion, and joined into one array before the variants of all of them
                // are added.
                AlfaRefArray versionRefs = Cntx.GetAllObjectsRecursive
                    (aView.BaseReference, "PreviousVersion");
                AlfaRefArray afterVersionRefs = Cntx.GetAllObjectsRecursive
                    (aView.BaseReference, "NextVersion");
                versionRefs = versionRefs.Union(afterVersionRefs);

                AlfaRefArray variantRefs = ApplicationManager.GetVariants
                    (Cntx, versionRefs);

                versionRefs.Adjoin(variantRefs);

                // Remove the application that is used as the base-application
                versionRefs.Remove(aView.BaseReference);

                AlfaDataSet ds = Cntx.GetDataSet(versionRefs, "Name,Version",
                    "Name,Version");

                // This blank row at 0 is what Select(0) picks when no version is stored.
                ds.InsertRow(0);

                AlfaReference selectedRef = Cntx.GetRefValue
                    (aView.ContextReference, "Version");
                if (!selectedRef.IsEmpty)
                {
                    ds.Select(selectedRef, true);
                }
                else
                {
                    ds.Select(0, true);
                }
                aCtrl.DataSet = ds;

            }
            catch (Exception aErr)
            {
                aView.ErrorState.Set(aErr, AppError.Error);
            }
        }

    }
} //namespace
