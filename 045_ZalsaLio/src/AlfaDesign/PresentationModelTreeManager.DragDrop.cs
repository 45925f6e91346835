/*
 * Handles drag-and-drop, double-click and context-menu commands for the presentation design tree.
 * OnDragOver looks at the tag types of the dragged and target nodes and at the held keys, then
 * sets the effect the cursor shows. OnDragDrop reads that effect and edits the underlying
 * definitions: wizard steps, view entries, workspaces, explorer nodes and explorers. For each
 * change it calls SetChanges on every definition it touches and rebuilds the affected subtree
 * between BeginUpdate and EndUpdate. Dropped files go to MergeFromFiles. The editor openers first
 * search the designer's open documents by Tag and reuse a match before creating a new editor.
 */
#region


using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using BellaTra;
using Microsoft.Extensions.DependencyInjection;
using MessageBox = System.Windows.Forms.MessageBox;
using File = System.IO.File;
#endregion


namespace AlfaDesign
{
  /// <summary>
  /// Manager for PresentationModel (MS=MasterSolution).
  /// </summary>
  public partial class PresentationModelTreeManager: DesignTreeManager
  {
    
    /// <summary>
    /// Returns true when a node or file drop was taken, even if nothing changed, and false for
    /// other data formats or unusable nodes. Branches are tried by source tag first, then by
    /// destination tag. A wizard step dropped on something that is neither a wizard nor a step
    /// falls through to the later checks.
    /// </summary>
    public override bool OnDragDrop(TreeNode destNode, object sender, DragEventArgs e) {
      AlfaViewManager vm = VM;
      if(e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false)) {
        // Move view from workspace to another or copy or add refferent view
        TreeNode sourceNode = (TreeNode)e.Data.GetData(typeof(TreeNode));
        if(sourceNode == null) {
          return false;
        }
        // Destination nodes tagged with a string (grouping folders) or with nothing cannot receive
        // a drop.
        if(destNode.Tag == null || destNode.Tag is string || sourceNode == null) {
          return false;
        }
        if(sourceNode.Tag is AlfaWizardStep) {
          if(sourceNode == destNode) {
            return true;
          }
          // The wizard node is the one whose Tag is the owning AlfaWizardDef. That wizard, not the
          // step, is what SetChanges marks and RescanWizardNode rebuilds.
          TreeNode wizNode1 = GetWizardNode(sourceNode);
          AlfaWizardDef sourceWizDef = (AlfaWizardDef)wizNode1.Tag;
          AlfaWizardStep sourceStepDef = (AlfaWizardStep)sourceNode.Tag;
          if(destNode.Tag is AlfaWizardDef) {
            AlfaWizardDef destWizDef = (AlfaWizardDef)destNode.Tag;
            // If the step is already a direct step of the target wizard, nothing changes, but the
            // drop still counts as handled.
            if(destWizDef.Steps.IndexOfObject(sourceStepDef) != -1) {
              return true;
            }
            // Only Copy and Move change anything here; any other effect returns true and leaves
            // the model as it was.
            if(e.Effect == DragDropEffects.Copy) {
              // The copy constructor clones the step, and GetUniqueStepName on the target wizard
              // gives it a name that does not clash with existing steps.
              AlfaWizardStep newStepDef = new AlfaWizardStep(sourceStepDef);
              newStepDef.Name = destWizDef.GetUniqueStepName();
              destWizDef.AddStep(newStepDef);
              SetChanges(destWizDef);
              BeginUpdate();
              RescanWizardNode(destNode);
              destNode.ExpandAll();
              EndUpdate();
              return true;
            } else if(e.Effect == DragDropEffects.Move) {
              // Move first detaches the step from whatever holds it, either the wizard itself or
              // an enclosing step, and then adds it to the target. Both wizards are marked and
              // both nodes rescanned because source and target may be different wizards.
              TreeNode sourceParentNode = sourceNode.Parent;
              if (sourceParentNode.Tag is AlfaWizardDef) {
                sourceWizDef.RemoveStep(sourceStepDef);
              }
              if (sourceParentNode.Tag is AlfaWizardStep) {
                AlfaWizardStep pStepDef = (AlfaWizardStep)sourceParentNode.Tag;
                pStepDef.RemoveStep(sourceStepDef);
              }
              destWizDef.AddStep(sourceStepDef);
              SetChanges(destWizDef);
              SetChanges(sourceWizDef);
              BeginUpdate();
              RescanWizardNode(wizNode1);
              RescanWizardNode(destNode);
              destNode.ExpandAll();
              EndUpdate();
              return true;
            } else {
              return true;
            }
          } else if (destNode.Tag is AlfaWizardStep) {
            // Dropping onto a step nests the dragged step beneath it. The target step's owning
            // wizard is found the same way and is used for naming and change tracking.
            TreeNode wizNode2 = GetWizardNode(destNode);
            AlfaWizardDef destWizDef = (AlfaWizardDef)wizNode2.Tag;
            AlfaWizardStep destStepDef = (AlfaWizardStep)destNode.Tag;
            if(destStepDef.Steps.IndexOfObject(sourceStepDef) != -1) {
              return true;
            }
            if(e.Effect == DragDropEffects.Copy) {
              AlfaWizardStep newStepDef = new AlfaWizardStep(sourceStepDef);
              // The name comes from the wizard rather than from the target step, so it stays
              // unique across the whole wizard, including nested levels.
              newStepDef.Name = destWizDef.GetUniqueStepName();
              destStepDef.AddStep(newStepDef);
              SetChanges(destWizDef);
              BeginUpdate();
              RescanWizardNode(wizNode2);
              wizNode2.ExpandAll();
              EndUpdate();
              return true;
            } else if(e.Effect == DragDropEffects.Move) {
              TreeNode sourceParentNode = sourceNode.Parent;
              if (sourceParentNode.Tag is AlfaWizardDef) {
                sourceWizDef.RemoveStep(sourceStepDef);
              }
              if (sourceParentNode.Tag is AlfaWizardStep) {
                AlfaWizardStep pStepDef = (AlfaWizardStep)sourceParentNode.Tag;
                pStepDef.RemoveStep(sourceStepDef);
              }
              destStepDef.AddStep(sourceStepDef);
              SetChanges(destWizDef);
              SetChanges(sourceWizDef);
              BeginUpdate();
              // Both wizard nodes are rebuilt and expanded. When source and target share one
              // wizard, the same node is simply rescanned twice.
              RescanWizardNode(wizNode1);
              RescanWizardNode(wizNode2);
              wizNode2.ExpandAll();
              wizNode1.ExpandAll();
              EndUpdate();
              return true;
            } else {
              return true;
            }
          }
        }
        // A view entry is always duplicated, whatever the effect, because OnDragOver only ever
        // offers Copy for entries. The duplicate is appended to the target's own Entries, and a
        // node is created under the target. Targets matching none of the four kinds are ignored,
        // but the method still returns true.
        if(sourceNode.Tag is AlfaViewEntry) {
          // View description drag/drop:
          AlfaViewEntry sourceEntry = (AlfaViewEntry)sourceNode.Tag;
          AlfaViewEntry newEntry = new AlfaViewEntry(sourceEntry);
          if(destNode.Tag is AlfaObjectViewDef) {
            // Drop to view node:
            AlfaObjectViewDef destViewDef = (AlfaObjectViewDef)destNode.Tag;
            destViewDef.Entries.Add(newEntry);
            SetChanges(destViewDef);
            BeginUpdate();
            CreateViewEntryNode(destNode, newEntry, newEntry);
            EndUpdate();
          }
          else if(destNode.Tag is AlfaObjectCockpitDef) {
            // drop to cockpit node
            AlfaObjectCockpitDef destCockpitDef = (AlfaObjectCockpitDef)destNode.Tag;
            // Cockpit targets need the entry wrapped as an AlfaObjectCockpitViewEntry. The change
            // is recorded on the parent node's AlfaObjectViewDef, so the cockpit node must sit
            // directly under an object view node.
            newEntry=new AlfaObjectCockpitViewEntry(newEntry);
            destCockpitDef.Entries.Add(newEntry);
            SetChanges((AlfaObjectViewDef)destNode.Parent.Tag);
            BeginUpdate();
            CreateViewEntryNode(destNode, newEntry, newEntry);
            EndUpdate();
          }
          else if(IsViewEntryWorkspace(destNode) && !sourceEntry.IsWorkspace) {
            // workspace node
            AlfaWorkSpaceDef destWspDef = GetWorkspace(destNode);
            if(destWspDef != null) {
              destWspDef.Entries.Add(newEntry);
              SetChanges(destWspDef);
              BeginUpdate();
              CreateViewEntryNode(destNode, newEntry, newEntry);
              EndUpdate();
            }
          }
          else if(destNode.Tag is AlfaExplNodeDef && sourceEntry.IsWorkspace) {
            // Drop to explorer node with class specified
            AlfaExplNodeDef destExprNodeDef = (AlfaExplNodeDef)destNode.Tag;
            destExprNodeDef.Entries.Add(newEntry);
            SetChanges(destExprNodeDef.Explorer);
            BeginUpdate();
            CreateViewEntryNode(destNode, newEntry, newEntry);
            EndUpdate();
          }
          return true;
        }
        //  Drag/Drop view definition objects drag/drop:
        AlfaWorkSpaceDef wspDef = this.GetWorkspace(destNode);
        AlfaViewDef viewDef = GetGraphicView(sourceNode);
        if(wspDef != null && viewDef != null) {
          if(e.Effect == DragDropEffects.Move) {
            // Move view from workspace to other
            wspDef.Entries.Adjoin(AlfaViewEntry.Types.GraphicView, viewDef.Name);
            // Remove old entry
            AlfaWorkSpaceDef oldWsp = (AlfaWorkSpaceDef)sourceNode.Parent.Tag;
            oldWsp.Entries.Remove(viewDef.Name);
            SetChanges(oldWsp);
          }
          if(e.Effect == DragDropEffects.Copy) {
            // Add new entry and copy view
            AlfaViewDef copyView = vm.CopyView(viewDef);
            wspDef.Entries.Adjoin(AlfaViewEntry.Types.GraphicView, copyView.Name);
            viewDef = copyView;
          }
          if(e.Effect == DragDropEffects.Link) {
            // Add entry referent to the view
            wspDef.Entries.Adjoin(AlfaViewEntry.Types.GraphicView, viewDef.Name);
          }
          BeginUpdate();
          // All workspaces under the root are rebuilt, so the new selection is found again with
          // FindNode from the target rather than reusing sourceNode.
          this.RescanWorkSpaces(Nodes[0]);
          // Set selection to the destination node
          TreeNode nsel = FindNode(destNode, viewDef);
          if (nsel != null) {
            SelectedNode = nsel;
            nsel.EnsureVisible();
          }
          EndUpdate();
          // Mark as changed:
          SetChanges(wspDef);
          return true;
        }
        // Explorer-node targets act only on dragged workspaces; any other source is consumed
        // without change. Move adds the reference to the target and removes it from the source
        // only when the source sits under another explorer node. In that case the explorer two
        // levels up is marked changed.
        if(destNode.Tag is AlfaExplNodeDef) {
          // Drag and drop but only workspaces
          if(sourceNode.Tag is AlfaWorkSpaceDef) {
            AlfaExplorerDef destOwnerExprDef = (AlfaExplorerDef)destNode.Parent.Tag;
            AlfaExplNodeDef destExprNodeDef = (AlfaExplNodeDef)destNode.Tag;
            AlfaWorkSpaceDef wsp = (AlfaWorkSpaceDef)sourceNode.Tag;
            if(e.Effect == DragDropEffects.Move) {
              //-- Move
              destExprNodeDef.Entries.Adjoin(AlfaViewEntry.Types.Wsp, wsp.Name);
              // Rescan nodes
              RescanExplorerClassNode(destNode);
              if(sourceNode.Parent.Tag is AlfaExplNodeDef) {
                ((AlfaExplNodeDef)sourceNode.Parent.Tag).Entries.Remove(AlfaViewEntry.Types.Wsp, wsp.Name);
                AlfaExplorerDef explDef = (AlfaExplorerDef)sourceNode.Parent.Parent.Tag;
                SetChanges(explDef);
                RescanExplorerClassNode(sourceNode.Parent);
              }
            }
            if(e.Effect == DragDropEffects.Copy) {
              //-- Copy
              AlfaWorkSpaceDef newWsp = vm.CopyWorkSpace(wsp);
              destExprNodeDef.Entries.Adjoin(AlfaViewEntry.Types.Wsp, newWsp.Name);
              SetChanges(newWsp);
              RescanExplorerClassNode(destNode);
            }
            if(e.Effect == DragDropEffects.Link) {
              //-- Link
              destExprNodeDef.Entries.Adjoin(AlfaViewEntry.Types.Wsp, wsp.Name);
              // Rescan nodes
              RescanExplorerClassNode(destNode);
            }
            // The explorer owning the target node (its parent's tag) is marked changed for every
            // effect.
            SetChanges(destOwnerExprDef);
          }
          return true;
        }
        if(destNode.Tag is AlfaExplorerDef) {
          // Drag and drop explorer's in item of explorer list
          if(sourceNode.Tag is AlfaExplNodeDef) {
            AlfaExplorerDef destExpl = (AlfaExplorerDef)destNode.Tag;
            AlfaExplorerDef sourceExpl = (AlfaExplorerDef)sourceNode.Parent.Tag;
            AlfaExplNodeDef srcExpt = (AlfaExplNodeDef)sourceNode.Tag;
            AlfaExplNodeDef newExplNode = new AlfaExplNodeDef(srcExpt);
            newExplNode.Explorer = destExpl;
            if(e.Effect == DragDropEffects.Move) {
              //Move
              ((ArrayList)destExpl.Nodes).Add(newExplNode);
              ((ArrayList)sourceExpl.Nodes).Remove(srcExpt);
            }
            else
              ((ArrayList)destExpl.Nodes).Add(newExplNode);
            // Set selection to the new node:
            TreeNode parentTreeNode = destNode.Parent;
            BeginUpdate();
            this.RescanExplorers(this.Nodes[0], destExpl);
            // The source explorer is rebuilt only when it differs from the target, which avoids
            // rebuilding the same subtree twice.
            if(destExpl != sourceExpl)
              this.RescanExplorers(this.Nodes[0], sourceExpl);
            TreeNode nsel = FindNode(parentTreeNode, newExplNode);
            if (nsel != null) {
              SelectedNode = nsel;
              nsel.EnsureVisible();
            }
            EndUpdate();
            SetChanges(destExpl);
          }
          return true;
        }
        // Object-view targets run two independent checks, one for a workspace and one for a
        // graphic view reached from the source node. If both resolve, both kinds of entry are
        // added.
        if(destNode.Tag is AlfaObjectViewDef) {
          AlfaObjectViewDef destViewDef = (AlfaObjectViewDef)destNode.Tag;
          // Drag and drop view in view
          AlfaWorkSpaceDef wsp = this.GetWorkspace(sourceNode);
          if(wsp != null) {
            if(e.Effect == DragDropEffects.Move) {
              // Add dragged object to destination vie area: 
              destViewDef.Entries.Adjoin(AlfaViewEntry.Types.Wsp, wsp.Name);
              SetChanges(destViewDef);
              // Make parent view has reference and not referent:
              if(sourceNode.Parent.Tag is AlfaObjectViewDef) {
                AlfaObjectViewDef parentViewDef = (AlfaObjectViewDef)sourceNode.Parent.Tag;
                parentViewDef.Entries.Remove(AlfaViewEntry.Types.Wsp, wsp.Name);
                SetChanges(parentViewDef);
                RescanContentAreaNode(sourceNode.Parent, null);
              }
              RescanContentAreaNode(destNode, destViewDef);
            }
            if(e.Effect == DragDropEffects.Copy) {
              // Copy adds an entry for a duplicated workspace, so both the view and the new
              // workspace are marked changed.
              AlfaWorkSpaceDef newWsp = vm.CopyWorkSpace(wsp);
              destViewDef.Entries.Adjoin(AlfaViewEntry.Types.Wsp, newWsp.Name);
              SetChanges(destViewDef);
              SetChanges(newWsp);
              RescanContentAreaNode(destNode, destViewDef);
            }
            if(e.Effect == DragDropEffects.Link) {
              destViewDef.Entries.Adjoin(AlfaViewEntry.Types.Wsp, wsp.Name);
              SetChanges(destViewDef);
              RescanContentAreaNode(destNode, destViewDef);
            }
          }
          viewDef = this.GetGraphicView(sourceNode);
          if(viewDef != null) {
            // Graphic views follow the same Move/Copy/Link pattern as workspaces, keyed by
            // AlfaViewEntry.Types.GraphicView instead of Wsp.
            if(e.Effect == DragDropEffects.Move) {
              destViewDef.Entries.Adjoin(AlfaViewEntry.Types.GraphicView, viewDef.Name);
              SetChanges(destViewDef);
              if(sourceNode.Parent.Tag is AlfaObjectViewDef) {
                AlfaObjectViewDef part = (AlfaObjectViewDef)sourceNode.Parent.Tag;
                part.Entries.Remove(AlfaViewEntry.Types.GraphicView, viewDef.Name);
                SetChanges(part);
                RescanContentAreaNode(sourceNode.Parent, null);
              }
              RescanContentAreaNode(destNode, destViewDef);
            }
            if(e.Effect == DragDropEffects.Copy) {
              AlfaViewDef view = vm.CopyView(viewDef);
              destViewDef.Entries.Adjoin(AlfaViewEntry.Types.GraphicView, view.Name);
              SetChanges(destViewDef);
              SetChanges(view);
              RescanContentAreaNode(destNode, destViewDef);
            }
            if(e.Effect == DragDropEffects.Link) {
              destViewDef.Entries.Adjoin(AlfaViewEntry.Types.GraphicView, viewDef.Name);
              SetChanges(destViewDef);
              RescanContentAreaNode(destNode, destViewDef);
            }
          }
          return true;
        }
        // Applications store explorer references as names. Move and Link add the name, Move also
        // removes it from the source application, and Copy adds the new explorer's name. exprDef
        // is then switched to the copy so the copy gets selected.
        if(destNode.Tag is AlfaAppDef) {
          // Drop to application object explorers 
          if(sourceNode.Tag is AlfaExplorerDef) {
            AlfaAppDef destAppDef = (AlfaAppDef)destNode.Tag;
            AlfaAppDef sourceAppDef = (AlfaAppDef)sourceNode.Parent.Tag;
            AlfaExplorerDef exprDef = (AlfaExplorerDef)sourceNode.Tag;
            if(e.Effect == DragDropEffects.Move) {
              // Move
              destAppDef.Explorers.Add(exprDef.Name);
              sourceAppDef.Explorers.Remove(exprDef.Name);
            }
            if(e.Effect == DragDropEffects.Link)
              // Link
              destAppDef.Explorers.Add(exprDef.Name);
            if(e.Effect == DragDropEffects.Copy) {
              // Copy
              AlfaExplorerDef newExpr = vm.CopyExplorer(exprDef);
              destAppDef.Explorers.Add(newExpr.Name);
              exprDef = newExpr;
            }
            BeginUpdate();
            // Errors from rebuilding the applications subtree are written to the console and
            // swallowed, so selection, EndUpdate and SetChanges still run.
            try {
              this.RescanApplications(Nodes[0]);
            } catch(Exception err) {
              Console.WriteLine(err.Message);
            }
            // Set selection to the new node:
            TreeNode nsel = FindNode(destNode, exprDef);
            if (nsel != null) {
              SelectedNode = nsel;
              nsel.EnsureVisible();
            }
            EndUpdate();
            SetChanges(destAppDef);
          }
          return true;
        }
        return true;
      } else if(e.Data.GetDataPresent(DataFormats.FileDrop)) {
        // For file drops the effect is forced to Copy, and the dropped paths are wrapped in an
        // AlfaStrArray for MergeFromFiles.
        e.Effect = DragDropEffects.Copy;
        AlfaStrArray sources = new AlfaStrArray((string[])e.Data.GetData(DataFormats.FileDrop));
        this.MergeFromFiles(sources);
        return true;
      }
      return false;
    }



