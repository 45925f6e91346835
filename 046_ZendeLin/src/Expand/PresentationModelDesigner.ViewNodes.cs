/*
 * Builds and refreshes the designer's explorer tree for the presentation model: visualization
 * items, workspaces and view entries, graphic and edit views, profiles, presentation objects with
 * their buttons and items, XML objects and monitor templates. Each Create method adds a node under
 * a given parent, stores the model object in Tag, and sets a picture key and HasMenu. Each one
 * also calls SelectNode when that object is reference-equal to the selection argument passed down
 * the recursion. Rescan methods work on an existing node: they read the model object back from its
 * Tag, clear its children and rebuild them, so the Tag must hold the expected type before they
 * run. The top-level tree builders read their lists and group names from ms.ViewManager and attach
 * nodes to the shared root node fields.
 */
using QuanoLix;

using AlfaCore;

using PrideRen;

using PrideRen.Expand;

using System;

 
namespace ZendeLin.Expand {
    public partial class PresentationModelDesigner : ExpandDesigner, IPresentationModelDesigner {
        //---------------------------------------------    
        private void BuildSelectorClassEntryNode(AlfaExplNode aNode, object aSelObj)
        {
            // Children are cleared first so that calling this again on the same node replaces the
            // subtree instead of appending a second copy.
            aNode.ClearNodes();
            // The node's Tag must already hold an AlfaSelectorClassEntry; any other object throws
            // InvalidCastException here.
            AlfaSelectorClassEntry aEntry = (AlfaSelectorClassEntry)aNode.Tag; 
            // The == here compares references, so only the very same entry instance selects the
            // node, not an equal copy.
            if (aSelObj != null && aEntry == aSelObj) { 
                SelectNode(aNode); 
            }

            // Without a view definition the entry node is left with no children.
            if (aEntry.ViewDef != null)
            {
                // The single child node is labelled with the view definition's name, not the
                // entry's.
                AlfaExplNode viewNode = aNode.CreateNode(aEntry.ViewDef.Name) as AlfaExplNode;
                viewNode.HasMenu = true;
                viewNode.Tag = aEntry.ViewDef;
                viewNode.Picture = "View.png";
                aNode.IsExpanded = true;
                if (aSelObj != null && aEntry.ViewDef == aSelObj)
                {
                    SelectNode(aNode);
                }
                // The Tag is assigned above before this call, because RescanViewNode passes the
                // node to GetViewDefFromNode and then clears and refills the node's children.
                RescanViewNode(viewNode, aSelObj); 
            }
        }

        //---------------------------------------------    
        private void CreateVisualizationItemsTree(object aSelObj)
        {
            // Unlike the presentation, XML object and monitor builders, this one clears its root
            // first, so it can be called repeatedly.
            visualizationRoot.ClearNodes(); 
            visualizationRoot.Text = Tr.Translate("Visualization Items"); 

            AlfaViewManager viewMan = ms.ViewManager; 
            // Each group name gets its own node; the items are then matched to groups by exact
            // string comparison.
            AlfaStrArray groups = viewMan.GetVisualizationItemGroups(); 

            for (int n = 0; n < groups.Count; n++)
            {
                AlfaExplNode groupNode = visualizationRoot.CreateNode(groups[n]) as AlfaExplNode;
                // The Tag is a string marker instead of a model object, which lets group nodes be
                // told apart from item nodes by their Tag.
                groupNode.Tag = "VisualizationItemGroup";
                groupNode.Picture = "Group";
                groupNode.HasMenu = true; 

                // Every group scans the whole item list, so the cost grows with groups times
                // items.
                for (int k = 0; k < viewMan.VisualizationItems.Count; k++)
                {
                    VisualizationItem item = viewMan.VisualizationItems[k];
                    if (item.Group != groups[n]) { continue; }
                    CreateVisualizationItemNode(groupNode, item, aSelObj); 
                }
            }

            // Items with an empty Group go directly under the root, after all group nodes. An item
            // whose group is neither empty nor in the group list gets no node. Example: groups
            // {"A"} and items x(A), y(""), z(B) give root → A → x, then root → y, and no node for
            // z.
            for (int k = 0; k < viewMan.VisualizationItems.Count; k++)
            {
                VisualizationItem item = viewMan.VisualizationItems[k];
                if (item.Group != "") { continue; }
                CreateVisualizationItemNode(visualizationRoot, item, aSelObj); 
            }
        }

