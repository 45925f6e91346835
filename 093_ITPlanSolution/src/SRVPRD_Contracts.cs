/*
 * Builds a two-level tree of the contracts and deliverables whose architecture element is the base
 * object itself. One query finds deliverables held directly by a contract; another finds those
 * held by a contract item, joined back to its contract. The second set is appended to the first,
 * and the result is sorted, captioned and grouped by contract and deliverable reference.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    
    public class SRVPRD_Contracts : ObjectRelationDataSet
    {

        public SRVPRD_Contracts() :
            base()
        {
            // Turns off the inherited clipboard flag for this view.
            bAllowClipboard = false;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;
                ReadDefinition(anObject);
                // Contract-level rows get NULL contract-item columns so both result sets share the
                // same twelve columns.
                string sSql = "SELECT " + AlfaSql.CreateColumnAliases("C.REFSTR,C.NAME,C.CONTRACTNUMBER,C.STATUS,B.NAME,D.REFSTR,D.NAME,D.STEREOTYPE,D.DELIVERYDATE,D.STATUS") + ", NULL AS \"CI.REFSTR\", NULL AS \"CI.NAME\"";
                // The base reference is matched against D.ARCHITECTUREELEMENT inside the join
                // condition itself.
                sSql += @"FROM CONTRACT C
INNER JOIN CONTRACTDELIVERABLE D ON D.CONTRACT = C.REFSTR AND D.ARCHITECTUREELEMENT = '{0}'
LEFT JOIN ORGAUNIT B ON C.BUYER = B.REFSTR
ORDER BY C.NAME, D.NAME";
                sSql = string.Format(sSql, anObject.BaseReference?.ToString()?.Replace("'", "''"));
                AlfaDataSet ds = this.Cntx.ModelSource.GetDataSetSql(sSql);
                sSql = "SELECT " + AlfaSql.CreateColumnAliases("C.REFSTR,C.NAME,C.CONTRACTNUMBER,C.STATUS,B.NAME,D.REFSTR,D.NAME,D.STEREOTYPE,D.DELIVERYDATE,D.STATUS,CI.REFSTR,CI.NAME");
                // Covers deliverables whose CONTRACT is a contract item; CI.CONTRACT supplies the
                // owning contract and its buyer.
                sSql += @"FROM CONTRACTITEM CI
INNER JOIN CONTRACTDELIVERABLE D ON D.CONTRACT = CI.REFSTR AND D.ARCHITECTUREELEMENT = '{0}'
INNER JOIN CONTRACT C ON CI.CONTRACT = C.REFSTR
LEFT JOIN ORGAUNIT B ON C.BUYER = B.REFSTR
ORDER BY C.NAME, CI.NAME, D.NAME";
                sSql = string.Format(sSql, anObject.BaseReference?.ToString()?.Replace("'", "''"));
                AlfaDataSet ds1 = this.Cntx.ModelSource.GetDataSetSql(sSql);
                ds.AddDataSet(ds1, false);
                // Sorted again after merging because each ORDER BY covers one query only; the
                // references keep rows of equally named contracts apart.
                ds.SortColumns.Set(new AlfaStrArray("C.NAME,C.REFSTR,D.NAME,D.REFSTR", ','));
                ds.Sort();
                ds.SetRowReferenceFromColumn("C.REFSTR");
                // Contract name and number become one C.NAME value separated by a space.
                ds.JoinColumns("C.NAME,C.CONTRACTNUMBER", "C.NAME", " ");
                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(SolTr.Translate("Contract"), ds.GetColIndex("C.NAME"));
                ds.Info.CreateColInfo(SolTr.Translate("Contract Status"), ds.GetColIndex("C.STATUS"));
                ds.Info.CreateColInfo(SolTr.Translate("Buyer"), ds.GetColIndex("B.NAME"));
                ds.Info.CreateColInfo(SolTr.Translate("Deliverable"), ds.GetColIndex("D.NAME"));
                ds.Info.CreateColInfo(SolTr.Translate("Deliverable Status"), ds.GetColIndex("D.STATUS"));
                ds.Info.CreateColInfo(SolTr.Translate("Delivery Date"), ds.GetColIndex("D.DELIVERYDATE"));
                // Caption for the contract item name, which is empty on rows held directly by a
                // contract.
                ds.Info.CreateColInfo(SolTr.Translate("Contract Item"), ds.GetColIndex("CI.NAME"));
                ds.Info.TreeLevel = 2;
                ds.SetTreeColumns("");
                ds.GroupByEx("C.REFSTR", "D.REFSTR", "C", 0);
                ds.IsTree = true;
                ds.ExpandAllRows();

                ((PageableDataSetBasedPO)anObject).DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
