/*
 * Provides the shared base for web report designer editor handlers: the design tree, the edited
 * report, its designer, the model source and the report control definition. InitBase must run on
 * view entry before the other members, because it resolves the designer, report and model source
 * they rely on. Explorer events lead into the virtual RescanTree and into SelectNode, which also
 * refreshes the property grid. Context-menu commands are dispatched by reflection, using the
 * command string as a method name. Copy and paste go through ms.ExpandManager.Clipboard as XML,
 * and subclasses supply the actual paste and delete through PasteReportObject and CmDelete.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Xml;

using QuanoLix;

using AlfaCore;

using PrideRen;
using PrideRen.Expand;
using ZendeLin;
using ZendeLin.Expand;

using ITPlanSolution;

namespace FenmeTo
{
    [AlfaClass("EditorHandler")]
    public class WebReportDesignerBase : AlfaCore.AlfaExecutable
    {
        /// <summary>
        /// Set only by RescanTree. Until then SelectNode does nothing and SelectedNode returns
        /// null.
        /// </summary>
        internal AlfaPresentationDesignTree dTree { get; set; }
        internal AlfaReport alfaReport { get; set; }
        /// <summary>
        /// Compared by reference in OnGetExplorerMenu, so only a subclass that assigns it during
        /// rescan gets the "Rescan Tree" menu entry.
        /// </summary>
        internal AlfaExplNode reportRoot { get; set; }

        /// <summary>
        /// Collects messages from RescanTree failures instead of letting the exception escape.
        /// </summary>
        internal AlfaStrArray errors { get; set; } = new AlfaStrArray();

        protected ReportDesigner reportDesigner;

        protected AlfaModelSource ms;
        protected AlfaControlDef controlDef;

        /// <summary>
        /// Translated once per instance in the constructor.
        /// </summary>
        protected string pasteErrorMsg = "";

        public WebReportDesignerBase()
            : base()
        {
            pasteErrorMsg = SolTr.Translate("Clipboard does not contain a valid definition.");
        }

        /// <summary>
        /// The order matters: the designer comes from the view's activator, the report from the tag
        /// of the designer's selected node, and then the model source. If a template matches the
        /// report's Template name, the view's help file is set; otherwise it is left alone.
        /// </summary>
        protected virtual void InitBase(IAlfaView aView)
        {
            reportDesigner = (aView.Activator as AlfaPresentationDesignTree)?.Designer as ReportDesigner;
            alfaReport = (reportDesigner.SelectedNode as AlfaExplNode).Tag as AlfaReport;
            ms = Cntx.ModelSource;

            AlfaReportTemplate template = ms.ReportManager.Templates.FindByName(alfaReport.Template);
            if (template != null)
            {
                (aView as AlfaView).HelpFile = AlfaHelpManager.GetHelpFile(ms, "eXpand",
                    template.GetAssistantHelpIndex());
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnGetExplorerNodes")]
        public void OnGetExplorerNodes(AlfaPresentationDesignTree anObject)
        {
            try
            {
                RescanTree(anObject, null) ;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnSelectExplorerNode")]
        public void OnSelectExplorerNode(AlfaPresentationDesignTree anObject, AlfaExplNode aNode)
        {
            try
            {
                SelectNode(aNode);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnGetExplorerMenu")]
        public virtual void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
        {
            if (aNode == reportRoot)
            {
                // The command string must equal a method name, because OnExecuteExplorerMenu finds
                // "CmRescanTree" by reflection.
                aMenu.AddItem(SolTr.Translate("Rescan Tree"), "CmRescanTree");
                aMenu.AddSeparator();
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnExecuteExplorerMenu")]
        public void OnExecuteExplorerMenu(AlfaPresentationDesignTree anObject, string aCmd, PresentationEvent ev)
        {
            // The tree's state is cleared before each command, so a command starts from a clean
            // state.
            dTree.State_OLD.Clear();
            try
            {
                // Looks up an instance method named aCmd, public or not, and calls it with ev as
                // the only argument. For example, "CmCopy" runs CmCopy(ev). An unknown name is
                // ignored. An exception inside the invoked method arrives wrapped in a
                // TargetInvocationException.
                MethodInfo mi = GetType().GetMethod(aCmd, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (mi != null)
                {
                    mi.Invoke(this, new object[] { ev });
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// The base only records the tree and clears errors; subclasses override it to rebuild the
        /// nodes.
        /// </summary>
        protected virtual void RescanTree(AlfaPresentationDesignTree aTree, Object aSelObj)
        {
            try
            {
                dTree = aTree;
                errors.Clear();
            }
            catch (Exception e)
            {
                errors.Add(e.Message);
            }
        }

        protected AlfaExplNode SelectedNode
        {
            get { return dTree == null ? null : dTree.SelectedNode; }
            set { SelectNode(value); }
        }

        /// <summary>
        /// Selects the node, records it in the state, refreshes the grid object, flags the grid as
        /// changed, and sets the caption to the node's text, or to an empty caption for null.
        /// </summary>
        internal void SelectNode(AlfaExplNode aNode)
        {
            if (dTree == null)
            {
                return;
            }
            dTree.SelectedNode = aNode;
            dTree.State_OLD.Node = aNode;
            SetPropertyGridObject(aNode);
            dTree.State_OLD.GridChanged = true;

            dTree.Grid.Caption = aNode != null ? aNode.Text : "";
        }

        /// <summary>
        /// If anObj's node is found under aStartNode, that node is selected and scrolled into view,
        /// and the state node is then reset to aStartNode. Otherwise aStartNode itself is selected.
        /// </summary>
        protected void PrepareTreeUpdate(AlfaExplNode aStartNode, Object anObj)
        {
            AlfaExplNode node = aStartNode.FindNode(anObj);
            if (node != null)
            {
                SelectNode(node);
                node.EnsureVisible();
                dTree.State_OLD.Node = aStartNode;
            }
            else
            {
                SelectNode(aStartNode);
            }
        }

        /// <summary>
        /// Climbs from aNode, itself included, to the first node whose Tag is aType or a subclass
        /// of it, and returns null at the root. An interface type never matches, because GetType
        /// returns the concrete class.
        /// </summary>
        protected AlfaExplNode GetCurrentTypeNode(AlfaExplNode aNode, Type aType)
        {
            while (true)
            {
                if (aNode.Tag != null)
                {
                    Type nodeType = aNode.Tag.GetType();
                    if (nodeType.Equals(aType) || nodeType.IsSubclassOf(aType))
                        break;
                }
                if (aNode.Parent == null)
                    return null;
                aNode = aNode.Parent as AlfaExplNode;
            }
            return aNode;
        }

        /// <summary>
        /// Returns true when aParentNode is any ancestor of aNode, not counting aNode itself. A
        /// null aNode gives false. A null aParentNode gives true for any non-null node, because the
        /// walk reaches the root, whose Parent is null.
        /// </summary>
        protected bool HasParent(AlfaExplNode aNode, AlfaExplNode aParentNode)
        {
            bool found = false;
            while (aNode != null)
            {
                if (aNode.Parent == aParentNode)
                {
                    found = true;
                    break;
                }
                aNode = aNode.Parent as AlfaExplNode;
            }
            return found;
        }

        /// <summary>
        /// The base only clears the grid's object, and it leaves the grid untouched when there is
        /// no grid or no node.
        /// </summary>
        protected virtual void SetPropertyGridObject(AlfaExplNode aNode)
        {
            if (dTree.Grid == null)
            {
                return;
            }

            if (aNode == null)
            {
                return;
            }
            dTree.Grid.SelectedObject = null;
        }

        // ***** Context menu commands *****

        protected virtual void CmRescanTree(PresentationEvent ev)
        {
            PrepareTreeUpdate(SelectedNode, null);
        }

        /// <summary>
        /// Copy is enabled only for a selected node whose Tag can serialize itself as XML. CeCut
        /// and CeDelete reuse this same rule.
        /// </summary>
        protected virtual void CeCopy(WebDesignerMenuItem anItem)
        {
            bool isEnabled = false;
            AlfaExplNode node = dTree.SelectedNode;
            if (node != null && node.Tag != null && node.Tag is IAlfaXmlSerializable)
            {
                isEnabled = true;
            }
            anItem.Enabled = isEnabled;
        }

        /// <summary>
        /// Only checks that the clipboard is not empty; whether it holds a valid definition is
        /// found out during the paste itself.
        /// </summary>
        protected virtual void CePaste(WebDesignerMenuItem anItem)
        {
            bool isEnabled = false;
            if (dTree.SelectedNode != null
                && !String.IsNullOrEmpty(ms.ExpandManager.Clipboard))
            {
                isEnabled = true;
            }
            anItem.Enabled = isEnabled;
        }

        protected virtual void CeCut(WebDesignerMenuItem anItem)
        {
            CeDelete(anItem);
        }

        protected virtual void CeDelete(WebDesignerMenuItem anItem)
        {
            CeCopy(anItem);
        }

        /// <summary>
        /// Copies before deleting. The base CmDelete is empty, so a cut only copies unless a
        /// subclass overrides CmDelete.
        /// </summary>
        protected virtual void CmCut(PresentationEvent ev)
        {
            CmCopy(ev);
            CmDelete(ev);
        }

        // Made protected so that it can be called from inherited classes
        protected virtual void CmCopy(PresentationEvent ev)
        {
            // Builds a document whose root is "DefFragment" and which holds the tag's XML, then
            // overwrites the clipboard with it. A tag that cannot serialize itself leaves an empty
            // DefFragment. There is no catch block, so errors reach the caller, and the finally
            // block still closes the writer.
            string ret = "";
            AlfaXmlWriter writer = null;
            try
            {
                AlfaExplNode node = dTree.SelectedNode;
                if(node == null)
                {
                    return; // Nothing selected, so defensive but nothing to be done.
                }

                StringWriter swriter = new StringWriter();
                writer = new AlfaXmlWriter(swriter);
                writer.WriteStartDocument();
                writer.WriteStartElement("DefFragment");

                // Write the actual node content to the XML
                if (node.Tag is IAlfaXmlSerializable)
                {
                    (node.Tag as IAlfaXmlSerializable).WriteXml(writer);
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();

                ret = swriter.ToString();

                ms.ExpandManager.Clipboard = ret;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        // Made protected so that it can be called from inherited classes
        protected virtual void CmPaste(PresentationEvent ev)
        {
            // Hands the clipboard XML to PasteReportObject through a fresh reader, then reselects.
            // Any failure is wrapped as an AlfaSolutionException and stored on the tree state
            // instead of being rethrown.
            XmlTextReader reader = null;
            try
            {
                AlfaExplNode node = dTree.SelectedNode;
                if(node == null)
                {
                    return; // Nothing selected, hence defensive measure but nothing to be done.
                }

                string def = ms.ExpandManager.Clipboard;
                if (!String.IsNullOrEmpty(def))
                {
                    reader = new XmlTextReader(new StringReader(def));
                    PasteReportObject(ev, reader, node);

                    // The paste may have rebuilt the tree, so the tag of whatever node is now
                    // selected is looked up again under the original node.
                    AlfaExplNode aTree = dTree.SelectedNode;
                    PrepareTreeUpdate(node, aTree != null ? aTree.Tag : null);
                }
            }
            catch (Exception e)
            {
                if (!(e is AlfaSolutionException))
                {
                    e = new AlfaSolutionException(e);
                }
                dTree.State_OLD.SetError(e);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        // Made protected so that it can be called from inherited classes
        protected virtual void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
        }

        protected virtual void CmDelete(PresentationEvent ev)
        {
        }

        // Made protected so that it can be called from inherited classes
        protected void DeleteOneNode(AlfaExplNode aNode)
        {
            // The parent is captured before Remove so that the selection can move to it. With no
            // parent, SelectNode(null) clears the selection and the caption.
            AlfaExplNode node = aNode.Parent as AlfaExplNode;
            aNode.Remove();
            SelectNode(node);
        }

    }
}