        //---------------------------------------------
        private AlfaExplNode CreateVisualizationItemNode(AlfaExplNode aParentNode, VisualizationItem anItem, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(anItem.Name) as AlfaExplNode;
            node.HasMenu = true;

            // Creation and refresh share BuildVisualizationItemNode, so a rebuilt node gets the
            // same text, picture and tag as a new one.
            BuildVisualizationItemNode(node, anItem, aSelObj);

            return node;
        }

        //---------------------------------------------
        private void BuildVisualizationItemNode(AlfaExplNode aNode, VisualizationItem anItem, object aSelObj)
        {
            aNode.Text = anItem.Name;
            // The picture key is "XmlObject" followed by the enum name of the item's
            // Accessibility.
            aNode.Picture = "XmlObject" + anItem.Accessibility.ToString();
            aNode.Tag = anItem;
            aNode.ClearNodes();

            // Equals is used here rather than ==, so selection follows the item type's own
            // equality.
            if (aSelObj != null && anItem.Equals(aSelObj)) 
            { 
                SelectNode(aNode); 
            }
        }

        //---------------------------------------------    
        private AlfaExplNode CreateWorkSpaceNode(AlfaExplNode aParentNode, AlfaWorkSpaceDef aDef, AlfaViewEntry anEntry, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            node.HasMenu = true;

            // When the workspace is reached through a view entry, the entry becomes the Tag so
            // that menu actions act on the entry; a bare definition tags itself.
            if (anEntry != null)
            {
                node.Tag = anEntry;
            }
            else
            {
                node.Tag = aDef; 
            }

            // Entries are built recursively through CreateViewEntryNode; hidden entries add
            // nothing.
            for (int k = 0; k < aDef.Entries.Count; k++)
            {
                CreateViewEntryNode(node, aDef.Entries[k], aSelObj); 
            }

            if (aDef.TechInfo.Warning == true)
            {
                node.Picture = "Warning";
            }
            else
            {
                node.Picture = "Workspace.png";
            }
          
            // The node is selected whether the selection is the definition itself or the entry
            // that refers to it.
            if (aSelObj == aDef || aSelObj == anEntry)
            {
                SelectNode(node);
            }

            return node;
        }

