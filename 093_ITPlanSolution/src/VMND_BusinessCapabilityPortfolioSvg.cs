/*
 * Feeds a business capability portfolio graphic with the Domain and BusinessFunction objects that
 * ValueNodeArch links to the base value node or to any of its sub-nodes, found recursively. Init
 * reads the indicator flag from the context object, and CreatePortfolioObject passes it to the
 * portfolio, so Init has to run first for a non-default flag to apply.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class VMND_BusinessCapabilityPortfolioSvg : GroupObjectsPortfolioSvg
    {

        protected ValueManager manager;
        /// <summary>
        /// Stays Current when the context object has no IndicatorFlag value.
        /// </summary>
        private IndicatorTypeFlag indFlag = IndicatorTypeFlag.Current;

        public VMND_BusinessCapabilityPortfolioSvg()
        { }

       protected override void Init(AlfaPresentationBusinessGraphics anObject)
        {
            base.Init(anObject);

            string indflag = Cntx.GetStrValue(anObject.ContextReference, "IndicatorFlag");
            if (indflag != "")
                indFlag = CapabilityEvaluationManager.ParseIndFlag(indflag);
        }

        protected override AlfaRefArray GetPortfolioObjects(AlfaPresentationObject anObject)
        {
            AlfaRefArray crefarr = new AlfaRefArray();
            
            // GetBusinessCapabilities needs the manager for sub-node lookup, so it is created
            // before the walk.
            if (manager == null)
            {
                manager = SolutionFactory.CreateValueManager(Cntx);
            }

            AlfaRefArray arr = new AlfaRefArray();
            GetBusinessCapabilities(anObject.BaseReference, arr);
            // An object linked to several nodes in the tree appears only once.
            arr.RemoveDuplications();
            return arr;
        }

        /// <summary>
        /// Depth first: adds the objects linked to aNode, then recurses into each sub-node returned
        /// by GetSubNodes.
        /// </summary>
        protected void GetBusinessCapabilities(AlfaReference aNode, AlfaRefArray refs)
        {
            AlfaSql asql = new AlfaSql("Domain", "", "");
            asql.Join = "INNERJOIN ValueNodeArch ON ValueNodeArch.Object = Domain.REFSTR";
            asql.Where = "ValueNodeArch.ValueNode CONTAINS " + aNode.ToSqlString();
            AlfaDataSet ds = Cntx.GetDataSet(asql);
            refs.Add(ds.GetRowsReferences());

            asql = new AlfaSql("BusinessFunction", "", "");
            asql.Join = "INNERJOIN ValueNodeArch ON ValueNodeArch.Object = BusinessFunction.REFSTR";
            asql.Where = "ValueNodeArch.ValueNode CONTAINS " + aNode.ToSqlString();
            ds = Cntx.GetDataSet(asql);
            refs.Add(ds.GetRowsReferences());

            ds = manager.GetSubNodes(aNode, "", "");
            for (int i = 0; i < ds.Count; i++)
                GetBusinessCapabilities(ds[i].Reference, refs);
        }

        protected override SolutionPortfolio CreatePortfolioObject()
        {
            return new BusinessCapabilityPortfolio(Cntx, this.indFlag);
        }
    }
}