    /// <summary>
    /// The effect starts as None, so any combination not matched below shows the no-drop cursor.
    /// The method returns true for file and node data and false for other formats or a node without
    /// a usable tag.
    /// </summary>
    public override bool OnDragOver(TreeNode destNode, object sender, DragEventArgs e) {
      //Make it ready to be a drop area
      e.Effect = DragDropEffects.None;
      if(e.Data.GetDataPresent(DataFormats.FileDrop)) {
        // Files are only offered Copy over the node tagged with the string "Applications"; every
        // other target keeps None.
        if(destNode.Tag is string && (string)destNode.Tag == "Applications")
          e.Effect = DragDropEffects.Copy;
        return true;
      } else if(e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false)) {
        //Get the dragged node
        TreeNode source = (TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode");
        try {
          // If the data yields no node, reading Tag throws. The catch logs the message and refuses
          // the drag.
          if(source.Tag == null || source.Tag is String)
            return false;
        } catch(Exception ex) {
          Console.WriteLine(ex.Message);
          return false;
        }
        // Entries are offered Copy only when the target is one of the four kinds OnDragDrop
        // handles and its Entries do not already contain this entry.
        if(source.Tag is AlfaViewEntry) {
          AlfaViewEntry viewEntry = (AlfaViewEntry)source.Tag;
          bool allow = false;
          if(destNode.Tag is AlfaObjectViewDef)
            allow = !((AlfaObjectViewDef)destNode.Tag).Entries.Contains(viewEntry);
          else if(destNode.Tag is AlfaObjectCockpitDef)
            allow = !((AlfaObjectCockpitDef)destNode.Tag).Entries.Contains(viewEntry);
          else if(this.IsViewEntryWorkspace(destNode) && !viewEntry.IsWorkspace) {
            AlfaWorkSpaceDef wsp = GetWorkspace(destNode);
            if(wsp != null)
              allow = !wsp.Entries.Contains(viewEntry);
          } else if(destNode.Tag is AlfaExplNodeDef && viewEntry.IsWorkspace)
            allow = !((AlfaExplNodeDef)destNode.Tag).Entries.Contains(viewEntry);
          if(allow)
            //Show copy cursor
            e.Effect = DragDropEffects.Copy;
          return true;
        }
        if(source.Tag is AlfaExplorerDef && destNode.Tag is AlfaAppDef) {
          // Make it ready to be a drop area
          AlfaAppDef destApp = (AlfaAppDef)destNode.Tag;
          // Only explorer-based applications accept explorers. The source node's Text is used as
          // the explorer name for the lookup. Example: CTRL+SHIFT with the name absent gives Link;
          // CTRL alone gives Copy even if the name is present; no keys with the name absent gives
          // Move; no keys with the name present stays None.
          if (destApp.AppType != AlfaAppType.ExplorerBased) {
            return true;
          }
          if((e.KeyState & 8) > 0) {
            //copy: CTRL is down
            if((e.KeyState & 4) > 0) {
              //link: SHIFT is down
              if(destApp.Explorers.IndexOf(source.Text) == -1)
                e.Effect = DragDropEffects.Link;
            } else
              e.Effect = DragDropEffects.Copy;
          } else if(destApp.Explorers.IndexOf(source.Text) == -1)
            e.Effect = DragDropEffects.Move;
          return true;
        }
        if(source.Tag is AlfaExplNodeDef && destNode.Tag is AlfaExplorerDef) {
          // Check if exist in destex
          AlfaExplNodeDef alfaExplNodeDef = (AlfaExplNodeDef)source.Tag;
          // An explorer node is allowed only when the target explorer has no node with the same
          // class name and type. Otherwise control falls through to the final return and the
          // effect stays None.
          if(((AlfaExplorerDef)destNode.Tag).Nodes.FindByClassAndType(alfaExplNodeDef.ClassName, alfaExplNodeDef.Type) == null) {
            if((e.KeyState & 8) > 0)
              e.Effect = DragDropEffects.Copy;
            else
              e.Effect = DragDropEffects.Move;
            return true;
          }
        }
        // Steps may go onto a wizard or step that does not already list them directly, with CTRL
        // choosing Copy and no key choosing Move. A step dragged over its own node stays None.
        if(source.Tag is AlfaWizardStep) {
          AlfaWizardStep sourceStepDef = (AlfaWizardStep)source.Tag;
          if(destNode.Tag is AlfaWizardDef && ((AlfaWizardDef)destNode.Tag).Steps.IndexOfObject(sourceStepDef) == -1) {
            if((e.KeyState & 8) > 0)
              e.Effect = DragDropEffects.Copy;
            else
              e.Effect = DragDropEffects.Move;
            return true;
          } else if(destNode.Tag is AlfaWizardStep) {
            if(destNode == source) {
              return true;
            }
            if(((AlfaWizardStep)destNode.Tag).Steps.IndexOfObject(sourceStepDef) == -1) {
              if((e.KeyState & 8) > 0)
                e.Effect = DragDropEffects.Copy;
              else
                e.Effect = DragDropEffects.Move;
              return true;
            }
          }
        }
        return true;
      } else
        return false;
    }


