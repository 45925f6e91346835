/*
 * Manages the "Services" relation of the base object. OnGetData lists the related services with
 * platform name, name and description, sorted by platform then name. OnAddInstance and
 * OnDetachInstance add or remove a single reference. OnGetSelector offers services of the button's
 * class whose Category contains the base object's Category, minus those already related, with
 * multiple selection allowed.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class FunctionServicesDataSet : AlfaExecutable
    {

        public FunctionServicesDataSet() : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaRefArray raServices = Cntx.GetRefArrayValue(anObject.BaseReference, "Services");
                // The first argument lists the displayed columns and the second the sort order, so
                // rows group by platform name.
                AlfaDataSet aDataSet = Cntx.GetDataSet(raServices, "Platform.Name,Name,Description", "Platform.Name,Name");
                anObject.DataSet = aDataSet;
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                Cntx.AddRelation(anObject.BaseReference, "Services", anInfo.Reference);
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference operation = anInfo.Reference;
                Cntx.RemoveRelation(anObject.BaseReference, "Services", operation);
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The class searched is taken from the button that opened the selector, not from a
                // fixed name.
                string className = anInfo.Button.ClassName;
                AlfaRefArray raServices = Cntx.GetRefArrayValue(anObject.BaseReference, "Services");
                AlfaReference refCategory = Cntx.GetRefValue(anObject.BaseReference, "Category");
                AlfaSql aSql = new AlfaSql(className, "Name,Platform.Name", "Name,Platform.Name");
                // Only services whose Category contains the base object's Category reference are
                // queried.
                aSql.Where = "Category Contains '" + refCategory + "'";
                AlfaDataSet ds = Cntx.GetDataSet(aSql);
                // Services already in the relation are removed, so the selector shows only ones
                // not yet added.
                ds.RemoveRows(raServices);
                anInfo.SelectorInfo.MultiSelect = true;
                anInfo.SelectorInfo.Caption = "Select Services";
                anInfo.SelectorInfo.DataSet = ds;
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }


    }
}
