/*
 * Shows the service product groups that hold the base product in their ServiceProducts relation,
 * and lets the user add the product to groups or remove it from one. OnGetData reads the RELATIONS
 * table in the reverse direction from SRVPRDG_Products, taking FROMREF where TOREF is the base
 * object. Adding and detaching only create or remove those relation rows.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    
    public class SRVPRD_Groups : ObjectRelationDataSet
    {

        public SRVPRD_Groups()
            : base()
        {        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;
                // With the DataSet cleared just above, each early return below leaves an empty
                // view.
                ReadDefinition(anObject);
                
                string sProps = vx.GetClassShowProps("ServiceProductGroup");
                // Groups are on the FROMREF side: a RELATIONS row from a group to this product
                // under ServiceProducts puts that group in the list.
                string sSql = string.Format("SELECT FROMREF FROM RELATIONS WHERE TOREF = '{0}' AND PROPERTY = N'ServiceProducts'", anObject.BaseReference?.ToString()?.Replace("'", "''"));
                AlfaDataSet ds = this.Cntx.ModelSource.GetDataSetSql(sSql);
                if (AlfaDataSet.IsNullOrEmpty(ds))
                    return;
                AlfaRefArray refs = ds.GetColumnRefArray("FROMREF");
                if (refs.Count == 0)
                    return;
                AlfaSql sq = new AlfaSql("ServiceProductGroup", sProps, sProps);
                // Loads only the groups collected above, selected by their REFSTR.
                sq.Where = AlfaSql.GetSQLStatement_IN("REFSTR", refs);
                ds = this.Cntx.GetDataSet(sq);
                ds.Info = new AlfaDataSetInfo();
                AlfaClass cls = this.Cntx.FindClassByName("ServiceProductGroup");
                // Unlike the product views, no column is skipped: every returned property gets a
                // caption and a default width.
                for (int i = 0; i < ds.Columns.Count; i++)
                {
                    AlfaProperty prop = cls.GetProperty(ds.Columns[i]);
                    int iWidth = AlfaDataSet.GetDataSetColDefaultWidth(prop);                    
                    ds.Info.CreateColInfo(this.Cntx.GetPropertyCaption(cls, prop, true), i, iWidth);
                }
                CommonUtil.TranslateStereotype(this.Cntx, ds, "Stereotype");
                ((PageableDataSetBasedPO)anObject).DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Each reference in the action's RefBlock is taken as a group and gets a
                // ServiceProducts relation to the base product. An empty block does nothing, and
                // the base handler is never called.
                AlfaRefArray refs = anInfo.RefBlock;
                if (refs.Count == 0)
                    return;
                for (int i = 0; i < refs.Count; i++)
                    Cntx.ModelSource.AddRelation(refs[i], "ServiceProducts", anObject.BaseReference);                
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Detaching removes only the relation from the chosen group to this product; the
                // group instance itself is not deleted here.
                Cntx.ModelSource.RemoveRelation(anInfo.Reference, "ServiceProducts", anObject.BaseReference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