    /// <summary>
    /// The checks run in order. Views that CanEditView accepts open in the view designer and stop
    /// there; XML objects open the XML editor; view schemes open the scheme designer.
    /// </summary>
    public override void OnDoubleClick(System.EventArgs e) {
      //If a node double clicked:
      if(SelectedNode == null || SelectedNode.Tag == null) {
        // No object double clicked
        return;
      }
      if(CanEditView(SelectedNode)) {
        AlfaViewDef viewDef = GetGraphicView(SelectedNode);
        OpenViewDesigner(viewDef);
        return;
      } else if(SelectedNode.Tag is AlfaXmlObject) {
        OpenXmlEditor((AlfaXmlObject)SelectedNode.Tag);
      }
      if(SelectedNode.Tag is AlfaViewScheme) {
        OpenViewSchemeDesigner((AlfaViewScheme)SelectedNode.Tag);
      }
    }


        /// <summary>
        /// The cast requires the selected node's tag to be an AlfaXmlObject.
        /// </summary>
        private void CmEditXml(AlfaUniEntry anEntry) {
      OpenXmlEditor((AlfaXmlObject)SelectedNode.Tag);
    }



    // --- XML ---------------------------------------------

    private void CmGenerateXsdFromXmlTemplate(AlfaUniEntry entry) {
      // Derives an XSD from the stored template and keeps it on the object, marking the object
      // changed. An empty template leaves any existing XSD untouched, and errors are shown in a
      // dialog over the tree.
      try {
        AlfaXmlObject xml = this.SelectedNode.Tag as AlfaXmlObject;
        if (xml == null) {
          return;
        }
        if (!string.IsNullOrEmpty(xml.XmlTemplate)) {
          xml.XmlXsd = QuanoLix.XmlSerializableUtils.GenerateXSDFromXml(xml.XmlTemplate);
          SetChanges(xml);
        }
      } catch (Exception e) {
        AlfaGui.ShowError(this.tree, e);
      }
    }