        //---------------------------------------------
        private AlfaExplNode CreateViewEntryNode(AlfaExplNode aParentNode, AlfaViewEntry aViewEntry, object aSelObj)
        {
            AlfaViewManager viewMan = ms.ViewManager;
            AlfaExplNode node = null; 
            bool warning = false; 

            // Hidden entries return null and create no node; callers in this file ignore the
            // return value, so the entry is simply absent from the tree.
            if (aViewEntry.Visibility == Visibility.Hidden)
            {
                return null; 
            }

            switch (aViewEntry.Type)
            {
                case AlfaViewEntry.Types.Workspace:
                    {         
                        // The workspace is looked up by the entry's name; a missing definition
                        // produces a plain placeholder node flagged with a warning.
                        AlfaWorkSpaceDef def = viewMan.GetWorkSpaceDef(aViewEntry.Name);
                        if (def != null)
                        {
                            node = CreateWorkSpaceNode(aParentNode, def, aViewEntry, aSelObj);
                        }
                        else
                        {
                            warning = true;
                            node = aParentNode.CreateNode(aViewEntry.Name) as AlfaExplNode;
                            node.HasMenu = true; 
                        }
             
                        // The Tag is forced to the entry even in the placeholder path, so the node
                        // always refers back to the view entry rather than to a definition.
                        node.Tag = aViewEntry; // Важно!!!                       
                        break;
                    }
                case AlfaViewEntry.Types.GraphicView:
                    {                    
                        // A graphic view whose definition cannot be found gets the same
                        // placeholder-and-warning treatment as a missing workspace.
                        AlfaViewDef def = viewMan.GetGraphicViewDef(aViewEntry.Name);
                        if (def != null)
                        {
                            node = CreateGraphicViewNode(aParentNode, def, aViewEntry, aSelObj);
                        }
                        else
                        {
                            warning = true;
                            node = aParentNode.CreateNode(aViewEntry.Name) as AlfaExplNode;
                            node.HasMenu = true;
                        }

                        node.Tag = aViewEntry; // Важно!!!    
                        break;
                    }
                case AlfaViewEntry.Types.Report:
                    {
                        AlfaReport report = null;
                        try
                        {
                            // Any exception from loading the report is logged and treated like a
                            // missing report, so one broken report cannot stop the tree from being
                            // built.
                            report = ms.ReportManager.GetReport(aViewEntry.Name);
                        }
                        catch (Exception exc)
                        {
                            LogHelper.WriteDebug(LogSubjects.DesignTime, exc.Message, exc, false); 
                            // Report не грузился... плохо, но не хватает данных для корректной инициализации.
                        }

                        if (report == null)
                        {
                            warning = true; 
                        }

                        node = aParentNode.CreateNode(aViewEntry.Name) as AlfaExplNode;
                        node.HasMenu = true;    

                        node.Tag = aViewEntry; // Важно!!!   

                        if (report != null)
                        {
                            // A loaded report's picture is chosen from its state and accessibility
                            // by GetReportStateNodeImageKey.
                            node.Picture = GetReportStateNodeImageKey(report.State, report.Accessibility); 
                        }
                        else
                        {
                            node.Picture = "Warning";
                        }

                        if (aViewEntry == aSelObj)
                        {
                            SelectNode(node);
                        }
                        break; 
                    }
                case AlfaViewEntry.Types.Profile:
                    {
                        // A profile that failed to load (Profile is null) gets a warning
                        // placeholder without the profile's group and property children.
                        if (aViewEntry.Profile != null)
                        {
                            node = CreateProfileNode(aParentNode, aViewEntry);
                        }
                        else // Если объект не загрузился.
                        {
                            warning = true;
                            node = aParentNode.CreateNode(aViewEntry.Name) as AlfaExplNode;
                            node.HasMenu = true;
                        }

                        node.Tag = aViewEntry; // Важно!!!  
                        if (aViewEntry == aSelObj)
                        {
                            SelectNode(node);
                        }
                        break; 
                    }

              
                case AlfaViewEntry.Types.PanelGroup: 
                {

                    // A panel group has no context menu; its buttons are listed first, then its
                    // sub-entries, built recursively.
                    node = aParentNode.CreateNode(aViewEntry.Name) as AlfaExplNode;
                    node.Tag = aViewEntry; // Важно!!!      
                    if (aViewEntry == aSelObj)
                    {
                        SelectNode(node);
                    }

                    for (int k = 0; k < aViewEntry.Buttons.Count; k++)
                    {
                        CreateButtonNode(node, aViewEntry.Buttons[k], aSelObj);
                    }

                    for (int k = 0; k < aViewEntry.SubEntries.Count; k++)
                    {
                        CreateViewEntryNode(node, aViewEntry.SubEntries[k], aSelObj);
                    }
                    break;
                }
                default:
                {
                    // Entry types with no specific branch get a bare node with no menu, picture or
                    // children.
                    node = aParentNode.CreateNode(aViewEntry.Name) as AlfaExplNode;
                    node.Tag = aViewEntry;
                    if (aViewEntry == aSelObj)
                    {
                        SelectNode(node);
                    }
                    break;
                }
            }

            // A configuration suffix is appended to the node text, using the caption if present
            // and the config name otherwise. Example: Name "Orders", ConfigName "cfg1", empty
            // Caption gives "Orders_cfg1"; with Caption "Main" it gives "Orders_Main".
            if (string.IsNullOrEmpty(aViewEntry.ConfigName) == false)
            {
                string text = (string.IsNullOrEmpty(aViewEntry.Caption) == false) ? aViewEntry.Caption : aViewEntry.ConfigName;
                node.Text = node.Text + "_" + text; 
            }

            // Visibility rule nodes are only added for entries that resolved, and they come after
            // any children created above.
            if (aParentNode != null && warning == false)
            {
                PresentationModelDesignerHelpers.CreateVisibilityRuleNodes(this, node, aViewEntry.VisibilityRules);
            }

            // The warning picture is set last so that it overrides whatever picture the
            // type-specific branch assigned.
            if (warning == true)
            {
                node.Picture = "Warning";
            }

            return node;
        }

