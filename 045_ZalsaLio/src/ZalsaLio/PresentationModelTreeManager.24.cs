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
using TorlafenCore;
using ZendeLin;
using BellaTra;
using DevExpress.Utils.About;
using FileDialogLib;
using FlexCel.Mime;
using Microsoft.Extensions.DependencyInjection;
using MessageBox = System.Windows.Forms.MessageBox;
using File = System.IO.File;
using ZalsaLio.MMDesigners.DataSourceModelDesigners;
using ZalsaLio.MMDesigners.QueryDesigners;
using ZalsaLio.MMDesigners.UIThemeDesigners;
#endregion


namespace ZalsaLio
{
  /// <summary>
  /// Manager for PresentationModel (MS=MasterSolution).
  /// </summary>
  public partial class PresentationModelTreeManager: DesignTreeManager
  {
    
    /// <summary>
    /// Handles a drop on destNode and returns true when the drop was handled. Dragged tree nodes
    /// are moved, copied or linked, depending on e.Effect. Dropped files are merged into the model.
    /// It returns false only when the payload is neither kind or the source or destination carries
    /// no model object.
    /// </summary>
    public override bool OnDragDrop(TreeNode destNode, object sender, DragEventArgs e) {
      TorlafenViewManager vm = VM;
      if(e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false)) {
        // Move view from workspace to another or copy or add refferent view
        TreeNode sourceNode = (TreeNode)e.Data.GetData(typeof(TreeNode));
        if(sourceNode == null) {
          return false;
        }
        if(destNode.Tag == null || destNode.Tag is string || sourceNode == null) {
          return false;
        }
        if(sourceNode.Tag is TorlafenWizardStep) {
          if(sourceNode == destNode) {
            return true;
          }
          TreeNode wizNode1 = GetWizardNode(sourceNode);
          TorlafenWizardDef sourceWizDef = (TorlafenWizardDef)wizNode1.Tag;
          TorlafenWizardStep sourceStepDef = (TorlafenWizardStep)sourceNode.Tag;
          if(destNode.Tag is TorlafenWizardDef) {
            TorlafenWizardDef destWizDef = (TorlafenWizardDef)destNode.Tag;
            // The step is already a direct child of the destination wizard, so the drop does
            // nothing but still counts as handled.
            if(destWizDef.Steps.IndexOfObject(sourceStepDef) != -1) {
              return true;
            }
            if(e.Effect == DragDropEffects.Copy) {
              // A copy is a new step object built from the source, so later edits to one do not
              // change the other. It is renamed through the destination wizard so that the name
              // does not clash there.
              TorlafenWizardStep newStepDef = new TorlafenWizardStep(sourceStepDef);
              newStepDef.Name = destWizDef.GetUniqueStepName();
              destWizDef.AddStep(newStepDef);
              SetChanges(destWizDef);
              BeginUpdate();
              RescanWizardNode(destNode);
              destNode.ExpandAll();
              EndUpdate();
              return true;
            } else if(e.Effect == DragDropEffects.Move) {
              TreeNode sourceParentNode = sourceNode.Parent;
              // The step may sit directly under the wizard or be nested under another step, so it
              // is detached from whichever parent owns it. Without this the moved step would be
              // listed in both places.
              if (sourceParentNode.Tag is TorlafenWizardDef) {
                sourceWizDef.RemoveStep(sourceStepDef);
              }
              if (sourceParentNode.Tag is TorlafenWizardStep) {
                TorlafenWizardStep pStepDef = (TorlafenWizardStep)sourceParentNode.Tag;
                pStepDef.RemoveStep(sourceStepDef);
              }
              destWizDef.AddStep(sourceStepDef);
              SetChanges(destWizDef);
              SetChanges(sourceWizDef);
              BeginUpdate();
              // The source wizard is rescanned as well, because the step has left it. On a move
              // within the same wizard this node is the destination node too.
              RescanWizardNode(wizNode1);
              RescanWizardNode(destNode);
              destNode.ExpandAll();
              EndUpdate();
              return true;
            } else {
              return true;
            }
          } else if (destNode.Tag is TorlafenWizardStep) {
            TreeNode wizNode2 = GetWizardNode(destNode);
            TorlafenWizardDef destWizDef = (TorlafenWizardDef)wizNode2.Tag;
            TorlafenWizardStep destStepDef = (TorlafenWizardStep)destNode.Tag;
            if(destStepDef.Steps.IndexOfObject(sourceStepDef) != -1) {
              return true;
            }
            if(e.Effect == DragDropEffects.Copy) {
              TorlafenWizardStep newStepDef = new TorlafenWizardStep(sourceStepDef);
              // The unique name comes from the wizard that owns the destination step, not from the
              // step itself, so names are checked across the whole wizard.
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
              if (sourceParentNode.Tag is TorlafenWizardDef) {
                sourceWizDef.RemoveStep(sourceStepDef);
              }
              if (sourceParentNode.Tag is TorlafenWizardStep) {
                TorlafenWizardStep pStepDef = (TorlafenWizardStep)sourceParentNode.Tag;
                pStepDef.RemoveStep(sourceStepDef);
              }
              destStepDef.AddStep(sourceStepDef);
              SetChanges(destWizDef);
              SetChanges(sourceWizDef);
              BeginUpdate();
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
        if(sourceNode.Tag is TorlafenViewEntry) {
          // View description drag/drop:
          TorlafenViewEntry sourceEntry = (TorlafenViewEntry)sourceNode.Tag;
          // Every view-entry drop adds a copy of the entry, never the dragged instance, so the
          // source keeps its own entry.
          TorlafenViewEntry newEntry = new TorlafenViewEntry(sourceEntry);
          if(destNode.Tag is TorlafenObjectViewDef) {
            // Drop to view node:
            TorlafenObjectViewDef destViewDef = (TorlafenObjectViewDef)destNode.Tag;
            destViewDef.Entries.Add(newEntry);
            SetChanges(destViewDef);
            BeginUpdate();
            CreateViewEntryNode(destNode, newEntry, newEntry);
            EndUpdate();
          }
          else if(destNode.Tag is TorlafenObjectCockpitDef) {
            // drop to cockpit node
            TorlafenObjectCockpitDef destCockpitDef = (TorlafenObjectCockpitDef)destNode.Tag;
            // Cockpits hold cockpit-specific entries, so the copy is wrapped again. The change is
            // recorded on the parent view definition, which owns the cockpit.
            newEntry=new TorlafenObjectCockpitViewEntry(newEntry);
            destCockpitDef.Entries.Add(newEntry);
            SetChanges((TorlafenObjectViewDef)destNode.Parent.Tag);
            BeginUpdate();
            CreateViewEntryNode(destNode, newEntry, newEntry);
            EndUpdate();
          }
          else if(IsViewEntryWorkspace(destNode) && !sourceEntry.IsWorkspace) {
            // workspace node
            TorlafenWorkSpaceDef destWspDef = GetWorkspace(destNode);
            if(destWspDef != null) {
              destWspDef.Entries.Add(newEntry);
              SetChanges(destWspDef);
              BeginUpdate();
              CreateViewEntryNode(destNode, newEntry, newEntry);
              EndUpdate();
            }
          }
          else if(destNode.Tag is TorlafenExplNodeDef && sourceEntry.IsWorkspace) {
            // Drop to explorer node with class specified
            TorlafenExplNodeDef destExprNodeDef = (TorlafenExplNodeDef)destNode.Tag;
            destExprNodeDef.Entries.Add(newEntry);
            SetChanges(destExprNodeDef.Explorer);
            BeginUpdate();
            CreateViewEntryNode(destNode, newEntry, newEntry);
            EndUpdate();
          }
          return true;
        }
        //  Drag/Drop view definition objects drag/drop:
        TorlafenWorkSpaceDef wspDef = this.GetWorkspace(destNode);
        TorlafenViewDef viewDef = GetGraphicView(sourceNode);
        if(wspDef != null && viewDef != null) {
          if(e.Effect == DragDropEffects.Move) {
            // Move view from workspace to other
            wspDef.Entries.Adjoin(TorlafenViewEntry.Types.View, viewDef.Name);
            // Remove old entry
            TorlafenWorkSpaceDef oldWsp = (TorlafenWorkSpaceDef)sourceNode.Parent.Tag;
            oldWsp.Entries.Remove(viewDef.Name);
            SetChanges(oldWsp);
          }
          if(e.Effect == DragDropEffects.Copy) {
            // Add new entry and copy view
            TorlafenViewDef copyView = vm.CopyView(viewDef);
            wspDef.Entries.Adjoin(TorlafenViewEntry.Types.View, copyView.Name);
            // viewDef now points at the copy, so the selection below lands on the new view rather
            // than the original.
            viewDef = copyView;
          }
          if(e.Effect == DragDropEffects.Link) {
            // Add entry referent to the view
            wspDef.Entries.Adjoin(TorlafenViewEntry.Types.View, viewDef.Name);
          }
          BeginUpdate();
          // All workspaces are rescanned from the root node, because the source and destination
          // may sit in different branches.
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
        if(destNode.Tag is TorlafenExplNodeDef) {
          // Drag and drop but only workspaces
          if(sourceNode.Tag is TorlafenWorkSpaceDef) {
            TorlafenExplorerDef destOwnerExprDef = (TorlafenExplorerDef)destNode.Parent.Tag;
            TorlafenExplNodeDef destExprNodeDef = (TorlafenExplNodeDef)destNode.Tag;
            TorlafenWorkSpaceDef wsp = (TorlafenWorkSpaceDef)sourceNode.Tag;
            if(e.Effect == DragDropEffects.Move) {
              //-- Move
              destExprNodeDef.Entries.Adjoin(TorlafenViewEntry.Types.Wsp, wsp.Name);
              // Rescan nodes
              RescanExplorerClassNode(destNode);
              if(sourceNode.Parent.Tag is TorlafenExplNodeDef) {
                ((TorlafenExplNodeDef)sourceNode.Parent.Tag).Entries.Remove(TorlafenViewEntry.Types.Wsp, wsp.Name);
                TorlafenExplorerDef explDef = (TorlafenExplorerDef)sourceNode.Parent.Parent.Tag;
                SetChanges(explDef);
                RescanExplorerClassNode(sourceNode.Parent);
              }
            }
            if(e.Effect == DragDropEffects.Copy) {
              //-- Copy
              TorlafenWorkSpaceDef newWsp = vm.CopyWorkSpace(wsp);
              destExprNodeDef.Entries.Adjoin(TorlafenViewEntry.Types.Wsp, newWsp.Name);
              SetChanges(newWsp);
              RescanExplorerClassNode(destNode);
            }
            if(e.Effect == DragDropEffects.Link) {
              //-- Link
              destExprNodeDef.Entries.Adjoin(TorlafenViewEntry.Types.Wsp, wsp.Name);
              // Rescan nodes
              RescanExplorerClassNode(destNode);
            }
            SetChanges(destOwnerExprDef);
          }
          return true;
        }
        if(destNode.Tag is TorlafenExplorerDef) {
          // Drag and drop explorer's in item of explorer list
          if(sourceNode.Tag is TorlafenExplNodeDef) {
            TorlafenExplorerDef destExpl = (TorlafenExplorerDef)destNode.Tag;
            TorlafenExplorerDef sourceExpl = (TorlafenExplorerDef)sourceNode.Parent.Tag;
            TorlafenExplNodeDef srcExpt = (TorlafenExplNodeDef)sourceNode.Tag;
            // The explorer node is always cloned and re-pointed at the destination explorer, even
            // for a move. A move then removes the original from the source explorer.
            TorlafenExplNodeDef newExplNode = new TorlafenExplNodeDef(srcExpt);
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
            // The source explorer is rescanned only when it differs from the destination, which
            // avoids scanning the same subtree twice.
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
        if(destNode.Tag is TorlafenObjectViewDef) {
          TorlafenObjectViewDef destViewDef = (TorlafenObjectViewDef)destNode.Tag;
          // Drag and drop view in view
          TorlafenWorkSpaceDef wsp = this.GetWorkspace(sourceNode);
          if(wsp != null) {
            if(e.Effect == DragDropEffects.Move) {
              // Add dragged object to destination vie area: 
              destViewDef.Entries.Adjoin(TorlafenViewEntry.Types.Wsp, wsp.Name);
              SetChanges(destViewDef);
              // Make parent view has reference and not referent:
              if(sourceNode.Parent.Tag is TorlafenObjectViewDef) {
                TorlafenObjectViewDef parentViewDef = (TorlafenObjectViewDef)sourceNode.Parent.Tag;
                parentViewDef.Entries.Remove(TorlafenViewEntry.Types.Wsp, wsp.Name);
                SetChanges(parentViewDef);
                RescanContentAreaNode(sourceNode.Parent, null);
              }
              RescanContentAreaNode(destNode, destViewDef);
            }
            if(e.Effect == DragDropEffects.Copy) {
              TorlafenWorkSpaceDef newWsp = vm.CopyWorkSpace(wsp);
              destViewDef.Entries.Adjoin(TorlafenViewEntry.Types.Wsp, newWsp.Name);
              SetChanges(destViewDef);
              SetChanges(newWsp);
              RescanContentAreaNode(destNode, destViewDef);
            }
            if(e.Effect == DragDropEffects.Link) {
              destViewDef.Entries.Adjoin(TorlafenViewEntry.Types.Wsp, wsp.Name);
              SetChanges(destViewDef);
              RescanContentAreaNode(destNode, destViewDef);
            }
          }
          // A dragged node can yield both a workspace and a graphic view. In that case both blocks
          // run for the same drop.
          viewDef = this.GetGraphicView(sourceNode);
          if(viewDef != null) {
            if(e.Effect == DragDropEffects.Move) {
              destViewDef.Entries.Adjoin(TorlafenViewEntry.Types.View, viewDef.Name);
              SetChanges(destViewDef);
              if(sourceNode.Parent.Tag is TorlafenObjectViewDef) {
                TorlafenObjectViewDef part = (TorlafenObjectViewDef)sourceNode.Parent.Tag;
                part.Entries.Remove(TorlafenViewEntry.Types.View, viewDef.Name);
                SetChanges(part);
                RescanContentAreaNode(sourceNode.Parent, null);
              }
              RescanContentAreaNode(destNode, destViewDef);
            }
            if(e.Effect == DragDropEffects.Copy) {
              TorlafenViewDef view = vm.CopyView(viewDef);
              destViewDef.Entries.Adjoin(TorlafenViewEntry.Types.View, view.Name);
              SetChanges(destViewDef);
              SetChanges(view);
              RescanContentAreaNode(destNode, destViewDef);
            }
            if(e.Effect == DragDropEffects.Link) {
              destViewDef.Entries.Adjoin(TorlafenViewEntry.Types.View, viewDef.Name);
              SetChanges(destViewDef);
              RescanContentAreaNode(destNode, destViewDef);
            }
          }
          return true;
        }
        if(destNode.Tag is TorlafenAppDef) {
          // Drop to application object explorers 
          if(sourceNode.Tag is TorlafenExplorerDef) {
            TorlafenAppDef destAppDef = (TorlafenAppDef)destNode.Tag;
            TorlafenAppDef sourceAppDef = (TorlafenAppDef)sourceNode.Parent.Tag;
            TorlafenExplorerDef exprDef = (TorlafenExplorerDef)sourceNode.Tag;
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
              TorlafenExplorerDef newExpr = vm.CopyExplorer(exprDef);
              destAppDef.Explorers.Add(newExpr.Name);
              // exprDef is replaced by the copy, so FindNode selects the new explorer.
              exprDef = newExpr;
            }
            BeginUpdate();
            // A failing rescan is only logged. Selection and change marking still go ahead.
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
        // Dropped files are always treated as a copy.
        e.Effect = DragDropEffects.Copy;
        TorlafenStrArray sources = new TorlafenStrArray((string[])e.Data.GetData(DataFormats.FileDrop));
        this.MergeFromFiles(sources);
        return true;
      }
      return false;
    }



    /// <summary>
    /// Decides the cursor effect while dragging. The effect starts as None, and each branch sets it
    /// only when the drop is allowed. Returning true with None means the drag was seen but is
    /// refused.
    /// </summary>
    public override bool OnDragOver(TreeNode destNode, object sender, DragEventArgs e) {
      //Make it ready to be a drop area
      e.Effect = DragDropEffects.None;
      if(e.Data.GetDataPresent(DataFormats.FileDrop)) {
        // Files may be dropped only on the "Applications" folder node. Elsewhere the effect stays
        // None.
        if(destNode.Tag is string && (string)destNode.Tag == "Applications")
          e.Effect = DragDropEffects.Copy;
        return true;
      } else if(e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false)) {
        //Get the dragged node
        TreeNode source = (TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode");
        try {
          if(source.Tag == null || source.Tag is String)
            return false;
        } catch(Exception ex) {
          Console.WriteLine(ex.Message);
          return false;
        }
        if(source.Tag is TorlafenViewEntry) {
          TorlafenViewEntry viewEntry = (TorlafenViewEntry)source.Tag;
          bool allow = false;
          // A view entry is allowed only where an equal entry is not already present, and then
          // always as a copy.
          if(destNode.Tag is TorlafenObjectViewDef)
            allow = !((TorlafenObjectViewDef)destNode.Tag).Entries.Contains(viewEntry);
          else if(destNode.Tag is TorlafenObjectCockpitDef)
            allow = !((TorlafenObjectCockpitDef)destNode.Tag).Entries.Contains(viewEntry);
          else if(this.IsViewEntryWorkspace(destNode) && !viewEntry.IsWorkspace) {
            TorlafenWorkSpaceDef wsp = GetWorkspace(destNode);
            if(wsp != null)
              allow = !wsp.Entries.Contains(viewEntry);
          } else if(destNode.Tag is TorlafenExplNodeDef && viewEntry.IsWorkspace)
            allow = !((TorlafenExplNodeDef)destNode.Tag).Entries.Contains(viewEntry);
          if(allow)
            //Show copy cursor
            e.Effect = DragDropEffects.Copy;
          return true;
        }
        if(source.Tag is TorlafenExplorerDef && destNode.Tag is TorlafenAppDef) {
          // Make it ready to be a drop area
          TorlafenAppDef destApp = (TorlafenAppDef)destNode.Tag;
          // Only WindowsDesign applications accept explorers. Any other application keeps None.
          if (destApp.AppType != TorlafenAppType.WindowsDesign) {
            return true;
          }
          // KeyState bit 8 is CTRL and bit 4 is SHIFT. CTRL+SHIFT links, CTRL alone copies, no key
          // moves. Link and move are refused when the explorer name is already listed in the
          // application. Copy is always offered, because the copy gets a new name.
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
        if(source.Tag is TorlafenExplNodeDef && destNode.Tag is TorlafenExplorerDef) {
          // Check if exist in destex
          TorlafenExplNodeDef torlafenExplNodeDef = (TorlafenExplNodeDef)source.Tag;
          // An explorer node is accepted only if the destination explorer has no node with the
          // same class name and type.
          if(((TorlafenExplorerDef)destNode.Tag).Nodes.FindByClassAndType(torlafenExplNodeDef.ClassName, torlafenExplNodeDef.Type) == null) {
            if((e.KeyState & 8) > 0)
              e.Effect = DragDropEffects.Copy;
            else
              e.Effect = DragDropEffects.Move;
            return true;
          }
        }
        if(source.Tag is TorlafenWizardStep) {
          TorlafenWizardStep sourceStepDef = (TorlafenWizardStep)source.Tag;
          if(destNode.Tag is TorlafenWizardDef && ((TorlafenWizardDef)destNode.Tag).Steps.IndexOfObject(sourceStepDef) == -1) {
            if((e.KeyState & 8) > 0)
              e.Effect = DragDropEffects.Copy;
            else
              e.Effect = DragDropEffects.Move;
            return true;
          } else if(destNode.Tag is TorlafenWizardStep) {
            // Dropping a step onto itself is refused by leaving the effect as None.
            if(destNode == source) {
              return true;
            }
            if(((TorlafenWizardStep)destNode.Tag).Steps.IndexOfObject(sourceStepDef) == -1) {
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


    public override void OnDoubleClick(System.EventArgs e) {
      //If a node double clicked:
      if(SelectedNode == null || SelectedNode.Tag == null) {
        // No object double clicked
        return;
      }
      // The view designer takes precedence. XML objects and view schemes are opened only when the
      // node is not an editable view.
      if(CanEditView(SelectedNode)) {
        TorlafenViewDef viewDef = GetGraphicView(SelectedNode);
        OpenViewDesigner(viewDef);
        return;
      } else if(SelectedNode.Tag is TorlafenXmlObject) {
        OpenXmlEditor((TorlafenXmlObject)SelectedNode.Tag);
      }
      if(SelectedNode.Tag is TorlafenViewScheme) {
        OpenViewSchemeDesigner((TorlafenViewScheme)SelectedNode.Tag);
      }
    }


        private void CmEditXml(TorlafenUniEntry anEntry) {
      OpenXmlEditor((TorlafenXmlObject)SelectedNode.Tag);
    }



    // --- XML ---------------------------------------------

    private void CmGenerateXsdFromXmlTemplate(TorlafenUniEntry entry) {
      try {
        TorlafenXmlObject xml = this.SelectedNode.Tag as TorlafenXmlObject;
        if (xml == null) {
          return;
        }
        // With an empty template the existing XSD is kept unchanged, and nothing is marked as
        // changed.
        if (!string.IsNullOrEmpty(xml.XmlTemplate)) {
          xml.XmlXsd = QuanoLix.XmlSerializableUtils.GenerateXSDFromXml(xml.XmlTemplate);
          SetChanges(xml);
        }
      } catch (Exception e) {
        TorlafenGui.ShowError(this.tree, e);
      }
    }

    public TorlafenXmlEditor OpenXmlEditor(TorlafenXmlObject anXmlObj) {
      // In design light mode private objects are not opened, and null is returned.
      if (IsDesignLightMode && anXmlObj.IsPrivate) {
        return null;
      }
      TorlafenXmlEditor editor = OpenXmlEditor(anXmlObj, anXmlObj.Name, "XmlDef");
      if (editor == null) {
        return null;
      }
      // A stored XSD wins. Otherwise one is generated from the template for this editor only and
      // is not saved on the object.
      if (!string.IsNullOrEmpty(anXmlObj.XmlXsd)) {
        editor.Xsd = anXmlObj.XmlXsd;
      } else if (!string.IsNullOrEmpty(anXmlObj.XmlTemplate)) {
        editor.Xsd = QuanoLix.XmlSerializableUtils.GenerateXSDFromXml(anXmlObj.XmlTemplate);
      }
      editor.XmlTemplate = anXmlObj.XmlTemplate;
      return editor;
    }


    /// <summary>
    /// Only one XML editor is kept per object. If one is already open it is brought to the front
    /// and null is returned. A null result therefore means "already open", not failure.
    /// </summary>
    public TorlafenXmlEditor OpenXmlEditor(object anObj, string aName, string aGetterSetter) {
      // Find opened:
      for(int i = 0; i < designManager.Documents.Count; i++) {
        Control doc = (Control)designManager.Documents[i];
        if(doc is TorlafenXmlEditor && doc.Tag == anObj) {
          designManager.SelectDocument(doc);
          return null;
        }
      }
      // opened not yet:
      TorlafenXmlEditor editor = new TorlafenXmlEditor(designManager, anObj, aGetterSetter);
      editor.BaseObject = new DesignObjectInfo(aName, anObj.GetType());
      editor.Tag = anObj;
      editor.Name = aName;
      designManager.AddDocument(editor);
      return editor;
    }

    private void CmApplyServerVars(TorlafenUniEntry anEntry) {
      try {
        TorlafenXmlObject xml = SelectedNode.Tag as TorlafenXmlObject;
        XmlDocument dXml = new XmlDocument();
        // The XML is parsed only to check its syntax. Server variables are applied to the raw
        // string below, not to this document.
        try {
          dXml.LoadXml(xml.XmlDef);
        } catch (Exception e) {
          LogHelper.WriteDebug(LogSubjects.GENERAL, e.Message, e);
          throw new TorlafenSolutionException(TorlafenCore.Tr.Translate("XML object '" + xml.Name + "' does not have a correct syntax."));
        }

        string sXML = xml.XmlDef;
        List<string> appliedVars = new List<string>();
        List<string> missingVars = new List<string>();
        List<string> errVars = new List<string>();
        // The three lists are filled by the call and reported below, whether or not they are
        // empty.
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
        // The result is only shown. The XML object itself is left unchanged.
        TorlafenGui.ShowText("Apply server variables", ref s1, false);
      } catch (Exception e) {
        TorlafenGui.ShowError(this.tree, e);
      }
    }

    
    private void CmOpenViewSchemeDesigner(TorlafenUniEntry anEntry) {
      TorlafenViewScheme viewScheme = (TorlafenViewScheme)SelectedNode.Tag;
      OpenViewSchemeDesigner(viewScheme);
    }
    public void OpenViewSchemeDesigner(TorlafenViewScheme vs) {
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

    private void CmStartAssistant(TorlafenUniEntry entry) {
      try {
        IDefAttributes def = this.SelectedNode.Tag as IDefAttributes;
        if (def != null) {
          string type = DefTypes.GetDefType(def);
          // The parameter has the form "<type>|<name>&UserName=<user>", for example
          // "Form|Orders&UserName=admin" for a definition of type Form named Orders.
          string paramStr = type + "|" + def.Name + "&UserName=" + this.ms.User.Name;
          this.designManager.OpenWebAppDesignPage("?Design_StartAssistant=" + paramStr);
        }
      } catch (Exception e) {
        TorlafenGui.ShowError(this.tree, e);
      }
    }

    private void CmEditXmlTemplate(TorlafenUniEntry anEntry) {
      OpenXmlTemplateEditor((TorlafenXmlObject)SelectedNode.Tag);
    }


  }
}
