/*
 * Manages the transformations linked to a requirement through its Transformations relation.
 * OnGetData lists them with name and plan dates. Create and add both attach the instance through
 * that relation. Detach removes only the relation. The selector offers transformations that start
 * on or after the base object's Date and have no Requirement set.
 */
using System;
using System.ComponentModel.Design;
using System.Data;

using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class RequirementTransformationsDataSetHandler : AlfaExecutable
    {
        public RequirementTransformationsDataSetHandler()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaRefArray transformations = Cntx.GetRefArrayValue(anObject.BaseReference, "Transformations");

                // CostsPlan is loaded but gets no column info, so three columns are shown. Indexes
                // 0 to 2 follow the field order Name, PlanStartDate and PlanEndDate.
                AlfaDataSet ds = Cntx.GetDataSet(transformations, "Name,PlanStartDate,PlanEndDate,CostsPlan", "Name");
                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(SolTr.Translate("Transformation"), 0);
                ds.Info.CreateColInfo(SolTr.Translate("Plan Start"), 1);
                ds.Info.CreateColInfo(SolTr.Translate("Plan End"), 2);

                ((PageableDataSetBasedPO)anObject).DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Create and add make the same relation, so a created instance is attached just
                // like a picked one.
                Cntx.AddRelation(anObject.BaseReference, "Transformations", anInfo.Reference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                Cntx.AddRelation(anObject.BaseReference, "Transformations", anInfo.Reference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference refToBeDetached = anInfo.Reference;

                // Only the relation is removed; the transformation instance itself remains.
                Cntx.RemoveRelation(anObject.BaseReference, "Transformations", refToBeDetached);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                DateTime currentDate = Cntx.GetDateTimeValue(anObject.BaseReference, "Date");
                anInfo.SelectorInfo.MultiSelect = true;
                anInfo.SelectorInfo.Caption = "Select " + anInfo.Button.ClassName;
                // Restricts the choice to transformations with no Requirement whose PlanStartDate
                // is on or after the base object's Date. That date is formatted by
                // GetDateSqlString before it goes into the filter text.
                string sqlWhere = "(AND PlanStartDate >='" + Cntx.GetDateSqlString(currentDate) + "' Requirement IS NULL)";
                anInfo.SelectorInfo.AddClassSql(anInfo.Button.ClassName, sqlWhere);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