        //---------------------------------------------    
        private AlfaExplNode CreateProfileNode(AlfaExplNode aParentNode, AlfaViewEntry anEntry)
        {
            // The profile is passed down only through the node's Tag; RescanProfileNode reads it
            // from there.
            ObjectProfileDef def = anEntry.Profile as ObjectProfileDef;

            AlfaExplNode node = null; 

            // Both branches create the same node, but when the parent's Tag is not an
            // IButtonContainer the profile node is moved to index 0 so it shows before its
            // siblings.
            if (aParentNode.Tag is IButtonContainer)
            {
                node = aParentNode.CreateNode(anEntry.Name) as AlfaExplNode;
            }
            else
            {
                node = aParentNode.CreateNode(anEntry.Name) as AlfaExplNode;
                aParentNode.Nodes.Remove(node);
                aParentNode.Nodes.Insert(0, node); 
            }
            
            node.Tag = anEntry;
            node.Picture = "Action";
            node.HasMenu = true;


            // The selection is passed as null, so no profile child is selected while the node is
            // first created.
            RescanProfileNode(node, null); 


            return node;
        }

        //---------------------------------------------
        private void RescanProfileNode(AlfaExplNode aParentNode, object aSelObj)
        {
            // The tag must be a TorlafenViewEntry; any other tag throws an invalid cast.
            // ClearNodes runs before the null check, so a profile that failed to load leaves an
            // empty node.
            AlfaViewEntry entry = (AlfaViewEntry)aParentNode.Tag; 

            // The profile is read before the children are cleared.
            ObjectProfileDef def = entry.Profile;
            aParentNode.ClearNodes();

            if (def == null) { return; }

            for (int k=0; k<def.Entries.Count; k++)
            {
                ProfileEntryDef entryDef = def.Entries[k];

                // Entries are dispatched by runtime type; an entry that is neither a group nor a
                // property is skipped without creating a node.
                if (entryDef is ProfileGroupDef)
                {
                    CreateProfileGroupNode(aParentNode, (ProfileGroupDef)entryDef, aSelObj);
                }
                else if (entryDef is ProfilePropertyDef)
                {
                    CreateProfilePropertyNode(aParentNode, (ProfilePropertyDef)entryDef, aSelObj);
                }
            }
        }

        //---------------------------------------------    
        private void CreateProfileGroupNode(AlfaExplNode aParentNode, ProfileGroupDef aDef, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            node.Picture = "Presentation";
            node.Tag = aDef;
            node.HasMenu = true;


            RescanProfileGroupNode(node, aDef, aSelObj); 
        }

        //---------------------------------------------  
        private void RescanProfileGroupNode(AlfaExplNode aNode, ProfileGroupDef aDef, object aSelObj)
        {
            // The node's existing children are removed so a rescan rebuilds the group from its
            // current entries.
            aNode.ClearNodes();

            ProfileGroupDef groupDef = (ProfileGroupDef)aDef;

            for (int k = 0; k < groupDef.Entries.Count; k++)
            {
                ProfileEntryDef def = groupDef.Entries[k];
                // Every entry of a group is cast to ProfilePropertyDef, so a group holds
                // properties only; any other entry type throws InvalidCastException.
                CreateProfilePropertyNode(aNode, (ProfilePropertyDef)def, aSelObj);
            }

            // The group node is selected after its properties are built, so this selection call
            // comes after any made for its children.
            if (aSelObj == aDef)
            {
                SelectNode(aNode);
            }
        }

        //---------------------------------------------
        private void CreateProfilePropertyNode(AlfaExplNode aParentNode, ProfilePropertyDef aDef, object aSelObj)
        {


            AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            node.Picture = "MenuItem"; 
            node.Tag = aDef; 
            node.HasMenu = true;

           

            if (aSelObj == aDef)
            {
                SelectNode(node);
            }

        }

