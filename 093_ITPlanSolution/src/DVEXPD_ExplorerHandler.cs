/*
 * Builds the analytics dashboards tree. The root gets three folders for own, jointly managed and
 * shared dashboards, and the shared folder splits into dashboards shared with the user, the user's
 * groups and the user's profile. Folder nodes reference a context class with instance id -1, and
 * each expansion switches on that class name to decide what to add; user-group nodes recurse into
 * their sub-groups. Where clauses come from DEVEXDBD_DataManager, which is created when the root
 * is expanded, so deeper expansions need the root to have been expanded first on the same handler
 * instance.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace ITPlanSolution
{
	[AlfaClass("ExplorerHandler")]
	public class DVEXPD_ExplorerHandler : AlfaExecutable
	{
        /// <summary>
        /// Set at level 0 and read by the dashboard and user-group cases below.
        /// </summary>
        private DEVEXDBD_DataManager _dataManager;

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            // Evaluated only for the getter's effect. Because it sits outside the try, an
            // exception here reaches the caller instead of the explorer's error state.
            _ = Cntx.ModelSource;

            try
            {
                if (aNode.Level == 0) //Raiz
                {
                    CreateFolderNode("CntxDEVEXDBDMyDashboads", SolTr.Translate("My Analytics Dashboards"), aNode);
                    CreateFolderNode("CntxDEVEXDBDManagedDashboards", SolTr.Translate("Jointly Managed Analytics Dashboards"), aNode);
                    CreateFolderNode("CntxDEVEXDBDSharedDashboards", SolTr.Translate("Shared Analytics Dashboards"), aNode);
                    _dataManager = new DEVEXDBD_DataManager(Cntx);
                }
                else
                {
                    // The class of the node's reference selects the case. Folders carry the
                    // context classes given to CreateFolderNode, and any class not listed adds no
                    // children.
                    string cls = Cntx.GetClassName(aNode.Reference);
                    switch (cls)
                    {
                        case "CntxDEVEXDBDMyDashboads":
                            string whereClause = _dataManager.ComposeWhereClause(cls, false, null); //Ejecuta la consulta con el filtro apropiado
                            AlfaRefImageArray images1 = CreateDashBoardImages(whereClause); //Se extraen los nombres de la BBDD
                            CreateDashboardNodes(images1, aNode); //Se generan los nodos a partir de los nombres
                            break;

                        case "CntxDEVEXDBDManagedDashboards":
                            string whereClause2 = _dataManager.ComposeWhereClause(cls, false, null); //Ejecuta la consulta con el filtro apropiado
                            AlfaRefImageArray images2 = CreateDashBoardImages(whereClause2); //Se extraen los nombres de la BBDD
                            CreateDashboardNodes(images2, aNode); //Se generan los nodos a partir de los nombres
                            break;

                        case "CntxDEVEXDBDSharedDashboards":
                            CreateFolderNode("CntxDEVEXDBDSharedByUser", SolTr.Translate("Analytics Dashboards Shared with Me"), aNode);
                            CreateFolderNode("CntxDEVEXDBDSharedByUserGroup", SolTr.Translate("Analytics Dashboards Shared with My User Groups"), aNode);
                            CreateFolderNode("CntxDEVEXDBDSharedByProfile", SolTr.Translate("Analytics Dashboards Shared with My User Profile"), aNode);
                            break;

                        case "CntxDEVEXDBDSharedByUser":
                            // For the shared cases the listener reference (person, profile or
                            // group) goes into the where clause; the own and managed cases pass
                            // null.
                            var images3 = GetSharedDashboards(cls, PersonManager.GetCurrentPerson(Cntx));
                            CreateDashboardNodes(images3, aNode);
                            break;

                        case "CntxDEVEXDBDSharedByProfile":
                            var images4 = GetSharedDashboards(cls, Cntx.GetCurrentUserProfile()); //eg: ITPlan.Profile
                            CreateDashboardNodes(images4, aNode);
                            break;

                        case "CntxDEVEXDBDSharedByUserGroup":
                            CreateUserGroupNodes(aNode);
                            break;

                        case "UserGroup":
                            AlfaReference groupRef = aNode.Reference;
                            AlfaRefImageArray images = GetSharedDashboards(cls, groupRef);
                            CreateDashboardNodes(images, aNode);
                            // Dashboards shared with the group come first, then its sub-groups,
                            // each block sorted separately.
                            CreateUserGroupNodes(aNode);
                            break;
                    }
                }
            }
            catch (System.Exception e)
            {
                anExplorer.ErrorState.Set(e, AppError.Error);
            }
        }

        #region Nodes Creation
        private void CreateFolderNode(string aClassName, string aCaption, IAlfaExplNode aNode)
        {
            var cls = Cntx.FindClassByName(aClassName);
            // An unknown context class skips that folder instead of failing the whole expansion.
            if (cls == null) return;
            var rim = new AlfaRefImage(new AlfaReference(cls.Id, -1), aCaption);
            var nd = aNode.CreateNode(rim);
            nd.Picture = "Category";
            nd.CanHaveNodes = true;
        }

        private void CreateDashboardNodes(AlfaRefImageArray anImages, IAlfaExplNode aNode)
        {
            CreateDashboardNodes(anImages.Cast<AlfaRefImage>(), aNode);
        }

        private void CreateDashboardNodes(IEnumerable<AlfaRefImage> anImages, IAlfaExplNode aNode)
        {
            // Nodes are created in the order given by DEVEXDBD_DataManager.ImageComparerByImage
            // rather than in query order, and each one is a leaf.
            foreach (var rim in anImages.OrderBy(img => img, DEVEXDBD_DataManager.ImageComparerByImage))
            {
                aNode.CreateNode(rim).CanHaveNodes = false;
            }
        }

        private void CreateUserGroupNodes(IAlfaExplNode aNode)
        {
            var ugnDict = _dataManager.UserGroupNodes;
            // Under a UserGroup node the root is that group's dictionary entry, and under the
            // shared-by-group folder it is null. Matching entries by parent therefore yields the
            // top-level groups in the folder and the direct sub-groups under a group.
            var rootNode = aNode.Reference.ClassId == Cntx.GetClassId("UserGroup") ? ugnDict[aNode.Reference] : null;
            var imgs = ugnDict.Values.Where(ugn => ugn.parent == rootNode).Select(ugn => ugn.image);
            foreach (var rim in imgs.OrderBy(img => img, DEVEXDBD_DataManager.ImageComparerByImage))
            {
                var uitem = aNode.CreateNode(rim);
                uitem.CanHaveNodes = true;
            }
        }

        private AlfaRefImageArray CreateDashBoardImages(string aWhereClause)
        {
            // Returns one reference image per DevExpressDashboard row that matches the clause,
            // captioned by Name.
            AlfaSql q = new AlfaSql("DevExpressDashboard", "Name", "Name");
            q.Where = aWhereClause;
            return Cntx.GetDataSet(q).GetRefImages();
        }

        private AlfaRefImageArray GetSharedDashboards(string aContextClassName, AlfaReference aListenerRef)
        {
            var whereClause = _dataManager.ComposeWhereClause(aContextClassName, false, aListenerRef); //Ejecuta la consulta con el filtro apropiado
            var images = CreateDashBoardImages(whereClause);
            return images;
        }
        #endregion //Nodes Creation
    }
}
