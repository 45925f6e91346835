/*
 * Builds and refreshes design-tree nodes for state monitors, icon gallery groups and text
 * templates. Each Create method adds a node whose Tag holds its definition object, picks image
 * keys, and selects the node when the definition is the object passed in as the selection; it then
 * adds nodes for the definition's children. Rescan methods read the definition back from an
 * existing node's Tag, refresh the label, clear the children and rebuild them with no selection.
 * In design light mode, definitions whose Visibility is not Visible are skipped together with
 * their whole subtree.
 */
using QuanoLix;
using AlfaCore;
using System.Drawing;
using System.Windows.Forms;

namespace AlfaDesign
{
    public partial class PresentationModelTreeManager : DesignTreeManager
    {
        /// <summary>
        /// Returning early in light mode also drops every item node under this monitor.
        /// </summary>
        private void CreateMonitorNode(TreeNode aParentNode, AlfaStateMonitorDef aDef, object aSelObj )
        {
            if (IsDesignLightMode && aDef.Visibility != Visibility.Visible)
                return;
            var node = aParentNode.Nodes.Add(aDef.Name);
            node.Tag = aDef;
            node.Text = aDef.Name;
            node.ImageKey = "StateMonitor";
            node.SelectedImageKey = "StateMonitor";
            // aSelObj is typed object, so this is a reference comparison; if several nodes match,
            // the last one created stays selected.
            if (aDef == aSelObj)
                this.SelectedNode = node;
            for (int i = 0; i < aDef.Items.Count; i++)
            {
                CreateMonitorItemNode(node, aDef.Items[i], aSelObj);
            }
        }

        /// <summary>
        /// Item nodes are added regardless of light mode; only their parent monitor is filtered.
        /// </summary>
        private void CreateMonitorItemNode(TreeNode aParentNode, AlfaStateMonitorItemDef aDef, object aSelObj )
        {
            var node = aParentNode.Nodes.Add(aDef.Name);
            node.Tag = aDef;
            node.Text = aDef.Name;
            node.ImageKey = "Presentation";
            node.SelectedImageKey = "Presentation";
            if (aDef == aSelObj)
                this.SelectedNode = node;
        }

        /// <summary>
        /// The node's Tag must hold an AlfaStateMonitorDef or the cast throws; children are rebuilt
        /// with a null selection, so the current SelectedNode is not moved to them.
        /// </summary>
        private void RescanMonitorNode(TreeNode aNode)
        {
            AlfaStateMonitorDef def = (AlfaStateMonitorDef)aNode.Tag;
            aNode.Text = def.Name;
            aNode.Nodes.Clear();
            for (int i = 0; i < def.Items.Count; i++)
            {
                CreateMonitorItemNode(aNode, def.Items[i], null);
            }

            // Unlike the icon group and text template rescans, this one also expands the node and
            // scrolls it into view.
            aNode.Expand();
            aNode.EnsureVisible();
        }

        #region Icon Gallery

        private void CreateIconGroupTree(object aSelObj)
        {
            // With no icon gallery root node, no icon group nodes are built at all.
            if (this.iconGroupRoot == null)
                return;
            this.iconGroupRoot.Text = Tr.Translate("Icon Gallery");
            AlfaViewManager vm = this.VM;
            for (int i = 0; i < vm.IconGroups.Count; i++)
            {
                AlfaIconGroupDef def = vm.IconGroups[i];
                CreateIconGroupNode(this.iconGroupRoot, def, aSelObj);
            }
        }

        private void CreateIconGroupNode(TreeNode aParentNode, AlfaIconGroupDef aDef,
           object aSelObj)
        {
            if (IsDesignLightMode && aDef.Visibility != Visibility.Visible)
                return;
            var node = aParentNode.Nodes.Add(aDef.Name);
            node.Tag = aDef;
            node.Text = aDef.Name;
            // The key joins a prefix with the Accessibility enum name, so the image list needs one
            // entry per accessibility value or the icon is missing.
            node.ImageKey = "IconGroup" + aDef.Accessibility.ToString();
            node.SelectedImageKey = node.ImageKey;
            if (aDef == aSelObj)
                this.SelectedNode = node;
            for (int i = 0; i < aDef.Icons.Count; i++)
            {
                AlfaIconDef iconDef = aDef.Icons[i];
                CreateIconDefNode(node, iconDef, aSelObj);
            }
        }

        /// <summary>
        /// Icon nodes are not filtered by light mode; their label comes only from the name passed
        /// to Nodes.Add.
        /// </summary>
        private void CreateIconDefNode(TreeNode aParentNode, AlfaIconDef aDef, object aSelObj)
        {
            var node = aParentNode.Nodes.Add( aDef.Name );
            node.Tag = aDef;
            node.ImageKey = "IconGalleryIcon";
            node.SelectedImageKey = "IconGalleryIcon";
            if (aDef == aSelObj)
                this.SelectedNode = node;
        }

