/*
 * Lists the service products whose Provider is the base object and handles the product actions
 * shared with SRVPRDG_Products. These cover copying, versioning and creating SLAs through
 * ServiceProductManager, deleting or opening a product's SLA, and preparing time shifts. OnGetData
 * tags each row by whether it has an SLA and builds captions for every column except SLA.
 * Exceptions raised inside the handlers' try blocks are reported through the presentation object's
 * ErrorState instead of propagating.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{

    [AlfaClass("PresentationObjectHandler")]
    
    public class SRVPRD_DataSet : ObjectRelationDataSet
    {

        protected AlfaInstance baseInst;
        public SRVPRD_DataSet() :
            base()
        {
            // Turns off the inherited clipboard flag for this view.
            bAllowClipboard = false;
        }
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ReadDefinition(anObject);
                string sProps = vx.GetClassShowProps("ServiceProduct");
                // SLA is added so each row's category can be set; it is skipped when captions are
                // built.
                sProps += ",SLA";
                AlfaSql sq = new AlfaSql("ServiceProduct", sProps, sProps);
                // Filters on the Provider property, with quotes in the reference doubled so it
                // stays inside the literal.
                sq.Where = "Provider = '" + anObject.BaseReference?.ToString()?.Replace("'", "''") + "'";
                AlfaDataSet ds = this.Cntx.GetDataSet(sq);
                for (int i = 0; i < ds.Count; i++)
                {
                    // An empty SLA reference gives NoSLA, otherwise SLA; in this view the SLA
                    // value is used only for the category.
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
                    // SLA gets no column info, so only the displayed properties receive captions
                    // and default widths.
                    if (prop.Name.Equals("SLA"))
                        continue;
                    int iWidth = AlfaDataSet.GetDataSetColDefaultWidth(prop);
                    ds.Info.CreateColInfo(this.Cntx.GetPropertyCaption(cls, prop, true), i, iWidth);
                }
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
                // CopySLA needs exactly one selected product; zero or several selections return
                // silently. The selected product and the action's reference go to
                // ServiceProductManager.CopySLA, and its result becomes the action's instance.
                if (anInfo.Name == "CopySLA")
                {
                    AlfaRefArray refs = anObject.GetSelection();
                    if (refs.Count != 1)
                        return;
                    ServiceProductManager pmngr = new ServiceProductManager(Cntx);
                    anInfo.Instance = pmngr.CopySLA(refs[0], anInfo.Reference);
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
                // Each known action name gets a fresh ServiceProductManager, which receives the
                // new instance and the source reference; unknown names do nothing.
                // SRVPRDG_Products calls this first and then links the new instance.
                switch (anInfo.Name)
                {
                    case "CreateVariant":
                        ServiceProductManager pmngr = new ServiceProductManager(Cntx);
                        pmngr.CreateProductVariant(anInfo.Instance, aSrcRef);
                        break;
                    case "CreateVersion":
                        ServiceProductManager pmngr2 = new ServiceProductManager(Cntx);
                        pmngr2.CreateProductVersion(anInfo.Instance, aSrcRef);
                        break;
                    case "Copy":
                        ServiceProductManager pmngr3 = new ServiceProductManager(Cntx);
                        pmngr3.CreateProductAsCopy(anInfo.Instance, aSrcRef);
                        break;
                    case "CreateSLA":
                        ServiceProductManager pmngr4 = new ServiceProductManager(Cntx);
                        pmngr4.CreateSLA(anInfo.Instance, aSrcRef);
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            AlfaPresentationDataSet ds = (AlfaPresentationDataSet)anObject;
            try
            {
                // The base handler runs for every action before the cases below.
                base.OnExecuteAction(anObject, anInfo);
                switch (anInfo.Name)
                {
                    case "ShiftTime":
                        // ShiftTime passes the current selection and the action info to
                        // PrepareShiftOperation and stops there.
                        ObjectLifeCycleManagerHelper.PrepareShiftOperation(this.Cntx, anObject.GetSelection(), anInfo);
                        return;
                    case "DeleteSLA":
                        // DeleteSLA removes the SLA instance of the product in anInfo.Reference. A
                        // product without one raises a translated error, which the catch below
                        // puts into ErrorState.
                        AlfaReference sla = this.Cntx.GetRefValue(anInfo.Reference, "SLA");
                        if (sla.IsEmpty)
                            throw new AlfaSolutionException(SolTr.Translate("Selected service product does not have service level agreement."));
                        this.Cntx.DeleteInstance(sla);
                        return;
                }
            }
            catch (Exception ex)
            {
                // ds is anObject after the cast, so the error lands on the same presentation
                // object.
                ds.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // OpenSLA redirects navigation from the product to its SLA instance by replacing
                // anInfo.Reference. Without an SLA, the error is reported and the reference is
                // left unchanged.
                if (anInfo.Name == "OpenSLA")
                {
                    AlfaReference sla = this.Cntx.GetRefValue(anInfo.Reference, "SLA");
                    if (sla.IsEmpty)
                        throw new AlfaSolutionException(SolTr.Translate("Selected service product does not have service level agreement."));
                    anInfo.Reference = sla;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }

        }
    }
}