    /// <summary>
    /// In design light mode, private objects do not open. A null result from the general overload
    /// means an editor was already open and has just been selected, so the schema setup is skipped.
    /// A stored XSD is preferred; otherwise one is generated from the template on each open without
    /// being saved.
    /// </summary>
    public AlfaXmlEditor OpenXmlEditor(AlfaXmlObject anXmlObj) {
      if (IsDesignLightMode && anXmlObj.IsPrivate) {
        return null;
      }
      AlfaXmlEditor editor = OpenXmlEditor(anXmlObj, anXmlObj.Name, "XmlDef");
      if (editor == null) {
        return null;
      }
      if (!string.IsNullOrEmpty(anXmlObj.XmlXsd)) {
        editor.Xsd = anXmlObj.XmlXsd;
      } else if (!string.IsNullOrEmpty(anXmlObj.XmlTemplate)) {
        editor.Xsd = QuanoLix.XmlSerializableUtils.GenerateXSDFromXml(anXmlObj.XmlTemplate);
      }
      editor.XmlTemplate = anXmlObj.XmlTemplate;
      return editor;
    }


    /// <summary>
    /// Open editors are matched by reference equality of Tag to the object. A match is selected and
    /// null is returned, so callers must read null as "already open". Otherwise a new editor is
    /// created, tagged with the object for future lookups, named and registered with the design
    /// manager.
    /// </summary>
    public AlfaXmlEditor OpenXmlEditor(object anObj, string aName, string aGetterSetter) {
      // Find opened:
      for(int i = 0; i < designManager.Documents.Count; i++) {
        Control doc = (Control)designManager.Documents[i];
        if(doc is AlfaXmlEditor && doc.Tag == anObj) {
          designManager.SelectDocument(doc);
          return null;
        }
      }
      // opened not yet:
      AlfaXmlEditor editor = new AlfaXmlEditor(designManager, anObj, aGetterSetter);
      editor.BaseObject = new DesignObjectInfo(aName, anObj.GetType());
      editor.Tag = anObj;
      editor.Name = aName;
      designManager.AddDocument(editor);
      return editor;
    }

