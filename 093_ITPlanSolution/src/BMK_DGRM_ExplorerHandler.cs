/*
 * Lists, under the explorer root, the bookmark diagrams the current person may see, and selects
 * one of them. A diagram qualifies when the person is its owner or a viewer, when the user's
 * current profile is in its Profiles, or when any of the user's groups is in its UserGroups. The
 * diagram to select comes from the SelectedDiagram value of the first CntxBookmark instance. When
 * no such instance exists, a temporary one is filled through GetSettings. Listing errors go to the
 * explorer's error state, while GetUserDiagram absorbs its own errors.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class BMK_DGRM_ExplorerHandler : AlfaExecutable
    {
    	private bool bInit = true;
    	
        public BMK_DGRM_ExplorerHandler()
        {
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            
            try 
            {
                AlfaReference curr = PersonManager.GetCurrentPerson(Cntx);
                // Without a current person no query is built and no nodes are added.
                if(curr.IsEmpty) {
                	return;
                }
                
                AlfaRefArray groups = Cntx.ModelSource.RightsManager.UserGroups;

                AlfaReference profile = AlfaReference.Empty;
                if (Cntx.ModelSource.User != null && Cntx.ModelSource.User.CurrentProfile != null)
                    profile = Cntx.ModelSource.User.CurrentProfile.Reference;
                
                AlfaReference selDgrmRef = AlfaReference.Empty;
                if (bInit) {
                   selDgrmRef = GetUserDiagram();
                }
                
				if (aNode.Level == 0) {
				     AlfaSql sql = new AlfaSql("BookmarkDiagram", "NAME", "NAME");
				     // The OR group opens here and closes after the Viewers term. The profile and
				     // group terms are added only when there is something to match, so the
				     // smallest filter is Owner or Viewers.
				     sql.Where = "(OR Owner Contains " + curr.ToSqlString();
				     if (!profile.IsEmpty)
				        sql.Where += " Profiles Contains " + profile.ToSqlString();
				     if (groups.Count > 0)
				        sql.Where += " UserGroups ContainsOR " + groups.ToSqlString();
				     sql.Where += " Viewers Contains " + curr.ToSqlString() + ")";
				     AlfaDataSet ds = Cntx.GetDataSet(sql);

				     for (int i = 0; i < ds.Count; i++) {
				         AlfaRefImage img = ds.GetRefImage(i, " ");
				         // Diagram nodes are leaves; the one whose reference equals the stored
				         // diagram becomes the explorer's selected node.
				         IAlfaExplNode node = aNode.CreateNode(img, ds[i].Stereotype);
				         node.CanHaveNodes = false;
				         if (img.Reference.Equals(selDgrmRef))
                            ((AlfaExplorer) anExplorer).SelectedNode = (AlfaExplNode) node;
				     }
				}
            }
            catch (Exception ex)  {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }
        
        /// <summary>
        /// Returns Empty when the CntxBookmark class is missing or any step throws; the caller only
        /// compares the result with node references.
        /// </summary>
        public AlfaReference GetUserDiagram() {
        	try {
	        	AlfaClass cs = Cntx.ModelSource.FindClassByName("CntxBookmark");
	        	if (cs == null)
	        		return AlfaReference.Empty;
	        	
	        	AlfaContextInstancesManager cm = new AlfaContextInstancesManager(Cntx.ModelSource);
	        	AlfaInstArray insts = new AlfaInstArray();
				Cntx.ModelSource.GetClassInstances(cs, insts);
				AlfaInstance bmkInst = null;
				// With no existing instance, a temporary one is created and filled by the context
				// instances manager, so SelectedDiagram can still be read.
				if (insts.Count == 0) {
					bmkInst = Cntx.ModelSource.CreateTmpInstance(cs);
					cm.GetSettings(bmkInst);
				}
				else {
					bmkInst = insts[0];
				}
				return Cntx.GetRefValue(bmkInst, "SelectedDiagram");
        	}
            catch {
               	return AlfaReference.Empty;
            }
        }
    }
}
