/*
 * Builds two XML help-item lists while the visit methods are called, then writes them to disk.
 * visit_BFTree adds HelpItem_BF records to the business-view document. visit_Explorer and
 * visit_OVTree add HelpItem_PV records to the page-view document. Each document has one Help-Items
 * root, and every record is appended directly under it. WriteIntoFile saves both documents, so it
 * must be called after all visiting is done, because records added later are not written.
 */
using System;
using System.Xml;
using QuanoLix;
using AlfaDesign;
using AlfaCore;

namespace AlfaDesign
{
    public class AlfaTreeVisitor_XMLWriter : AlfaTreeVisitor
    {
        private XmlDocument bvDoc = new XmlDocument();  // this is the Business View Tree
        private XmlDocument pvDoc = new XmlDocument();  // this is the Page View Tree
        private string fileName = "";

        #region Construction /destruction

        public AlfaTreeVisitor_XMLWriter(string file)
        {
            // The declaration node is created but not appended. The document's first child is
            // therefore the Help-Items root, which the AddHelpItem methods reach through
            // FirstChild.
            bvDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");

            pvDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");

            this.fileName = file;

            // TREE
            XmlElement treeRoot = bvDoc.CreateElement("", "Help-Items", "");
            bvDoc.AppendChild((treeRoot));

            treeRoot = pvDoc.CreateElement("", "Help-Items", "");
            pvDoc.AppendChild((treeRoot));
        }

        #endregion


        /// <summary>
        /// Drops the last four characters of the given file name before adding each suffix. For
        /// example, "Help.xml" becomes "Help_BusinessViews.xml" and "Help_PageViews.xml". A name
        /// shorter than four characters makes Substring throw before anything is saved.
        /// </summary>
        public void WriteIntoFile()
        {
            // BV file name            
            String bvFileName = fileName.Substring(0, fileName.Length - 4);
            bvFileName = bvFileName + "_BusinessViews.xml";
            bvDoc.Save(bvFileName);

            // PV file name            
            String pvFileName = fileName.Substring(0, fileName.Length - 4);
            pvFileName = pvFileName + "_PageViews.xml";
            pvDoc.Save(pvFileName);
        }


        public override void visit_BFTree(String BFName, String BFCaption, String aName, AlfaViewManager vm)
        {
            String ItemName = "";
            String ItemCaption = "";            
            // vt stays None if parsing throws, so a link that cannot be parsed still records the
            // BF with empty type, name and caption.
            AlfaViewType vt = AlfaViewType.None;

            // Extract the item type
            try
            {
                // aName is passed by ref, and the lookups below use the value ParseViewLink leaves
                // in it, not the original link text.
                vt = AlfaObjectDef.ParseViewLink(ref aName);
            }
            catch (Exception exept)
            {
                LogHelper.WriteDebug(LogSubjects.General, exept.Message, exept);
            }

            // None adds one BF-only item. GraphicView and Explorer add one item only when the name
            // is found. Application adds one item per explorer it lists that can be found. Any
            // other view type adds nothing.
            switch (vt)
            {
                // Include BF
                case AlfaViewType.None:
                    AddHelpItem_forBF(BFName, BFCaption, "", ItemName, ItemCaption);
                    break;

                // Add  OV
                case AlfaViewType.GraphicView:
                {
                    AlfaViewDef view = vm.Views.FindByName(aName);
                    if (view != null)
                    {
                        ItemName = view.Name;
                        ItemCaption = view.Caption;
                        AddHelpItem_forBF(BFName, BFCaption, vt.ToString(), ItemName, ItemCaption);
                    }
                    break;
                }

                // Add explorer
                case AlfaViewType.Application:
                {
                    AlfaAppDef app = vm.Applications.FindByName(aName);
                    if (app == null)
                        break;
                    // Explorer names that are not found are skipped, so an application can
                    // contribute zero items.
                    foreach (string eName in app.Explorers)
                    {
                        AlfaExplorerDef expl = vm.Explorers.FindByName(eName);
                        if (expl != null)
                        {
                            ItemName = expl.Name;
                            ItemCaption = expl.Caption;
                            AddHelpItem_forBF(BFName, BFCaption, vt.ToString(), ItemName, ItemCaption);
                        }
                    }
                    break;
                }

                // Add  explorer
                case AlfaViewType.Explorer:
                {
                    AlfaExplorerDef expl = vm.Explorers.FindByName(aName);
                    if (expl != null)
                    {
                        ItemName = expl.Name;
                        ItemCaption = expl.Caption;
                        AddHelpItem_forBF(BFName, BFCaption, vt.ToString(), ItemName, ItemCaption);
                    }
                    break;
                }

            }

        }