        //---------------------------------------------    
        private void RescanViewNode(AlfaExplNode aNode, object aSelTag)
        {
            // The view definition is fetched before the children are cleared. The loop at the end
            // relies on the rebuilt children being in place.
            AlfaViewDef viewDef = GetViewDefFromNode(aNode);
            aNode.ClearNodes();

            // Children are built in a fixed order: presentation objects, then control visibility
            // rules, then secondary views.
            for (int k = 0; k < viewDef.PresentationObjects.Count; k++)
            {
                AlfaPresentationDef def = viewDef.PresentationObjects[k];
                CreatePresentationObjectNode(aNode, def, aSelTag); 
            }

            PresentationModelDesignerHelpers.CreateVisibilityRuleNodes(this, aNode, viewDef.ControlVisibilityRules); 

            for (int k = 0; k < viewDef.SecondaryViews.Count; k++)
            {
                 CreateSecondaryViewNode(aNode, viewDef.SecondaryViews[k], aSelTag);
            }

            aNode.IsExpanded = true; 
            // Only direct children are searched, and the first child whose Tag is the same
            // reference as the selection is selected. Deeper nodes rely on the selection checks
            // made while they were created.
            if (aNode.HasSubNodes) 
            {
                for (int k = 0; k < aNode.Nodes.Count; k++)
                {
                    AlfaExplNode node = aNode.Nodes[k]; 
                    if (node.Tag == aSelTag)
                    {
                        SelectNode(node); 
                        break;
                    }
                }
             }
        }
       
   
        //---------------------------------------------    
        public void RescanWorkSpaceNode(AlfaExplNode aNode, object aSelObj)
        {
            AlfaViewManager viewMan = ms.ViewManager;
            // Nothing is changed when the node does not resolve to a workspace definition.
            AlfaWorkSpaceDef worspaceDef = GetWorkspace(aNode);  

            if (worspaceDef == null)
            {
                return;
            }

            // The text is refreshed from the definition so that a renamed workspace shows its new
            // name.
            aNode.Text = worspaceDef.Name;
            aNode.ClearNodes(); 

            for (int k = 0; k < worspaceDef.Entries.Count; k++)
            {
                // Entries are rebuilt in definition order; hidden entries produce no node.
                CreateViewEntryNode(aNode, worspaceDef.Entries[k], aSelObj); 
            }

            if (worspaceDef.TechInfo.Warning == true)
            {
                aNode.Picture = "Warning";
            }
            else
            {
                aNode.Picture = "Workspace.png";
            }

            // The node is expanded only when the workspace itself is the selection, which makes
            // its rebuilt entries visible.
            if (worspaceDef == aSelObj)
            {
                SelectNode(aNode);
                aNode.IsExpanded = true; 
            }       
        }
        //---------------------------------------------    
        private AlfaExplNode CreateGraphicViewNode(AlfaExplNode aParentNode, AlfaViewDef aDef, AlfaViewEntry anEntry, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            node.HasMenu = true; 

            // As with workspaces, a view reached through an entry is tagged with the entry, and a
            // standalone view with its definition.
            if (anEntry != null)
            {
                node.Tag = anEntry;
            }
            else
            {
                node.Tag = aDef; 
            }

            // The warning flag replaces the normal view picture; it is decided before the children
            // are added.
            if (aDef.TechInfo.Warning == true)
            {
                node.Picture = "Warning";
            }
            else
            {
                node.Picture = "View.png";
            }

            // Presentation objects come first, then secondary views, matching the order
            // RescanViewNode uses for their children.
            for (int k = 0; k < aDef.PresentationObjects.Count; k++)
            {
                CreatePresentationObjectNode(node, aDef.PresentationObjects[k], aSelObj); 
            }

            for (int k = 0; k < aDef.SecondaryViews.Count; k++)
            {
                CreateSecondaryViewNode(node, aDef.SecondaryViews[k], aSelObj);
            }

            if (aSelObj == aDef || aSelObj == anEntry)
            {
                SelectNode(node);
            }

            return node; 
        }

