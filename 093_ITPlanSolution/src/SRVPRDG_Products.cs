/*
 * Lists the service products that the base object holds through its ServiceProducts relation, and
 * keeps that relation up to date when products are changed or duplicated from this list. OnGetData
 * finds the targets in the RELATIONS table, loads those ServiceProduct rows, tags each row by
 * whether it has an SLA and builds the column captions. The action handlers either work on the
 * selected rows or hand off to SRVPRD_DataSet, whose duplicate handling runs before the new
 * instance is linked here.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{

    [AlfaClass("PresentationObjectHandler")]
    
    public class SRVPRDG_Products : SRVPRD_DataSet
    {
        public SRVPRDG_Products()
            : base()
        { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;
                ReadDefinition(anObject);
                string sProps = vx.GetClassShowProps("ServiceProduct");
                // SLA is fetched only to set each row's category; the caption loop further down
                // skips it, so it gets no column info.
                sProps += ",SLA";
                // Single quotes in the reference are doubled so it stays inside the SQL literal; a
                // null reference makes the placeholder empty.
                string sSql = string.Format("SELECT TOREF FROM RELATIONS WHERE FROMREF = '{0}' AND PROPERTY = N'ServiceProducts'", anObject.BaseReference?.ToString()?.Replace("'", "''"));
                AlfaDataSet ds = this.Cntx.ModelSource.GetDataSetSql(sSql);
                // No linked products: returning here leaves the DataSet null, as cleared above.
                if (AlfaDataSet.IsNullOrEmpty(ds))
                    return;
                AlfaRefArray refs = ds.GetColumnRefArray("TOREF");
                if (refs.Count == 0)
                    return;
                AlfaSql sq = new AlfaSql("ServiceProduct", sProps, sProps);
                // Restricts the query to the REFSTR values gathered from RELATIONS, e.g. two TOREF
                // rows give an IN list of two references.
                sq.Where = AlfaSql.GetSQLStatement_IN("REFSTR", refs);
                ds = this.Cntx.GetDataSet(sq);
                for (int i = 0; i < ds.Count; i++)
                {
                    // Rows with an empty SLA reference get category NoSLA; all others get SLA.
                    if (ds.GetReference(i, "SLA").IsEmpty)
                        ds[i].Category = "NoSLA";
                    else
                        ds[i].Category = "SLA";
                }
                ds.Info = new AlfaDataSetInfo() { FixedColCount = vx.NumberOfFixedColumns };
                AlfaClass cls = this.Cntx.FindClassByName("ServiceProduct");
                for (int i = 0; i < ds.Columns.Count; i++)
                {
                    AlfaProperty prop = cls.GetProperty(ds.Columns[i]);
                    if (prop.Name.Equals("SLA"))
                        continue;
                    int iWidth = AlfaDataSet.GetDataSetColDefaultWidth(prop);
                    ds.Info.CreateColInfo(this.Cntx.GetPropertyCaption(cls, prop, true), i, iWidth);
                }
                // Stereotype values pass through CommonUtil.TranslateStereotype before the set is
                // handed to the presentation object.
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
                // ChangeProvider adds a Provider relation from each selected product to the
                // reference carried by the action, reports the count and asks for a refresh; any
                // other action goes to the SRVPRD_DataSet handler.
                if (anInfo.Name == "ChangeProvider")
                {
                    AlfaRefArray refs = anObject.GetSelection();
                    // Nothing selected: return with no message and no refresh.
                    if (refs.Count == 0)
                        return;
                    for (int i = 0; i < refs.Count; i++)
                        Cntx.ModelSource.AddRelation(refs[i], "Provider", anInfo.Reference);
                    // E.g. three selected rows put 3 into the message.
                    anInfo.Message = string.Format(SolTr.Translate("Provider has been changed for {0} service products."), refs.Count);
                    anInfo.NextOperation = ButtonOperation.Refresh;
                }
                else
                    base.OnAddInstance(anObject, anInfo);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // The base handler runs first so the manager has set up the new instance before it
                // is linked. The base handler catches its own exceptions, so a failure there does
                // not stop the linking below.
                base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                switch (anInfo.Name)
                {
                    // Variants, versions and copies all get the same treatment: the new instance
                    // joins the base object's ServiceProducts relation, so it appears in this
                    // list. CreateSLA and other names add no relation.
                    case "CreateVariant":
                        Cntx.ModelSource.AddRelation(anObject.BaseReference, "ServiceProducts", anInfo.Instance.Reference);
                        break;
                    case "CreateVersion":
                        Cntx.ModelSource.AddRelation(anObject.BaseReference, "ServiceProducts", anInfo.Instance.Reference);
                        break;
                    case "Copy":
                        Cntx.ModelSource.AddRelation(anObject.BaseReference, "ServiceProducts", anInfo.Instance.Reference);
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
