/*
 * Drives GenericGroupExplorerHandler.GetExplorerSubNodes on one group node, using a context that
 * records every query it runs and answers it with an empty data set, so the test looks at the
 * queries and not at their results. The model source has mandate mode on and a user in mandate 3.
 * The explorer definition's XML names the group class, the object class, the object SQL and one
 * way of finding subgroups, which the theory varies. The test expects exactly two queries, each
 * carrying the context's user mandate mask.
 */
using System.Collections.Generic;
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;
using PrideRen;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// Expanding a group node whose subgroups and objects come from configured SQL or from the back
    /// relation reads them under the user's mandate mask, as the root node's groups are read.
    /// </summary>
    public class GenericGroupExplorerHandlerTests
    {
        /// <summary>A context that keeps the queries it executes and answers each with no rows.</summary>
        private class QueryContext : AlfaContext, IAlfaContext
        {
            /// <summary>
            /// Queries are added in call order, and the assertions count and inspect them.
            /// </summary>
            public readonly List<AlfaSql> Queries = new List<AlfaSql>();

            public QueryContext(AlfaModelSource aMS) : base(aMS)
            {
            }

            /// <summary>
            /// The class lists IAlfaContext again, so calls made through that interface map to this
            /// new method. A call through an AlfaContext reference would still reach the base
            /// method.
            /// </summary>
            public new AlfaDataSet ExecuteQuery(AlfaSql anSql)
            {
                Queries.Add(anSql);
                // Every query gets an empty result, so the outcome depends only on which queries
                // were issued.
                return new AlfaDataSet();
            }
        }

        /// <summary>
        /// Each case puts one subgroup attribute into the XML: configured SQL or the back relation
        /// Parent. The object SQL is the same in both cases.
        /// </summary>
        [Theory]
        [InlineData("GroupGroupSql=\"FIND AppGroup WHERE Parent = :BASE\"")]
        [InlineData("GroupGroupBackRelation=\"Parent\"")]
        public void SubgroupsAndObjectsAreReadUnderTheUsersMandates(string aSubgroups)
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true)
            {
                Alias = new AlfaMSAlias(),
                ServiceProvider = new ServiceCollection().AddOptions().BuildServiceProvider(),
                User = new AlfaUser("U") { CurrentMandate = 3 }
            };
            // Mandate mode and CurrentMandate 3 give the mask the queries must carry. The last
            // assertion checks that the mask is non-zero, so the equality checks cannot pass on an
            // unset mandate.
            ms.RightsManager.ManagerDef.MandateMode = true;
            // The class number 3001 matches the first part of the reference expanded below.
            AlfaClass groupClass = new AlfaClass("AppGroup", 3001);
            groupClass.CreateGlobalProperties();
            ms.Classes.Add(groupClass);
            ms.SourceManager.AddClassInHash(groupClass);
            AlfaExplorerDef def = new AlfaExplorerDef("Groups")
            {
                XmlDef = "<GroupExplorerDef GroupClassName=\"AppGroup\" GroupShowProps=\"Name\" " + aSubgroups +
                    " ObjectClassName=\"Application\" ObjectShowProps=\"Name\" GroupObjectSql=\"FIND Application WHERE Group = :BASE\" />"
            };
            AlfaExplorer explorer = new AlfaExplorer(ms, def);
            QueryContext cntx = new QueryContext(ms);
            GenericGroupExplorerHandler handler = new GenericGroupExplorerHandler();
            // The handler is given the recording context, so its queries go through
            // QueryContext.ExecuteQuery.
            handler.SetContext(cntx);

            handler.GetExplorerSubNodes(explorer, explorer.rootNode.CreateNode(new AlfaReference(3001, 1, 0)));

            // The error message is passed along, so a failure shows why the expansion went wrong.
            Assert.False(explorer.ErrorState.IsError, explorer.ErrorState.Message);
            Assert.Equal(2, cntx.Queries.Count);
            Assert.All(cntx.Queries, q => Assert.Equal(cntx.UserMandateMask, q.Mandates));
            Assert.NotEqual(0, cntx.UserMandateMask);
        }
    }
}