    /// <summary>
    /// XmlDef is parsed first only to check its syntax. A parse failure is logged and rethrown as
    /// an AlfaSolutionException carrying the object's name, and the outer catch then shows it.
    /// </summary>
    private void CmApplyServerVars(AlfaUniEntry anEntry) {
      try {
        AlfaXmlObject xml = SelectedNode.Tag as AlfaXmlObject;
        XmlDocument dXml = new XmlDocument();
        try {
          dXml.LoadXml(xml.XmlDef);
        } catch (Exception e) {
          LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
          throw new AlfaSolutionException(AlfaCore.Tr.Translate("XML object '" + xml.Name + "' does not have a correct syntax."));
        }

        string sXML = xml.XmlDef;
        List<string> appliedVars = new List<string>();
        List<string> missingVars = new List<string>();
        List<string> errVars = new List<string>();
        // The three lists passed in are joined with commas into a report, followed by the returned
        // XML. The result is only displayed; xml.XmlDef is not reassigned here.
        sXML = MS.ApplyServerVarsToXml(sXML, appliedVars, missingVars, errVars, false);
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("Applied Variables");
        sb.AppendLine(appliedVars.ToCommaString());
        sb.AppendLine("======================");
        sb.AppendLine("Missing Variables");
        sb.AppendLine(missingVars.ToCommaString());
        sb.AppendLine("======================");
        sb.AppendLine("Errors in Variables");
        sb.AppendLine(errVars.ToCommaString());
        sb.AppendLine("======================");
        sb.AppendLine(sXML);
        string s1 = sb.ToString();
        AlfaGui.ShowText("Apply server variables", ref s1, false);
      } catch (Exception e) {
        AlfaGui.ShowError(this.tree, e);
      }
    }

    
    private void CmOpenViewSchemeDesigner(AlfaUniEntry anEntry) {
      AlfaViewScheme viewScheme = (AlfaViewScheme)SelectedNode.Tag;
      OpenViewSchemeDesigner(viewScheme);
    }
    /// <summary>
    /// Uses the same reuse pattern as OpenXmlEditor. Private schemes are skipped in light mode, an
    /// open ViewSchemeDesigner tagged with the same scheme is selected, and otherwise a new
    /// designer is created, tagged, named and registered.
    /// </summary>
    public void OpenViewSchemeDesigner(AlfaViewScheme vs) {
      if (IsDesignLightMode && vs.IsPrivate) {
        return;
      }
      // Find opened:
      for(int i = 0; i < designManager.Documents.Count; i++) {
        Control doc = (Control)designManager.Documents[i];
        if(doc is ViewSchemeDesigner && doc.Tag == (object)vs) {
          designManager.SelectDocument(doc);
          return;
        }
      }
      // opened not yet:
      ViewSchemeDesigner d = new ViewSchemeDesigner(designManager, vs);
      d.BaseObject = new DesignObjectInfo(vs);
      d.Tag = vs;
      d.Name = vs.Name;
      designManager.AddDocument(d);
    }

    /// <summary>
    /// Builds the query from the definition type, name and current user name. Example: type T, name
    /// N, user U gives "?Design_StartAssistant=T|N&amp;UserName=U". Nodes whose tag does not
    /// implement IDefAttributes are ignored, and errors are shown in a dialog.
    /// </summary>
    private void CmStartAssistant(AlfaUniEntry entry) {
      try {
        IDefAttributes def = this.SelectedNode.Tag as IDefAttributes;
        if (def != null) {
          string type = DefTypes.GetDefType(def);
          string paramStr = type + "|" + def.Name + "&UserName=" + this.ms.User.Name;
          this.designManager.OpenWebAppDesignPage("?Design_StartAssistant=" + paramStr);
        }
      } catch (Exception e) {
        AlfaGui.ShowError(this.tree, e);
      }
    }

    /// <summary>
    /// The cast requires the selected node's tag to be an AlfaXmlObject, which is then passed to
    /// OpenXmlTemplateEditor.
    /// </summary>
    private void CmEditXmlTemplate(AlfaUniEntry anEntry) {
      OpenXmlTemplateEditor((AlfaXmlObject)SelectedNode.Tag);
    }


  }
}
