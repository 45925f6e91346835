/*
 * Narrows the inherited risk portfolio to a risk group's RiskObjects. Init first collects the
 * group's objects whose Position reaches the context Rank. It then drops each object whose damage
 * indicator is below LimitOne or whose probability indicator is below LimitTwo. The indicator
 * types and the portfolio come from the group via RiskManager. ConsiderMitigations chooses
 * mitigated (Aspect set) or unmitigated indicator values.
 */
using System;
using System.Collections;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class RISKGR_ObjectsPortfolio : RISKJOBJ_RisksPortfolio
    {
        public RISKGR_ObjectsPortfolio() : base()
        {
        }

        protected override void Init(AlfaPresentationBusinessGraphics anObject)
        {
            semObjects.Clear();
            
            RiskManager mngr = new RiskManager(Cntx);
            AlfaReference damageIndType = AlfaReference.Empty;
            AlfaReference probabilityIndType = AlfaReference.Empty;

            // Also fills portfolioRef, which the base CreatePortfolio hands to the portfolio
            // object.
            mngr.GetGroupRiskIndicatorTypesAndPortfolio(anObject.BaseReference, ref damageIndType, ref probabilityIndType, ref portfolioRef);
            double rank = Cntx.GetRealValue(anObject.ContextReference, "Rank");
            double limitOne = Cntx.GetRealValue(anObject.ContextReference, "LimitOne");
            double limitTwo = Cntx.GetRealValue(anObject.ContextReference, "LimitTwo");
            bConsiderMitigation = Cntx.GetBoolValue(anObject.ContextReference, "ConsiderMitigations");
            aspect = AlfaReference.Empty;

            // составляем список объектов, удовлетворяющих всем учловиям
            AlfaSql aSql = new AlfaSql("RiskObject", "Name", "Name");
            aSql.Where = "(AND Group Contains '" + anObject.BaseReference + "' ";
            // An unset Rank (Double.MinValue) adds no Position condition. Rank 3 gives "(AND Group
            // Contains '<group>' Position >= 3 )".
            if (rank != Double.MinValue) aSql.Where += "Position >= " + rank.ToString() + " ";
            aSql.Where += ")";
            AlfaDataSet ds_objs = Cntx.GetDataSet(aSql);
            // semObjects was cleared above, so a group with no matching objects leaves nothing to
            // draw.
            if (ds_objs.Count == 0) return;

            semObjects = ds_objs.GetRowsReferences();
            semObjects.RemoveDuplications();

            // а теперь удаляем из списка тех, кто не удовлетворяет условиям индкаторов
            AlfaRefArray indTypes = new AlfaRefArray(damageIndType);
            indTypes.Add(probabilityIndType);
            aSql = new AlfaSql("Indicator", "IndicatorType,Value,Object");
            aSql.Where = "(AND Object CONTAINSOR '" + semObjects.ToCommaString() + "' IndicatorType CONTAINSOR '" + indTypes.ToCommaString() + "' ";
            if (bConsiderMitigation)
                aSql.Where += " Aspect IS NOT NULL";
            else
                aSql.Where += " Aspect IS NULL";
            aSql.Where += ")";
            AlfaDataSet ds_inds = Cntx.GetDataSet(aSql);

            Hashtable htIndex = ds_inds.CreateHashTableForColumn("Object");
            // Runs backwards so that RemoveAt does not shift entries not yet visited. Objects with
            // no matching indicator rows stay in the list.
            for (int i = semObjects.Count - 1; i >= 0; i--)
            {
                AlfaIntArray arrInds = (AlfaIntArray)htIndex[semObjects[i]];
                if (arrInds == null) continue;
                for (int j = 0; j < arrInds.Count; j++)
                {
                    int rowIndex = arrInds[j];
                    // A limit of Double.MinValue or an empty indicator type switches its test off.
                    // Example: with LimitOne 2, an object whose damage value is 1.5 is removed
                    // even if its probability passes.
                    if (!damageIndType.IsEmpty && limitOne != Double.MinValue && ds_inds.GetReference(rowIndex, "IndicatorType").Equals(damageIndType) && ds_inds.GetReal(rowIndex, "Value") < limitOne)
                    {
                        semObjects.RemoveAt(i);
                        break;
                    }
                    else if (!probabilityIndType.IsEmpty && limitTwo != Double.MinValue && ds_inds.GetReference(rowIndex, "IndicatorType").Equals(probabilityIndType) && ds_inds.GetReal(rowIndex, "Value") < limitTwo)
                    {
                        semObjects.RemoveAt(i);
                        break;
                    }
                }
            }
        }
    }
}
