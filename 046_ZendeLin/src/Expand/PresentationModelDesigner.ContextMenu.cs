/*
 * Decides which context-menu commands the designer tree offers for a node, and whether each one is
 * enabled. FillContextMenu builds the menu: object-specific entries first, Save As in design mode,
 * then Cut, Copy, Paste and Delete items (each guarded by a CanCreate* check), and navigation
 * last. Each clipboard or delete item is passed to a Ce* method that sets its Enabled flag. Those
 * methods read SelectedNode rather than the node given to FillContextMenu, so they assume the menu
 * is built for the selected node. Enablement depends on the mode (IsDesignMode,
 * IsDesignLightMode), the developer flag, and the public/protected/private accessibility of the
 * node's Tag or of an owning ancestor found through the parent chain.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using PrideRen;
using PrideRen.Expand;
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;



namespace ZendeLin.Expand
{
    /// <summary>
    /// Interakce pro klientskou část expertního designeru - modelu prezentace
    /// </summary>
    public partial class PresentationModelDesigner : ExpandDesigner, IPresentationModelDesigner
    {
        #region PropSettings

        /// <summary>
        /// Rebuilds the children of a class-settings node as a "Properties" node with one child per
        /// property. The parent's Tag must be an AlfaClassSettings; otherwise the as cast gives
        /// null and reading Properties throws.
        /// </summary>
        private void BuildClassSettingsPropsNode(AlfaExplNode aParent, object aSelObj)
        {
            AlfaClassSettings dataObj = aParent.Tag as AlfaClassSettings;

            // Clearing first means calling this again replaces the subtree instead of adding a
            // second "Properties" node; the null-conditional skips the call when Nodes is null.
            aParent.Nodes?.Clear();

            AlfaExplNode propsRoot = aParent.CreateNode(Tr.Translate("Properties")) as AlfaExplNode;
            // Tagging the root with the collection itself gives this node an identity of its own,
            // separate from the individual property nodes.
            propsRoot.Tag = dataObj.Properties;
            propsRoot.Picture = "Attribute";
            propsRoot.HasMenu = true;

            // The tree ends up as class settings node, then Properties node, then property node;
            // CeDelete depends on this shape when it reads the class settings two levels above a
            // selected AlfaClassPropSettings.
            dataObj.Properties.DoForEach(s => CreateClassPropSettingsNode(propsRoot, s, aSelObj));
        }

        #endregion

        #region Context menu

        #region Node Events
        /// <summary>
        /// Změna metody uzlu, ovládajícího editační metodu grafické části
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnNodeMethodChanged(object sender, AlfaDEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Najde pro daný uzel rodičovský uzel, mající jako Tag objekt typu AlfaObjectViewDef
        /// </summary>
        /// <param name="aNode">Výchozí uzel</param>
        private AlfaObjectViewDef GetParentObjectView(AlfaExplNode aNode)
        {
            // Stays null when no ancestor carries an AlfaObjectViewDef.
            AlfaObjectViewDef retval = null;

            // The search starts at the parent, so the node's own Tag is never returned. It ends at
            // the first node whose Parent is not an AlfaExplNode.
            for (AlfaExplNode temp = aNode.Parent as AlfaExplNode; temp != null; temp = temp.Parent as AlfaExplNode)
            {
                // Takes the nearest match. For example, with a chain node → A (string tag) → B
                // (AlfaObjectViewDef) → C (AlfaObjectViewDef), B's tag is returned and C is never
                // reached.
                if (temp.Tag is AlfaObjectViewDef)
                {
                    retval = temp.Tag as AlfaObjectViewDef;
                    break;
                }
            }

            return retval;
        }

        /// <summary>
        /// Vlož menu pro práci s clipboardem - obecná délka = 4, optimisticky.
        /// </summary>
        /// <param name="anItem">Prvek "Vlož"</param>
        public void CePaste(WebDesignerMenuItem anItem)
        {
            // Starts disabled, so every early return below leaves Paste unavailable.
            anItem.Enabled = false;

            var _node = this.SelectedNode;  // aktivní uzel

            if (_node == null)
                return;

            // pokud model je vypnut a uzel je objekt, tak vypni
            if (IsDesignLightMode && _node.Tag is AlfaClassSettings)
                return;

            // prázdný clipboard
            if (string.IsNullOrWhiteSpace(ModelSource.ExpandManager.Clipboard))
                return;

            // Declared outside the try so the finally block can close it whatever path is taken.
            MemoryStream _stream = null;

            try
            {
                // clipboard je v pořádku
                _stream = new MemoryStream(1024);

                // The clipboard text is encoded as UTF-8 into memory so an XML reader can consume
                // it as a stream.
                StreamWriter _writer = new StreamWriter(_stream, Encoding.UTF8);
                _writer.Write(ModelSource.ExpandManager.Clipboard);
                // Flush pushes the buffered characters into the stream before it is rewound;
                // otherwise the stream could still be empty when it is read.
                _writer.Flush();

                // Rewinding sets the read position back to the first byte the writer produced.
                _stream.Position = 0;

                // The reader is only constructed here. No XML is read from it in this method, so
                // the clipboard content is not validated.
                var _reader = new XmlTextReader(_stream);

                if (_reader != null)
                {
                    // From this point the item is enabled. Developers keep it enabled, and for
                    // everyone else the checks below may narrow it. If none of them matches a
                    // node, it stays enabled.
                    anItem.Enabled = true;

                    // The checks run in priority order and the first match decides; a content area
                    // wins over the node's own tag, and so on down the list.
                    if (!ms.ExpandManager.IsDeveloper)      // pokud nejsi vývojář, tak to MUSÍ BÝT PUBLIC, jinak zapomeňte na úpravu GUI
                    {
                        // A node inside a content area takes its rights from that area. For
                        // example, an item under a non-public area is disabled even when its own
                        // tag is public.
                        var areaNode = GetContentArea(_node);

                        if (areaNode != null)
                        {
                            // A content area stops the checks here regardless of what the node
                            // itself holds.
                            anItem.Enabled = ((AlfaObjectDef)areaNode).IsPublic;
                            return;
                        }

                        if (_node.Tag is AlfaViewDef)
                        {
                            anItem.Enabled = ((AlfaViewDef)_node.Tag).IsPublic;
                            return;
                        }

                        // The selector and view lookups apply only to nodes with a parent, so the
                        // root node skips them.
                        if (_node.Parent != null)
                        {
                            if (GetSelectorDefFromNode(_node) != null)
                            {
                                // When a selector is found, the flag comes from the parent node's
                                // Tag cast to AlfaSelectorDef, not from the value returned by the
                                // lookup.
                                anItem.Enabled = ((AlfaSelectorDef)_node.Parent.Tag).IsPublic;
                                return;
                            }

                            var _viewDef = GetViewDefFromNode(_node);

                            if (_viewDef != null)
                            {
                                anItem.Enabled = _viewDef.IsPublic;
                                return;
                            }
                        }

                        // Presentation definitions, their items and buttons all require a selector
                        // to be found and to be public; if no selector is found the item becomes
                        // disabled.
                        if (SelectedNode.Tag is AlfaPresentationDef)
                        {
                            var _selector = GetSelectorDefFromNode(SelectedNode);

                            anItem.Enabled = (_selector != null) && _selector.IsPublic;   // private povolím editaci zde, jinak se zamkne strom v expertnim
                            return;
                        }

                        if (SelectedNode.Tag is AlfaPresentationItemDef)
                        {
                            var _selector = GetSelectorDefFromNode(SelectedNode);

                            anItem.Enabled = (_selector != null) && _selector.IsPublic;
                            return;
                        }

                        if (SelectedNode.Tag is AlfaButton)
                        {
                            var _selector = GetSelectorDefFromNode(SelectedNode);

                            anItem.Enabled = (_selector != null) && _selector.IsPublic;
                            return;
                        }

                        // GUI schemes and the style root are always pasteable for non-developers.
                        if ((_node.Tag is AlfaGuiScheme) || _node == styleRoot)
                        {
                            bool _isAvailable = true;

                            anItem.Enabled = _isAvailable;
                            return;
                        }

                        // Fallback for any remaining object that reports accessibility: only
                        // Public enables it.
                        if (_node.Tag is IAlfaDesignLightInfo)
                        {
                            anItem.Enabled = ((IAlfaDesignLightInfo)_node.Tag).Accessibility == AlfaAccessibility.Public;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are only logged. A failure after the item was enabled above leaves it
                // enabled; a failure before that leaves it disabled.
                LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
            }
            finally
            {
                // Closing the memory stream releases it on every path, including after an
                // exception or an early return.
                if (_stream != null) _stream.Close();
            }
        }

        /// <summary>
        /// Detekce mazání přizpůsobovacího prvku (sem spadá i viewdef)
        /// </summary>
        /// <param name="anItem">Prvek v menu</param>
        public void CeDelete(WebDesignerMenuItem anItem)
        {
            // A view definition directly under a selector class entry can never be deleted, in any
            // mode. This check reads SelectedNode and its Parent, so it assumes a selected node
            // that has a parent.
            if ((SelectedNode.Tag is AlfaViewDef) && (SelectedNode.Parent.Tag is AlfaSelectorClassEntry))
            {
                anItem.Enabled = false;
                return;                
            }

            // vývojář dělá, co chce
            if (IsDesignMode)
            {
                // In full design mode everything else is deletable.
                anItem.Enabled = true;
                return;
            }

            if (IsDesignLightMode)
            {
                // In light mode the item starts disabled, and only a matching type rule below can
                // enable it. In neither mode, this method leaves Enabled as it was.
                anItem.Enabled = false;

                if (SelectedNode != null && SelectedNode.Tag != null)
                {
                    // podmínka pro uplatnění práva smazat visibilityrule
                    if (SelectedNode.Tag is AlfaVisibilityRule)
                    {
                        // Visibility rules are always deletable in light mode, whatever their
                        // accessibility.
                        anItem.Enabled = true;
                        return; 
                    }

                    if (SelectedNode.Tag is AlfaTextTemplate)
                    {
                        AlfaTextTemplate _template = (AlfaTextTemplate)SelectedNode.Tag;

                        // Unlike the other branches there is no return here, so the checks below
                        // still run; this value stands unless a later type test also matches the
                        // same object.
                        anItem.Enabled = (_template.Accessibility == AlfaAccessibility.Public);
                    }

                    if (SelectedNode.Tag is AlfaLocaleTextTemplate)
                    {
                        // Locale texts take their rights from the owning template in the parent
                        // node. Public and protected templates both allow deletion, while the
                        // template itself needs Public.
                        AlfaTextTemplate _template = (AlfaTextTemplate)(SelectedNode.Parent as AlfaExplNode).Tag;

                        anItem.Enabled = (_template.Accessibility != AlfaAccessibility.Private);
                        return;
                    }

                    if (SelectedNode.Tag is AlfaTextTemplateQuery)
                    {
                        AlfaTextTemplate _template = (AlfaTextTemplate)(SelectedNode.Parent as AlfaExplNode).Tag;

                        anItem.Enabled = (_template.Accessibility != AlfaAccessibility.Private);
                        return;
                    }

                    if (SelectedNode.Tag is AlfaObjectViewDef)
                    {
                        AlfaObjectViewDef _viewDef = (AlfaObjectViewDef)SelectedNode.Tag;

                        anItem.Enabled = _viewDef.IsPublic;
                        return;
                    }

                    if (SelectedNode.Tag is AlfaClassPropSettings)
                    {
                        // The grandparent is the class settings node, matching the three-level
                        // layout built by BuildClassSettingsPropsNode.
                        AlfaClassSettings _classSettings = (AlfaClassSettings)SelectedNode.Parent.Parent.Tag;

                        anItem.Enabled = _classSettings.IsPublic;
                        return;
                    }

                    // For workspaces, the content area decides first; public or protected is
                    // enough. Without an area the workspace's own IsPublic decides, and if neither
                    // is found the item stays disabled.
                    if ((SelectedNode.Tag is AlfaWorkSpaceDef) || IsViewEntryWorkspace(SelectedNode))
                    {
                        AlfaObjectViewDef _areaNode = GetContentArea(SelectedNode);

                        if (_areaNode != null)
                        {
                            anItem.Enabled = _areaNode.IsPublic() || _areaNode.IsProtected();
                        }
                        else
                        {
                            AlfaWorkSpaceDef _wsDef = GetWorkspace(SelectedNode);

                            if (_wsDef != null)
                            {
                                anItem.Enabled = _wsDef.IsPublic;
                            }
                        }
                        return;
                    }

                    if ((SelectedNode.Tag is AlfaViewDef) || IsViewEntryGraphicView(SelectedNode))  // ViewDef.Def versus workspace.View.Name
                    {
                        AlfaObjectViewDef _areaNode = GetContentArea(SelectedNode);

                        // The workspace is looked up from the parent node because a view belonging
                        // to a workspace inherits that workspace's rights; this takes precedence
                        // over the content area.
                        AlfaWorkSpaceDef _wsDef = GetWorkspace((AlfaExplNode)SelectedNode.Parent);

                        if (_wsDef != null) // view patří workspace, musí dědit od WS
                        {
                            anItem.Enabled = _wsDef.IsPublic;
                        }
                        else
                        if (_areaNode != null)
                        {
                            anItem.Enabled = _areaNode.IsPublic() || _areaNode.IsProtected();   // AlfaViewDef.Def patří alfaobjectview přímo
                        }
                        else
                        {
                            // Last resort is the graphic view itself; if none is found the item
                            // stays disabled.
                            AlfaViewDef _viewDef = GetGraphicView(SelectedNode);

                            if (_viewDef != null)
                            {
                                anItem.Enabled = _viewDef.IsPublic;
                            }
                        }
                        return;
                    }

                    if (SelectedNode.Tag is AlfaIconGroupDef)
                    {
                        AlfaIconGroupDef _iconGroupDef = (AlfaIconGroupDef)SelectedNode.Tag;

                        anItem.Enabled = _iconGroupDef.Accessibility == AlfaAccessibility.Public;
                        return;
                    }

                    if (SelectedNode.Tag is AlfaIconDef)
                    {
                        // Icons take their rights from the parent icon group. Deletion is enabled
                        // only when the group's accessibility is exactly Protected.
                        AlfaIconGroupDef _iconDef = (AlfaIconGroupDef)(SelectedNode.Parent as AlfaExplNode).Tag;

                        anItem.Enabled = _iconDef.Accessibility == AlfaAccessibility.Protected;
                        return;
                    }

                    if (SelectedNode.Tag is DataWorkbenchDef)
                    {
                        DataWorkbenchDef _dwDef = (DataWorkbenchDef)SelectedNode.Tag;

                        anItem.Enabled = AlfaDesignLightInfoUtiliies.IsPublic(_dwDef);
                        return;
                    }

                    if (SelectedNode.Tag is AlfaWizardDef)
                    {
                        AlfaWizardDef _wzDef = (AlfaWizardDef)SelectedNode.Tag;

                        anItem.Enabled = _wzDef.IsPublic;
                        return;
                    }

                    // Wizard steps, checks, conditions and actions are deletable unless the owning
                    // wizard found by GetWizardNode is private.
                    if (SelectedNode.Tag is AlfaWizardStep)
                    {
                        AlfaWizardDef _wzDef = (AlfaWizardDef)GetWizardNode(SelectedNode).Tag;

                        anItem.Enabled = !_wzDef.IsPrivate;
                        return;
                    }

                    if (SelectedNode.Tag is AlfaWizardCheck)
                    {
                        AlfaWizardDef _wzDef = (AlfaWizardDef)GetWizardNode(SelectedNode).Tag;

                        anItem.Enabled = !_wzDef.IsPrivate;
                        return;
                    }

                    if (SelectedNode.Tag is AlfaWizardCondition)
                    {
                        AlfaWizardDef _wzDef = (AlfaWizardDef)GetWizardNode(SelectedNode).Tag;

                        anItem.Enabled = !_wzDef.IsPrivate;
                        return;
                    }

                    if (SelectedNode.Tag is AlfaWizardAction)
                    {
                        AlfaWizardDef _wzDef = (AlfaWizardDef)GetWizardNode(SelectedNode).Tag;

                        anItem.Enabled = !_wzDef.IsPrivate;
                        return;
                    }

                    if (SelectedNode.Tag is AlfaXmlObject)
                    {
                        AlfaXmlObject _xmlDef = (AlfaXmlObject)SelectedNode.Tag;

                        anItem.Enabled = _xmlDef.IsPublic;
                        return;
                    }

                    if (SelectedNode.Tag is AlfaClassSettings)
                    {
                        AlfaClassSettings _xmlDef = (AlfaClassSettings)SelectedNode.Tag;

                        anItem.Enabled = _xmlDef.IsPublic;
                        return;
                    }

                    if (SelectedNode.Tag is AlfaViewScheme)
                    {
                        AlfaViewScheme _defDef = (AlfaViewScheme)SelectedNode.Tag;

                        anItem.Enabled = _defDef.IsPublic;
                        return;
                    }

                    if (SelectedNode.Tag is AlfaSolutionManagerDef)
                    {
                        AlfaSolutionManagerDef _defDef = (AlfaSolutionManagerDef)SelectedNode.Tag;

                        anItem.Enabled = _defDef.IsPublic;
                        return;
                    }

                    if (SelectedNode.Tag is AlfaObjectCockpitDef)
                    {
                        // A cockpit belongs to the object view in its parent node; public or
                        // protected enables deletion.
                        AlfaObjectViewDef _vewDef = (AlfaObjectViewDef)SelectedNode.Parent.Tag;

                        anItem.Enabled = (_vewDef.IsPublic() || _vewDef.IsProtected());
                        return;
                    }

                    // A secondary view takes its rights from its owner: a cockpit's object view, a
                    // wizard, or a step's wizard two levels up. For any other parent the checks
                    // simply continue below.
                    if (SelectedNode.Tag is SecondaryViewDef)
                    {
                        if (SelectedNode.Parent.Tag is AlfaObjectCockpitDef)
                        {
                            AlfaObjectViewDef _wsDef = (AlfaObjectViewDef)SelectedNode.Parent.Parent.Tag;

                            anItem.Enabled = _wsDef.IsPublic() || _wsDef.IsProtected();
                            return;
                        }
                        else if (SelectedNode.Parent.Tag is AlfaWizardDef)
                        {
                            AlfaWizardDef _wsDef = (AlfaWizardDef)SelectedNode.Parent.Tag;

                            anItem.Enabled = _wsDef.IsPublic || _wsDef.IsProtected;
                            return;
                        }
                        else if (SelectedNode.Parent.Tag is AlfaWizardStep)
                        {
                            AlfaWizardDef _wsDef = (AlfaWizardDef)SelectedNode.Parent.Parent.Tag;

                            anItem.Enabled = _wsDef.IsPublic || _wsDef.IsProtected;
                            return;
                        }
                    }

                    // View entries with no content area stay disabled.
                    if (SelectedNode.Tag is AlfaViewEntry)
                    {
                        AlfaObjectViewDef _areaNode = GetContentArea(SelectedNode);

                        if (_areaNode != null)
                        {
                            anItem.Enabled = _areaNode.IsPublic() || _areaNode.IsProtected();
                        }
                        return;
                    }

                    if (SelectedNode.Tag is AlfaObjectCockpitViewEntry)
                    {
                        AlfaObjectViewDef _areaNode = GetContentArea(SelectedNode);

                        if (_areaNode != null)
                        {
                            anItem.Enabled = _areaNode.IsPublic() || _areaNode.IsProtected();
                        }
                        return;
                    }

                    if (SelectedNode.Tag is ProfilePropertyDef || SelectedNode.Tag is ProfileGroupDef)
                    {
                        // Profile properties and groups use the object view on their content area
                        // node.
                        AlfaObjectViewDef _objView = (AlfaObjectViewDef)GetContentAreaNode(SelectedNode).Tag;

                        anItem.Enabled = _objView.IsPublic() || _objView.IsProtected();
                        return;
                    }

                    if (SelectedNode.Tag is AlfaSelectorDef)
                    {
                        AlfaSelectorDef _selector = (AlfaSelectorDef)SelectedNode.Tag;

                        anItem.Enabled = _selector.IsPublic;
                        return;
                    }

                    if (SelectedNode.Tag is AlfaSelectorClassEntry)
                    {
                        // A selector class entry inherits the IsPublic flag of the selector in its
                        // parent node.
                        AlfaSelectorDef _selector = (AlfaSelectorDef)SelectedNode.Parent.Tag;

                        anItem.Enabled = _selector.IsPublic;
                        return;
                    }

                    if (SelectedNode.Tag is AlfaPresentationDef ||
                        SelectedNode.Tag is AlfaPresentationItemDef ||
                        SelectedNode.Tag is AlfaButton)
                    {
                        // A view node, when found, decides through CanEditView. Otherwise the
                        // content area decides; if neither exists the item stays disabled.
                        AlfaExplNode _viewNode = GetViewNode(SelectedNode);

                        if (_viewNode != null)
                        {
                            anItem.Enabled = CanEditView(_viewNode);
                        }
                        else
                        {
                            AlfaObjectViewDef _areaNode = GetContentArea(SelectedNode);

                            if (_areaNode != null)
                            {
                                if (SelectedNode.Tag is AlfaButton) // tlačítka - je-li parentview private, pak rozpad, nefunguje to
                                {
                                    // Buttons need only a non-private area, while other
                                    // presentation items need a public one.
                                    anItem.Enabled = !_areaNode.IsPrivate();
                                }
                                else
                                { // ostatni
                                    anItem.Enabled = _areaNode.IsPublic;
                                }
                            }
                        }
                        return;
                    }

                    if (SelectedNode.Tag is DecisionTreeDef)
                    {
                        anItem.Enabled = ((DecisionTreeDef)SelectedNode.Tag).IsPublic;
                        return;
                    }

                    if (SelectedNode.Tag is DecisionTreeNodeDef || SelectedNode.Tag is DecisionTreeBranchDef)
                    {
                        // Tree nodes and branches need their decision tree to be found and not
                        // private.
                        DecisionTreeDef dtDef = GetCurrentDecisionTree(SelectedNode);
                        anItem.Enabled = ((dtDef != null) && !dtDef.IsPrivate);
                        return;
                    }

                    if (SelectedNode.Tag is VisualizationItem)
                    {
                        anItem.Enabled = ((VisualizationItem)SelectedNode.Tag).IsPublic;
                        return;
                    }

                    if (SelectedNode.Tag is AlfaGuiScheme)
                    {
                        // The default GUI scheme cannot be deleted, whatever its accessibility.
                        anItem.Enabled = !((AlfaGuiScheme)SelectedNode.Tag).Default;
                        return;
                    }
                    
                    // Final check; a tag of any type not handled above leaves the item disabled.
                    AlfaConditionDef _condDef = SelectedNode.Tag as AlfaConditionDef;

                    if (_condDef != null)
                    {
                        anItem.Enabled = _condDef.IsPublic;
                    }
                }
            }
        }

        /// <summary>
        /// Nastaví prvek přizpůsobovacího prvku v lokálním menu pro kopírování
        /// </summary>
        /// <param name="anItem">Prvek v menu</param>
        public void CeCopy(WebDesignerMenuItem anItem)
        {
            // Copy needs no mode or accessibility check; any XML-serializable tag qualifies,
            // unlike Paste and Delete.
            anItem.Enabled = false;

            var _node = this.SelectedNode;  // aktivní uzel

            // Nodes tagged with a plain string are never copyable.
            if (_node == null || _node.Tag is string)    // kopíruji i entry
                return;

            if (_node.Tag is IAlfaXmlSerializable)
            {
                anItem.Enabled = true;
            }
        }

        /// <summary>
        /// Řídící prvek zamknutí/odemčení záznamu podle způsob. výběru
        /// </summary>
        /// <param name="anItem">prvek v lokálním menu</param>
        private void CeConfigureEnabler(WebDesignerMenuItem anItem)
        {
            // Starts disabled; only a wizard, a view entry or an object definition can enable it.
            anItem.Enabled = false;

            object _tag = SelectedNode.Tag;

            if (_tag is AlfaWizardDef)
            {
                AlfaWizardDef _wz = _tag as AlfaWizardDef;

                // A wizard qualifies only when it has a non-empty reference, has no pending
                // changes and has at least one step. Outside design mode it also must not be
                // private.
                anItem.Enabled = !AlfaReference.IsNullOrEmpty(_wz.Reference) && !_wz.Changed && (_wz.Steps.Count > 0) 
                    && (IsDesignMode || !_wz.IsPrivate);
            }
            else
            if (_tag is AlfaViewEntry)
            {
                AlfaViewDef _viewDef = GetViewDefFromNode(SelectedNode);

                if (_viewDef != null)
                {
                    // A view entry is judged by its view definition: no pending changes, and
                    // public unless in design mode. If no definition is found it stays disabled.
                    anItem.Enabled = !_viewDef.Changed && (IsDesignMode || _viewDef.IsPublic);
                }
            }
            else
            if (_tag is AlfaObjectDef)
            {
                AlfaObjectDef _objDef = _tag as AlfaObjectDef;

                // Object definitions follow the same rule: unchanged, and public unless in design
                // mode.
                anItem.Enabled = !_objDef.Changed && (IsDesignMode || _objDef.IsPublic);
            }
        }
        #endregion

        #region Menu Utility

        /// <summary>
        /// A null node produces no items at all, not even navigation.
        /// </summary>
        public override void FillContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
        {
            if (aNode == null)
                return;

            // Object-specific entries are added first, so the standard edit commands follow them.
            FillObjectContextMenu(aMenu, aNode);

            // Save as
            WebDesignerMenuItem item = null;

            // Save As is offered only in design mode, for nodes with a tag that is not a secondary
            // view.
            if (aNode.Tag != null && IsDesignMode && !(aNode.Tag is SecondaryViewDef)) // a není to sec.sel
            {
                item = aMenu.AddItem(Tr.Translate("Save As..."), "CmSaveAs");
                aMenu.AddSeparator();
            }

            // Přidej Cut
            if (CanCreateCutEntry(aNode))
            {
                // Cut is enabled by the delete rules, so a node can be cut exactly when it could
                // be deleted.
                item = aMenu.CreateCutItem();
                CeDelete(item);
            }

            // Přidej Copy
            if (CanCreateCopyEntry(aNode))
            {
                item = aMenu.CreateCopyItem();
                CeCopy(item);
            }

            // Paste
            if (CanCreatePasteEntry(aNode))
            {
                item = aMenu.CreatePasteItem();
                // Paste enablement comes from the clipboard and accessibility checks in CePaste.
                CePaste(item);
            }

            // Přidej Delete
            if (CanCreateDeleteEntry(aNode))
            {
                item = aMenu.CreateDeleteItem();
                // The delete item reuses the same rules as Cut above.
                CeDelete(item);
            }

            // navigace - jako poslední
            aMenu.CreateNavigationMenu();
        }
        #endregion
    }
}
