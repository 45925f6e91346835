/*
 * Lists the MigrationLink records of the base migration, using the columns given by the view
 * definition for MigrationLink. When a link is created through the "CreateLink" action, its
 * Migration property is set to the base migration. Each handler writes caught exceptions to the
 * presentation's error state.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaCore.AlfaClassAttribute("PresentationObjectHandler")]
    public class MGR_Links : ObjectRelationDataSet
    {
        public MGR_Links()
        {
        }

        [AlfaCore.AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(PrideRen.AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;

                // When the model has no MigrationLink class, the method returns leaving DataSet
                // null, which shows an empty view.
                if (Cntx.ModelSource.FindClassByName("MigrationLink") == null)
                    return;

                // Loads the inherited vx view definition, which the entry lookup and the
                // fixed-column count below depend on.
                ReadDefinition(anObject);

                AlfaCore.AlfaClassEntry vxEntry = vx.Entries.Find("MigrationLink");

                if (vxEntry == null)
                    return;

                // ShowProps is a comma-separated property list and is passed to the query as an
                // array.
                QuanoLix.AlfaStrArray strArray = new QuanoLix.AlfaStrArray(vxEntry.ShowProps, ',');

                AlfaCore.AlfaDataSet ds = MigrationManager.GetMigrationLinksDataSet(Cntx, (QuanoLix.AlfaReference)anObject.BaseReference, strArray);

                // The fixed-column count is applied only when the returned dataset already has
                // column info.
                if (ds.Info != null)
                    ds.Info.FixedColCount = vx.NumberOfFixedColumns;

                anObject.DataSet = ds;
            }
            catch (System.Exception excp)
            {
                anObject.ErrorState.Set((System.Exception)excp, (AppError)AppError.Error);
            }
        }

        [AlfaCore.AlfaMethodAttribute("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
        {
            try
            {
                String actionName = anInfo.Name;

                // Create actions with any other name leave the new instance unchanged.
                if (actionName == "CreateLink")
                {
                    AlfaCore.AlfaInstance inst = anInfo.Instance;

                    inst.PutValue("Migration", anObject.BaseReference);
                }
            }
            catch (System.Exception excp)
            {
                anObject.ErrorState.Set((System.Exception)excp, (AppError)AppError.Error);
            }
        }
    }
}