        public override void visit_Explorer(AlfaExplorerDef explorer, AlfaViewManager vm)
        {
            string explName = explorer.Name;

            // Only workspace entries count, and plain entries of a node are ignored. Each view
            // listed in a found workspace yields one page-view item whose OV_Name is the
            // explorer's name. The same view reached through several nodes or workspaces is
            // recorded once per path.
            foreach (AlfaExplNodeDef aND in explorer.Nodes)
            {
                foreach (AlfaViewEntry entry in aND.Entries)
                {
                    if (entry.IsWorkspace)
                    {
                        // WORKSPACES

                        AlfaWorkSpaceDef ws = vm.WorkSpaces.FindByName(entry.Name);
                        if(ws!=null)
                        {
                            foreach(AlfaViewEntry ent in ws.Entries)
                            {
                            AlfaViewDef view = vm.Views.FindByName(ent.Name);
                            if (view != null)
                            {
                                string viewName = view.Name;
                                string viewCaption = view.Caption;
                                AddHelpItem_forPV(explName, viewName, viewCaption);
                            }                                
                            }
                        }                     
                    }

                }
                
            }


        }

        public override void visit_OVTree(String OVName, QuanoLix.AlfaViewDef view, AlfaViewManager vm)
        {
            // a virtual view is here 
            if (view == null)
            {
                // With no view, the OV name is used as the item name and the caption is the
                // literal "Object View".
                AddHelpItem_forPV(OVName, OVName, "Object View");
            }            
            else
            {
                // a view or a workspce is here  
                String OVItemName  = view.Name;
                String OVItemCaption = view.Caption;
                AddHelpItem_forPV(OVName, OVItemName, OVItemCaption);
            }
        }


        /// <summary>
        /// Builds one HelpItem_BF with child elements in a fixed order: BF_Name, BF_Caption,
        /// ItemType, ItemName, ItemCaption. An empty string still produces the element, with no
        /// content.
        /// </summary>
        private void AddHelpItem_forBF(String bfName, String bfCaption, String itemType, String itemName, String itemCaption)
        {
            // HelpItem Root
            XmlElement itemRoot = bvDoc.CreateElement("", "HelpItem_BF", "");

            // BF -----------------------
            // BF ---> BF_Name
            XmlElement childNode = bvDoc.CreateElement("", "BF_Name", "");
            XmlText text = bvDoc.CreateTextNode(bfName);
            childNode.AppendChild(text);
            itemRoot.AppendChild(childNode);

            // BF ---> BF_Caption
            childNode = bvDoc.CreateElement("", "BF_Caption", "");
            text = bvDoc.CreateTextNode(bfCaption);
            childNode.AppendChild(text);
            itemRoot.AppendChild(childNode);

            // Item -------------------
            // Item ---> Type
            childNode = bvDoc.CreateElement("", "ItemType", "");
            text = bvDoc.CreateTextNode(itemType);
            childNode.AppendChild(text);
            itemRoot.AppendChild(childNode);

            // Item ---> Name
            childNode = bvDoc.CreateElement("", "ItemName", "");
            text = bvDoc.CreateTextNode(itemName);
            childNode.AppendChild(text);
            itemRoot.AppendChild(childNode);

            // Item ---> Caption
            childNode = bvDoc.CreateElement("", "ItemCaption", "");
            text = bvDoc.CreateTextNode(itemCaption);
            childNode.AppendChild(text);
            itemRoot.AppendChild(childNode);

            // Append the Item to the treeView
            bvDoc.FirstChild.AppendChild(itemRoot);
        }

        /// <summary>
        /// Builds one HelpItem_PV with children OV_Name, ItemName and ItemCaption in that order.
        /// Entries are appended in call order, with no check for duplicates.
        /// </summary>
        private void AddHelpItem_forPV(String ovName, String itemName, String itemCaption)
        {
            // HelpItem Root
            XmlElement itemRoot = pvDoc.CreateElement("", "HelpItem_PV", "");

            // OV -----------------------
            // OV ---> OV_Name
            XmlElement childNode = pvDoc.CreateElement("", "OV_Name", "");
            XmlText text = pvDoc.CreateTextNode(ovName);
            childNode.AppendChild(text);
            itemRoot.AppendChild(childNode);
            
            // Item -------------------
            // Item ---> Name
            childNode = pvDoc.CreateElement("", "ItemName", "");
            text = pvDoc.CreateTextNode(itemName);
            childNode.AppendChild(text);
            itemRoot.AppendChild(childNode);

            // Item ---> Caption
            childNode = pvDoc.CreateElement("", "ItemCaption", "");
            text = pvDoc.CreateTextNode(itemCaption);
            childNode.AppendChild(text);
            itemRoot.AppendChild(childNode);

            // Append the Item to the treeView
            pvDoc.FirstChild.AppendChild(itemRoot);
        }
    } // class TorlafenTreeVisitor_XMLWriter 
    
} // namespace ZalsaLio
