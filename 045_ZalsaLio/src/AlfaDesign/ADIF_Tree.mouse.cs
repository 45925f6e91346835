/*
 * Builds and shows a right-click context menu for the node under the cursor in the ADIF scheme
 * tree. OnMouseDown ignores every button except the right one, selects the clicked node, and skips
 * the root and the string-tagged grouping nodes. It then lets dtm.AddRepositoryMenu claim the
 * node, or adds entries chosen by the runtime type of node.Tag, gated by ms.ExpandManager flags
 * and by scheme accessibility. Last come the clipboard, navigation and node-info entries. The menu
 * lives in the shared field currentContextMenu, which is replaced on each right-click.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using AlfaCore.DatabaseTableUsageModel;
using BellaTra;
using AlfaWin;
using FlexCel.XlsAdapter;

namespace AlfaDesign
{
	public partial class ADIF_Tree : AlfaDesignExplorer
	{
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// The base handler runs first for every button, so default TreeView mouse handling is
			// kept even when no menu is built.
			base.OnMouseDown(e);
			if (e.Button != MouseButtons.Right)
				return;
			// GetNodeAt uses control-relative coordinates, the same X and Y later used to position
			// the menu; a click on empty space yields null and produces no menu.
			TreeNode node = GetNodeAt(e.X, e.Y);
			if (node == null)
				return;
			// The clicked node becomes the selected node before any menu is built, even for the
			// root and grouping nodes that get no menu below.
			SelectedNode = node;
			// The owning scheme is resolved here, before the root and grouping checks. It is read
			// later for the accessibility gate of the assistant entries and for the CaptureData
			// generator entries.
			ADIF_Scheme currentScheme = GetScheme(node);
			if (node == mmRoot)
				return;
			// Grouping nodes tagged with these fixed strings get no menu at all.
			// string.Equals(string) is an ordinal, case-sensitive comparison, so the tag text must
			// match exactly.
			if (node.Tag is string && ((string)node.Tag).Equals("CLASSMODEL"))
				return;
			if (node.Tag is string && ((string)node.Tag).Equals("ENUMERATIONS"))
				return;
			if (node.Tag is string && ((string)node.Tag).Equals("KEYS"))
				return;
			if (node.Tag is string && ((string)node.Tag).Equals("PROPERTIES"))
				return;
			// A fresh menu is created on each right-click and stored in the field, overwriting the
			// previous one.
			currentContextMenu = new AlfaContextMenu();

			// One variable is reused for every entry built below; each new AlfaUniEntry gets its
			// own handlers before it is added.
			AlfaUniEntry ue = null;
			// When AddRepositoryMenu returns true, nothing more is added and this method does not
			// call Show itself.
			if (dtm.AddRepositoryMenu(currentContextMenu, node))
				return;
			if (node.Tag is ADIF_Scheme)
			{
				currentContextMenu.Add(Tr.Translate("Show Usage..."), CmShowObjectUsage);
				currentContextMenu.AddSeparator();

				// Assistant entries appear only for developers or for schemes whose Accessibility
				// is Private.
				if (ms.ExpandManager.IsDeveloper || currentScheme.Accessibility == AlfaAccessibility.Private)
				{
					ADIF_Scheme scheme = node.Tag as ADIF_Scheme;
					// Both the assistant name and a matching edit view definition are required; a
					// blank name or an unknown view adds no assistant entry.
					if (!string.IsNullOrWhiteSpace(scheme.Assistant))
					{
						var helperDefinition = ms.ViewManager.GetEditViewDef(scheme.Assistant);
						if (helperDefinition != null)
						{
							// The "Modify" wording is used only when AssemblyName and
							// AssemblyClass are non-blank and the scheme already has items. For
							// example, a scheme with both names set but zero Items gets the
							// "Create" wording. Both texts start the same CmStartAssistant
							// handler.
							if (!string.IsNullOrWhiteSpace(scheme.AssemblyName) && !string.IsNullOrWhiteSpace(scheme.AssemblyClass)
								&& scheme.Items.Count > 0)
							{
								var menuText = string.Format(Tr.Translate("Modify ADIF Scheme Details Using the {0}..."),
									helperDefinition.Caption);
								currentContextMenu.Add(menuText, CmStartAssistant);
							}
							else
							{
								var menuText = string.Format(Tr.Translate("Create ADIF Scheme Details Using the {0}..."),
									helperDefinition.Caption);
								currentContextMenu.Add(menuText, CmStartAssistant);
							}
						}
					}
				}
			}

			if (node.Tag is DatabaseTablesUsage databaseTablesUsage)
			{
				// All returns true for an empty usage collection, so an empty list also qualifies.
				// If any usage has an editable table name, the manual entry is not offered.
				if (databaseTablesUsage.All(v => !v.TableNameEditable))
				{
					// The usage node must sit directly under a scheme node. The entry is offered
					// when not in expand mode or when that scheme is Private.
					if (node.Parent?.Tag is ADIF_Scheme adifScheme)
					{
						if (!ms.ExpandManager.IsExpand || adifScheme.Accessibility == AlfaAccessibility.Private)
						{
							currentContextMenu.Add(Tr.Translate("Add Table Usage..."), CmAddTableUsageManually);
							currentContextMenu.AddSeparator();
						}
					}
				}
			}

			if (node.Tag is DatabaseTableUsageEntry databaseTableUsageEntry)
			{
				// A usage entry must be a grandchild of a scheme node, that is, scheme, then usage
				// list, then entry, for the delete entry to be considered.
				if (node.Parent?.Parent?.Tag is ADIF_Scheme adifScheme)
				{
					if (!ms.ExpandManager.IsExpand || adifScheme.Accessibility == AlfaAccessibility.Private)
					{
						// Only manually added usage entries get a delete entry, wired to
						// CmDeleteTableUsage rather than the generic CmDelete.
						if (databaseTableUsageEntry.IsManualEntry)
						{
							ue = AlfaMenuManager.CreateDeleteEntry();
							ue.Handler += CmDeleteTableUsage;
							currentContextMenu.AddEntry(ue);
							currentContextMenu.AddSeparator();
						}
					}
				}
			}

			// The auto-run sequence entry is offered only on the ADIF root node.
			if (node == adifRoot)
			{
				currentContextMenu.Add(Tr.Translate("Show Auto-Run Sequence"), CmShowAutoRunSequence);
				currentContextMenu.AddSeparator();
			}
			// The root and GROUP-tagged nodes share the scheme creation and Save as entries. Merge
			// and Replace from file are added only for the root, between those two blocks.
			if (node == adifRoot || GROUP.Equals(node.Tag))
			{
				ue = new AlfaUniEntry("createImportScheme", Tr.Translate("Create Import Scheme..."), null, false);
				ue.Handler += CmCreateImportScheme;
				currentContextMenu.Entries.Add(ue);
				ue = new AlfaUniEntry("createExportScheme", Tr.Translate("Create Export Scheme..."), null, false);
				ue.Handler += CmCreateExportScheme;
				currentContextMenu.Entries.Add(ue);
				currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
				if (node == adifRoot)
				{
					currentContextMenu.Add(Tr.Translate("Merge from Files..."), CmMergeFromFile);
					currentContextMenu.Add(Tr.Translate("Replace from File..."), CmReplaceFromFile);
					currentContextMenu.AddSeparator();
				}
				currentContextMenu.Add(Tr.Translate("Save as..."), CmSaveAs);
				currentContextMenu.AddSeparator();
			}
			else
			{
				// The rest is an else-if chain on the type of node.Tag, so the first matching
				// branch wins. A Tag matching several of these types only gets the entries of the
				// earliest one.
				if (node.Tag is ADIF_ImportScheme)
				{
					ue = new AlfaUniEntry("createXmlImportSet", Tr.Translate("Create XML Import Set"), null, false);
					ue.Handler += CmCreateXMLImportSet;
					// CeMenuEnabler is attached as the enabler, which decides whether the entry is
					// enabled when the menu is shown.
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);

					ue = new AlfaUniEntry("createJSONImportSet", Tr.Translate("Create JSON Import Set"), null, false);
					ue.Handler += CmCreateJSONImportSet;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);

					ue = new AlfaUniEntry("createDBImportSet", Tr.Translate("Create Database Import Set"), null, false);
					ue.Handler += CmCreateDBImportSet;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);

					ue = new AlfaUniEntry("createADImportSet", Tr.Translate("Create LDAP Import Set"), null, false);
					ue.Handler += CmCreateLDAPImportSet;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);

					ue = new AlfaUniEntry("createFileImportSet", Tr.Translate("Create File Import Set"), null, false);
					ue.Handler += CmCreateFileImportSet;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);

					ue = new AlfaUniEntry("createImportEntry", Tr.Translate("Create Entry"), null, false);
					ue.Handler += CmCreateImportEntry;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);

					// This Add overload takes the handler and enabler directly, instead of
					// building an AlfaUniEntry with an id.
					currentContextMenu.Add(Tr.Translate("Create Entry for Hierarchical JSON"), CmCreateHierarchicalJsonImportEntry, CeMenuEnabler);

					ue = new AlfaUniEntry("createWorkflowEntry", Tr.Translate("Create Workflow Entry"), null, false);
					ue.Handler += CmCreateWorkflowEntry;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);
					currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());

					ue = new AlfaUniEntry("createXmlImportSetFromFile", Tr.Translate("Create XML Set from File..."), null, false);
					ue.Handler += CmCreateXMLImportSetFromFile;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);

					ue = new AlfaUniEntry("createJSONImportSetFromFile", Tr.Translate("Create JSON Set from File..."), null, false);
					ue.Handler += CmCreateJSONImportSetFromFile;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);

					ue = new AlfaUniEntry("createBPMNImportSetFromFile", Tr.Translate("Create BPMN Set from File..."), null, false);
					ue.Handler += CmCreateBPMNImportSetFromFile;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);

					ue = new AlfaUniEntry("createFileImportSetFromFile", Tr.Translate("Create File Set from Directory..."), null,
						false);
					ue.Handler += CmCreateFileImportSetFromDirectory;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);

					ue = new AlfaUniEntry("createImportEntryFromFile", Tr.Translate("Create Entry from File..."), null, false);
					ue.Handler += CmCreateImportEntryFromFile;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);

					ue = new AlfaUniEntry("createCsvImportSetFromFile", Tr.Translate("Create CSV Entry from File..."), null, false);
					ue.Handler += CmCreateCsvImportEntryFromFile;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);
					currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());

					ue = new AlfaUniEntry("validateScheme", Tr.Translate("Validate Scheme..."), null, false);
					ue.Handler += CmValidateScheme;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);

					ue = new AlfaUniEntry("openXMLEditor", Tr.Translate("Open XML Editor..."), null, false);
					ue.Handler += CmOpenXmlEditor;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);

					// The debugger entry has no enabler attached, unlike the creation entries
					// around it.
					ue = new AlfaUniEntry("startImportDebugger", Tr.Translate("Start Debugger"), null, false);
					ue.Handler += CmStartImportDebugger;
					currentContextMenu.Entries.Add(ue);

					// Starting an import over REST is offered only to developers.
					if (ms.ExpandManager.IsDeveloper)
					{
						currentContextMenu.Add(Tr.Translate("Start Import via REST"), CmStartImportViaRest, CeMenuEnabler);
					}

					currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());					

					// Save As on an import scheme is added through AddEntry, where the other
					// entries in this branch use Entries.Add.
					ue = new AlfaUniEntry("saveMenu", Tr.Translate("Save As..."), null, false);
					ue.Handler += CmSaveAs;
					currentContextMenu.AddEntry(ue);
				}
				else if (node.Tag is ADIF_ImportSet)
				{
					ue = new AlfaUniEntry("createImportEntry", Tr.Translate("Create Entry"), null, false);
					ue.Handler += CmCreateImportEntry;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);
					currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());

					ue = new AlfaUniEntry("createImportEntryFromFile", Tr.Translate("Create Entry from File..."), null, false);
					ue.Handler += CmCreateImportEntryFromFile;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);
					currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
				}
				else if (node.Tag == _paramsNode)
				{
					var scheme = GetScheme(node);
					// Manual parameter creation is allowed when the scheme has no assistant, or
					// when the assistant manager reports that this assistant permits manual
					// parameters.
					if (string.IsNullOrWhiteSpace(scheme.Assistant) || ms.ExpandManager.AssistantManager.ManualParametersEnabled(scheme.Assistant))
					{
						currentContextMenu.Add(Tr.Translate("Create Parameter..."), CmCreateParameter, CeMenuEnabler);
					}
				}
				else if (node.Tag is ADIF_ImportEntry)
				{
					// The cast entry is only read for ClassName, to decide whether the class
					// navigation entries appear.
					ADIF_ImportEntry entry = (ADIF_ImportEntry)node.Tag;
					ue = new AlfaUniEntry("createAttribute", Tr.Translate("Create Attribute"), null, false);
					ue.Handler += CmCreateAttribute;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);
					ue = new AlfaUniEntry("createIndex", Tr.Translate("Create Index"), null, false);
					ue.Handler += CmCreateIndex;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);
					ue = new AlfaUniEntry("createRelation", Tr.Translate("Create Relation"), null, false);
					ue.Handler += CmCreateRelation;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);
					// Indicators and roles can be created only by developers; attribute, index,
					// relation and event entries are always offered here.
					if (ms.ExpandManager.IsDeveloper)
					{
						ue = new AlfaUniEntry("createIndicator", Tr.Translate("Create Indicator"), null, false);
						ue.Handler += CmCreateIndicator;
						ue.Enabler += CeMenuEnabler;
						currentContextMenu.Entries.Add(ue);
					}
					if (ms.ExpandManager.IsDeveloper)
					{
						ue = new AlfaUniEntry("createRole", Tr.Translate("Create Role"), null, false);
						ue.Handler += CmCreateRole;
						ue.Enabler += CeMenuEnabler;
						currentContextMenu.Entries.Add(ue);
					}
					ue = new AlfaUniEntry("createEventEntry", Tr.Translate("Create Event Entry"), null, false);
					ue.Handler += CmCreateEventEntry;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);
					currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
					// The class documentation, navigator and navigate entries need a non-empty
					// ClassName. Without one, only the creation entries remain.
					if (!string.IsNullOrEmpty(entry.ClassName))
					{
						ue = new AlfaUniEntry("showClassDocument", Tr.Translate("Show Class Documentation"), null, false);
						ue.Handler += CmShowClassDocumentation;
						currentContextMenu.Entries.Add(ue);
						ue = new AlfaUniEntry("showClassNavigator", Tr.Translate("Show Class Navigator"), null, false);
						ue.Handler += CmShowClassNavigator;
						currentContextMenu.Entries.Add(ue);
						ue = new AlfaUniEntry("navigateToClass", Tr.Translate("Navigate to Class"), null, false);
						ue.Handler += CmNavigateToClass;
						currentContextMenu.Entries.Add(ue);
						currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
					}
				}
				else if (node.Tag is ADIF_AttributeArray)
				{
					ue = new AlfaUniEntry("createAttribute", Tr.Translate("Create Attribute"), null, false);
					ue.Handler += CmCreateAttribute;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);
					currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
				}
				else if (node.Tag is ADIF_EventEntryArray)
				{
					ue = new AlfaUniEntry("createEventEntry", Tr.Translate("Create Event"), null, false);
					ue.Handler += CmCreateEventEntry;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);
					currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
				}
				else if (node.Tag is ADIF_Attribute)
				{
					// An attribute node gets an extra entry only when its owning entry is an XML
					// export entry. Other attributes fall through with just the common clipboard
					// and navigation entries.
					ADIF_Entry entry = GetCurrentEntry(node);
					if (entry is ADIF_ExportEntry exportEntry && exportEntry.ExportType == ADIF_ExportType.XML)
					{
						ue = new AlfaUniEntry("createXmlAttribute", Tr.Translate("Create XML Attribute"), null, false);
						ue.Handler += CmCreateXmlAttribute;
						ue.Enabler += CeMenuEnabler;
						currentContextMenu.Entries.Add(ue);
						currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
					}
				}
				else if (node.Tag is ADIF_RelationArray)
				{
					ue = new AlfaUniEntry("createRelation", Tr.Translate("Create Relation"), null, false);
					ue.Handler += CmCreateRelation;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);
					currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
				}
				else if (node.Tag is ADIF_IndexArray)
				{
					ue = new AlfaUniEntry("createIndex", Tr.Translate("Create Index"), null, false);
					ue.Handler += CmCreateIndex;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);
					currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
				}
				else if (node.Tag is ADIF_IndicatorArray)
				{
					ue = new AlfaUniEntry("createIndicator", Tr.Translate("Create Indicator"), null, false);
					ue.Handler += CmCreateIndicator;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);
					currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
				}
				else if (node.Tag is ADIF_RoleArray)
				{
					ue = new AlfaUniEntry("createRole", Tr.Translate("Create Role"), null, false);
					ue.Handler += CmCreateRole;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);
					currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
				}
				else if (node.Tag is ADIF_CommandGroup)
				{
					ue = new AlfaUniEntry("createCommand", Tr.Translate("Create SQL Command"), null, false);
					ue.Handler += CmCreateSqlCommand;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);
					currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
				}
				else if (node.Tag is ADIF_SqlCommand)
				{
					// A sub-command entry is added only when the SQL command reports
					// CanHaveSubCommands; otherwise this branch adds nothing.
					if (((ADIF_SqlCommand)node.Tag).CanHaveSubCommands)
					{
						ue = new AlfaUniEntry("createSubCommand", Tr.Translate("Create SQL Sub-Command"), null, false);
						ue.Handler += CmCreateSqlSubCommand;
						ue.Enabler += CeMenuEnabler;
						currentContextMenu.Entries.Add(ue);
						currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
					}
				}
				else if (node.Tag is ADIF_ExportScheme)
				{

					ue = new AlfaUniEntry("createDBExportSetSet", Tr.Translate("Create Database Export Set"), null, false);
					ue.Handler += CmCreateDBExportSet;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);

					ue = new AlfaUniEntry("createExportEntry", Tr.Translate("Create Entry"), null, false);
					ue.Handler += CmCreateExportEntry;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);

					ue = new AlfaUniEntry("createClassExcelExportEntry", Tr.Translate("Create Export Set for Classes (Excel, CSV)"), null,
						false);
					ue.Handler += CmCreateClassExcelExportEntry;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);

					ue = new AlfaUniEntry("createClassXmlExportEntry", Tr.Translate("Create XML Entry for Classes"), null, false);
					ue.Handler += CmCreateClassXmlExportEntry;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);
					currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());

					ue = new AlfaUniEntry("validateScheme", Tr.Translate("Validate Scheme..."), null, false);
					ue.Handler += CmValidateScheme;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);

					ue = new AlfaUniEntry("openXMLEditor", Tr.Translate("Open XML Editor..."), null, false);
					ue.Handler += CmOpenXmlEditor;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);

					// As with the import debugger, the export debugger entry carries no enabler.
					ue = new AlfaUniEntry("startExportDebugger", Tr.Translate("Start Debugger"), null, false);
					ue.Handler += CmStartExportDebugger;
					currentContextMenu.Entries.Add(ue);

					if (ms.ExpandManager.IsDeveloper)
					{
						//Генератор для CD
						if (currentScheme.Category == "CaptureData" && !string.IsNullOrWhiteSpace(currentScheme.WaterSign))
						{
							currentContextMenu.AddSeparator();

							currentContextMenu.Add(Tr.Translate("Generate Generic Export Template"), CmGenerateGenericExport, CeMenuEnabler);
							currentContextMenu.Add(Tr.Translate("Start Generic Import"), CmStartGenericImportDebugger, CeMenuEnabler);
							currentContextMenu.Add(Tr.Translate("Start Generic Import via REST"), CmStartGenericImportViaRest, CeMenuEnabler);
						}
					}

					// This developer check is separate from the one above, so REST export is
					// offered to developers whatever the scheme's category or WaterSign.
					if (ms.ExpandManager.IsDeveloper)
					{
						currentContextMenu.Add(Tr.Translate("Start Export via REST"), CmStartExportViaRest, CeMenuEnabler);
					}

					currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());					

					ue = new AlfaUniEntry("saveMenu", Tr.Translate("Save As..."), null, false);
					ue.Handler += CmSaveAs;
					currentContextMenu.AddEntry(ue);
				}
				else if (node.Tag is ADIF_DatabaseExportSet)
				{
					ue = new AlfaUniEntry("createExportEntry", Tr.Translate("Create Entry"), null, false);
					ue.Handler += CmCreateExportEntry;
					ue.Enabler += CeMenuEnabler;
					currentContextMenu.Entries.Add(ue);
					currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
				}
				else if (node.Tag is AlfaClass)
				{
					ue = new AlfaUniEntry("showClassDoc", Tr.Translate("Show Class Documentation"), null, false);
					ue.Handler += CmShowClassDocumentation;
					currentContextMenu.Entries.Add(ue);
					ue = new AlfaUniEntry("showClassNavigator", Tr.Translate("Show Class Navigator"), null, false);
					ue.Handler += CmShowClassNavigator;
					currentContextMenu.Entries.Add(ue);
					AddNavigationMenu(currentContextMenu);
					currentContextMenu.Show(this, new System.Drawing.Point(e.X, e.Y));
					return;
				}
			}
			// Cut, copy, paste and delete are added for every node except class-model and
			// table-usage nodes. Each clipboard entry pairs a Cm handler with its own Ce enabler.
			if (!(node.Tag is AlfaEnum || node.Tag is AlfaClass || node.Tag is AlfaClassKey ||
				node.Tag is AlfaProperty || node.Tag is DatabaseTablesUsage ||
				node.Tag is DatabaseTableUsageEntry))
			{
				ue = AlfaMenuManager.CreateCutEntry();
				ue.Handler += CmCut;
				ue.Enabler += CeCut;
				currentContextMenu.AddEntry(ue);
				ue = AlfaMenuManager.CreateCopyEntry();
				ue.Handler += CmCopy;
				ue.Enabler += CeCopy;
				currentContextMenu.AddEntry(ue);
				ue = AlfaMenuManager.CreatePasteEntry();
				ue.Handler += CmPaste;
				ue.Enabler += CePaste;
				currentContextMenu.AddEntry(ue);
				ue = AlfaMenuManager.CreateDeleteEntry();
				ue.Handler += CmDelete;
				ue.Enabler += CeDelete;
				currentContextMenu.AddEntry(ue);
			}
			// Every path that reaches this point ends with the navigation and node-info entries,
			// so these appear below any type-specific entries.
			AddNavigationMenu(currentContextMenu);
			AddNodeInfoMenu(node, currentContextMenu);
			// The menu opens at the click position relative to this control, matching the
			// coordinates used for GetNodeAt.
			currentContextMenu.Show(this, new System.Drawing.Point(e.X, e.Y));
		}
	}
}
