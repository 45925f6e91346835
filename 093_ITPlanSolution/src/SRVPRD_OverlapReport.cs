/*
 * Reports other service products that share linked objects with the current product, shown as a
 * three-level tree. OnGetData runs one SQL query that joins the product's items to items of other
 * products through the same OBJECT value. It replaces item names with names built from the linked
 * object names supplied by the manager. It then captions three columns and groups the rows into a
 * tree under current product and overlapping product.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class SRVPRD_OverlapReport : ObjectRelationDataSet
    {
        /// <summary>
        /// Created on the first data request and reused afterwards; its object lookup builds the
        /// display names.
        /// </summary>
        protected ServiceProductManager mngr = null;

        public SRVPRD_OverlapReport()
        {
            bAllowClipboard = false;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                (anObject as PageableDataSetBasedPO).DataSet = null;

                // The view's dataset has already been cleared, so a failure later leaves the view
                // empty.
                if (mngr == null)
                    this.CreateManager();

                this.ReadDefinition(anObject);

                // With column aliases, the query's columns are read by names such as "SP1.NAME".
                // ITM1 holds the current product's items and ITM2 holds other products' items that
                // link the same object. If product P and product Q both link object O, the result
                // has one row for P, Q and Q's item.
                string strSQL = "SELECT " + AlfaSql.CreateColumnAliases("SP1.REFSTR,SP1.NAME,SP2.REFSTR,SP2.NAME,ITM2.REFSTR,ITM2.NAME,ITM2.OBJECT");
                strSQL += " FROM SERVICEPRODUCT SP1\r\n" +
                    "INNER JOIN SERVICEITEM ITM1 ON ITM1.OWNER = SP1.REFSTR AND SP1.REFSTR = '{0}'\r\n" +
                    "INNER JOIN SERVICEITEM ITM2 ON ITM1.OBJECT = ITM2.OBJECT AND ITM2.OWNER <> '{0}'\r\n" +
                    "INNER JOIN SERVICEPRODUCT SP2 ON ITM2.OWNER = SP2.REFSTR\r\n" +
                    "WHERE SP1.REFSTR = '{0}'\r\n" +
                    "ORDER BY SP1.NAME, SP2.NAME, SP2.REFSTR, ITM1.NAME, ITM2.NAME";

                // Every {0} receives the same reference, with single quotes doubled for the
                // literals.
                strSQL = string.Format(strSQL, Convert.ToString(anObject.BaseReference).Replace("'", "''"));
                AlfaDataSet dataSet = Cntx.ModelSource.GetDataSetSql(strSQL);

                AlfaRefArray refArr = dataSet.GetColumnRefArray("ITM2.OBJECT");
                refArr.RemoveDuplications();
                // The overlapping item is shown as "item/object" when both names exist and differ,
                // e.g. "Primary" and "DB01" give "Primary/DB01". Otherwise it shows the object
                // name alone. Rows whose object has no name in the hash keep the item name.
                Hashtable objRefToObjName = mngr.GetObjectsHash(refArr);
                for (int i = 0; i < dataSet.Count; i++)
                {
                    string itemName = dataSet.GetString(i, "ITM2.NAME");
                    AlfaReference reference = dataSet.GetReference(i, "ITM2.OBJECT");
                    if (!reference.IsEmpty)
                    {
                        string className = (string)objRefToObjName[reference];
                        if (!string.IsNullOrEmpty(className))
                        {
                            if (!string.IsNullOrEmpty(itemName) && !itemName.Equals(className))
                                className = itemName + "/" + className;
                            dataSet.PutValue(i, "ITM2.NAME", className);
                        }
                    }
                }

                dataSet.Info = new AlfaDataSetInfo();
                dataSet.Info.CreateColInfo(SolTr.Translate("Current Service Product"), dataSet.GetColIndex("SP1.NAME"));
                dataSet.Info.CreateColInfo(SolTr.Translate("Overlap with Service Product"), dataSet.GetColIndex("SP2.NAME"));
                dataSet.Info.CreateColInfo(SolTr.Translate("Overlap Item"), dataSet.GetColIndex("ITM2.NAME"));
                // The rows are grouped first by current product at level 0, then by overlapping
                // product at level 1, with items as leaves, and the whole tree is shown expanded.
                dataSet.Info.TreeLevel = 3;
                dataSet.SetTreeColumns("");
                dataSet.GroupByEx("SP1.REFSTR", "SP2.REFSTR", "SP1", 0);
                dataSet.GroupByEx("SP2.REFSTR", "ITM2.REFSTR", "SP2", 1);
                dataSet.IsTree = true;
                dataSet.ExpandAllRows();

                (anObject as PageableDataSetBasedPO).DataSet = dataSet;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// ReadXml must follow construction before the manager is queried.
        /// </summary>
        protected void CreateManager()
        {
            mngr = new ServiceProductManager(Cntx);
            mngr.ReadXml();
        }

    }
}
