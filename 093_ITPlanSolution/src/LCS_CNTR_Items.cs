/*
 * Lists the items of a contract using the column list from GetClassShowProps. It joins the
 * Currency class so that a currency symbol appears next to the cost columns, and gives each
 * Class.Property column its property caption. Duplicating an item creates a new contract item
 * through OnCreateInstance and copies its name and dates from the duplicated reference. It then
 * adds a ContractDeliverable that links the new item to that reference. Both handlers show errors
 * in the caption bar.
 */
using PrideRen;
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;

namespace ITPlanSolution
{
    /// <summary>
    /// Handles contract items
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class LCS_CNTR_Items : ObjectRelationDataSet
    {
        /// <summary>
        /// OnGetData method is called when a fetch for new data is taking place in the data set
        /// </summary>
        /// <param name="anObject"> Get Data for the items of a contract</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // This is called before the column list and the fixed-column count are read below.
                this.ReadDefinition(anObject);
                AlfaStrArray columns = new AlfaStrArray(vx.GetClassShowProps("ContractItem"), ',');
                // The raw Currency reference column is dropped, and the joined symbol column takes
                // its place.
                columns.Remove(MetaDef.ContractItem.Currency);

                //add currency symbol after Cost and MonthlyCost
                int costIndex = columns.IndexOf(MetaDef.ContractItem.Cost);
                int monthlyIndex = columns.IndexOf(MetaDef.ContractItem.MonthlyCost);
                // The symbol goes after whichever of Cost and MonthlyCost comes later. For
                // example, Cost at 2 and MonthlyCost at 4 put it at 5. If neither is shown, both
                // indexes are -1 and no symbol column is added.
                costIndex = Math.Max(costIndex, monthlyIndex);

                // Prefixing happens after the index lookup, which used the bare property names.
                // The inserted "Currency.Symbol" is already qualified.
                columns.AddPrefix("ContractItem.");
                if (costIndex != -1)
                    columns.Insert(costIndex + 1, "Currency.Symbol");

                AlfaSql sql = new AlfaSql("ContractItem", columns.ToCommaString(), columns.ToCommaString());
                sql.Join = "LEFTJOIN Currency ON Currency.REFSTR = ContractItem.Currency";
                // Items are matched on their Contract attribute equal to the base reference.
                sql.Where = String.Format("ContractItem.Contract = '{0}'", anObject.BaseReference);

                AlfaDataSet ds = Cntx.GetDataSet(sql);
                ds.Info = new AlfaDataSetInfo() { FixedColCount = vx.NumberOfFixedColumns };

                for (int ii = 0; ii < ds.Columns.Count; ii++)
                {
                    // The columns variable is reused to hold the dot-separated parts of each
                    // result column name.
                    columns = new AlfaStrArray(ds.Columns[ii], '.');
                    //only columns of the form Class.Property get a caption
                    if (columns.Count == 2)
                    {
                        AlfaClass cls = Cntx.FindClassByName(columns[0]);
                        if (cls != null)
                        {
                            AlfaProperty prop = cls.GetProperty(columns[1]);
                            if (prop != null)
                            {
                                // The currency column is captioned with the Currency class caption
                                // instead of the Symbol property caption.
                                if (cls.Name == "Currency")
                                    ds.Info.CreateColInfo(Tr.TranslateMM(cls.Caption), ii);
                                else
                                    ds.Info.CreateColInfo(Cntx.GetPropertyCaption(cls, prop), ii);
                            }
                        }
                    }
                }

                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.CaptionBarException = ex;
            }
        }

        /// <summary>
        /// This occurs when the system attempts to duplicate the specified reference. 
        /// </summary>
        /// <param name="anObject">Object to handle</param>
        /// <param name="anInfo">New object's details </param>
        /// <param name="ictObj">Item to duplicate</param>
        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference ictObj)
        {
            try
            {
                // The new item is first set up as a normal creation, and then its name and dates
                // are copied from ictObj.
                this.OnCreateInstance(anObject, anInfo);
                AlfaReference newContractItemRef = anInfo.Instance.Reference;
                Cntx.CopyInstance(ictObj, newContractItemRef, MetaAtt.ContractItem.Name + "," +                                                              
                                   MetaAtt.ContractItem.StartDate + "," + MetaAtt.ContractItem.EndDate);

                //create the contract deliverable
                AlfaInstance newDeliverable = Cntx.CreateInstance("ContractDeliverable");
                // The deliverable also takes its name from ictObj. It links the new item as its
                // Contract and ictObj as its ArchitectureElement.
                Cntx.CopyInstance(ictObj, newDeliverable.Reference, MetaAtt.ContractDeliverable.Name);
                Cntx.AddRelation(newDeliverable.Reference, MetaAtt.ContractDeliverable.Contract, newContractItemRef);
                Cntx.AddRelation(newDeliverable.Reference, MetaAtt.ContractDeliverable.ArchitectureElement, ictObj);
            }
            catch (Exception exception)
            {
                anObject.CaptionBarException = exception;
            }
        }
    }
}