        /// <summary>
        /// The Tag must hold an AlfaIconGroupDef; icon nodes are rebuilt from the current Icons
        /// list in order.
        /// </summary>
        private void RescanIconGroupDefNode(TreeNode aNode)
        {
            AlfaIconGroupDef def = (AlfaIconGroupDef)aNode.Tag;
            aNode.Text = def.Name;
            aNode.Nodes.Clear();
            for (int i = 0; i < def.Icons.Count; i++)
            {
                AlfaIconDef iconDef = def.Icons[i];
                CreateIconDefNode(aNode, iconDef, null);
            }
        }

        #endregion
        #region TextTemplates

        /// <summary>
        /// Group nodes come first, then ungrouped templates. With groups ["A","B"], template t1 in
        /// group A and t2 with an empty group, the root gets A (holding t1), an empty B, then t2.
        /// </summary>
        private void CreateTextTemplateTree(object aSelObj)
        {
            textTemplateRoot.Text = Tr.Translate("Text Templates");
            var vm = this.VM;
            var groups = vm.GetTextTemplatesGroups();
            for(int i=0; i<groups.Count; i++)
            {
                var nd = textTemplateRoot.Nodes.Add(groups[i]);
                // Group nodes carry a string marker in Tag instead of a definition, which lets
                // Tag-based code tell them apart from template nodes.
                nd.Tag = "TextTemplateGroup";
                nd.ImageKey = GROUP;
                nd.SelectedImageKey = GROUP;
                // Each group scans the full template list, so the work is groups times templates.
                for (int j = 0; j < vm.TextTemplates.Count; j++)
                {
                    AlfaTextTemplate def = vm.TextTemplates[j]; 
                    if (def.Group != groups[i])
                        continue;
                    CreateTextTemplateNode(nd, def, aSelObj);
                }
            }
            // Only templates whose Group equals the empty string go directly under the root.
            for(int j=0; j<vm.TextTemplates.Count; j++)
            {
                AlfaTextTemplate def = vm.TextTemplates[j];
                if (def.Group != "")
                    continue;
                CreateTextTemplateNode(textTemplateRoot, def, aSelObj);
            }
        }

        private void CreateTextTemplateNode(TreeNode aParentNode, AlfaTextTemplate aDef,
           object aSelObj)
        {
            // A skipped template also hides all its locale text and query nodes.
            if (IsDesignLightMode && aDef.Visibility != Visibility.Visible)
                return;
            var node = aParentNode.Nodes.Add(aDef.Name);
            node.Tag = aDef;
            node.Text = aDef.Name;
            node.ImageKey = "TextTemplate" + aDef.Accessibility.ToString();
            node.SelectedImageKey = node.ImageKey;
            if (aDef == aSelObj)
                this.SelectedNode = node;
            for (int i = 0; i < aDef.LocaleTexts.Count; i++)
            {
                AlfaLocaleTextTemplate lt = aDef.LocaleTexts[i];
                CreateLocaleTextNode(node, lt, aSelObj);
            }
            for (int i = 0; i < aDef.Queries.Count; i++)
            {
                AlfaTextTemplateQuery q = aDef.Queries[i];
                // Query nodes get a null selection, so a selected query definition is never
                // highlighted here, unlike locale texts.
                CreateTextTemplateQueryNode(node, q, null);
            }
        }

        /// <summary>
        /// The Tag must hold an AlfaTextTemplate; locale texts still pass the light-mode filter
        /// during the rebuild.
        /// </summary>
        private void RescanTextTemplateNode(TreeNode aNode)
        {
            AlfaTextTemplate def = (AlfaTextTemplate)aNode.Tag;
            aNode.Text = def.Name;
            aNode.Nodes.Clear();
            for (int i = 0; i < def.LocaleTexts.Count; i++)
            {
                AlfaLocaleTextTemplate lt = def.LocaleTexts[i];
                CreateLocaleTextNode(aNode, lt, null);
            }
            for (int i = 0; i < def.Queries.Count; i++)
            {
                AlfaTextTemplateQuery q = def.Queries[i];
                CreateTextTemplateQueryNode(aNode, q, null);
            }
        }

        private void CreateLocaleTextNode( TreeNode aParentNode, AlfaLocaleTextTemplate aTextDef,
           object aSelObj)
        {
            if (IsDesignLightMode && aTextDef.Visibility != Visibility.Visible)
                return;
            // Locale nodes are labelled with DisplayName rather than Name.
            var node = aParentNode.Nodes.Add(aTextDef.DisplayName);
            node.Tag = aTextDef;
            node.ImageKey = "TextTemplateLocale";
            node.SelectedImageKey = node.ImageKey;
            if (aTextDef == aSelObj)
                this.SelectedNode = node;
        }

        private void CreateTextTemplateQueryNode(TreeNode aParentNode, AlfaTextTemplateQuery aDef,
                                          object aSelObj)
        {
            // Query nodes have no visibility check and always use the SqlQuery image.
            var node = aParentNode.Nodes.Add(aDef.Name);
            node.Tag = aDef;
            node.ImageKey = "SqlQuery";
            node.SelectedImageKey = node.ImageKey;
            if (aDef == aSelObj)
                this.SelectedNode = node;
        }

        #endregion
    }
}