        //---------------------------------------------
        public AlfaExplNode CreateEditViewNode(AlfaExplNode aParentNode, AlfaViewDef aDef, object aSelObj)
        {
            AlfaExplNode viewNode = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            viewNode.Tag = aDef;
            viewNode.HasMenu = true;

            if (aDef.TechInfo.Warning == true)
            {
                viewNode.Picture = "Warning"; 
            }
            else
            {
                // The picture key includes the Accessibility enum name. Example: a value named X
                // gives "CustomEditorX.png".
                viewNode.Picture = "CustomEditor" + aDef.Accessibility.ToString() + ".png";  
            }

            if (aSelObj == aDef)
            {
                SelectNode(viewNode);
            }

            for (int k = 0; k < aDef.PresentationObjects.Count; k++)
            {
                CreatePresentationObjectNode(viewNode, aDef.PresentationObjects[k], aSelObj); 
            }

            PresentationModelDesignerHelpers.CreateVisibilityRuleNodes(this,viewNode, aDef.ControlVisibilityRules);


            return viewNode;
        }
        //---------------------------------------------    
        private void CreateAllViewsTree()
        {
        }
        //---------------------------------------------    
        private void CreateAllExplorersTree()
        {
        }
        //---------------------------------------------
        private AlfaExplNode CreateExplorerNode(AlfaExplNode aParentNode, AlfaExplorerDef aDef)
        {
            // The default explorer picture is assigned first and replaced by "Warning" when the
            // definition is flagged.
            AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            node.Picture = "Explorer";
            node.Tag = aDef;
            node.HasMenu = true; 

            if (aDef.TechInfo.Warning == true)
            {
                node.Picture = "Warning";
            }

            return node;
        }
        //---------------------------------------------
        //---------------------------------------------
        private void CreatePresentationTree(object aSelObj)
        {
            AlfaViewManager viewMan = ms.ViewManager;
            // The root label carries the total number of presentations, including ones whose group
            // is not listed. Example: 12 presentations give "… - 12" after the translated text.
            presentationRoot.Text = Tr.Translate("Presentation Objects") + " - " + viewMan.Presentations.Count.ToString(); 

            AlfaStrArray groups = viewMan.GetPresentationGroups();

            for (int n = 0; n < groups.Count; n++)
            {
                AlfaExplNode groupNode = presentationRoot.CreateNode(groups[n]) as AlfaExplNode;
                // This is a string marker Tag, as with the other group nodes, distinguishing
                // presentation groups from presentation nodes.
                groupNode.Tag = "PresentationGroup";
                groupNode.Picture = "Group";
                groupNode.HasMenu = true; 

                for (int k = 0; k < viewMan.Presentations.Count; k++)
                {
                    AlfaPresentationDef item = viewMan.Presentations[k];
                    if (item.Group != groups[n]) { continue; }
                    CreatePresentationObjectNode(groupNode, item, aSelObj); 
                }
            }

            // Ungrouped presentations (empty Group) follow the group nodes directly under the
            // root.
            for (int k = 0; k < viewMan.Presentations.Count; k++)
            {
                AlfaPresentationDef item = viewMan.Presentations[k];
                if (item.Group != "") { continue; }
                CreatePresentationObjectNode(presentationRoot, item, aSelObj); 
            }
        }

