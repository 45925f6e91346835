/*
 * Fills an explorer tree for solution domains. Expanding the root lists SolutionDomainProject
 * records, and expanding a project lists its top-level SolutionDomain records. Expanding a domain
 * lists its child domains, followed by the artifacts its stereotype allows. Each domain node
 * stores its stereotype string in Tag, and the deeper level reads that Tag to decide whether to
 * expand at all and which artifact classes to fetch. A DomainManager, created on the first
 * expansion and kept on the instance, supplies stereotype definitions and artifact lookups.
 * Exceptions are reported through the explorer's error state instead of propagating.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class SLNDOM_ExplorerHandler : AlfaExecutable
    {
        #region Private Fields

        /// <summary>
        /// Created on the first expansion and reused afterwards; GetDomainSubNodes reads it, so it
        /// must already be set by GetExplorerSubNodes before that helper runs.
        /// </summary>
        private DomainManager domMngr;

        #endregion //Fields

        #region Constructors

        /// <summary>
        /// Конструктор без параметров.
        /// </summary>
        public SLNDOM_ExplorerHandler()
        {
        }
    
        #endregion //Constructors

        #region Public Methods
	    
        /// <summary>
        /// Picks the query by the depth of the expanded node: 0 for the tree root, 1 for a project,
        /// and any deeper level for a domain or an artifact.
        /// </summary>
        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                // Lazy creation means the manager is built only once per handler instance, however
                // many nodes are expanded.
                if (domMngr == null)
                {
                    domMngr = new DomainManager(Cntx);
                }

                if (aNode.Level == 0)
                {
                    // Project nodes are marked expandable without checking whether the project has
                    // any domains.
                    AlfaSql sql = new AlfaSql("SolutionDomainProject", "Name", "Name");
                    // The user's mandate mask limits every query in this method to records the
                    // current user may see.
                    sql.Mandates = Cntx.UserMandateMask;
                    AlfaDataSet dSet = Cntx.GetDataSet(sql);
                    for (int i = 0; i < dSet.Count; i++)
                    {
                        aNode.CreateNode(dSet.GetRefImage(i, "Name")).CanHaveNodes = true;
                    }
                    return;
                }
                if (aNode.Level == 1)
                {
                    // Only root domains of this project: BelongsTo empty, Project containing the
                    // expanded node's reference, and Deleted 0 or null, so soft-deleted domains
                    // are hidden.
                    AlfaSql sql = new AlfaSql("SolutionDomain", "LevelIDNum,LevelID,Name,Stereotype", "LevelIDNum,Name");
                    sql.Where = "(AND " + "BelongsTo IS NULL" + " " +
                                "Project CONTAINS " + aNode.Reference.ToSqlString() + "" + "(OR " +
                                                                                            "Deleted = 0" + " " +
                                                                                            "Deleted IS NULL" + "))";
                    sql.Mandates = Cntx.UserMandateMask;
                    AlfaDataSet dSet = Cntx.GetDataSet(sql);
                    // LevelIDNum serves only the query and is dropped before nodes are built. The
                    // caption joins LevelID and Name with the space passed to GetRefImage, e.g.
                    // '2.1' and 'Billing' give '2.1 Billing'.
                    dSet.RemoveColumn("LevelIDNum");
                    for (int i = 0; i < dSet.Count; i++)
                    {
                        string dStereo = dSet.GetString(i, "Stereotype");
                        IAlfaExplNode node = aNode.CreateNode(dSet.GetRefImage(i, "LevelID,Name", " "),
                            dSet[i].Stereotype);
                        node.CanHaveNodes = false; // Добавлено для того чтобы убрать возможность рысравания ветки у терминального узла
                        // Tag carries the stereotype string to the next expansion; the deeper
                        // branch refuses to expand nodes whose Tag is not a string.
                        node.Tag = dStereo;
                        // A node becomes expandable only if its stereotype is found and either
                        // allows artifacts, has sub-stereotypes, or is recursive. An unknown
                        // stereotype leaves the node as a leaf.
                        ArtifactStereotype stereo = domMngr.Stereotypes.Find(dStereo, true);
                        if (stereo != null)
                        {
                            if (stereo.AllowedArifacts.Count > 0 || stereo.SubStereotypes != null ||
                                stereo.IsRecursive)
                            {
                                node.CanHaveNodes = true;
                            }
                        }
                    }
                    return;
                }
                else
                {
                    // Artifact nodes added by GetDomainSubNodes get no Tag, so expanding one of
                    // them stops here with no children.
                    if (!(aNode.Tag is string))
                    {
                        return;
                    }
                    AlfaSql sql = new AlfaSql("SolutionDomain", "LevelIDNum,LevelID,Name,Stereotype", "LevelIDNum,Name");
                    // Child domains are those whose BelongsTo contains the expanded domain's
                    // reference, again excluding soft-deleted ones.
                    sql.Where = "(AND " + "BelongsTo Contains " + "'" + aNode.Reference + "'" + "(OR " + "Deleted = 0" +
                                " " + "Deleted IS NULL" + "))";
                    sql.Mandates = Cntx.UserMandateMask;
                    AlfaDataSet dSet = Cntx.GetDataSet(sql);
                    dSet.RemoveColumn("LevelIDNum");
                    for (int i = 0; i < dSet.Count; i++)
                    {
                        string dStereo = dSet.GetString(i, "Stereotype");
                        IAlfaExplNode node = aNode.CreateNode(dSet.GetRefImage(i, "LevelID,Name", " "),
                            dSet[i].Stereotype);
                        node.CanHaveNodes = false; // Добавлено для того чтобы убрать возможность рысравания ветки у терминального узла
                        node.Tag = dStereo;
                        ArtifactStereotype stereo = domMngr.Stereotypes.Find(dStereo, true);
                        if (stereo != null)
                        {
                            if (stereo.AllowedArifacts.Count > 0 || stereo.SubStereotypes != null ||
                                stereo.IsRecursive)
                            {
                                node.CanHaveNodes = true;
                            }
                        }
                    }
                    // Artifacts allowed by this domain's stereotype are appended after the child
                    // domains, so domains are listed first under the same node.
                    GetDomainSubNodes(aNode, (string) aNode.Tag);
                }

            }
            catch (Exception ex)
            {
                // Because the nodes are created inside the loops, a failure part way leaves the
                // nodes already added in place, alongside the recorded error.
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Adds one leaf node for each artifact found for each class listed in the stereotype's
        /// AllowedArifacts and returns how many were added. It returns 0 when the stereotype is
        /// unknown or allows nothing.
        /// </summary>
        private int GetDomainSubNodes(IAlfaExplNode aNode, string aStereotype)
        {
            int nodeCount = 0;
            ArtifactStereotype stereotype = domMngr.Stereotypes.Find(aStereotype, true);
            if (stereotype == null||stereotype.AllowedArifacts.Count==0)
            {
                return nodeCount;
            }
            for (int i = 0; i < stereotype.AllowedArifacts.Count; i++)
            {
                string subStereotype = "";
                // Each allowed entry is split into a class name and an optional sub-stereotype,
                // which ParseClassName writes back through the ref argument.
                string className = AlfaClass.ParseClassName(stereotype.AllowedArifacts[i], ref subStereotype);
                var arClass = Cntx.FindClassByName(className);
                // Entries naming a class the context can't find are skipped, and so are classes
                // with no matching artifacts.
                if (arClass == null)
                {
                    continue;
                }
                AlfaDataSet subArtifacts = domMngr.GetDomainSubNodes(aNode.Reference,arClass, subStereotype, true);
                if (AlfaDataSet.IsNullOrEmpty(subArtifacts))
                {
                    continue;
                }
                // Example: two allowed classes returning 3 and 2 artifacts give a total of 5.
                nodeCount = nodeCount + subArtifacts.Count;
                for (int j = 0; j < subArtifacts.Count; j++)
                {
                    // Artifact nodes are always leaves.
                    aNode.CreateNode(subArtifacts.GetRefImage(j, " "), subArtifacts[j].Stereotype).CanHaveNodes = false;
                }
            }
            return nodeCount;
        }

        #endregion //Public Methods
    }
}
