using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// Swapping two tails of the predicate data set takes each tail's arc and weights along, so the
    /// weights computed later are written to the arc of the right tail.
    /// </summary>
    public class ValueManagerTests
    {
        /// <summary>A context that keeps the queries it is given and answers each with no rows.</summary>
        private class QueryContext : AlfaContext, IAlfaContext
        {
            public readonly List<AlfaSql> Queries = new List<AlfaSql>();

            public QueryContext(AlfaModelSource aMS) : base(aMS)
            {
            }

            public new AlfaDataSet GetDataSet(AlfaSql anSql)
            {
                Queries.Add(anSql);
                return new AlfaDataSet();
            }
        }

        private static void AddTail(AlfaDataSet ds, string aName, AlfaReference aTail, AlfaReference anArc, double anArcWeight)
        {
            AlfaDataSetRow row = ds.AddEmptyRow();
            row.Reference = aTail;
            row.Values[ds.GetColIndex("Name")].Set(aName);
            row.Values[ds.GetColIndex("Tail")].Set(aTail);
            row.Values[ds.GetColIndex("Arc")].Set(anArc);
            row.Values[ds.GetColIndex("ArcWeight")].Set(anArcWeight);
        }

        [Fact]
        public void SwappedTailsKeepTheirOwnArcs()
        {
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("Name", AlfaValueType.String, false);
            ds.AddColumn("Tail", AlfaValueType.Reference, false);
            ds.AddColumn("Arc", AlfaValueType.Reference, false);
            ds.AddColumn("TailWeight", AlfaValueType.Real, false);
            ds.AddColumn("ArcWeight", AlfaValueType.Real, false);
            AddTail(ds, "A", new AlfaReference(10, 1, 0), new AlfaReference(20, 1, 0), 0.25);
            ds.AddEmptyRow().Values[ds.GetColIndex("Name")].Set("=");
            AddTail(ds, "B", new AlfaReference(10, 2, 0), new AlfaReference(20, 2, 0), 0.75);

            new ValueManager().SwapTails(ds, 0, 2);

            Assert.Equal(new AlfaReference(10, 2, 0), ds.GetReference(0, "Tail"));
            Assert.Equal(new AlfaReference(20, 2, 0), ds.GetReference(0, "Arc"));
            Assert.Equal(0.75, ds.GetReal(0, "ArcWeight"));
        }

        /// <summary>
        /// The sub nodes of a value node are read under the user's mandate mask, as its root nodes are.
        /// </summary>
        [Fact]
        public void SubNodesAreReadUnderTheMandatesOfTheRootNodes()
        {
            QueryContext cntx = new QueryContext(new AlfaModelSource(true) { User = new AlfaUser("U") { CurrentMandate = 3 } });
            ValueManager vm = new ValueManager();
            vm.SetContext(cntx);

            vm.GetRootNodes("ValueNode.Name", "ValueNode.Name");
            vm.GetSubNodes(new AlfaReference(40, 1, 0), "ValueNode.Name", "ValueNode.Name");

            Assert.NotEqual(0, cntx.Queries[0].Mandates);
            Assert.Equal(cntx.Queries[0].Mandates, cntx.Queries[1].Mandates);
        }
    }
}
