/*
 * Builds the explorer tree nodes for ADIF schemes and fills each node's context menu. The node
 * builders add child nodes for SQL commands, recursing into sub-commands, and for attributes and
 * their XML attributes, setting each node's image through SetNodeImage. The GetCurrent* lookups
 * start at a node and climb Parent links until a node's Tag is an instance of the wanted type, so
 * any node can find its enclosing scheme, entry, set or command container. FillContextMenu chooses
 * items from the clicked node's Tag. The Can* predicates gate editing items on accessibility when
 * IsExpand is set, consulting the designer's SelectedNode before the clicked node's ancestors.
 */
#nullable enable

using System;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.DatabaseTableUsageModel;
using PrideRen.Expand;

namespace ZendeLin.Expand
{
    public partial class ADIFDesigner : ExpandDesigner
    {

        /// <summary>
        /// Creates a child named after the sub-command, then recurses into that command's own
        /// SqlCommands, so a command nested three deep yields three levels of nodes. Recursion
        /// stops at a command whose SqlCommands list is empty. The recursive calls discard the node
        /// they return.
        /// </summary>
        private PrideRen.AlfaExplNode CreateSqlSubCommandNode(PrideRen.AlfaExplNode aCmdNode, ADIF_SqlCommand aSubCmd)
        {
            PrideRen.AlfaExplNode subNode = (aCmdNode.CreateNode(aSubCmd.Name) as PrideRen.AlfaExplNode)!;
            subNode.HasMenu = true;
            SetNodeImage(subNode, aSubCmd);

            for (int i = 0; i < aSubCmd.SqlCommands.Count; i++)
            {
                CreateSqlSubCommandNode(subNode, aSubCmd.SqlCommands[i]);
            }

            return subNode;
        }

        /// <summary>
        /// Creates an unnamed node under a group node and then adds children by type. An
        /// ADIF_SqlCommand gets its whole sub-command tree. An ADIF_Attribute gets one image-only
        /// child per XML attribute. Any other object gets just the item node with its image.
        /// </summary>
        private PrideRen.AlfaExplNode CreateEntryGroupItemNode(PrideRen.AlfaExplNode aGroupNode, object anObj)
        {
            PrideRen.AlfaExplNode itemNode = (aGroupNode.CreateNode("") as PrideRen.AlfaExplNode)!;
            itemNode.HasMenu = true;
            // BuildEntryGroupItemNode clears the node's children, so every child must be added
            // after this call or it would be removed.
            BuildEntryGroupItemNode(itemNode, anObj);

            if (anObj is ADIF_SqlCommand sqlCommand)
            {
                for (int i = 0; i < sqlCommand.SqlCommands.Count; i++)
                {
                    CreateSqlSubCommandNode(itemNode, sqlCommand.SqlCommands[i]);
                }
            }

            if (anObj is ADIF_Attribute attribute)
            {
                for (int i = 0; i < attribute.XmlAttributes.Count; i++)
                {
                    ADIF_XmlAttribute xmlAttribute = attribute.XmlAttributes[i];
                    // XML attribute nodes are leaves: nothing is added under them and there is no
                    // recursion.
                    PrideRen.AlfaExplNode xmlNode = (itemNode.CreateNode("") as PrideRen.AlfaExplNode)!;
                    xmlNode.HasMenu = true;
                    SetNodeImage(xmlNode, xmlAttribute);
                }
            }

            return itemNode;
        }

        /// <summary>
        /// Resets a node to no children and reapplies the image for the object, which lets an
        /// existing item node be rebuilt before its children are re-added.
        /// </summary>
        private void BuildEntryGroupItemNode(PrideRen.AlfaExplNode aNode, object anObj)
        {
            aNode.ClearNodes();
            SetNodeImage(aNode, anObj);
        }

        /// <summary>
        /// Adds the item under the entry's direct child whose Tag is aGroupTag; when no such group
        /// node exists, nothing is created and no error is raised.
        /// </summary>
        private void CreateEntryItemNode(PrideRen.AlfaExplNode anEntryNode, object aGroupTag, object anObj)
        {
            PrideRen.AlfaExplNode? groupNode = GetEntryGroupNode(anEntryNode, aGroupTag);
            if (groupNode != null)
            {
                CreateEntryGroupItemNode(groupNode, anObj);
            }
        }

