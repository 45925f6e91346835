/*
 * Builds a two-level tree of contracts and their deliverables for the base object. A deliverable
 * counts when its architecture element is a service product that owns a SERVICEITEM whose OBJECT
 * is the base object, either directly or through a market product whose ServiceProducts relation
 * reaches such a product. Four SQL queries cover deliverables held by a contract or by a contract
 * item, each in the direct and the market-product form. Their results are appended into the first
 * set, which is then sorted, captioned and grouped once.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    
    public class SRVPRD_ArtifactContracts : ObjectRelationDataSet
    {

        public SRVPRD_ArtifactContracts() :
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
                // The first two queries have no contract item, so two NULL columns pad their rows
                // to the twelve columns of the contract-item queries, letting AddDataSet append
                // them.
                string sSql = "SELECT " + AlfaSql.CreateColumnAliases("C.REFSTR,C.NAME,C.CONTRACTNUMBER,C.STATUS,B.NAME,D.REFSTR,D.NAME,D.STEREOTYPE,D.DELIVERYDATE,D.STATUS") + ", NULL AS \"D.ITEMREF\", NULL AS \"D.ITEMNAME\"";
                // Direct case: the deliverable's architecture element is itself the service
                // product.
                sSql += @"FROM CONTRACT C
INNER JOIN CONTRACTDELIVERABLE D ON D.CONTRACT = C.REFSTR
INNER JOIN SERVICEPRODUCT SP ON SP.REFSTR = D.ARCHITECTUREELEMENT
INNER JOIN SERVICEITEM SI ON SP.REFSTR = SI.OWNER AND SI.OBJECT = '{0}'
LEFT JOIN ORGAUNIT B ON C.BUYER = B.REFSTR
ORDER BY C.NAME, D.NAME";
                // Quotes are doubled before the base reference is placed into the SERVICEITEM
                // filter.
                sSql = string.Format(sSql, anObject.BaseReference?.ToString()?.Replace("'", "''"));
                AlfaDataSet ds = this.Cntx.ModelSource.GetDataSetSql(sSql);

                sSql = "SELECT " + AlfaSql.CreateColumnAliases("C.REFSTR,C.NAME,C.CONTRACTNUMBER,C.STATUS,B.NAME,D.REFSTR,D.NAME,D.STEREOTYPE,D.DELIVERYDATE,D.STATUS") + ", NULL AS \"D.ITEMREF\", NULL AS \"D.ITEMNAME\"";
                // Indirect case: the deliverable points to a market product, and RELATIONS rows
                // with property ServiceProducts lead from it to the service product.
                sSql += @"FROM CONTRACT C
INNER JOIN CONTRACTDELIVERABLE D ON D.CONTRACT = C.REFSTR
INNER JOIN MARKETPRODUCT MP ON MP.REFSTR = D.ARCHITECTUREELEMENT
INNER JOIN RELATIONS R1 ON R1.FROMREF = MP.REFSTR AND PROPERTY = N'ServiceProducts'
INNER JOIN SERVICEPRODUCT SP ON SP.REFSTR = R1.TOREF
INNER JOIN SERVICEITEM SI ON SP.REFSTR = SI.OWNER AND SI.OBJECT = '{0}'
LEFT JOIN ORGAUNIT B ON C.BUYER = B.REFSTR
ORDER BY C.NAME, D.NAME";
                sSql = string.Format(sSql, anObject.BaseReference?.ToString()?.Replace("'", "''"));
                AlfaDataSet ds1 = this.Cntx.ModelSource.GetDataSetSql(sSql);

                // Each later result is appended into ds only when it holds rows.
                if (!AlfaDataSet.IsNullOrEmpty(ds1))
                    ds.AddDataSet(ds1, false);

                sSql = "SELECT " + AlfaSql.CreateColumnAliases("C.REFSTR,C.NAME,C.CONTRACTNUMBER,C.STATUS,B.NAME,D.REFSTR,D.NAME,D.STEREOTYPE,D.DELIVERYDATE,D.STATUS,CI.REFSTR,CI.NAME");
                // Here the deliverable's CONTRACT column holds a contract item, which is joined
                // back to its contract through CI.CONTRACT.
                sSql += @"FROM CONTRACTITEM CI
INNER JOIN CONTRACTDELIVERABLE D ON D.CONTRACT = CI.REFSTR
INNER JOIN SERVICEPRODUCT SP ON SP.REFSTR = D.ARCHITECTUREELEMENT
INNER JOIN SERVICEITEM SI ON SP.REFSTR = SI.OWNER AND SI.OBJECT = '{0}'
INNER JOIN CONTRACT C ON CI.CONTRACT = C.REFSTR
LEFT JOIN ORGAUNIT B ON C.BUYER = B.REFSTR
ORDER BY C.NAME, CI.NAME, D.NAME";
                sSql = string.Format(sSql, anObject.BaseReference?.ToString()?.Replace("'", "''"));
                ds1 = this.Cntx.ModelSource.GetDataSetSql(sSql);

                if (!AlfaDataSet.IsNullOrEmpty(ds1))
                    ds.AddDataSet(ds1, false);

                sSql = "SELECT " + AlfaSql.CreateColumnAliases("C.REFSTR,C.NAME,C.CONTRACTNUMBER,C.STATUS,B.NAME,D.REFSTR,D.NAME,D.STEREOTYPE,D.DELIVERYDATE,D.STATUS,CI.REFSTR,CI.NAME");
                sSql += @"FROM CONTRACTITEM CI
INNER JOIN CONTRACT C ON CI.CONTRACT = C.REFSTR
INNER JOIN CONTRACTDELIVERABLE D ON D.CONTRACT = CI.REFSTR
INNER JOIN MARKETPRODUCT MP ON MP.REFSTR = D.ARCHITECTUREELEMENT
INNER JOIN RELATIONS R1 ON R1.FROMREF = MP.REFSTR AND PROPERTY = N'ServiceProducts'
INNER JOIN SERVICEPRODUCT SP ON SP.REFSTR = R1.TOREF
INNER JOIN SERVICEITEM SI ON SP.REFSTR = SI.OWNER AND SI.OBJECT = '{0}'
LEFT JOIN ORGAUNIT B ON C.BUYER = B.REFSTR
ORDER BY C.NAME, CI.NAME, D.NAME";
                sSql = string.Format(sSql, anObject.BaseReference?.ToString()?.Replace("'", "''"));
                ds1 = this.Cntx.ModelSource.GetDataSetSql(sSql);

                if (!AlfaDataSet.IsNullOrEmpty(ds1))
                    ds.AddDataSet(ds1, false);

                // Each query's ORDER BY sorts only its own rows, so the merged set is sorted
                // again. Contract and deliverable references break ties between equal names, so
                // the rows of one contract stay together.
                ds.SortColumns.Set(new AlfaStrArray("C.NAME,C.REFSTR,D.NAME,D.REFSTR", ','));
                ds.Sort();
                // Each row takes the contract as its reference.
                ds.SetRowReferenceFromColumn("C.REFSTR");
                // Name and contract number are joined with a space into C.NAME, e.g. Hosting and
                // 17 give Hosting 17.
                ds.JoinColumns("C.NAME,C.CONTRACTNUMBER", "C.NAME", " ");
                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(SolTr.Translate("Contract"), ds.GetColIndex("C.NAME")); 
                ds.Info.CreateColInfo(SolTr.Translate("Contract Status"), ds.GetColIndex("C.STATUS"));
                ds.Info.CreateColInfo(SolTr.Translate("Buyer"), ds.GetColIndex("B.NAME"));
                ds.Info.CreateColInfo(SolTr.Translate("Deliverable"), ds.GetColIndex("D.NAME"));
                ds.Info.CreateColInfo(SolTr.Translate("Deliverable Status"), ds.GetColIndex("D.STATUS"));
                ds.Info.CreateColInfo(SolTr.Translate("Delivery Date"), ds.GetColIndex("D.DELIVERYDATE"));
                ds.Info.CreateColInfo(SolTr.Translate("Contract Item"), ds.GetColIndex("D.ITEMNAME"));
                // The tree is built from the contract and deliverable references, contract first,
                // and is shown fully expanded.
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
