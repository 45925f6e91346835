/*
 * Lists the contracts whose MasterContract is the base contract, with stereotype names translated
 * and a currency symbol column placed after the cost columns, and creates copies or successors of
 * them through ContractManager. OnGetData follows the same column-building and labelling steps as
 * the item list, applied to the Contract class. OnDuplicateInstance lets ContractManager fill the
 * new instance first and then runs the base duplication.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;

using PrideRen;

using CN = PrideRen.AlfaPresentationConstants;

namespace ITPlanSolution
{
[AlfaClass("PresentationObjectHandler")]
public class CNTR_SlaveContracts : ObjectRelationDataSet
{
    public CNTR_SlaveContracts() {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject) {
        try {
            ReadDefinition(anObject);
            AlfaStrArray saProps;                 
            saProps = new AlfaStrArray(vx.GetClassShowProps("Contract"), ',');
            // The stereotype index is taken before the removal and prefixing. After the query it
            // is only tested against -1, to decide whether the Contract stereotype column needs
            // translating.
            int iStereoIndex = saProps.IndexOf(CN.P_STEREOTYPE);
            saProps.Remove("Currency");
            
            // Positions are counted after Currency is removed. The symbol goes after whichever of
            // Cost and MonthlyCost comes later, or nowhere if both are missing.
            int costIndex = saProps.IndexOf("Cost");
            int monthlyCostIndex = saProps.IndexOf("MonthlyCost");
            costIndex = System.Math.Max(costIndex, monthlyCostIndex);

            saProps.AddPrefix("Contract.");
            if (costIndex != -1) {
                saProps.Insert(costIndex + 1, "Currency." + CN.P_SYMBOL);
            }
            
            AlfaSql sql = new AlfaSql("Contract", saProps.ToCommaString(), saProps.ToCommaString());
            // A left join keeps contracts that have no currency.
            sql.Join = "LEFTJOIN Currency ON Currency." + CN.DS_REFSTR + " = Contract." + CN.P_CURRENCY;
            sql.Where = string.Format("Contract.MasterContract = '{0}'", anObject.BaseReference);
            
#pragma warning disable CS0612
            AlfaDataSet ds = Cntx.GetDataSet(sql);
#pragma warning restore CS0612
            if (iStereoIndex != -1) {
                ds.TranslateStereotype(Cntx.ModelSource, "", "Contract." + CN.P_STEREOTYPE);
            }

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
                        // Currency columns are captioned with the Currency class caption, and
                        // unknown classes and missing properties are skipped.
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
            // Both branches require the source to exist, fill the new instance through
            // ContractManager and only then call the base duplication. CreateSuccessor and
            // CreateSuccessorSelected share one branch, and any other action name does nothing.
            switch (anInfo.Name) {
                case "CreateAsCopy" : {  
                        AlfaInstance src = Cntx.GetInstance(aSrcRef);
                        if (src == null) {
                            throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
                        }
                        
                        ContractManager mgr = new ContractManager(Cntx);
                        mgr.CreateContractAsCopy(src, anInfo.Instance, true, "");
                        
                        base.OnDuplicateInstance(anObject, anInfo, aSrcRef);   
                        break;
                    }
                    
                case "CreateSuccessor" :
                case "CreateSuccessorSelected" : {
                        AlfaInstance src = Cntx.GetInstance(aSrcRef);
                        if (src == null) {
                            throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
                        }
                        
                        ContractManager mgr = new ContractManager(Cntx);
                        mgr.CreateSuccessorContract(src, anInfo.Instance);
                        
                        base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                        break;
                    }
            }
            
        } catch (System.Exception e) {
            anObject.ErrorState.Set(e);
        }
    }
}
}
