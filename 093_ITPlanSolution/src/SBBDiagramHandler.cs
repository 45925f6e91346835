/*
 * Customises diagrams whose base object is an ICT object, an ICT object group or a domain, and
 * whose nodes are system building blocks. Every handler is bound to a diagram event through its
 * AlfaMethod attribute and writes any exception into the diagram's ErrorState instead of throwing
 * it. A rescan runs OnRescan first, then OnRescanNode for each node, then OnPostRescan.
 * OnPostRescan hides links whose endpoint nodes are hidden. OnGetNodeSelector lists the system
 * building blocks related to the diagram's base object.
 */
using System;
using System.Data;


using AlfaCore;
using QuanoLix;
using ObdaLix;
using PrideRen;
using MibeNor;

using Lucene.Net;
using QuanoLix.Cryptography;

using System.Data;
using System.Dynamic;
using System.Web;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace ITPlanSolution
{
    [AlfaClass("DiagramHandler")]
    public class SBBDiagramHandler : DiagramHandler
    {
        public SBBDiagramHandler()
            : base()
        {
        }

        [AlfaMethod("DiagramHandler", "OnRescan")]
        public void OnRescan(AlfaDiagram aDiagram, IAlfaDiagramObjectManager aManager)
        {
            // Init is called before GetBaseRef, so the base reference is looked up only after the
            // handler has been set up for this diagram.
            try
            {
                this.Init(aDiagram);
                GetBaseRef(aDiagram);
            }
            catch (Exception exc)
            {
                aDiagram.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("DiagramHandler", "OnPostRescan")]
        public void OnPostRescan(IAlfaDiagram aDiagram, IAlfaDiagramObjectManager aManager)
        {
            try
            {
                AlfaDiagramObjectArray nodes = aManager.GetSemanticNodes();
                AlfaDiagramLinkArray links = aManager.GetConnections();

                // A link is hidden when either endpoint node is hidden. From is tested first and
                // To only if From did not hide it. A null endpoint does not count as hidden. Links
                // whose endpoints are both visible are never made visible again here.
                for (int i = 0; i < links.Count; i++)
                {
                    AlfaDiagramLink link = links[i];
                    if (link.From != null && !link.From.Visible)
                    {
                        link.Visible = false;
                    }
                    else if (link.To != null && !link.To.Visible)
                    {
                        link.Visible = false;
                    }
                }

                // CheckNodes and CheckLinks run only when ifdContext is set, and only after the
                // loop above has finished changing link visibility.
                if (ifdContext != null)
                {
                    this.CheckNodes(nodes);
                    this.CheckLinks(links);
                }
            }
            catch (Exception exc)
            {
                aDiagram.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("DiagramHandler", "OnRescanNode")]
        public void OnRescanGroupItem(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode)
        {
            try
            {
                // A node inside a non-aggregate group is locked into that group. Nodes with no
                // group owner, or with an aggregate owner, keep their current CanLeaveGroup value,
                // which is not reset here.
                if (aNode.GroupOwner != null && !aNode.GroupOwner.IsAggregate)
                {
                    aNode.CanLeaveGroup = false;
                }
            }
            catch (Exception exc)
            {
                aDiagram.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("DiagramHandler", "OnGetNodeSelector")]
        public void OnGetSBBSelector(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference nRef = GetBaseRef(aDiagram);

                // With no base object there is nothing to relate blocks to, so the selector is
                // left unchanged.
                if (nRef.IsEmpty)
                {
                    return;
                }
                AlfaDataSet ds = null;
                string className = Cntx.GetClassName(nRef);
                // Any base class other than the three listed leaves ds null, so the selector keeps
                // its default settings.
                switch (className)
                {
                    case "ICTObject":
                        AlfaSql select = new AlfaSql("SystemBuildingBlock", "ID,Name", "Name");
                        // For example, base object X of class ICTObject gives the query "ICTObject
                        // Contains " followed by X's SQL form. This returns the ID and Name of
                        // each building block whose ICTObject attribute holds X.
                        select.Where = "ICTObject Contains " + nRef.ToSqlString();
                        ds = Cntx.GetDataSet(select);
                        break;
                    case "ICTObjectGroup":
                        AlfaRefArray refArr = Cntx.GetRefArrayValue(nRef, "ICTObjects");
                        // An empty ICTObjects list skips the query, so ds stays null and no
                        // selector is offered, the same as an unknown class.
                        if (refArr.Count > 0)
                        {
                            AlfaSql selectSos = new AlfaSql("SystemBuildingBlock", "ID,Name", "Name");
                            selectSos.Where = "ICTObject ContainsOR " + refArr.ToSqlString();
                            ds = Cntx.GetDataSet(selectSos);
                        }
                        break;
                    case "Domain":
                        AlfaSql selectDc = new AlfaSql("SystemBuildingBlock", "ID,Name", "Name");
                        selectDc.Where = "Domain Contains " + nRef.ToSqlString();
                        ds = Cntx.GetDataSet(selectDc);
                        break;
                }
                if (ds != null)
                {
                    ds.Caption = SolTr.Translate("Related Solution Building Blocks");
                    ds.Info = new AlfaDataSetInfo();
                    // Column headers are bound through GetColIndex, so they follow the dataset's
                    // actual column positions rather than fixed indexes.
                    ds.Info.CreateColInfo(SolTr.Translate("ID"), ds.GetColIndex("ID"));
                    ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"));
                    anInfo.SelectorInfo.DataSet = ds;
                    anInfo.SelectorInfo.Caption = "Select Solution Building Block";
                    anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                }
            }
            catch (Exception exc)
            {
                aDiagram.ErrorState.Set(exc, AppError.Error);
            }
        }
    }
}
