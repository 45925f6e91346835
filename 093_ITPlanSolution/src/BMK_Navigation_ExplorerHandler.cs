/*
 * Builds the current user's whole bookmark folder tree in one pass and expands it down to the
 * folder stored as selected. On the first request it loads all folders through BookmarkExplorer
 * and adds each root with all of its descendants as already-built nodes. It then reads
 * SelectedFolder from a CntxBookmark instance, or from a temporary one filled with settings, and
 * walks the new nodes down to that folder. The bInit flag turns later requests into no-ops.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class BMK_Navigation_ExplorerHandler : AlfaExecutable
    {
    	private bool bInit = true;
    	
        public BMK_Navigation_ExplorerHandler()
        {
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            
            try 
            {
                // The flag is cleared before building, so a repeated call adds nothing, even when
                // the build below threw.
                if (bInit) {
                	bInit = false;
                	BookmarkExplorer bmfExpl = new BookmarkExplorer(Cntx);
                	bmfExpl.Init();
                	for (int i = 0; i < bmfExpl.Roots.Count; i++)
                		CreateSubNodes(aNode, (BookmarkFolder) bmfExpl.Roots[i]);
                	
                	AlfaReference userFolderRef = GetUserFolder();
                	if (!userFolderRef.IsEmpty) {
                		BookmarkFolder bmf = bmfExpl.FindFolderByReference(userFolderRef);
                		if (bmf != null)
                			SelectFolder(anExplorer, (AlfaExplNode) aNode, bmf);
                	}
                }
            }
            catch (Exception ex)  {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Recursively mirrors a folder and its subfolders as nodes, marking each as built because
        /// its children are created right here. CanHaveNodes is true only for folders with
        /// subfolders.
        /// </summary>
        private void CreateSubNodes(IAlfaExplNode aNode, BookmarkFolder aFolder) {
        	AlfaExplNode node = (AlfaExplNode) aNode.CreateNode(new AlfaRefImage(aFolder.reference, aFolder.name));
        	node.CanHaveNodes = aFolder.children.Count > 0;
        	node.Picture = "BookmarkFolder";
        	node.IsBuild = true;
        	
        	for (int i = 0; i < aFolder.children.Count; i++) {
        		CreateSubNodes(node, (BookmarkFolder) aFolder.children[i]);
        	}
        }
        
        public AlfaReference GetUserFolder() {
        	try {
	        	AlfaClass cs = Cntx.ModelSource.FindClassByName("CntxBookmark");
	        	if (cs == null)
	        		return AlfaReference.Empty;
	        	
	        	AlfaContextInstancesManager cm = new AlfaContextInstancesManager(Cntx.ModelSource);
	        	AlfaInstArray insts = new AlfaInstArray();
				Cntx.ModelSource.GetClassInstances(cs, insts);
				AlfaInstance bmkInst = null;
				if (insts.Count == 0) {
					bmkInst = Cntx.ModelSource.CreateTmpInstance(cs);
					cm.GetSettings(bmkInst);
				    
				}
				else {
					bmkInst = insts[0];
				}
				return Cntx.GetRefValue(bmkInst, "SelectedFolder");
        	}
            catch {
               	return AlfaReference.Empty;
            }
        }
        
        /// <summary>
        /// Walks down from the start node: at each level it picks the child whose reference is the
        /// target folder or one of its ancestors, expands it and descends. The walk stops when no
        /// child matches. For C under B under A, parentRefs is C, B, A, so A, then B, then C are
        /// expanded and C is selected.
        /// </summary>
        private void SelectFolder(IAlfaExplorer anExplorer, AlfaExplNode aNode, BookmarkFolder bmf) {
        	AlfaRefArray parentRefs = new AlfaRefArray();
        	bmf.GetAllParentRefs(parentRefs);
        	// Starts as the start node, so if no child matches, the start node itself is selected.
        	AlfaExplNode selNode = aNode;
        	
        	while (aNode != null) {
        		AlfaExplNodeArray nodes = aNode.Nodes;
        		aNode = null;
        		for (int i = 0; i < nodes.Count; i++) {
        			AlfaReference nodeRef = nodes[i].Reference;
        			if (parentRefs.Contains(nodeRef)) {
        				aNode = nodes[i];
        				aNode.IsExpanded = true;
        				selNode = aNode;
        				break;
        			}
        		}
        	}
        	
        	if (selNode != null)
        		((AlfaExplorer) anExplorer).SelectedNode = selNode;
        }
    }
}
