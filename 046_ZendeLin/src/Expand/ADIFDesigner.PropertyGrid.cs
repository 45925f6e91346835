/*
 * Builds the property-grid descriptor for a node of the ADIF designer tree, and reacts when a
 * property is edited in that grid. GetPropertyGridDescriptor switches on the runtime type of the
 * node's Tag. It picks the matching descriptor class and gives it the grid plus context found by
 * walking up the tree: the scheme, the enclosing entry or the command container. OnNodeChanged
 * runs after an edit. It refreshes the selected node's image or rebuilds its children, depending
 * on the changed property, and may re-run table-usage analysis before saving the owning scheme.
 * Both methods rely on designer state kept elsewhere in the partial class: Grid, SelectedNode,
 * IsDesignMode and ms.ExpandManager.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ADIF;
using static AlfaCore.AlfaAssistant;
using AlfaCore.DatabaseTableUsageModel;
using PrideRen;
using PrideRen.Expand;
using MibeNor;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;

namespace ZendeLin.Expand
{
    public partial class ADIFDesigner : ExpandDesigner
    {
        /// <summary>
        /// Returns null when the Tag matches none of the cases. The switch tests cases top to
        /// bottom, so if one listed type derives from another listed above it, the earlier case
        /// wins; C# also refuses to compile a case already covered by an earlier one. Keep this
        /// ordering in mind when adding or moving cases.
        /// </summary>
        public override AlfaObjDescriptor GetPropertyGridDescriptor(AlfaExplNode aNode)
        {
            AlfaObjDescriptor descr = null;
            // The scheme is resolved once, before the switch, and only the set and
            // parameter-definition cases pass it on.
            ADIF_Scheme scheme = GetScheme(aNode);

            switch (aNode.Tag)
            {
                case ADIF_ImportScheme importScheme:
                    descr = new ADIF_ImportSchemeDescriptor(Grid, importScheme, ms.ExpandManager.ADIFManager.Schemes, ms.ExpandManager.AssistantManager);
                    break;

                case ADIF_XmlImportSet importSet:
                    descr = new ADIF_XMLImportSetDescriptor(Grid, importSet, scheme);
                    break;

                case ADIF_DatabaseImportSet database:
                    descr = new ADIF_DBImportSetDescriptor(Grid, database, scheme);
                    break;

                case ADIF_ADImportSet AD:
                    descr = new ADIF_ADImportSetDescriptor(Grid, AD, scheme);
                    break;

                case ADIF_FileImportSet importSet:
                    descr = new ADIF_FileImportSetDescriptor(Grid, importSet, scheme);
                    break;

                case ADIF_ImportEntry entry:
                    descr = new ADIF_ImportEntryDescriptor(Grid, entry);
                    break;

                case ADIF_EventEntry eventEntry:
                    descr = new ADIF_EventEntryDescriptor(Grid, eventEntry);
                    break;

                case ADIF_WorkflowEntry workflowEntry:
                    descr = new ADIF_WorkflowEntryDescriptor(Grid, workflowEntry);
                    break;

                // The descriptor depends on the enclosing entry, not on the attribute itself. An
                // ADIF_ImportEntry gets the import descriptor; anything else gets the export
                // descriptor, including a null entry, because "is" is false for null.
                case ADIF_Attribute attribute:
                    var entryAttr = GetCurrentEntry(aNode);
                    if (entryAttr is ADIF_ImportEntry)
                        descr = new ADIF_AttributeDescriptor(Grid, attribute, entryAttr);
                    else
                        descr = new ADIF_ExportAttributeDescriptor(Grid, attribute, entryAttr);
                    break;

                case ADIF_XmlAttribute xmlattribute:
                    var entryCur = GetCurrentEntry(aNode);
                    // Relies on an XML attribute node always sitting directly under its
                    // ADIF_Attribute node; the direct cast throws for any other parent Tag.
                    ADIF_Attribute attr = (ADIF_Attribute)aNode.Parent.Tag;
                    descr = new ADIF_XmlAttributeDescriptor(Grid, xmlattribute, attr, entryCur);
                    break;

                case ADIF_SqlCommand command:
                    ADIF_ICommandContainer commandContainer = GetCurrentCommandContainer(aNode);
                    // The container reaches the descriptor through "as", so a container that
                    // doesn't implement IAlfaDesignLightInfo arrives as null.
                    descr = new ADIF_SqlCommandDescriptor(Grid, command, commandContainer as IAlfaDesignLightInfo);
                    break;

                case ADIF_Relation relation:
                    // Relations, indexes, indicators and roles take their context from
                    // GetCurrentImportEntry rather than GetCurrentEntry.
                    ADIF_ImportEntry entryRelation = GetCurrentImportEntry(aNode);
                    descr = new ADIF_RelationDescriptor(Grid, relation, entryRelation);
                    break;

                case ADIF_Index index:
                    ADIF_ImportEntry entryIndex = GetCurrentImportEntry(aNode);
                    descr = new ADIF_IndexDescriptor(Grid, index, entryIndex);
                    break;

                case ADIF_Indicator indicator:
                    ADIF_ImportEntry entryIndicator = GetCurrentImportEntry(aNode);
                    descr = new ADIF_IndicatorDescriptor(Grid, indicator, entryIndicator);
                    break;

                case ADIF_Role role:
                    ADIF_ImportEntry entryRole = GetCurrentImportEntry(aNode);
                    descr = new ADIF_RoleDescriptor(Grid, role, entryRole);
                    break;

                case ADIF_CommandGroup commandGroup:
                    var commandGroupContainer = GetCurrentCommandContainer(aNode);
                    descr = new ADIF_CommandGroupDescriptor(Grid, commandGroup, commandGroupContainer as IAlfaDesignLightInfo);
                    break;

                case ADIF_AttributeArray attrArray:
                    var entryAttrArray = GetCurrentEntry(aNode);
                    descr = new ADIF_AttributeArrayDescriptor(Grid, attrArray, entryAttrArray);
                    break;

                case ADIF_ExportScheme exportScheme:
                    ADIF_ExportScheme expScheme = (ADIF_ExportScheme)aNode.Tag;
                    // Like import schemes, export schemes get the full scheme collection and the
                    // assistant manager, not just their own scheme.
                    descr = new ADIF_ExportSchemeDescriptor(Grid, expScheme, ms.ExpandManager.ADIFManager.Schemes, ms.ExpandManager.AssistantManager);
                    break;

                case ADIF_XmlExportSet ExportSet:
                    descr = new ADIF_XMLExportSetDescriptor(Grid, ExportSet, scheme);
                    break;

                case ADIF_DatabaseExportSet database:
                    descr = new ADIF_DBExportSetDescriptor(Grid, database);
                    break;

                case ADIF_FileExportSet exportSet:
                    descr = new ADIF_FileExportSetDescriptor(Grid, exportSet);
                    break;

                case ADIF_ExportEntry entry:
                    descr = new ADIF_ExportEntryDescriptor(Grid, entry);
                    break;

                case AlfaClass classInfo:
                    descr = new ADIF_ClassDescriptor(Grid, classInfo);
                    break;

                case AlfaProperty prop:
                    descr = new ADIF_PropertyDescriptor(Grid, prop);
                    break;

                case AlfaClassKey key:
                    descr = new ADIF_ClassKeyDescriptor(Grid, key);
                    break;

                case AlfaEnum dataType:
                    descr = new ADIF_EnumDescriptor(Grid, dataType);
                    break;

                case AlfaParameterDef param:
                    // Parameter definitions are edited against the owning scheme's Parameters
                    // collection, so this case needs the scheme resolved above to be non-null.
                    descr = new AlfaParameterDefDescriptor(Grid, param, scheme.Parameters, false, false);
                    break;

                case DatabaseTableUsageEntry usageEntry:
                    // The scheme is expected two levels up: entry node, then usage node, then
                    // scheme node. The null-conditional operators yield null for a shallower tree
                    // instead of throwing.
                    var dScheme = aNode.Parent?.Parent?.Tag as ADIF_Scheme;
                    if (dScheme == null) { descr = null; }
                    // The instance is read-only whenever the designer is not in design mode.
                    var isReadOnlyInstance = IsDesignMode == false;
                    DatabaseTablesUsage usage = aNode.Parent.Tag as DatabaseTablesUsage;
                    if (usage != null)
                    {
                        // Example: with IsDesignMode false and a non-Protected scheme, saveToFile
                        // is true. With IsDesignMode true, or with a Protected scheme, it is
                        // false.
                        var saveToFile = isReadOnlyInstance && dScheme.Accessibility != AlfaAccessibility.Protected;
                        descr = new TableUsageDesignDescriptor(Grid, usageEntry, usage, saveToFile, isReadOnlyInstance, true);
                    }
                    break;
            }
            // A usage entry whose parent Tag is not a DatabaseTablesUsage also ends up here with
            // null.
            return
                descr;
        }

        /// <summary>
        /// Изменение свойств в объекте Схема
        /// </summary>
        public override void OnNodeChanged(AlfaExplNode aNode, AlfaObjPropDescriptor pd)
        {
            // A node without a Tag has nothing to refresh or save.
            if (aNode == null || aNode.Tag == null)
                return;

            // The edited object is read from SelectedNode, while aNode is used for scheme lookup
            // and for child rebuilds, so the two are expected to be the same node. The type checks
            // below are independent "if" blocks, not "else if": an object matching several types
            // runs each matching block in order, and the last block to set scheme wins.
            object obj = SelectedNode.Tag;
            bool updateAnalyze = false;

            // Tech info is marked as changed before any tree work, for every object type that
            // carries it.
            if (obj is IIxviDexInfo)
            {
                ((IIxviDexInfo)obj).TechInfo.ChangeTechInfo();
            }

            // This is the fallback scheme. Most branches below replace it with the scheme of
            // SelectedNode.
            ADIF_Scheme scheme = GetCurrentScheme(aNode);

            if (obj is ADIF_Scheme)
            {
                ADIF_Scheme currentScheme = (ADIF_Scheme)SelectedNode.Tag;

                // A new Name only needs the image refreshed. Group or
                // ParamBackwardCompatibilityMode changes remove the scheme node and create it
                // again, and RemoveEmptyGroups then drops any group left without children.
                if (pd.Name == "Name" || pd.Name == "Group" || pd.Name == "ParamBackwardCompatibilityMode")
                {
                    if (pd.Name == "Name")
                    {
                        SetNodeImage(SelectedNode, scheme);
                    }
                    else
                    {
                        SelectedNode.Remove();
                        CreateSchemeNode(scheme);
                    }

                    RemoveEmptyGroups();
                    SelectedNode.EnsureVisible();
                }

                // Collection edits clear the children and rebuild them from the edited scheme,
                // rather than patching individual nodes.
                if (pd.Name.Equals("Entries") || pd.Name.Equals("Items") || pd.Name.Equals("Workflows"))
                {
                    aNode.Nodes.Clear();
                    BuildSchemeNode(aNode, (ADIF_Scheme)aNode.Tag);
                }
            }

            if (obj is ADIF_ImportSet)
            {
                ADIF_ImportSet importSet = (ADIF_ImportSet)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                // Import set changes flag the scheme for table-usage re-analysis at the end of the
                // method.
                updateAnalyze = true;

                if (pd.Name == "Name")
                {
                    SetNodeImage(SelectedNode, importSet);
                }

                if (pd.Name == "Entries")
                {
                    aNode.Nodes.Clear();
                    BuildImportSetNode(aNode, (ADIF_ImportSet)aNode.Tag);
                }
            }

            if (obj is ADIF_ImportEntry)
            {
                ADIF_ImportEntry importEntry = (ADIF_ImportEntry)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                updateAnalyze = true;
                // Name and IsActive both just refresh the image; an Events edit rebuilds the
                // entry's child nodes.
                if (pd.Name == "Name")
                {
                    SetNodeImage(SelectedNode, importEntry);
                }
                else if (pd.Name == "IsActive")
                {
                    SetNodeImage(SelectedNode, importEntry);
                }
                else if (pd.Name.Equals("Events"))
                {
                    aNode.Nodes.Clear();
                    BuildImportEntryNode(aNode, (ADIF_ImportEntry)aNode.Tag);
                }
            }

            if (obj is ADIF_AttributeArray)
            {
                // Any change to an attribute array rebuilds the attribute nodes under it from the
                // parent entry, whichever property changed. The parent node's Tag must be an
                // ADIF_Entry.
                ADIF_Entry parentEntry = (ADIF_Entry)SelectedNode.Parent.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                updateAnalyze = true;
                // The selected node, not the entry node, is passed as the node to rebuild.
                BuildEntryAttributes(SelectedNode, parentEntry);
            }

            if (obj is ADIF_WorkflowEntry)
            {
                ADIF_WorkflowEntry workflowEntry = (ADIF_WorkflowEntry)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                updateAnalyze = true;
                if (pd.Name == "Name")
                {
                    SetNodeImage(SelectedNode, workflowEntry);
                }
            }

            // Event entries, export entries, XML attributes, relations, indexes, indicators and
            // roles refresh their image without setting updateAnalyze, so their scheme is saved
            // without re-analysis.
            if (obj is ADIF_EventEntry)
            {
                ADIF_EventEntry eventEntry = (ADIF_EventEntry)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);

                if (pd.Name == "Name")
                {
                    SetNodeImage(SelectedNode, eventEntry);
                }
            }

            if (obj is ADIF_ExportSet)
            {
                ADIF_ExportSet importSet = (ADIF_ExportSet)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                updateAnalyze = true;
                if (pd.Name == "Name")
                {
                    SetNodeImage(SelectedNode, importSet);
                }

                if (pd.Name == "Entries")
                {
                    aNode.Nodes.Clear();
                    BuildExportSetNode(aNode, (ADIF_ExportSet)aNode.Tag);
                }
            }

            if (obj is ADIF_ExportEntry)
            {
                ADIF_ExportEntry importEntry = (ADIF_ExportEntry)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);

                if (pd.Name == "Name")
                {
                    SetNodeImage(SelectedNode, importEntry);
                }
                else if (pd.Name == "IsActive")
                {
                    SetNodeImage(SelectedNode, importEntry);
                }
            }

            if (obj is ADIF_Attribute)
            {
                ADIF_Attribute attriute = (ADIF_Attribute)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                updateAnalyze = true;
                // Only these five properties change the attribute's image, but every attribute
                // edit triggers re-analysis.
                if ((pd.Name == "Column") ||
                    (pd.Name == "DBColumn") ||
                    (pd.Name == "PropertyName") ||
                    (pd.Name == "IsKey") ||
                    (pd.Name == "Language"))
                {
                    SetNodeImage(SelectedNode, attriute);
                }
            }

            if (obj is ADIF_XmlAttribute)
            {
                ADIF_XmlAttribute attriute = (ADIF_XmlAttribute)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);

                SetNodeImage(SelectedNode, attriute);
            }

            if (obj is ADIF_Relation)
            {
                ADIF_Relation relation = (ADIF_Relation)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);

                SetNodeImage(SelectedNode, relation);
            }

            if (obj is ADIF_Index)
            {
                ADIF_Index index = (ADIF_Index)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);

                SetNodeImage(SelectedNode, index);
            }

            if (obj is ADIF_Indicator)
            {
                ADIF_Indicator indicator = (ADIF_Indicator)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                SetNodeImage(SelectedNode, indicator);
            }

            if (obj is ADIF_Role)
            {
                ADIF_Role role = (ADIF_Role)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                SetNodeImage(SelectedNode, role);
            }

            if (obj is ADIF_SqlCommand)
            {
                ADIF_SqlCommand command = (ADIF_SqlCommand)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                updateAnalyze = true;
                if (pd.Name == "Name" || pd.Name == "IsActive")
                {
                    SetNodeImage(SelectedNode, command);
                }
                if (pd.Name == "SqlCommands")
                {
                    // Sub-command nodes are recreated in the order of command.SqlCommands.
                    aNode.Nodes.Clear();
                    for (int i = 0; i < command.SqlCommands.Count; i++)
                    {
                        CreateSqlSubCommandNode(aNode, command.SqlCommands[i]);
                    }
                }
            }

            if (obj is ADIF_CommandGroup)
            {
                ADIF_CommandGroup commandgroup = (ADIF_CommandGroup)SelectedNode.Tag;
                scheme = GetCurrentScheme(SelectedNode);
                updateAnalyze = true;
                if (pd.Name == "SqlCommands")
                {
                    aNode.Nodes.Clear();
                    // A group's children are the container's commands filtered by the group's
                    // Type, so they are rebuilt from the container, not from the group.
                    ADIF_SqlCommandArray list = GetCurrentCommandContainer(aNode).SqlCommands.GetByType(commandgroup.Type);
                    for (int i = 0; i < list.Count; i++)
                    {
                        CreateSqlCommandNode(aNode, list[i]);
                    }
                }
            }

            DatabaseTableUsageEntry entry = obj as DatabaseTableUsageEntry;
            if (entry != null)
            {
                // This overwrites scheme unconditionally. If the node two levels up is not an
                // ADIF_Scheme, scheme becomes null and nothing is saved.
                scheme = SelectedNode.Parent?.Parent?.Tag as ADIF_Scheme;
                SetTableUsageEntryNodeProperties(SelectedNode, entry);
            }

            // Saving happens only when some branch, or the fallback lookup, resolved a scheme.
            if (scheme != null)
            {
                if (updateAnalyze)
                {
                    // Usage is recomputed on the scheme before the tree is refreshed, so the
                    // rebuilt nodes show the new analysis.
                    TableUsageAnalyzer.UpdateTableUsage(scheme);
                    var schemeNode = GetCurrentSchemeNode(aNode);
                    if (schemeNode?.Nodes != null && schemeNode.Nodes.Count > 0)
                    {
                        // The table-usage node is assumed to be the scheme node's first child. If
                        // that child's Tag is a DatabaseTablesUsage it is rebuilt in place;
                        // otherwise a new usage node is created from scheme.TablesUsage.
                        var tuRoot = schemeNode.Nodes[0];
                        DatabaseTablesUsage usageInfo = tuRoot.Tag as DatabaseTablesUsage;
                        if (usageInfo != null)
                            BuildTableUsageNode(tuRoot, usageInfo);
                        else
                            CreateTableUsageNode(schemeNode, scheme.TablesUsage);
                    }
                }
                // Saved for every change that resolved a scheme, whether or not analysis ran.
                Save(scheme);
            }

            // SelectedNode is checked here because the scheme branch above may have removed and
            // recreated the selected node.
            if (SelectedNode != null)
                SelectedNode.EnsureVisible();
        }
    }
}
