/*
 * Keeps a tree whose nodes carry scheme model objects in their Tag in step with property edits and
 * drag-and-drop. OnNodeChanged reads the selected node's Tag type and the name of the changed
 * property. It then refreshes the node's image or rebuilds its children, recomputes table usage
 * where needed, and saves the scheme the node belongs to. OnItemDrag starts a drag that carries
 * the TreeNode itself, OnDragOver picks the allowed effect from the source and target tag types,
 * and OnDragDrop hands the drop to a Drop handler. The handlers change the model collections and
 * save before they move or create tree nodes, so the model and the tree end in the same order.
 * Tree changes are wrapped in BeginUpdate and EndUpdate pairs.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using QuanoLix;
using AlfaCore.ADIF;
using AlfaCore.DatabaseTableUsageModel;
using AlfaCore;
using PrideRen;
using System.Linq;
using AlfaWin;

namespace AlfaDesign
{
    public partial class ADIF_Tree: AlfaDesignExplorer
    {
        /// <summary>
        /// Called after a property of the object shown for the selected node is edited; e.Property
        /// names the edited property. The type checks below are separate if statements, not an
        /// else-if chain, so an object that matches several checked types runs every matching
        /// block. Blocks that set schemeChanged also trigger a table usage rebuild. A scheme found
        /// for the node is saved whatever the object type, even when no block matched.
        /// </summary>
        public void OnNodeChanged(object sender, AlfaDEventArgs e)
        {
            TreeNode node = SelectedNode;
            // With no selection there is no object to inspect and nothing is saved.
            if (node == null) return;
            // Get the tag object to assess only the objects type and the property that was changed. Because the tag object
            // is also on the PropertyGridObjects, OnPropertyChanged method is called twice and checking only the name of the
            // property is not sufficient, so it is necessary to check also the type of changed object.
            Object? obj = SelectedNode.Tag;
            // Notify that TechInfo was changed
            if (obj is IIxviDexInfo techInfo) techInfo.TechInfo.ChangeTechInfo();
            // Resolved before any block runs, so objects without a block that sets the scheme,
            // such as event entries, still get their scheme saved at the end.
            ADIF_Scheme? scheme = GetCurrentScheme(node);
            bool schemeChanged = false;
            if (obj is ADIF_Scheme)
            {
                _ = (ADIF_Scheme)SelectedNode.Tag;
                // A Name change only needs the node image refreshed. A group or backward
                // compatibility mode change removes the node and recreates it from the scheme with
                // CreateSchemeNode. Group nodes left without children are then removed.
                if (e.Property.Name == "Name" || e.Property.Name == GROUP || e.Property.Name == "ParamBackwardCompatibilityMode")
                {
                    BeginUpdate();
                    if (e.Property.Name == "Name")
                    {
                        SetNodeImage(SelectedNode, scheme);
                    }
                    else
                    {
                        SelectedNode.Remove();
                        CreateSchemeNode(scheme!, scheme!);
                    }
                    RemoveEmptyGroups();
                    SelectedNode.EnsureVisible();
                    EndUpdate();
                    // Called after EndUpdate so the property grid points at whatever node is
                    // selected once the tree has been rebuilt.
                    SetPropertyGridObject(SelectedNode);
                }

                // These properties are collections shown as child nodes, so the children are
                // cleared and rebuilt from the model rather than patched one by one.
                if (e.Property.Name.Equals("Entries") || e.Property.Name.Equals("Items") || e.Property.Name.Equals("Workflows"))
                {
                    BeginUpdate();
                    node.Nodes.Clear();
                    BuildSchemeNode(node, (ADIF_Scheme)node.Tag, node);
                    EndUpdate();
                }
            }

            if (obj is ADIF_ImportSet)
            {
                ADIF_ImportSet importSet = (ADIF_ImportSet)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                schemeChanged = true;
                if (e.Property.Name == "Name")
                {
                    BeginUpdate();
                    SetNodeImage(SelectedNode, importSet);
                    EndUpdate();
                }

                if (e.Property.Name == "Entries")
                {
                    BeginUpdate();
                    node.Nodes.Clear();
                    BuildImportSetNode(node, (ADIF_ImportSet)node.Tag, node);
                    EndUpdate();
                }
            }

            if (obj is ADIF_ImportEntry)
            {
                ADIF_ImportEntry importEntry = (ADIF_ImportEntry)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                schemeChanged = true;
                // Name and IsActive are both refreshed through SetNodeImage; other import entry
                // properties leave the node unchanged but still mark the scheme as changed.
                if (e.Property.Name == "Name")
                {
                    BeginUpdate();
                    SetNodeImage(SelectedNode, importEntry);
                    EndUpdate();
                }
                else if (e.Property.Name == "IsActive")
                {
                    BeginUpdate();
                    SetNodeImage(SelectedNode, importEntry);
                    EndUpdate();
                }

                // The entry's events are its child nodes, so they are rebuilt from the entry after
                // a change to Events.
                if (e.Property.Name.Equals("Events"))
                {
                    BeginUpdate();
                    node.Nodes.Clear();
                    BuildImportEntryNode(node, (ADIF_ImportEntry)node.Tag, node);
                    EndUpdate();
                }
            }

            // Any property change on an attribute array rebuilds its attribute nodes. The array's
            // node must sit directly under its entry's node, because the parent's Tag is cast to
            // ADIF_Entry.
            if (obj is ADIF_AttributeArray)
            {
                ADIF_Entry entry = (ADIF_Entry)SelectedNode.Parent.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                schemeChanged = true;
                BeginUpdate();
                BuildEntryAttributes(SelectedNode, entry, null);
                EndUpdate();
            }

            if (obj is ADIF_WorkflowEntry)
            {
                ADIF_WorkflowEntry workflow = (ADIF_WorkflowEntry)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                schemeChanged = true;
                if (e.Property.Name == "Name")
                {
                    BeginUpdate();
                    SetNodeImage(SelectedNode, workflow);
                    EndUpdate();
                }
            }
            // Event entries set neither scheme nor schemeChanged here, so the scheme found at the
            // start is still saved but table usage is not rebuilt.
            if (obj is ADIF_EventEntry)
            {
                ADIF_EventEntry eventObj = (ADIF_EventEntry)SelectedNode.Tag;
                if (e.Property.Name == "Name")
                {
                    BeginUpdate();
                    SetNodeImage(SelectedNode, eventObj);
                    EndUpdate();
                }
            }

            // Export sets mirror import sets: Name refreshes the image, and Entries rebuilds the
            // child nodes through BuildExportSetNode.
            if (obj is ADIF_ExportSet)
            {
                ADIF_ExportSet exportSet = (ADIF_ExportSet)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                schemeChanged = true;
                if (e.Property.Name == "Name")
                {
                    BeginUpdate();
                    SetNodeImage(SelectedNode, exportSet);
                    EndUpdate();
                }

                if (e.Property.Name == "Entries")
                {
                    BeginUpdate();
                    node.Nodes.Clear();
                    BuildExportSetNode(node, (ADIF_ExportSet)node.Tag, node);
                    EndUpdate();
                }
            }

            if (obj is ADIF_ExportEntry)
            {
                ADIF_ExportEntry exportEntry = (ADIF_ExportEntry)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                schemeChanged = true;
                if (e.Property.Name == "Name")
                {
                    BeginUpdate();
                    SetNodeImage(SelectedNode, exportEntry);
                    EndUpdate();
                }
                else if (e.Property.Name == "IsActive")
                {
                    BeginUpdate();
                    SetNodeImage(SelectedNode, exportEntry);
                    EndUpdate();
                }
            }

            if (obj is ADIF_Attribute)
            {
                ADIF_Attribute attribute = (ADIF_Attribute)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                schemeChanged = true;
                // Only these properties change how an attribute node is shown. Other edits leave
                // the node as it is but still count as a scheme change.
                if (e.Property.Name == "Column" || e.Property.Name == "DBColumn" || e.Property.Name == "PropertyName" || e.Property.Name == "IsKey" || e.Property.Name == "Language")
                {
                    BeginUpdate();
                    SetNodeImage(SelectedNode, attribute);
                    EndUpdate();
                }
            }

            // For XML attributes, relations, indexes, indicators and roles, every property change
            // refreshes the node image. schemeChanged stays false for them, so table usage is not
            // recomputed.
            if (obj is ADIF_XmlAttribute)
            {
                ADIF_XmlAttribute xmlAttribute = (ADIF_XmlAttribute)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                BeginUpdate();
                SetNodeImage(SelectedNode, xmlAttribute);
                EndUpdate();
            }

            if (obj is ADIF_Relation)
            {
                ADIF_Relation relation = (ADIF_Relation)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                BeginUpdate();
                SetNodeImage(SelectedNode, relation);
                EndUpdate();
            }

            if (obj is ADIF_Index)
            {
                ADIF_Index index = (ADIF_Index)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                BeginUpdate();
                SetNodeImage(SelectedNode, index);
                EndUpdate();
            }

            if (obj is ADIF_Indicator)
            {
                ADIF_Indicator indicator = (ADIF_Indicator)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                BeginUpdate();
                SetNodeImage(SelectedNode, indicator);
                EndUpdate();
            }

            if (obj is ADIF_Role)
            {
                ADIF_Role indicator = (ADIF_Role)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                BeginUpdate();
                SetNodeImage(SelectedNode, indicator);
                EndUpdate();
            }

            if (obj is ADIF_SqlCommand)
            {
                ADIF_SqlCommand sqlCommand = (ADIF_SqlCommand)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                schemeChanged = true;
                if (e.Property.Name == "Name" || e.Property.Name == "IsActive")
                {
                    BeginUpdate();
                    SetNodeImage(SelectedNode, sqlCommand);
                    EndUpdate();
                }

                // The command's sub commands are its direct children, one node for each item of
                // SqlCommands, in list order.
                if (e.Property.Name == "SqlCommands")
                {
                    BeginUpdate();
                    node.Nodes.Clear();
                    for (var i = 0; i < sqlCommand.SqlCommands.Count; i++) CreateSqlSubCommandNode(node, sqlCommand.SqlCommands[i]);
                    EndUpdate();
                }
            }

            if (obj is ADIF_CommandGroup)
            {
                ADIF_CommandGroup group = (ADIF_CommandGroup)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                schemeChanged = true;
                // A command group node lists only those commands of its container whose type
                // equals the group's Type. After a change, the group's children are rebuilt from
                // GetByType over the container's full command list, so the container must be found
                // for this node.
                if (e.Property.Name == "SqlCommands")
                {
                    BeginUpdate();
                    node.Nodes.Clear();
                    ADIF_SqlCommandArray sqlCommandsAux = GetCurrentCommandContainer(node)!.SqlCommands.GetByType(group.Type);
                    for (var i = 0; i < sqlCommandsAux.Count; i++) CreateSqlCommandNode(node, sqlCommandsAux[i]);
                    EndUpdate();
                }
            }
            // Parameter definitions only update their node on Name, but any edit still marks the
            // scheme as changed.
            if (obj is AlfaParameterDef)
            {
                scheme = GetCurrentScheme(SelectedNode);
                schemeChanged = true;
                if (e.Property.Name == "Name")
                {
                    BeginUpdate();
                    SetNodeImage(SelectedNode, (AlfaParameterDef)obj);
                    EndUpdate();
                }
            }
            // Table usage entries only get their node properties refreshed; no scheme is
            // reassigned here.
            if (obj is DatabaseTableUsageEntry)
            {
                BeginUpdate();
                SetTableUsageEntryNodeProperties(SelectedNode, (DatabaseTableUsageEntry)obj);
                EndUpdate();
            }

            // Save runs whenever a scheme was resolved. The table usage refresh runs only when a
            // block above marked the change as affecting the scheme.
            if (scheme != null) {
                if (schemeChanged)
                {
                    // Determine the TreeNode object that represents the scheme root node
                    TableUsageAnalyzer.UpdateTableUsage(scheme);
                    // The scheme's table usage is recomputed first. The first child of the scheme
                    // node is then taken as the table usage node, so a scheme node with no
                    // children is skipped.
                    TreeNode? schemeNode = GetCurrentSchemeNode(node);
                    if (schemeNode != null && schemeNode.Nodes.Count > 0) {
                        TreeNode tableUsageNode = schemeNode.Nodes[0];
                        BeginUpdate();
                        // If table usage tree node is not collapsed, update it
                        if (tableUsageNode.Tag is DatabaseTablesUsage)
                        {
                            BuildTableUsageNode(tableUsageNode, (DatabaseTablesUsage)tableUsageNode.Tag, obj!);
                        }
                        // If table usage tree node is collapsed, create a new one
                        else
                        {
                            CreateTablesUsageNode(schemeNode, scheme.TablesUsage, obj!);
                        }

                        EndUpdate();
                    }
                }

                Save(scheme);
            }
        }

        /// <summary>
        /// Right-button drags are ignored. The dragged data is the TreeNode itself, which
        /// OnDragOver and OnDragDrop read back by the TreeNode type; both Move and Copy are
        /// offered, and the target chooses between them.
        /// </summary>
        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            if (e.Button == MouseButtons.Right)
            {
                return;
            }
            TreeNode node = (TreeNode)e.Item;
            // Nodes with no tag or a text tag, command groups, and the attribute, relation and
            // index arrays are not draggable. Only the items inside them start a drag.
            if (node.Tag == null || node.Tag is string || node.Tag is ADIF_CommandGroup || node.Tag is ADIF_AttributeArray || node.Tag is ADIF_RelationArray || node.Tag is ADIF_IndexArray) return;
            DoDragDrop(e.Item, DragDropEffects.Move | DragDropEffects.Copy);
        }

        /// <summary>
        /// Move is the starting effect as the pointer enters; OnDragOver recomputes it at every
        /// position.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            e.Effect = DragDropEffects.Move;
        }

        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
        }

        /// <summary>
        /// The effect starts as None, so any early return rejects the drop at that spot. The
        /// pointer position arrives in screen coordinates and is converted to client coordinates
        /// before the node under it is looked up.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            e.Effect = DragDropEffects.None;
            Point pt = this.PointToClient(new Point(e.X, e.Y));
            TreeNode destinationNode = this.GetNodeAt(pt);
            if (destinationNode == null) return;
            // Scroll
            int decY = this.Height - pt.Y;
            // decY is the distance from the pointer to the bottom edge. With Height 400, a pointer
            // at y 300 gives decY 100, in the lower half, so the next visible node is brought into
            // view and the tree scrolls down. At y 50, decY is 350, in the upper half, so the
            // previous visible node is shown and the tree scrolls up. At exactly decY 200 neither
            // branch runs.
            if (decY < (this.Height / 2) && (decY > 0))
            {
                TreeNode srcNode = this.GetNodeAt(pt.X, pt.Y);
                if (srcNode.NextVisibleNode != null)
                {
                    srcNode.NextVisibleNode.EnsureVisible();
                }
            }
            if (decY > (this.Height / 2) && (decY < this.Height))
            {
                TreeNode srcNode = this.GetNodeAt(pt.X, pt.Y);
                if (srcNode.PrevVisibleNode != null)
                {
                    srcNode.PrevVisibleNode.EnsureVisible();
                }
            }
            // Only drag data carrying a TreeNode is considered; anything else keeps the effect
            // None.
            if (e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
            {
                TreeNode node = (TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode")!;
                try
                {
                    if (node.Tag == null || node.Tag is string)
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    return;
                }
                // Both ends must resolve to a scheme of the same runtime type, so items cannot be
                // dropped into a scheme of another kind.
                ADIF_Scheme scheme = GetCurrentScheme(node)!;
                ADIF_Scheme destinationScheme = GetCurrentScheme(destinationNode)!;
                if (scheme == null || destinationScheme == null) return;
                if (scheme.GetType() != destinationScheme.GetType()) return;
                // Each source tag type lists the target tag types it accepts and then returns, so
                // the first matching type decides. Bit 8 of KeyState is the Ctrl key: with Ctrl
                // held the effect is Copy, otherwise Move. Source types not listed keep None.
                if (node.Tag is ADIF_ImportSet)
                {
                    if (destinationNode.Tag is ADIF_ImportSet || destinationNode.Tag is ADIF_ImportScheme)
                    {
                        e.Effect = (e.KeyState & 8) > 0 ? DragDropEffects.Copy : DragDropEffects.Move;
                    }
                    return;
                }
                if (node.Tag is ADIF_ImportEntry)
                {
                    if (destinationNode.Tag is ADIF_ImportEntry || destinationNode.Tag is ADIF_ImportSet || destinationNode.Tag is ADIF_ImportScheme)
                    {
                        e.Effect = (e.KeyState & 8) > 0 ? DragDropEffects.Copy : DragDropEffects.Move;
                    }
                    return;
                }
                // Attributes, relations and indexes accept a sibling of their own type, their own
                // array node, or an import entry as a target.
                if (node.Tag is ADIF_Attribute)
                {
                    if (destinationNode.Tag is ADIF_Attribute || destinationNode.Tag is ADIF_ImportEntry || destinationNode.Tag is ADIF_AttributeArray)
                    {
                        e.Effect = (e.KeyState & 8) > 0 ? DragDropEffects.Copy : DragDropEffects.Move;
                    }
                    return;
                }
                if (node.Tag is ADIF_Relation)
                {
                    if (destinationNode.Tag is ADIF_Relation || destinationNode.Tag is ADIF_ImportEntry || destinationNode.Tag is ADIF_RelationArray)
                    {
                        e.Effect = (e.KeyState & 8) > 0 ? DragDropEffects.Copy : DragDropEffects.Move;
                    }
                    return;
                }
                if (node.Tag is ADIF_Index)
                {
                    if (destinationNode.Tag is ADIF_Index || destinationNode.Tag is ADIF_ImportEntry || destinationNode.Tag is ADIF_IndexArray)
                    {
                        e.Effect = (e.KeyState & 8) > 0 ? DragDropEffects.Copy : DragDropEffects.Move;
                    }
                    return;
                }
                // SQL commands accept another command, an import entry or a command group as a
                // target.
                if (node.Tag is ADIF_SqlCommand)
                {
                    if (destinationNode.Tag is ADIF_SqlCommand || destinationNode.Tag is ADIF_ImportEntry || destinationNode.Tag is ADIF_CommandGroup)
                    {
                        e.Effect = (e.KeyState & 8) > 0 ? DragDropEffects.Copy : DragDropEffects.Move;
                    }
                    return;
                }
                if (node.Tag is ADIF_ExportSet)
                {
                    if (destinationNode.Tag is ADIF_ExportSet || destinationNode.Tag is ADIF_ExportScheme)
                    {
                        e.Effect = (e.KeyState & 8) > 0 ? DragDropEffects.Copy : DragDropEffects.Move;
                    }
                    return;
                }
                if (node.Tag is ADIF_ExportEntry)
                {
                    if (destinationNode.Tag is ADIF_ExportEntry || destinationNode.Tag is ADIF_ExportSet || destinationNode.Tag is ADIF_ExportScheme)
                    {
                        e.Effect = (e.KeyState & 8) > 0 ? DragDropEffects.Copy : DragDropEffects.Move;
                    }
                    return;
                }

            }
        }

        /// <summary>
        /// Repeats the node and scheme checks from OnDragOver against the final drop point, then
        /// dispatches on the source tag type. e.Effect still carries the Move or Copy chosen during
        /// OnDragOver, and the handlers branch on it.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            if (e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
            {
                Point pt = this.PointToClient(new Point(e.X, e.Y));
                TreeNode destinationNode = GetNodeAt(pt);
                if (destinationNode == null) return;
                // Read back by type, matching how OnItemDrag passed the node to DoDragDrop.
                TreeNode node = (TreeNode)e.Data.GetData(typeof(TreeNode));
                if (node == null) return;
                if (destinationNode.Tag == null || destinationNode.Tag is string || destinationNode == null)
                {
                    return;
                }
                ADIF_Scheme scheme = GetCurrentScheme(node)!;
                ADIF_Scheme destinationScheme = GetCurrentScheme(destinationNode)!;
                if (scheme == null || destinationScheme == null) return;
                if (scheme.GetType() != destinationScheme.GetType()) return;
                if (node.Tag is ADIF_ImportSet)
                {
                    DropImportSetNode(node, destinationNode, e);
                    return;
                }
                if (node.Tag is ADIF_Attribute)
                {
                    DropAttributeNode(node, destinationNode, e);
                    return;
                }
                if (node.Tag is ADIF_Relation)
                {
                    DropRelationNode(node, destinationNode, e);
                    return;
                }
                if (node.Tag is ADIF_Index)
                {
                    DropIndexNode(node, destinationNode, e);
                    return;
                }
                if (node.Tag is ADIF_SqlCommand)
                {
                    DropSqlCommandNode(node, destinationNode, e);
                    return;
                }
                if (node.Tag is ADIF_ExportSet)
                {
                    DropExportSetNode(node, destinationNode, e);
                    return;
                }
                if (node.Tag is ADIF_ExportEntry)
                {
                    DropExportEntryNode(node, destinationNode, e);
                    return;
                }
            }
        }

        /// <summary>
        /// Moves or copies an SQL command. Dropped on another command, it becomes that command's
        /// sub command, but only when the source's entry is an XML export entry. Dropped on a
        /// command group, Move transfers it between containers and Copy adds a renamed clone; in
        /// both cases the command takes the group's Type.
        /// </summary>
        private void DropSqlCommandNode(TreeNode aSrcNode, TreeNode aDestNode, DragEventArgs e)
        {
            // Dropping a node onto itself does nothing.
            if (aSrcNode == aDestNode) return;
            ADIF_Scheme scheme = GetCurrentScheme(aSrcNode)!;
            if (scheme == null) return;
            ADIF_SqlCommand sqlCommand = (ADIF_SqlCommand)aSrcNode.Tag;
            if (aDestNode.Tag is ADIF_SqlCommand)
            {
                ADIF_SqlCommand dstSqlCommand = (ADIF_SqlCommand)aDestNode.Tag;
                // Determine the old parent tree node of the source ADIF_SqlCommand
                TreeNode srcParentNode = aSrcNode.Parent;
                ADIF_Entry entry = GetCurrentEntry(aSrcNode)!;
                // The command is unlinked from its old parent command, if it has one, and from the
                // entry's own list before it is added under the destination command.
                if (entry is ADIF_ExportEntry && ((ADIF_ExportEntry)entry).ExportType == ADIF_ExportType.XML)
                {
                    // Remove the ADIF_SqlCommand object from its old parent command
                    if (sqlCommand.Parent != null) sqlCommand.Parent.SqlCommands.RemoveObject(sqlCommand);
                    // Remove the ADIF_SqlCommand object from the old ADIF_Entry
                    entry.SqlCommands.RemoveObject(sqlCommand);
                    // Add the ADIF_SqlCommand object to the sub commands array of the destination ADIF_SqlCommand
                    dstSqlCommand.SqlCommands.Add(sqlCommand);
                    // Set the source ADIF_SqlCommand parent pointer to the destination ADIF_SqlCommand
                    sqlCommand.Parent = dstSqlCommand;
                    // The owner stays the source entry, so that entry must implement
                    // ADIF_ICommandContainer for this cast to succeed. The type comes from the
                    // destination, so the sub command matches its new parent.
                    sqlCommand.Owner = (ADIF_ICommandContainer)entry;
                    sqlCommand.Type = dstSqlCommand.Type;
                    BeginUpdate();
                    // Remove the source ADIF_SqlCommand node from its old parent tree node
                    srcParentNode.Nodes.Remove(aSrcNode);
                    // Add the ADIF_SqlCommand node to the destination ADIF_SqlCommand tree node
                    aDestNode.Nodes.Add(aSrcNode);
                    // Re-selecting the moved node keeps the selection and the property grid on the
                    // moved command.
                    SelectedNode = aSrcNode;
                    EndUpdate();
                    SetPropertyGridObject(SelectedNode);
                }
                // Saved whether or not the XML condition held; when it did not, neither the model
                // nor the tree changed.
                Save(scheme);
            }
            else if (aDestNode.Tag is ADIF_CommandGroup)
            {
                ADIF_CommandGroup group = (ADIF_CommandGroup)aDestNode.Tag;
                ADIF_ICommandContainer srcParent = GetCurrentCommandContainer(aSrcNode)!;
                ADIF_ICommandContainer dstParent = GetCurrentCommandContainer(aDestNode)!;
                ADIF_Scheme dstScheme = GetCurrentScheme(aDestNode)!;
                // Without a destination scheme or container there is nowhere to add the command,
                // so the drop is ignored.
                if (dstScheme == null || dstParent == null) return;
                // On Move the command leaves the source container and joins the destination
                // through AddCommand. Setting its Type to the group's Type makes GetByType list it
                // under the target group. Both schemes are saved when the containers belong to
                // different schemes.
                if (e.Effect == DragDropEffects.Move)
                {
                    srcParent.SqlCommands.RemoveObject(sqlCommand);
                    dstParent.AddCommand(sqlCommand);
                    sqlCommand.Type = group.Type;
                    BeginUpdate();
                    aSrcNode.Remove();
                    aDestNode.Nodes.Add(aSrcNode);
                    aDestNode.Expand();
                    SelectedNode = aSrcNode;
                    EndUpdate();
                    Save(scheme);
                    if (scheme != dstScheme) Save(dstScheme);
                }
                else
                {
                    // On Copy the command is cloned through XmlSerializableUtils.Copy with the
                    // SqlCommand element name, given a name unique within the destination
                    // container, and added there. Only the destination scheme is saved because the
                    // source is unchanged, and the new node's text is the unique name.
                    ADIF_SqlCommand nSqlCommand = new ADIF_SqlCommand();
                    XmlSerializableUtils.Copy(sqlCommand, "SqlCommand", nSqlCommand);
                    nSqlCommand.Name = dstParent.SqlCommands.GetUniqueName(sqlCommand.Name);
                    nSqlCommand.Type = group.Type;
                    dstParent.AddCommand(nSqlCommand);
                    Save(dstScheme);
                    BeginUpdate();
                    TreeNode aNode = aDestNode.Nodes.Add(nSqlCommand.Name);
                    SetNodeImage(aNode, nSqlCommand);
                    aDestNode.Expand();
                    SelectedNode = aNode;
                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// Reorders or transfers an index. Dropped on a sibling index under the same tree parent,
        /// it moves to the target's position within the same entry. Otherwise it is moved or copied
        /// into the import entry found from the target node.
        /// </summary>
        private void DropIndexNode(TreeNode aSrcNode, TreeNode aDestNode, DragEventArgs e)
        {
            if (aSrcNode == aDestNode) return;
            ADIF_ImportScheme scheme = GetCurrentImportScheme(aSrcNode)!;
            if (scheme == null) return;
            ADIF_Index obj = (ADIF_Index)aSrcNode.Tag;
            if (aDestNode.Tag is ADIF_Index && aSrcNode.Parent == aDestNode.Parent)
            {
                ADIF_Index subObj = (ADIF_Index)aDestNode.Tag;
                TreeNode aSrcNodeP = aSrcNode.Parent;
                ADIF_ImportEntry entry = GetCurrentImportEntry(aSrcNode)!;
                // The list is reordered by removing the index and then inserting it at the
                // target's old position. With [A, B, C], dropping C on A removes index 2 and
                // inserts at 0, giving [C, A, B]; dropping A on C removes index 0 and inserts at
                // 2, giving [B, C, A].
                int srcIdx = entry.Indexes.IndexOfObject(obj);
                int dstIdx = entry.Indexes.IndexOfObject(subObj);
                entry.Indexes.RemoveAt(srcIdx);
                entry.Indexes.Insert(dstIdx, obj);
                Save(scheme);
                BeginUpdate();
                // The target's position is read from the tree siblings before the source node is
                // removed. The tree therefore goes through the same remove-then-insert steps as
                // the list and ends in the same order.
                dstIdx = aSrcNodeP.Nodes.IndexOf(aDestNode);
                aSrcNodeP.Nodes.Remove(aSrcNode);
                aSrcNodeP.Nodes.Insert(dstIdx, aSrcNode);
                SelectedNode = aSrcNode;
                EndUpdate();
                SetPropertyGridObject(SelectedNode);
                return;
            }
            // Determine the old parent ADIF_Entry by checking the source ADIF_Index's parent
            ADIF_ImportEntry entryP = GetCurrentImportEntry(aSrcNode)!;
            // Determine the new parent ADIF_Entry by checking the destination node's parent
            ADIF_ImportScheme entryD = GetCurrentImportScheme(aDestNode)!;
            // The target may be an index under another parent, an import entry or an index array
            // node. When the target resolves to the source's own entry, as with its own index
            // array node, the parents differ and the drop lands here. A Move then removes the
            // index and appends it, so it ends last in the list.
            ADIF_ImportEntry entryDNew = GetCurrentImportEntry(aDestNode)!;
            // Both the destination scheme and the destination entry are needed; a target outside
            // any import entry is ignored.
            if (entryD == null || entryDNew == null) return;
            ADIF_Index? nObj = null;
            // On Move the same object leaves its source entry and the source scheme is saved. On
            // Copy a new index is filled by XML copy and the source is left untouched. Either way
            // the object is appended to the destination entry's Indexes, and the destination
            // scheme is saved.
            if (e.Effect == DragDropEffects.Move)
            {
                String schemeName = entryD.Name;
                nObj = obj;
                entryP.Indexes.RemoveObject(obj);
                Save(scheme);
            }
            else
            {
                nObj = new ADIF_Index();
                XmlSerializableUtils.Copy(obj, "Relation", nObj);
            }
            entryDNew.Indexes.Add(nObj);
            Save(entryD);
            BeginUpdate();
            // The destination entry's node is found from the target node, and the group node for
            // its Indexes collection is located under it. A moved node is re-parented there, while
            // a copy gets a new item node.
            TreeNode grpSrc = GetCurrentImportEntryNode(aDestNode)!;
            TreeNode grpDest = GetEntryGroupNode(grpSrc, entryDNew.Indexes)!;
            if (e.Effect == DragDropEffects.Move)
            {
                aSrcNode.Remove();
                grpDest.Nodes.Add(aSrcNode);
            }
            else
            {
                CreateEntryGroupItemNode(grpDest, nObj, nObj);
            }
            grpDest.Expand();
            EndUpdate();
            // The selection is not changed here, so the grid keeps the object of whichever node
            // was already selected.
            SetPropertyGridObject(SelectedNode);
        }

        /// <summary>
        /// Follows the same steps as DropIndexNode, applied to the Relations collection of the
        /// import entries.
        /// </summary>
        private void DropRelationNode(TreeNode aSrcNode, TreeNode aDestNode, DragEventArgs e)
        {
            if (aSrcNode == aDestNode) return;
            ADIF_ImportScheme scheme = GetCurrentImportScheme(aSrcNode)!;
            if (scheme == null) return;
            ADIF_Relation obj = (ADIF_Relation)aSrcNode.Tag;
            if (aDestNode.Tag is ADIF_Relation && aSrcNode.Parent == aDestNode.Parent)
            {
                ADIF_Relation subObj = (ADIF_Relation)aDestNode.Tag;
                TreeNode aSrcNodeP = aSrcNode.Parent;
                ADIF_ImportEntry entry = GetCurrentImportEntry(aSrcNode)!;
                // Uses the same remove-then-insert reorder as for indexes. With [R1, R2, R3],
                // dropping R1 on R2 removes index 0 and inserts at 1, giving [R2, R1, R3].
                int srcIdx = entry.Relations.IndexOfObject(obj);
                int dstIdx = entry.Relations.IndexOfObject(subObj);
                entry.Relations.RemoveAt(srcIdx);
                entry.Relations.Insert(dstIdx, obj);
                Save(scheme);
                BeginUpdate();
                dstIdx = aSrcNodeP.Nodes.IndexOf(aDestNode);
                aSrcNodeP.Nodes.Remove(aSrcNode);
                aSrcNodeP.Nodes.Insert(dstIdx, aSrcNode);
                SelectedNode = aSrcNode;
                EndUpdate();
                SetPropertyGridObject(SelectedNode);
                return;
            }
            // Determine the old parent ADIF_Entry by checking the source ADIF_Relation's parent
            ADIF_ImportEntry entryP = GetCurrentImportEntry(aSrcNode)!;
            // Determine the new parent ADIF_Entry by checking the destination node's parent
            ADIF_ImportScheme entryD = GetCurrentImportScheme(aDestNode)!;
            ADIF_ImportEntry entryDNew = GetCurrentImportEntry(aDestNode)!;
            if (entryD == null || entryDNew == null) return;
            ADIF_Relation? nObj = null;
            if (e.Effect == DragDropEffects.Move)
            {
                String schemeName = entryD.Name;
                nObj = obj;
                entryP.Relations.RemoveObject(obj);
                Save(scheme);
            }
            else
            {
                nObj = new ADIF_Relation();
                XmlSerializableUtils.Copy(obj, "Relation", nObj);
            }
            // Appended at the end of the destination entry's relations, whether it was moved or
            // copied.
            entryDNew.Relations.Add(nObj);
            Save(entryD);
            BeginUpdate();
            TreeNode grpSrc = GetCurrentImportEntryNode(aDestNode)!;
            TreeNode grpDest = GetEntryGroupNode(grpSrc, entryDNew.Relations)!;
            if (e.Effect == DragDropEffects.Move)
            {
                aSrcNode.Remove();
                grpDest.Nodes.Add(aSrcNode);
            }
            else
            {
                CreateEntryGroupItemNode(grpDest, nObj, nObj);
            }
            grpDest.Expand();
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
        }
    }
}
