/*
 * Lists the payments of the base contract, with a currency symbol column placed after Volume, and
 * seeds new payments with the contract's currency. OnGetData builds and labels the columns in the
 * same way as the contract item list, and OnCreateInstance adds the currency after the base
 * creation.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

using CN = PrideRen.AlfaPresentationConstants;

namespace ITPlanSolution
{
[AlfaClass("PresentationObjectHandler")]
public class CNTR_Payments : ObjectRelationDataSet
{
    public CNTR_Payments() {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject) {
        try {
            ReadDefinition(anObject);
            AlfaStrArray saProps;
            saProps = new AlfaStrArray(vx.GetClassShowProps("ContractPayment"), ',');
            // Indexes are taken after Currency is removed, so the symbol lands right after Volume.
            // With Date, Volume, Comment, Volume is 1 and the symbol goes in at 2. Without Volume,
            // no symbol column is added.
            saProps.Remove("Currency");
            
            int iRealIndex = saProps.IndexOf("Volume");
            
            saProps.AddPrefix("ContractPayment.");
            if (iRealIndex != -1) {
                saProps.Insert(iRealIndex + 1, "Currency." + CN.P_SYMBOL);
            }
            
            AlfaSql sql = new AlfaSql("ContractPayment", saProps.ToCommaString(), saProps.ToCommaString());
            // A left join keeps payments that have no currency.
            sql.Join = "LEFTJOIN Currency ON Currency." + CN.DS_REFSTR + " = ContractPayment." + CN.P_CURRENCY;
            sql.Where = string.Format("ContractPayment.Contract = '{0}'", anObject.BaseReference);
            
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
                        // The symbol column takes the Currency class caption rather than a
                        // property caption. Columns whose class is unknown or whose property is
                        // missing get no column info.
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
    
    [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
    public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
        try {
            // The currency is written after the base handler runs, so the new payment ends up with
            // the contract's currency even if the base handler set one.
            base.OnCreateInstance(anObject, anInfo);
            // copy currency from Contract at creation
            anInfo.Instance.PutValue("Currency", Cntx.GetRefValue(anObject.BaseReference, "Currency"));
        } catch (System.Exception e) {
            anObject.CaptionBarException = e;
        }
    }
}
}
