/*
 * Shows, as an expandable tree, the contracts, deliverables and deliverable usages tied to the
 * user whose reference is the handler's base reference, and lets a new usage be created for that
 * user from a deliverable. OnGetData runs two queries, both filtered on the usage's user. The
 * first reaches deliverables straight from the contract. The second reaches them through contract
 * items. Each result is grouped into tree levels on its reference columns. The first result gets
 * empty item columns so that its layout matches the second, and then the two are merged, the
 * reference columns are dropped and headers are built.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

using CN = PrideRen.AlfaPresentationConstants;

namespace ITPlanSolution
{
[AlfaClass("PresentationObjectHandler")]
public class CNTR_DeliverableUsage : ObjectRelationDataSet
{
    public CNTR_DeliverableUsage() {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject) {
        try
        {
            ReadDefinition(anObject);
            AlfaStrArray saProps;
            // Each column list is the class's shown properties, with the reference column put
            // first and every entry prefixed with its class name, so columns read as
            // Class.Property and can later be split on the dot back into class and property.
            saProps = 
                    new AlfaStrArray(vx.GetClassShowProps("Contract"), ',');
            saProps.Insert(0, CN.DS_REFSTR);
            saProps.AddPrefix("Contract.");
            
            AlfaStrArray saSubtreeProps1;
            saSubtreeProps1 = 
                    new AlfaStrArray(vx.GetClassShowProps("ContractItem"), ',');
            saSubtreeProps1.Insert(0, CN.DS_REFSTR);
            saSubtreeProps1.AddPrefix("ContractItem.");
            
            AlfaStrArray saSubtreeProps2;
            saSubtreeProps2 = new AlfaStrArray(vx.GetClassShowProps("ContractDeliverable"), ',');
            saSubtreeProps2.Insert(0, CN.DS_REFSTR);
            saSubtreeProps2.AddPrefix("ContractDeliverable.");
            
            AlfaStrArray saSubtreeProps3;
            saSubtreeProps3 = new AlfaStrArray(vx.GetClassShowProps("ContractDeliverableUsage"), ',');
            saSubtreeProps3.Insert(0, CN.DS_REFSTR);
            saSubtreeProps3.AddPrefix("ContractDeliverableUsage.");

            // If any list is empty, the call ends without setting a data set.
            if (saProps.Count == 0 || saSubtreeProps1.Count == 0 || saSubtreeProps2.Count == 0 || 
                    saSubtreeProps3.Count == 0) {
                return;
            }
            
            AlfaClass subtreeClass = Cntx.FindClassByName("ContractDeliverable");
            if (subtreeClass == null) {
                return;
            }
            
            // The first query leaves out the ContractItem columns because it joins deliverables
            // directly to the contract.
            AlfaStrArray saPropsNew = new AlfaStrArray(saProps);
            saPropsNew.Add(saSubtreeProps2);
            saPropsNew.Add(saSubtreeProps3);
            
            AlfaSql sql = new AlfaSql("Contract", saPropsNew.ToCommaString(), 
                    saPropsNew.ToCommaString());
            sql.Join = "INNERJOIN ContractDeliverable ON ContractDeliverable." + CN.P_CONTRACT + " = " + 
                    "Contract." + CN.DS_REFSTR + CN.CL_CRLF + 
                    "INNERJOIN ContractDeliverableUsage ON ContractDeliverableUsage." + CN.P_DELIVERABLE + 
                    " = ContractDeliverable." + CN.DS_REFSTR;
            // Only usages whose user equals the base reference are kept, and the reference is
            // quoted into the filter text.
            sql.Where = "ContractDeliverableUsage." + CN.P_USER + " = " + 
                    "'" + anObject.BaseReference + "'";
#pragma warning disable CS0612
            AlfaDataSet ds = Cntx.GetDataSet(sql);
#pragma warning restore CS0612

            // The ContractItem columns are inserted in order just before the deliverable's
            // reference column. With that column at index 5 and two item columns, they land at 5
            // and 6 and the deliverable columns move right. They take each property's type and are
            // added empty, so these rows line up with the second query's columns.
            int iColInsertPos = ds.GetColIndex(saSubtreeProps2[0]);
            for (int i = 0; i < saSubtreeProps1.Count; i++) {
                saPropsNew = new AlfaStrArray(saSubtreeProps1[i], '.');
                subtreeClass = Cntx.FindClassByName(saPropsNew[0]);
                AlfaProperty prop = subtreeClass.GetProperty(saPropsNew[1]);
                ds.InsertColumn(iColInsertPos + i, saSubtreeProps1[i], prop.Type, false);
            }
        
            // Contract rows group their deliverables at level 0 and deliverables group their
            // usages at level 1, because this query has no item level.
            ds.GroupByEx(
                "Contract." + CN.DS_REFSTR, "ContractDeliverable." + CN.DS_REFSTR, "Contract", 0
            );
            ds.GroupByEx(
                "ContractDeliverable." + CN.DS_REFSTR, "ContractDeliverableUsage." + CN.DS_REFSTR, 
                        "ContractDeliverable", 1
            );
            
            saPropsNew = new AlfaStrArray(saProps);
            saPropsNew.Add(saSubtreeProps1);
            saPropsNew.Add(saSubtreeProps2);
            saPropsNew.Add(saSubtreeProps3);
            
            sql = new AlfaSql("Contract", saPropsNew.ToCommaString(), saPropsNew.ToCommaString()
            );
            sql.Join =
                    "INNERJOIN ContractItem ON ContractItem." + CN.P_CONTRACT + " = " + 
                    "Contract." + CN.DS_REFSTR + CN.CL_CRLF +
                    "INNERJOIN ContractDeliverable ON ContractDeliverable." + CN.P_CONTRACT + " = " + 
                    "ContractItem." + CN.DS_REFSTR + CN.CL_CRLF +
                    "INNERJOIN ContractDeliverableUsage ON ContractDeliverableUsage." + 
                    CN.P_DELIVERABLE + " = ContractDeliverable." + CN.DS_REFSTR;               
            sql.Where = "ContractDeliverableUsage." + CN.P_USER + " = " + 
                    "'" + anObject.BaseReference + "'";
#pragma warning disable CS0612
            AlfaDataSet ds2 = Cntx.GetDataSet(sql);
#pragma warning restore CS0612

            // Here the grouping has three levels, contract, item and deliverable, with the usages
            // under the deliverables.
            ds2.GroupByEx("Contract." + CN.DS_REFSTR, "ContractItem." + CN.DS_REFSTR, "Contract", 
                    0);
            ds2.GroupByEx(
                "ContractItem." + CN.DS_REFSTR, "ContractDeliverable." + CN.DS_REFSTR, 
                        "ContractItem", 1
            );
            ds2.GroupByEx(
                "ContractDeliverable." + CN.DS_REFSTR, "ContractDeliverableUsage." + CN.DS_REFSTR, 
                        "ContractDeliverable", 2
            );
            
            // After the insertion both sets have the column order contract, item, deliverable,
            // usage, so the second set's rows can be appended to the first.
            ds.AddDataSet(ds2, false);
            
            // The reference columns are dropped only now, because both sets group on them.
            ds.RemoveColumns("Contract." + CN.DS_REFSTR + "," + 			
                             "ContractItem." + CN.DS_REFSTR + "," + 			
                             "ContractDeliverable." + CN.DS_REFSTR + "," +
                             "ContractDeliverableUsage." + CN.DS_REFSTR);
            
            // Sorting on every column in order, then switching to tree mode and expanding, shows
            // the merged rows fully opened.
            ds.SortColumns.Set(ds.Columns);
            ds.IsTree = true;
            ds.ExpandAllRows();

            ds.Info = new AlfaDataSetInfo();
            ds.Info.FixedColCount = vx.NumberOfFixedColumns;
            ds.Info.TreeLevel = 4;
            
            // Each Class.Property column gets a two-line header: the translated class caption, a
            // line break, then the property caption. It also gets the property's default width.
            for (int i = 0; i < ds.Columns.Count; i++) {
                saPropsNew = new AlfaStrArray(ds.Columns[i], '.');
                if (saPropsNew.Count == 2) {
                    subtreeClass = Cntx.FindClassByName(saPropsNew[0]);
                    AlfaProperty prop = subtreeClass.GetProperty(saPropsNew[1]);
                    ds.Info.CreateColInfo(
                        Tr.TranslateMM(subtreeClass.Caption) + "\r\n" + 
                                Cntx.GetPropertyCaption(subtreeClass, prop, true),
                        i, 
                        AlfaDataSet.GetDataSetColDefaultWidth(prop)
                    );
                }
            }
            
            ds.SetTreeColumns("");
            // The data set reaches the view only after every step succeeds, and any exception goes
            // to the caption bar instead.
            anObject.DataSet = ds;
        } catch (System.Exception e) {
            anObject.CaptionBarException = e;
        }
    }
    
    [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
    public override void OnDuplicateInstance(AlfaPresentationObject anObject, 
            AlfaActionInfo anInfo, AlfaReference aSrcRef) {
        try {
            // The CreateUsage action fills the new usage with the source deliverable and the base
            // user, and every other action falls back to the base handling.
            if (anInfo.Name == "CreateUsage") {
                anInfo.Instance.PutValue("Deliverable", aSrcRef);
                anInfo.Instance.PutValue("User", anObject.BaseReference);
            } else {
                base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
            }
        } catch (System.Exception e) {
            anObject.CaptionBarException = e;
        }
    }
}
}
