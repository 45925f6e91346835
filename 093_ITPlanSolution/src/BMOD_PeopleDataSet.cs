/*
 * Lists the people assigned to the base business module, one row per skill with FTE quantity and
 * cost per FTE, and adds a record when a skill is picked. OnGetData stores the base object's model
 * in modelRef, which OnDuplicateInstance later assigns to the new record.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BMOD_PeopleDataSet : AlfaExecutable
    {
        AlfaReference modelRef = AlfaReference.Empty;
        public BMOD_PeopleDataSet()
        { }

        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public void OnInitObject(AlfaPresentationObject anObject)
        { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                modelRef = Cntx.GetRefValue(anObject.BaseReference, "Model");
                // The inner join to Skill supplies the displayed name, so a record without a
                // matching Skill drops out of the result.
                AlfaSql aSql = new AlfaSql("BusinessModulePeople", "Skill.Name,BusinessModulePeople.Quantity,BusinessModulePeople.Cost", "Skill.Name");
                aSql.Join = "InnerJoin Skill ON BusinessModulePeople.Skill = Skill.RefStr";
                aSql.Where = "BusinessModulePeople.Owner Contains " + anObject.BaseReference.ToSqlString();
                AlfaDataSet ds = Cntx.GetDataSet(aSql);
                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(SolTr.Translate("Skill Name"), ds.Columns.IndexOf("Skill.Name"), 70);
                ds.Info.CreateColInfo(SolTr.Translate("FTE Quantity"), ds.Columns.IndexOf("BusinessModulePeople.Quantity"), 10);

                // With EUR as the monetary unit, the third column reads "Cost per FTE (EUR)".
                string ftpCaption = SolTr.Translate("Cost per FTE") + " (" + Cntx.CustomUnitManager.MonetaryUnit + ")";
                ds.Info.CreateColInfo(ftpCaption, ds.Columns.IndexOf("BusinessModulePeople.Cost"), 20);

                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // aSrcRef is the chosen skill; the new record is tied to it, to the base module as
                // owner, and to the model cached by OnGetData.
                Cntx.AddRelation(anInfo.Reference, "Skill", aSrcRef);
                Cntx.AddRelation(anInfo.Reference, "Owner", anObject.BaseReference);
                Cntx.AddRelation(anInfo.Reference, "Model", modelRef);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