        //---------------------------------------------    
        private void CreatePresentationObjectNode(AlfaExplNode aParentNode, AlfaPresentationDef aPresDef, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(aPresDef.Name) as AlfaExplNode;
            node.Tag = aPresDef;
            node.HasMenu = true;

            // The Parameters empty check comes first so that indexing [0] is never done on an
            // empty string. A presentation whose parameters start with '<', or that has an XmlDef,
            // gets the parameterised picture. Example: Parameters "<p/>" gives PresentationParam,
            // while Parameters "abc" with an empty XmlDef gives Presentation.
            if ( (aPresDef.Parameters != "" && aPresDef.Parameters[0] == '<') || aPresDef.XmlDef != "")
            {
                node.Picture = "PresentationParam";  // Форма с параметрами или xml модификацией формы.
            }
            else
            {
                node.Picture = "Presentation"; // Обычная форма.
            }

            // The warning check runs after the picture choice so that it overrides both variants.
            if (aPresDef.TechInfo.Warning == true)
            {
                node.Picture = "Warning"; 
            }

            if (aPresDef == aSelObj)
            {
                SelectNode(node);
            }


            // Кнопки.
            for (int k = 0; k < aPresDef.Buttons.Count; k++)
            {
                AlfaButton button = aPresDef.Buttons[k];
                CreateButtonNode(node, button, aSelObj);
            }

            // Компоненты.
            for (int k = 0; k < aPresDef.Items.Count; k++)
            {
                // Component nodes are labelled by the item's ClassName, not a name, and have no
                // children of their own.
                AlfaPresentationItemDef itemDef = aPresDef.Items[k];
                AlfaExplNode itemNode = node.CreateNode(itemDef.ClassName) as AlfaExplNode;
                itemNode.Tag = itemDef;
                itemNode.Picture = "PresentationItem";
                itemNode.HasMenu = true;

              
                if (itemDef == aSelObj)
                {
                    SelectNode(itemNode);
                }
            }
        }

        //---------------------------------------------
        private void RescanPresentationObjectNode(AlfaExplNode aNode, object aSelObject)
        {
            // The tag must be a TorlafenPresentationDef or the cast throws. Text is refreshed,
            // since the name may have changed.
            AlfaPresentationDef aDef = (AlfaPresentationDef)aNode.Tag; 

            // Only the text and the children are refreshed; the picture set when the node was
            // created is left as it is.
            aNode.Text = aDef.Name;
            aNode.ClearNodes();

            // Кнопки.
            for (int k = 0; k < aDef.Buttons.Count; k++)
            {
                AlfaButton button = aDef.Buttons[k];
                CreateButtonNode(aNode, button, aSelObject);
            }

            // Компоненты.
            for (int k = 0; k < aDef.Items.Count; k++)
            {
                AlfaPresentationItemDef itemDef = aDef.Items[k];
                AlfaExplNode itemNode = aNode.CreateNode(itemDef.ClassName) as AlfaExplNode;
                itemNode.Tag = itemDef;
                itemNode.Picture = "PresentationItem";
                itemNode.HasMenu = true; 

                if (itemDef == aSelObject)
                {
                    SelectNode(itemNode);
                }
            }

            // The presentation node itself is selected after its children, when it is the
            // selection.
            if (aSelObject == aDef)
            {
                SelectNode(aNode); 
            }
        }

        //---------------------------------------------
        private void CreateSecondaryViewNode(AlfaExplNode aParentNode, SecondaryViewDef aDef, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            node.Tag = aDef;
            node.HasMenu = true;
            node.Picture = "SecondaryView.png";   
            // Secondary view nodes use the small icon size, unlike the other node kinds built
            // here.
            node.PictureType = AlfaIconType.Small;

            if (aDef == aSelObj)
            {
                // The SelectedNode property is assigned directly here, where the other builders
                // call SelectNode.
                SelectedNode = node;
            }
        }
        //---------------------------------------------
        private void CreateButtonNode(AlfaExplNode aParentNode, AlfaButton aButtonDef, object aSelObj)
        {
            // The node text comes from GetDesignName rather than from the caption.
            string name = aButtonDef.GetDesignName();
            AlfaExplNode node = null;

            if (aParentNode.Tag is IButtonContainer)
            {
                IButtonContainer parent = (IButtonContainer)aParentNode.Tag; 
                node = aParentNode.CreateNode(name) as AlfaExplNode;
            }
            else
            {
                node = aParentNode.CreateNode(name) as AlfaExplNode;
            }

            node.HasMenu = true;
            node.Tag = aButtonDef;
         
            // The picture is chosen as follows: a caption of exactly "-" gives a separator, a
            // button with submenu items gives "Menu", and any other button gives "MenuItem".
            if (aButtonDef.Caption.Equals("-") == false)
            {
                if (aButtonDef.MenuItems.Count != 0)
                {
                    node.Picture = "Menu"; 
                }
                else
                {
                    node.Picture = "MenuItem";
                }
            }
            else
            {
                node.Picture = "MenuSeparator"; 
            }

            if (aButtonDef == aSelObj)
            {
                SelectNode(node);
            }

            // Submenu items are built recursively under this button's node, so nested menus become
            // nested nodes. Each level is checked against the selection.
            for (int k = 0; k < aButtonDef.MenuItems.Count; k++)
            {
                AlfaButton button = aButtonDef.MenuItems[k];
                CreateButtonNode(node, button, aSelObj);
            }
        }

