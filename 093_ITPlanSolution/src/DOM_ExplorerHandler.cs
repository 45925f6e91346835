/*
 * Builds the domain tree from Domain records and their stereotypes. The root lists domains with no
 * BelongsTo, within the user's mandates. Expanding a domain lists its child domains and then,
 * through GetDomainSubNodes, the artifacts its stereotype allows. Each domain node keeps its
 * stereotype name in Tag, and it is made expandable only when that stereotype is known and has
 * allowed artifacts, sub-stereotypes or is recursive.
 */
using QuanoLix;
using AlfaCore;

using PrideRen;
using System;

namespace ITPlanSolution
{
	[AlfaClass("ExplorerHandler")]
    public class DOM_ExplorerHandler : AlfaExecutable
	{
        /// <summary>
        /// Created on the first expansion and kept for the handler's life; both the expandability
        /// check and GetDomainSubNodes go through it.
        /// </summary>
        private DomainManager domMngr;

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                if (domMngr is null) domMngr = new DomainManager(this.Cntx);

                if (aNode.Level == 0)
                { // Primer nivel. Igual en todos los casos.
                    string atrsSt = "LevelID,Name";
                    string prps = ExplorerManager.AdjoinIconProperty(atrsSt);
                    // LevelIDNum and Stereotype are fetched beside the display columns, and
                    // LevelIDNum is removed right after the query, before column indexes are
                    // taken.
                    AlfaSql q = new AlfaSql("Domain", prps + ",LevelIDNum,Stereotype", atrsSt);
                    q.Where = "BelongsTo IS NULL";
                    q.Mandates = Cntx.UserMandateMask;
                    AlfaDataSet ds = Cntx.GetDataSet(q);
                    ds.RemoveColumn("LevelIDNum");
                    AlfaIntArray colIds = ds.GetColIndexes(atrsSt);
                    int iconIndex = ExplorerManager.GetIconColIndex(ds);
                    for (int ii = 0; ii < ds.Count; ii++)
                    { //Recorremos cada uno de los resultados.
                        string stereo = ds.GetString(ii, "Stereotype");
                        // The caption joins the LevelID and Name values with a space; for example,
                        // LevelID 2.1 and Name Sales give 2.1 Sales.
                        AlfaRefImage refImage = ds[ii].GetRefImage(colIds, " ", true);

                        IAlfaExplNode Newnode = aNode.CreateNode(refImage, ds[ii].Stereotype);
                        if (iconIndex != -1) Newnode.Picture = ds[ii].GetString(iconIndex, false);

                        Newnode.CanHaveNodes = false;
                        // Storing the stereotype name here is what sends a later expansion of this
                        // node into the Tag branch below.
                        Newnode.Tag = stereo;
                        ArtifactStereotype st = this.domMngr.Stereotypes.Find(stereo, true);
                        if (st != null)
                        {
                            if ((st.AllowedArifacts.Count > 0) || (st.SubStereotypes != null) || st.IsRecursive)
                            {
                                Newnode.CanHaveNodes = true;
                            }

                        }

                    }
                }
                else if (aNode.Tag is string)
                {
                    string atrsSt = "LevelID,Name";
                    string prps = ExplorerManager.AdjoinIconProperty(atrsSt);
                    AlfaSql q = new AlfaSql("Domain", prps + ",LevelIDNum,Stereotype", atrsSt);
                    q.Where = "BelongsTo Contains '" + aNode.Reference?.ToString() + "'";
                    AlfaDataSet ds = Cntx.GetDataSet(q);
                    ds.RemoveColumn("LevelIDNum");
                    AlfaIntArray colIds = ds.GetColIndexes(atrsSt);
                    int iconIndex = ExplorerManager.GetIconColIndex(ds);
                    for (int ii = 0; ii < ds.Count; ii++)
                    { //Recorremos cada uno de los resultados.
                        string stereo = ds.GetString(ii, "Stereotype");
                        AlfaRefImage refImage = ds[ii].GetRefImage(colIds, " ", true);

                        IAlfaExplNode Newnode = aNode.CreateNode(refImage, ds[ii].Stereotype);
                        if (iconIndex != -1) Newnode.Picture = ds[ii].GetString(iconIndex, false);

                        Newnode.CanHaveNodes = false;
                        Newnode.Tag = stereo;
                        ArtifactStereotype st = this.domMngr.Stereotypes.Find(stereo, true);
                        if (st != null)
                        {
                            if ((st.AllowedArifacts.Count > 0) || (st.SubStereotypes != null) || st.IsRecursive)
                            {
                                Newnode.CanHaveNodes = true;
                            }

                        }
                    }
                    // Artifact nodes are appended after the child domains, and the returned count
                    // is not used here.
                    this.GetDomainSubNodes(aNode, (string)aNode.Tag); //Generamos recursivamente la estructura
                }
            }
            catch (System.Exception e)
            {
                anExplorer.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Returns how many artifact rows were added under aNode, or 0 when the stereotype is
        /// unknown or allows nothing. For example, two allowed entries whose queries return 3 rows
        /// and an empty set give 3.
        /// </summary>
        private int GetDomainSubNodes(IAlfaExplNode aNode, string aStereotype)
        {
            int retVal = 0;
            ArtifactStereotype st = this.domMngr.Stereotypes.Find(aStereotype, true);
            if (st == null)
            {
                return retVal;
            }

            if (st.AllowedArifacts.Count <= 0) return 0;

            for (int ii = 0; ii < st.AllowedArifacts.Count; ii++)
            { //Recorremos la famosa lista de ailowed.
                string aux = "";
                // ParseClassName returns the class name and leaves the rest of the entry in aux,
                // which is passed to the domain manager's query.
                string cn = AlfaClass.ParseClassName(st.AllowedArifacts[ii], ref aux);
                AlfaClass cls = Cntx.FindClassByName(cn);
                // Unknown classes and empty results skip to the next entry instead of ending the
                // loop.
                if (cls == null) continue;
                AlfaDataSet ds = this.domMngr.GetDomainSubNodes(aNode.Reference, cls, aux, true);
                if (AlfaDataSet.IsNullOrEmpty(ds)) continue;
                retVal = retVal + ds.Count;
                string prp = "Name";
                ExplorerManager.CreateNodes(aNode, ds, prp, false);
            }
            return retVal;
        }
    }
}
