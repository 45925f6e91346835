/*
 * Lists the dependencies in which the base contract is either end, showing the columns of both
 * linked contracts, and manages creating and following them. OnGetData joins the Contract class
 * twice, under the alias C1 for the From end and C2 for the To end, so each dependency row carries
 * both contracts and their columns can be labelled Source and Target. OnDuplicateInstance makes
 * the base contract the From end and the chosen contract the To end. OnBeforeNavigate sends
 * navigation from a dependency row to the contract at its other end.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

using CN = PrideRen.AlfaPresentationConstants;

namespace ITPlanSolution
{
[AlfaClass("PresentationObjectHandler")]
public class CNTR_Dependency : ObjectRelationDataSet
{
    public CNTR_Dependency() {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject) {
        try {
            ReadDefinition(anObject);
            AlfaStrArray saProps;
            saProps = new AlfaStrArray(vx.GetClassShowProps("ContractDependency"), ',');
            saProps.AddPrefix("ContractDependency.");

            // The same Contract property list is used twice, once per alias, so the C1 and C2
            // columns match one to one.
            string strProps = vx.GetClassShowProps("Contract");
            AlfaStrArray saProps1 = new AlfaStrArray(strProps, ',');
            saProps1.AddPrefix("C1.");
            AlfaStrArray saProps2 = new AlfaStrArray(strProps, ',');
            saProps2.AddPrefix("C2.");

            saProps.Add(saProps1);
            saProps.Add(saProps2);
            
            AlfaSql sql = new AlfaSql("ContractDependency", saProps.ToCommaString());
            sql.Join = "INNERJOIN Contract AS C1 ON C1." + CN.DS_REFSTR + " = ContractDependency.From" + CN.CL_CRLF +
                    "INNERJOIN Contract AS C2 ON C2." + CN.DS_REFSTR + " = ContractDependency.To";
            // The base reference fills both placeholders, so the filter keeps rows in which it is
            // either From or To.
            sql.Where = string.Format("(OR ContractDependency.From = '{0}' ContractDependency.To = '{0}')", anObject.BaseReference);

            AlfaDataSet ds = Cntx.GetDataSet(sql);
            
            // Rows are sorted on every column in order.
            ds.SortColumns.Set(ds.Columns);
            ds.Sort();
            
            AlfaClass clsDependency = Cntx.FindClassByName("ContractDependency");
            AlfaClass clsContract = Cntx.FindClassByName("Contract");

            ds.Info = new AlfaDataSetInfo();
            ds.Info.FixedColCount = vx.NumberOfFixedColumns;
            
            // Columns are labelled by their prefix. The dependency's own properties keep their
            // caption, C1 columns get Source before the caption and C2 columns get Target. Columns
            // without exactly one dot, or whose property is not found, get no column info.
            for (int i = 0; i < ds.Columns.Count; i++) {
                saProps = new AlfaStrArray(ds.Columns[i], '.');
                if (saProps.Count == 2) {
                    if (saProps[0].Equals(clsDependency.Name)) {
                        AlfaProperty prop = clsDependency.GetProperty(saProps[1]);
                        if (prop != null) {
                            string sPropCaption = Cntx.GetPropertyCaption(clsDependency, prop, true);
                            ds.Info.CreateColInfo(Tr.Translate(sPropCaption), i);
                        }
                    } else if (saProps[0].Equals("C1")) {
                        AlfaProperty prop = clsContract.GetProperty(saProps[1]);
                        if (prop != null) {
                            string sPropCaption = SolTr.Translate("Source") + " " + 
                                    Cntx.GetPropertyCaption(clsContract, prop, true);
                            ds.Info.CreateColInfo(Tr.Translate(sPropCaption), i);
                        }
                    } else if (saProps[0].Equals("C2")) {
                        AlfaProperty prop = clsContract.GetProperty(saProps[1]);
                        if (prop != null) {
                            string sPropCaption = SolTr.Translate("Target") + " " + 
                                    Cntx.GetPropertyCaption(clsContract, prop, true);
                            ds.Info.CreateColInfo(Tr.Translate(sPropCaption), i);
                        }
                    }
                }
            }

            anObject.DataSet = ds;
        } catch (System.Exception e) {
            anObject.ErrorState.Set(e);
        }
    }
    
    [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
    public override void OnDuplicateInstance(AlfaPresentationObject anObject, 
            AlfaActionInfo anInfo, AlfaReference aSrcRef) {
        try {			
            // A contract cannot depend on itself, so the exception is routed to the error state
            // and nothing is written.
            if (anObject.BaseReference.Equals(aSrcRef)) {
                throw new AlfaSolutionException(SolTr.Translate(
                        "Cannot create dependency. From and To contracts are the same."));
            }
            
            anInfo.Instance.PutValue("From", anObject.BaseReference);
            anInfo.Instance.PutValue("To", aSrcRef);
        } catch (System.Exception e) {
            anObject.ErrorState.Set(e);
        }
    }
    
    [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
    public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo) {
        try {
            // The reference is a dependency row. If its From end is not the base contract,
            // navigation goes there; otherwise it goes to To if that differs. If both ends equal
            // the base contract, or the instance is missing, the reference stays unchanged.
            AlfaInstance inst = Cntx.GetInstance(anInfo.Reference);
            if (inst == null) {
                return;
            }
            AlfaReference refContractFrom = Cntx.GetRefValue(inst, "From");
            if (!refContractFrom.Equals(anObject.BaseReference)) {
                anInfo.Reference = refContractFrom;
                return;
            }
            
            AlfaReference refContractTo = Cntx.GetRefValue(inst, "To");
            if (!refContractTo.Equals(anObject.BaseReference)) {
                anInfo.Reference = refContractTo;
                return;
            }		
        } catch (System.Exception e) {
            anObject.ErrorState.Set(e);
        }
    }
}
}