        /// <summary>
        /// Returns the first direct child whose Tag is the very same object as aGroupTag, because
        /// == on object compares references; a different but equal instance does not match. Only
        /// direct children are searched, and a null Nodes collection or no match gives null.
        /// </summary>
        private PrideRen.AlfaExplNode? GetEntryGroupNode(PrideRen.AlfaExplNode anEntryNode, object aGroupTag)
        {
            PrideRen.AlfaExplNode? result = null;
            if (anEntryNode.Nodes != null)
            {
                for (int i = 0; i < anEntryNode.Nodes.Count; i++)
                {
                    PrideRen.AlfaExplNode childNode = anEntryNode.Nodes[i];
                    if (childNode.Tag == aGroupTag)
                    {
                        result = childNode;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Tests aNode itself first and then each ancestor, returning the first node whose Tag is
        /// an instance of aType. Base classes and interfaces match, so
        /// typeof(ADIF_ICommandContainer) stops at any tag that implements it. A null Tag never
        /// matches, and reaching the root without a match gives null.
        /// </summary>
        private PrideRen.AlfaExplNode? GetCurrentTypeNode(PrideRen.AlfaExplNode aNode, Type aType)
        {
            while (true)
            {
                // IsInstanceOfType is false for a null Tag, so untagged nodes are passed over
                // rather than causing an error.
                if (aType.IsInstanceOfType(aNode.Tag))
                {
                    return aNode;
                }

                if (aNode.Parent == null)
                {
                    return null;
                }

                // Every parent in this tree is expected to be a TorlafenExplNode; the cast keeps
                // the loop on that type.
                aNode = (aNode.Parent as PrideRen.AlfaExplNode)!;
            }
        }

        private PrideRen.AlfaExplNode? GetCurrentSchemeNode(PrideRen.AlfaExplNode aNode)
        {
            return GetCurrentTypeNode(aNode, typeof(ADIF_Scheme));
        }

        /// <summary>
        /// The cast cannot fail, because GetCurrentTypeNode only returns a node whose Tag passed
        /// the ADIF_Scheme instance test.
        /// </summary>
        private ADIF_Scheme? GetCurrentScheme(PrideRen.AlfaExplNode aNode)
        {
            PrideRen.AlfaExplNode? typeNode = GetCurrentTypeNode(aNode, typeof(ADIF_Scheme));
            if (typeNode != null)
            {
                return (ADIF_Scheme)typeNode.Tag;
            }
            return null;
        }

        private PrideRen.AlfaExplNode? GetCurrentImportSchemeNode(PrideRen.AlfaExplNode aNode)
        {
            return GetCurrentTypeNode(aNode, typeof(ADIF_ImportScheme));
        }

        /// <summary>
        /// Unlike its sibling lookups, this one accepts a null node and returns null for it instead
        /// of starting the walk.
        /// </summary>
        private ADIF_ImportScheme? GetCurrentImportScheme(PrideRen.AlfaExplNode? aNode)
        {
            if (aNode == null)
            {
                return null;
            }

            PrideRen.AlfaExplNode? typeNode = GetCurrentTypeNode(aNode, typeof(ADIF_ImportScheme));
            if (typeNode != null)
            {
                return (ADIF_ImportScheme)typeNode.Tag;
            }
            return null;
        }

        private PrideRen.AlfaExplNode? GetCurrentExportSchemeNode(PrideRen.AlfaExplNode aNode)
        {
            return GetCurrentTypeNode(aNode, typeof(ADIF_ExportScheme));
        }

        private ADIF_ExportScheme? GetCurrentExportScheme(PrideRen.AlfaExplNode aNode)
        {
            PrideRen.AlfaExplNode? typeNode = GetCurrentTypeNode(aNode, typeof(ADIF_ExportScheme));
            if (typeNode != null)
            {
                return (ADIF_ExportScheme)typeNode.Tag;
            }
            return null;
        }

        private PrideRen.AlfaExplNode? GetCurrentEntryNode(PrideRen.AlfaExplNode aNode)
        {
            return GetCurrentTypeNode(aNode, typeof(ADIF_Entry));
        }

        private ADIF_Entry? GetCurrentEntry(PrideRen.AlfaExplNode aNode)
        {
            PrideRen.AlfaExplNode? typeNode = GetCurrentTypeNode(aNode, typeof(ADIF_Entry));
            if (typeNode != null)
            {
                return (ADIF_Entry)typeNode.Tag;
            }
            return null;
        }

        /// <summary>
        /// Matching is on the interface, so the nearest enclosing tag of any type that implements
        /// ADIF_ICommandContainer is returned.
        /// </summary>
        private ADIF_ICommandContainer? GetCurrentCommandContainer(PrideRen.AlfaExplNode aNode)
        {
            PrideRen.AlfaExplNode? typeNode = GetCurrentTypeNode(aNode, typeof(ADIF_ICommandContainer));
            if (typeNode != null)
            {
                return (ADIF_ICommandContainer)typeNode.Tag;
            }
            return null;
        }

        private PrideRen.AlfaExplNode? GetCurrentCommandContainerNode(PrideRen.AlfaExplNode aNode)
        {
            return GetCurrentTypeNode(aNode, typeof(ADIF_ICommandContainer));
        }

        private PrideRen.AlfaExplNode? GetCurrentImportEntryNode(PrideRen.AlfaExplNode aNode)
        {
            return GetCurrentTypeNode(aNode, typeof(ADIF_ImportEntry));
        }

        private ADIF_ImportEntry? GetCurrentImportEntry(PrideRen.AlfaExplNode aNode)
        {
            PrideRen.AlfaExplNode? typeNode = GetCurrentTypeNode(aNode, typeof(ADIF_ImportEntry));
            if (typeNode != null)
            {
                return (ADIF_ImportEntry)typeNode.Tag;
            }
            return null;
        }

        private PrideRen.AlfaExplNode? GetCurrentImportSetNode(PrideRen.AlfaExplNode aNode)
        {
            return GetCurrentTypeNode(aNode, typeof(ADIF_ImportSet));
        }

        private ADIF_ImportSet? GetCurrentImportSource(PrideRen.AlfaExplNode aNode)
        {
            PrideRen.AlfaExplNode? typeNode = GetCurrentTypeNode(aNode, typeof(ADIF_ImportSet));
            if (typeNode != null)
            {
                return (ADIF_ImportSet)typeNode.Tag;
            }
            return null;
        }

        private PrideRen.AlfaExplNode? GetCurrentExportSetNode(PrideRen.AlfaExplNode aNode)
        {
            return GetCurrentTypeNode(aNode, typeof(ADIF_ExportSet));
        }

        private ADIF_ExportSet? GetCurrentExportSource(PrideRen.AlfaExplNode aNode)
        {
            PrideRen.AlfaExplNode? typeNode = GetCurrentTypeNode(aNode, typeof(ADIF_ExportSet));
            if (typeNode != null)
            {
                return (ADIF_ExportSet)typeNode.Tag;
            }
            return null;
        }

        private PrideRen.AlfaExplNode? GetCurrentExportEntryNode(PrideRen.AlfaExplNode aNode)
        {
            return GetCurrentTypeNode(aNode, typeof(ADIF_ExportEntry));
        }

        private ADIF_ExportEntry? GetCurrentExportEntry(PrideRen.AlfaExplNode aNode)
        {
            PrideRen.AlfaExplNode? typeNode = GetCurrentTypeNode(aNode, typeof(ADIF_ExportEntry));
            if (typeNode != null)
            {
                return (ADIF_ExportEntry)typeNode.Tag;
            }
            return null;
        }

        /// <summary>
        /// Recursive form of the scheme lookup that returns the scheme object itself. It checks
        /// aNode first and then each parent, returning null once a node without a parent is passed.
        /// </summary>
        private ADIF_Scheme? GetScheme(PrideRen.AlfaExplNode aNode)
        {
            if (aNode.Tag is ADIF_Scheme)
            {
                return (ADIF_Scheme)aNode.Tag;
            }

            if (aNode.Parent != null)
            {
                return GetScheme((aNode.Parent as PrideRen.AlfaExplNode)!);
            }

            return null;
        }


        #region Menu

        /// <summary>
        /// Items are added in a fixed order. First come Save As, the scheme usage and assistant
        /// items, the table-usage items and auto-run. Then exactly one type-specific block is
        /// chosen by the else-if chain on the Tag, or none. Clipboard and delete items follow, and
        /// navigation always comes last. The second argument of AddItem is the command string sent
        /// with the item.
        /// </summary>
        public override void FillContextMenu(WebDesignerMenu aMenu, PrideRen.AlfaExplNode aNode)
        {
            if (aNode == null)
            {
                return;
            }

            // "Group".Equals(aNode.Tag) is true only when the Tag is a string with exactly that
            // text; a null Tag or any non-string Tag gives false.
            if (aNode == adifRoot || "Group".Equals(aNode.Tag) || aNode.Tag is ADIF_Scheme)
            {
                aMenu.AddItem(Tr.Translate("Save As..."), "CmSaveAs");
                aMenu.AddSeparator();
            }

            // Inside the next block the node's own Tag is an ADIF_Scheme, so GetScheme returns
            // that same object and scheme cannot be null there.
            ADIF_Scheme? scheme = GetScheme(aNode);
            if (aNode.Tag is ADIF_Scheme)
            {
                aMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                aMenu.AddSeparator();
                // Developers get the assistant item for any scheme; other users get it only for
                // Public schemes.
                if (ms.ExpandManager.IsDeveloper || scheme!.Accessibility == AlfaAccessibility.Public)
                {
                    ADIF_Scheme schemeItem = (ADIF_Scheme)aNode.Tag;
                    if (!string.IsNullOrWhiteSpace(schemeItem.Assistant))
                    {
                        // With no edit view definition for the assistant name, no assistant item
                        // is shown.
                        AlfaViewDef? dfn = ms.ViewManager.GetEditViewDef(schemeItem.Assistant);
                        if (dfn != null)
                        {
                            // The wording follows the scheme's state. With assembly name, class
                            // and at least one item set, the text says Modify; otherwise it says
                            // Create, e.g. AssemblyName and AssemblyClass set but Items empty
                            // gives Create. Both items send the same command.
                            if ((!string.IsNullOrWhiteSpace(schemeItem.AssemblyName) &&
                                 !string.IsNullOrWhiteSpace(schemeItem.AssemblyClass) && schemeItem.Items.Count > 0))
                            {
                                string assistText = string.Format(Tr.Translate("Modify ADIF Scheme Details Using the {0}..."), dfn.Caption);
                                aMenu.AddItem(assistText, "CmStartAssistant");
                            }
                            else
                            {
                                string assistText = string.Format(Tr.Translate("Create ADIF Scheme Details Using the {0}..."), dfn.Caption);
                                aMenu.AddItem(assistText, "CmStartAssistant");
                            }
                        }
                    }
                }
            }

            // Add Table Usage is offered only when no usage row has an editable table name. All is
            // true on an empty collection, so an empty usage node also offers it. The parent node
            // must hold the scheme.
            if (aNode.Tag is DatabaseTablesUsage tablesUsage)
            {
                if (tablesUsage.All(e => !e.TableNameEditable))
                {
                    ADIF_Scheme? tableUseScheme = aNode.Parent?.Tag as ADIF_Scheme;
                    if (tableUseScheme != null)
                    {
                        // This check uses IsExpand rather than IsDeveloper: outside expand mode
                        // any scheme qualifies, and in expand mode only a Public one does.
                        if (!ms.ExpandManager.IsExpand || tableUseScheme.Accessibility == AlfaAccessibility.Public)
                        {
                            aMenu.AddItem(Tr.Translate("Add Table Usage"), "CmAddTableUsageManually");
                            aMenu.AddSeparator();
                        }
                    }
                }
            }

            // Only manually added table-usage entries get a delete item here, and only when the
            // grandparent node holds the scheme; CanCreateDeleteEntry refuses these tags, so this
            // is their only delete item.
            if (aNode.Tag is DatabaseTableUsageEntry tableUsage)
            {
                if (aNode.Parent?.Parent?.Tag is ADIF_Scheme tableUseScheme)
                {
                    if (!ms.ExpandManager.IsExpand || tableUseScheme.Accessibility == AlfaAccessibility.Public)
                    {
                        if (tableUsage.IsManualEntry)
                        {
                            aMenu.CreateDeleteItem();
                            aMenu.AddSeparator();
                        }
                    }
                }
            }

            if (aNode == adifRoot)
            {
                aMenu.AddItem(Tr.Translate("Show Auto-Run Sequence"), "CmShowAutoRunSequence");
                aMenu.AddSeparator();
            }

            // At most one branch of this chain runs. Each editing branch also needs
            // CanChangeScheme, so in expand mode a read-only scheme offers none of its create
            // items; the clipboard items further down are decided separately.
            if (aNode == adifRoot || "Group".Equals(aNode.Tag))
            {
                aMenu.AddItem(Tr.Translate("Create Import Scheme..."), "CmCreateImportScheme");
                aMenu.AddItem(Tr.Translate("Create Export Scheme..."), "CmCreateExportScheme");
                aMenu.AddSeparator();

                if (aNode == adifRoot)
                {
                    aMenu.AddItem(Tr.Translate("Merge from Files..."), "CmMergeFromFile");
                    aMenu.AddItem(Tr.Translate("Replace from File..."), "CmReplaceFromFile");
                    aMenu.AddSeparator();
                }
            }
            else if (aNode.Tag is ADIF_ImportScheme && CanChangeScheme(aNode))
            {
                aMenu.AddItem(Tr.Translate("Create XML Import Set"), "CmCreateXMLImportSet");
                aMenu.AddItem(Tr.Translate("Create JSON Import Set"), "CmCreateJSONImportSet");
                aMenu.AddItem(Tr.Translate("Create Database Import Set"), "CmCreateDBImportSet");
                aMenu.AddItem(Tr.Translate("Create LDAP Import Set"), "CmCreateLDAPImportSet");
                aMenu.AddItem(Tr.Translate("Create File Import Set"), "CmCreateFileImportSet");
                aMenu.AddItem(Tr.Translate("Create Entry"), "CmCreateImportEntry");
                aMenu.AddItem(Tr.Translate("Create Entry for Hierarchical JSON"), "CmCreateHierarchicalJsonImportEntry");
                aMenu.AddItem(Tr.Translate("Create Workflow Entry"), "CmCreateWorkflowEntry");
                aMenu.AddSeparator();

                aMenu.AddItem(Tr.Translate("Create XML Set from File..."), "CmCreateXMLImportSetFromFile");
                aMenu.AddItem(Tr.Translate("Create JSON Set from File..."), "CmCreateJSONImportSetFromFile");
                aMenu.AddItem(Tr.Translate("Create File Set from Directory..."), "CmCreateFileImportSetFromDirectory");
                aMenu.AddItem(Tr.Translate("Create Entry from File..."), "CmCreateImportEntryFromFile");
                aMenu.AddItem(Tr.Translate("Create CSV Entry from File... (Delimiter ';')"), "CmCreateCsvSemicolonDelimitedImportEntryFromFile");
                aMenu.AddItem(Tr.Translate("Create CSV Entry from File... (Delimiter ',')"), "CmCreateCsvCommaDelimitedImportEntryFromFile");
                aMenu.AddSeparator();

                aMenu.AddItem(Tr.Translate("Validate Scheme..."), "CmValidateScheme");
                aMenu.AddItem(Tr.Translate("Open XML Editor..."), "CmOpenXmlEditor");
                aMenu.AddSeparator();
            }
            else if (aNode.Tag is ADIF_ImportSet && CanChangeScheme(aNode))
            {
                aMenu.AddItem(Tr.Translate("Create Entry"), "CmCreateImportEntry");
                aMenu.AddSeparator();

                aMenu.AddItem(Tr.Translate("Create Entry from File..."), "CmCreateImportEntryFromFile");
            }
            else if (aNode.Tag == _paramsNode)
            {
                // This branch has no CanChangeScheme check. Create Parameter appears when the
                // scheme has no assistant or its assistant allows manual parameters. The lookup
                // expects the params node to sit below a scheme.
                ADIF_Scheme schemeItem = GetScheme(aNode)!;

                if (string.IsNullOrWhiteSpace(schemeItem.Assistant) || ms.ExpandManager.AssistantManager.ManualParametersEnabled(schemeItem.Assistant))
                {
                    aMenu.AddItem(Tr.Translate("Create Parameter..."), "CmCreateParameter");
                }
            }
            else if (aNode.Tag is ADIF_ImportEntry && CanChangeScheme(aNode))
            {
                ADIF_ImportEntry tmpEntry = (ADIF_ImportEntry)aNode.Tag;

                aMenu.AddItem(Tr.Translate("Create Attribute"), "CmCreateAttribute");
                aMenu.AddItem(Tr.Translate("Create Index"), "CmCreateIndex");
                aMenu.AddItem(Tr.Translate("Create Relation"), "CmCreateRelation");
                if (ms.ExpandManager.IsDeveloper)
                {
                    aMenu.AddItem(Tr.Translate("Create Indicator"), "CmCreateIndicator");
                    aMenu.AddItem(Tr.Translate("Create Role"), "CmCreateRole");
                }

                aMenu.AddItem(Tr.Translate("Create Event Entry"), "CmCreateEventEntry");
                aMenu.AddSeparator();

                if (!string.IsNullOrEmpty(tmpEntry.ClassName))
                {
                    aMenu.AddItem(Tr.Translate("Show Class Documentation"), "CmShowClassDocumentation");
                    aMenu.AddSeparator();
                }
            }
            else if (aNode.Tag is ADIF_AttributeArray && CanChangeScheme(aNode))
            {
                aMenu.AddItem(Tr.Translate("Create Attribute"), "CmCreateAttribute");
                aMenu.AddSeparator();
            }
            else if (aNode.Tag is ADIF_EventEntryArray && CanChangeScheme(aNode))
            {
                aMenu.AddItem(Tr.Translate("Create Event Entry"), "CmCreateEventEntry");
                aMenu.AddSeparator();
            }
            else if (aNode.Tag is ADIF_Attribute && CanChangeScheme(aNode))
            {

                // XML attributes are offered only under attributes of an export entry whose
                // ExportType is XML; the property pattern is false for import entries and for
                // null.
                ADIF_Entry? entryItem = GetCurrentEntry(aNode);

                if (entryItem is ADIF_ExportEntry { ExportType: ADIF_ExportType.XML })
                {
                    aMenu.AddItem(Tr.Translate("Create XML Attribute"), "CmCreateXmlAttribute");
                    aMenu.AddSeparator();
                }
            }
            else if (aNode.Tag is ADIF_RelationArray && CanChangeScheme(aNode))
            {
                aMenu.AddItem(Tr.Translate("Create Relation"), "CmCreateRelation");
                aMenu.AddSeparator();
            }
            else if (aNode.Tag is ADIF_IndexArray && CanChangeScheme(aNode))
            {
                aMenu.AddItem(Tr.Translate("Create Index"), "CmCreateIndex");
                aMenu.AddSeparator();
            }
            else if (aNode.Tag is ADIF_IndicatorArray && CanChangeScheme(aNode))
            {
                aMenu.AddItem(Tr.Translate("Create Indicator"), "CmCreateIndicator");
                aMenu.AddSeparator();
            }
            else if (aNode.Tag is ADIF_RoleArray && CanChangeScheme(aNode))
            {
                aMenu.AddItem(Tr.Translate("Create Role"), "CmCreateRole");
                aMenu.AddSeparator();
            }
            else if (aNode.Tag is ADIF_CommandGroup && CanChangeScheme(aNode))
            {
                aMenu.AddItem(Tr.Translate("Create SQL Command"), "CmCreateSqlCommand");
                aMenu.AddSeparator();
            }
            else if (aNode.Tag is ADIF_SqlCommand && CanChangeScheme(aNode))
            {
                if (((ADIF_SqlCommand)aNode.Tag).CanHaveSubCommands == true)
                {
                    aMenu.AddItem(Tr.Translate("Create SQL Sub-Command"), "CmCreateSqlSubCommand");
                    aMenu.AddSeparator();
                }
            }
            else if (aNode.Tag is ADIF_ExportScheme && CanChangeScheme(aNode))
            {
                aMenu.AddItem(Tr.Translate("Create Database Export Set"), "CmCreateDBExportSet");
                aMenu.AddItem(Tr.Translate("Create Entry"), "CmCreateExportEntry");
                aMenu.AddItem(Tr.Translate("Create Export Set for Classes (Excel, CSV)"), "CmCreateClassExcelExportEntry");
                aMenu.AddItem(Tr.Translate("Create XML Entry for Classes"), "CmCreateClassXmlExportEntry");
                aMenu.AddSeparator();
                aMenu.AddItem(Tr.Translate("Validate Scheme..."), "CmValidateScheme");
                aMenu.AddItem(Tr.Translate("Open XML Editor..."), "CmOpenXmlEditor");
                aMenu.AddSeparator();
            }
            else if (aNode.Tag is ADIF_DatabaseExportSet && CanChangeScheme(aNode))
            {
                aMenu.AddItem(Tr.Translate("Create Entry"), "CmCreateExportEntry");
                aMenu.AddSeparator();
            }
            else if (aNode.Tag is AlfaClass)
            {
                // No accessibility check is made for AlfaClass nodes.
                aMenu.AddItem(Tr.Translate("Show Class Documentation"), "CmShowClassDocumentation");
            }

            // These four checks run for every node, whichever branch above ran or if none did.
            if (CanCreateCutEntry(aNode))
            {
                aMenu.CreateCutItem();
            }

            if (CanCreateCopyEntry(aNode))
            {
                aMenu.CreateCopyItem();
            }

            if (CanCreatePasteEntry(aNode))
            {
                aMenu.CreatePasteItem();
            }

            if (CanCreateDeleteEntry(aNode))
            {
                aMenu.CreateDeleteItem();
            }

            // Navigation items are added unconditionally, after every other item.
            aMenu.CreateNavigationMenu();
        }

        /// <summary>
        /// Delete requires an XML-serializable tag that is not a table-usage tag. Outside expand
        /// mode the result is then true. In expand mode the first source found decides, and it must
        /// be Public: the SelectedNode's tag if it is an ADIF_BaseObject, else the nearest entry
        /// above aNode, else the nearest scheme.
        /// </summary>
        private bool CanCreateDeleteEntry(PrideRen.AlfaExplNode aNode)
        {
            if (aNode == null || aNode.Tag == null || !(aNode.Tag is IAlfaXmlSerializable))
            {
                return false;
            }

            if (aNode.Tag is DatabaseTablesUsage || aNode.Tag is DatabaseTableUsageEntry)
            {
                return false;
            }

            bool result = true;
            if (ms.ExpandManager.IsExpand)
            {
                // selectedNode can be different from elected node in tree view!
                ADIF_BaseObject? selectedObject = SelectedNode.Tag as ADIF_BaseObject;

                // SelectedNode, not aNode, is tested first, so the tree selection decides whenever
                // its tag is an ADIF_BaseObject.
                if (selectedObject != null)
                {
                    result = selectedObject.Accessibility == AlfaAccessibility.Public;
                }
                else
                {
                    var curEntry = GetCurrentEntry(aNode);

                    if (curEntry != null)
                    {
                        result = curEntry.Accessibility == AlfaAccessibility.Public;
                    }
                    else
                    {
                        var curSchemeNode = GetScheme(aNode);

                        if (curSchemeNode != null)
                        {
                            result = curSchemeNode.Accessibility == AlfaAccessibility.Public;
                        }

                        // Parameters and the params node are also refused when the scheme has an
                        // assistant, e.g. a Public scheme with Assistant set gives false here.
                        if (result && (aNode.Tag is AlfaParameterDef || aNode.Tag == _paramsNode))
                        {
                            result = string.IsNullOrWhiteSpace(curSchemeNode!.Assistant);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Follows the same steps in the same order as CanCreateDeleteEntry, including the
        /// parameter and assistant rule, so cut and delete are offered under the same conditions.
        /// </summary>
        private bool CanCreateCutEntry(PrideRen.AlfaExplNode aNode)
        {
            if (aNode == null || aNode.Tag == null || !(aNode.Tag is IAlfaXmlSerializable))
            {
                return false;
            }

            if (aNode.Tag is DatabaseTablesUsage || aNode.Tag is DatabaseTableUsageEntry)
            {
                return false;
            }

            bool result = true;
            if (ms.ExpandManager.IsExpand)
            {
                // selectedNode can be different from elected node in tree view!
                ADIF_BaseObject? selectedObject = SelectedNode.Tag as ADIF_BaseObject;

                if (selectedObject != null)
                {
                    result = selectedObject.Accessibility == AlfaAccessibility.Public;
                }
                else
                {
                    ADIF_Entry? curEntry = GetCurrentEntry(aNode);

                    if (curEntry != null)
                    {
                        result = curEntry.Accessibility == AlfaAccessibility.Public;
                    }
                    else
                    {
                        ADIF_Scheme? curSchemeNode = GetScheme(aNode);

                        if (curSchemeNode != null)
                        {
                            result = curSchemeNode.Accessibility == AlfaAccessibility.Public;
                        }

                        if (result && (aNode.Tag is AlfaParameterDef || aNode.Tag == _paramsNode))
                        {
                            result = string.IsNullOrWhiteSpace(curSchemeNode!.Assistant);
                        }
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Copy needs the same serializable, non-table-usage tag and then defers to
        /// ADIFSchemeCheckForExpandEdit. That check has no parameter or assistant rule, so a
        /// parameter under an assistant scheme can be copied while cut and delete are refused.
        /// </summary>
        private bool CanCreateCopyEntry(PrideRen.AlfaExplNode aNode)
        {
            bool result = false;

            if (aNode != null && aNode.Tag != null && aNode.Tag is IAlfaXmlSerializable && !(aNode.Tag is DatabaseTablesUsage || aNode.Tag is DatabaseTableUsageEntry))
            {
                result = true;
            }

            if (!result)
            {
                return result;
            }

            return ADIFSchemeCheckForExpandEdit(aNode!);
        }

        /// <summary>
        /// Paste needs non-empty clipboard text, and whitespace-only text counts as empty. Unlike
        /// copy, the tag need not be XML-serializable.
        /// </summary>
        private bool CanCreatePasteEntry(PrideRen.AlfaExplNode aNode)
        {
            if (aNode.Tag is DatabaseTablesUsage || aNode.Tag is DatabaseTableUsageEntry)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(ms.ExpandManager.Clipboard))
            {
                return false;
            }

            return ADIFSchemeCheckForExpandEdit(aNode);
        }

        /// <summary>
        /// Shared accessibility gate for copy and paste, true outside expand mode. In expand mode
        /// the SelectedNode's tag decides if it is an ADIF_BaseObject. Next comes the entry found
        /// above SelectedNode, then the scheme found above aNode. If none is found the result stays
        /// true.
        /// </summary>
        private bool ADIFSchemeCheckForExpandEdit(PrideRen.AlfaExplNode aNode)
        {
            bool result = true;
            if (!ms.ExpandManager.IsExpand)
            {
                return result;
            }

            // selectedNode can be different from elected node in tree view!
            ADIF_BaseObject? selectedObject = SelectedNode.Tag as ADIF_BaseObject;

            if (selectedObject != null)
            {
                result = selectedObject.Accessibility == AlfaAccessibility.Public;
            }
            else
            {
                // The entry is looked up from SelectedNode, while the scheme fallback below starts
                // from aNode.
                ADIF_Entry? curEntry = GetCurrentEntry(SelectedNode);

                if (curEntry != null)
                {
                    result = curEntry.Accessibility == AlfaAccessibility.Public;
                }
                else
                {
                    ADIF_Scheme? curSchemeNode = GetScheme(aNode);

                    if (curSchemeNode != null)
                    {
                        result = curSchemeNode.Accessibility == AlfaAccessibility.Public;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gate for the create items, true outside expand mode or when no scheme lies above the
        /// node. A ReadOnly scheme refuses everything. Otherwise the SelectedNode's tag decides,
        /// then its parent's tag, when it is an ADIF_BaseObject other than the scheme itself; the
        /// tag's Accessibility must be Public.
        /// </summary>
        private bool CanChangeScheme(PrideRen.AlfaExplNode aNode)
        {
            if (aNode == null)
            {
                return false;
            }

            bool result = true;
            if (ms.ExpandManager.IsExpand)
            {
                ADIF_Scheme? curScheme = GetScheme(aNode);
                if (curScheme != null)
                {
                    // If the current scheme is readonly, the menu is not visible
                    if (curScheme.Accessibility == AlfaAccessibility.ReadOnly)
                    {
                        result = false;
                    }
                    else if (SelectedNode.Tag is ADIF_BaseObject && SelectedNode.Tag != curScheme)
                    {
                        // selectedNode can be different from elected node in tree view!
                        result = ((ADIF_BaseObject)SelectedNode.Tag).Accessibility == AlfaAccessibility.Public;
                    }
                    else if (SelectedNode.Parent.Tag is ADIF_BaseObject && SelectedNode.Parent.Tag != curScheme)
                    {
                        // Reached when the selected node's own tag is not a base object or is the
                        // scheme itself, so its parent's tag decides.
                        result = ((ADIF_BaseObject)SelectedNode.Parent.Tag).Accessibility == AlfaAccessibility.Public;
                    }
                    else
                    {
                        // The first test already ruled out ReadOnly, so this branch always yields
                        // true.
                        result = curScheme.Accessibility != AlfaAccessibility.ReadOnly;
                    }
                }
            }
            return result;
        }

        #endregion
    }
}
