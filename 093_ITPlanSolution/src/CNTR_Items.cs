/*
 * Lists the items of the base contract, with a currency symbol column placed after the cost
 * columns, and creates item copies through ContractManager. OnGetData joins Currency to each item
 * and labels the columns by class and property, while OnDuplicateInstance handles only the
 * CreateAsCopy action.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

using CN = PrideRen.AlfaPresentationConstants;

namespace ITPlanSolution
{
[AlfaClass("PresentationObjectHandler")]
public class CNTR_Items : ObjectRelationDataSet
{
    public CNTR_Items() {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject) {
        try {
            ReadDefinition(anObject);
            AlfaStrArray saProps;
            saProps = new AlfaStrArray(vx.GetClassShowProps("ContractItem"), ',');
            // The item's own Currency reference is replaced by the symbol of the joined Currency,
            // placed right after the later of Cost and MonthlyCost. With Name, Cost, MonthlyCost
            // the indexes are 1 and 2, so the symbol goes in at 3. With only Cost at 1 it goes in
            // at 2. With neither, the maximum is -1 and no symbol column is added.
            saProps.Remove("Currency");

            int costIndex = saProps.IndexOf("Cost");
            int monthlyCostIndex = saProps.IndexOf("MonthlyCost");
            costIndex = System.Math.Max(costIndex, monthlyCostIndex);

            saProps.AddPrefix("ContractItem.");
            if (costIndex != -1) {
                saProps.Insert(costIndex + 1, "Currency." + CN.P_SYMBOL);
            }
            
            AlfaSql sql = new AlfaSql("ContractItem", saProps.ToCommaString(), saProps.ToCommaString());
            // A left join keeps items that have no currency.
            sql.Join = "LEFTJOIN Currency ON Currency." + CN.DS_REFSTR + " = ContractItem." + CN.P_CURRENCY;
            sql.Where = string.Format("ContractItem.Contract = '{0}'", anObject.BaseReference);
            
#pragma warning disable CS0612
            AlfaDataSet ds = Cntx.GetDataSet(sql);
#pragma warning restore CS0612

            ds.Info = new AlfaDataSetInfo();
            ds.Info.FixedColCount = vx.NumberOfFixedColumns;
            
            for (int i = 0; i < ds.Columns.Count; i++) {
                saProps = new AlfaStrArray(ds.Columns[i], '.');
                if (saProps.Count == 2) {
                    AlfaClass cls = Cntx.FindClassByName(saProps[0]);
                    if (cls == null) {
                        continue;
                    }
                    
                    AlfaProperty prop = cls.GetProperty(saProps[1]);
                    if (prop != null) {
                        // The symbol column is captioned with the Currency class caption, and the
                        // other columns with their property caption.
                        if (cls.Name == "Currency") {
                            ds.Info.CreateColInfo(Tr.TranslateMM(cls.Caption), i);
                        } else {
                            ds.Info.CreateColInfo(Cntx.GetPropertyCaption(cls, prop, true), i);
                        }
                    }
                }
            }
            
            anObject.DataSet = ds;
        } catch (System.Exception e) {
            anObject.CaptionBarException = e;
        }
    }
    
    [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
    public override void OnDuplicateInstance(AlfaPresentationObject anObject, 
            AlfaActionInfo anInfo, AlfaReference aSrcRef) {
        try {
            // Any other action name does nothing, not even the base handling. The source must
            // exist, and then the base copy runs before ContractManager copies the item data into
            // the new instance.
            if (anInfo.Name == "CreateAsCopy") {
            
                AlfaInstance src = Cntx.GetInstance(aSrcRef);
                if (src == null) {
                    throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
                }
            
                base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                ContractManager mgr = new ContractManager(Cntx);
                mgr.CreateContractItemAsCopy(src, anInfo.Instance);
            }
        } catch (System.Exception e) {
            anObject.ErrorState.Set(e);
        }
    }
}
}