        //---------------------------------------------    
        private void CreateXmlObjectsTree(object aSelObj)
        {
            AlfaViewManager viewMan = ms.ViewManager;
            AlfaStrArray groups = viewMan.GetXmlObjectsGroups();

            for (int n = 0; n < groups.Count; n++)
            {
                AlfaExplNode groupNode = xmlObjectRoot.CreateNode(groups[n]) as AlfaExplNode;
                groupNode.Tag ="XmlObjectGroup";
                groupNode.Picture = "Group";
                groupNode.HasMenu = true; 

                for (int k = 0; k < viewMan.XmlObjects.Count; k++)
                {
                    AlfaXmlObject item = viewMan.XmlObjects[k];
                    if (item.Group != groups[n]) { continue; }
                    CreateXmlObjectNode(groupNode, item, aSelObj); 
                }

                // In light mode a group node that ended up empty is removed again. This happens
                // when all its objects were filtered out by CreateXmlObjectNode.
                if (this.IsDesignLightMode)
                {
                    if (this.xmlObjectRoot.HasSubNodes && groupNode.HasSubNodes == false)
                    {
                        this.xmlObjectRoot.Nodes.Remove(groupNode);
                    }
                }
            }

            // Ungrouped XML objects are appended directly to the root after the groups. The
            // light-mode visibility filter still applies to them inside CreateXmlObjectNode.
            for (int k = 0; k < viewMan.XmlObjects.Count; k++)
            {
                AlfaXmlObject item = viewMan.XmlObjects[k];
                if (item.Group != "") { continue; }
                CreateXmlObjectNode(xmlObjectRoot, item, aSelObj); 
            }
        }

        //---------------------------------------------    
        private void CreateXmlObjectNode(AlfaExplNode aParentNode, AlfaXmlObject anObj, object aSelObj)
        {
            // In light mode only objects whose Visibility is Visible get a node; the rest are
            // skipped silently.
            if (this.IsDesignLightMode && anObj.Visibility != Visibility.Visible)

            {
                return;
            }
            AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
            node.Tag = anObj;
   
    
            // The picture key is "XmlObject" followed by the Accessibility enum name, the same
            // scheme used for visualization items.
            node.Picture = "XmlObject" + anObj.Accessibility.ToString();
            node.HasMenu = true; 
             
            if (anObj == aSelObj)
            {
                SelectNode(node);
            }
        }

        //---------------------------------------------    
        private void CreateMonitorsTree(object aSelObj)
        {
            monitorRoot.Text = Tr.Translate("Monitor Templates"); 

            AlfaViewManager viewMan = ms.ViewManager;
            AlfaStrArray groups = viewMan.GetMonitorGroups();

            for (int n = 0; n < groups.Count; n++)
            {
                // Monitor groups follow the same pattern as the other grouped trees: group nodes
                // first, each holding the monitors whose Group matches exactly.
                AlfaExplNode groupNode = monitorRoot.CreateNode(groups[n]) as AlfaExplNode;
                groupNode.Tag = "MonitorGroup";
                groupNode.Picture = "Group";
                groupNode.HasMenu = true;

                for (int k = 0; k < viewMan.Monitors.Count; k++)
                {
                    AlfaStateMonitorDef item = viewMan.Monitors[k];
                    if (item.Group != groups[n]) { continue; }
                    CreateMonitorNode(groupNode, item, aSelObj); 
                }
            }

            // Monitors with an empty Group are placed directly under the monitor root after all
            // group nodes.
            for (int k = 0; k < viewMan.Monitors.Count; k++)
            {
                AlfaStateMonitorDef item = viewMan.Monitors[k];
                if (item.Group != "") { continue; }
                CreateMonitorNode(monitorRoot, item, aSelObj); 
            }

        }
    }
}
