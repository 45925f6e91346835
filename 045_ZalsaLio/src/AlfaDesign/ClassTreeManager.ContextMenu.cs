/*
 * Builds the right-click menu for the class design tree and decides which clipboard and delete
 * entries are enabled for the node the user picked. FillObjectContextMenu picks the node kind
 * through one long if/else chain, then appends entries for property groups, class sub-models and
 * semantic-analysis usage nodes. It wires each menu item to a Cm-prefixed action handler; some
 * items also get a second callback. IsDesignMode, IsDesignLightMode and HasDatabase gate most
 * entries. The Ce-prefixed methods read the tree's SelectedNode and set entry.Enabled. The
 * CanCreate* overrides decide whether the base menu adds cut, copy, paste and delete entries at
 * all.
 */
#region Using

using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using AlfaCore;
using QuanoLix;
using AlfaDesign;
using PrideRen;
using BellaTra;
using AlfaWin;

#endregion
namespace AlfaDesign
{
	public partial class ClassTreeManager : DesignTreeManager
	{
		/// <summary>
		/// Adds entries to cMenu according to aNode's position or tag; only the first matching
		/// branch of the main chain runs, but the leading property check and the trailing blocks
		/// run independently of it.
		/// </summary>
		public override void FillObjectContextMenu(AlfaContextMenu cMenu, TreeNode aNode)
		{
			// Runs before the main chain, so a property node under a class can get both "Show
			// usage..." and the Database entries from its later branch.
			if (aNode.Tag is AlfaProperty)
			{
				// The usage entry needs the grandparent to be a class, which is where property
				// nodes sit under their group node.
				if (aNode.Parent?.Parent?.Tag is AlfaClass)
				{
					cMenu.Add(Tr.Translate("Show usage..."), CmShowPropertyUsage);
					cMenu.AddSeparator();
				}
			}

			if (aNode == root)
			{
				if (IsDesignMode == true)
				{
					cMenu.Add(Tr.Translate("Read from File..."), CmReadFromFile);
					cMenu.Add(Tr.Translate("Merge from File..."), CmMergeFromFile);
					cMenu.Add(Tr.Translate("Check Solution..."), CmCheckSolution);
					cMenu.Add(Tr.Translate("Save Changes for Date..."), CmSaveChangesByDate);
					cMenu.AddSeparator();
					// Always true at this point because the enclosing block already required
					// design mode.
					if (IsDesignMode == true)
					{
						cMenu.Add(Tr.Translate("Rescan Class operations..."), CmRescanClassOperations);
					}
				}
				// Shown on the root in every mode, unlike the file and solution entries above.
				cMenu.Add(Tr.Translate("Rescan Class Configurations..."), CmRescanClassConfigurations);
				cMenu.Add(Tr.Translate("Check Table Indices via Integrity Info..."), CmCheckTableIndices);
			}
			else if (aNode == classRoot)
			{
				cMenu.Add(Tr.Translate("Add New Class"), CmCreateRootClass);
				cMenu.AddSeparator();
				cMenu.Add(Tr.Translate("Turn Audit On for All Public/Protected Classes"), CmTurnAuditOn);
				cMenu.Add(Tr.Translate("Turn Audit Off for All Public/Protected Classes"), CmTurnAuditOff);
				cMenu.AddSeparator();
				cMenu.Add(Tr.Translate("Turn Data Translation On for all Protected/Public Classes"), CmDataTranslationOn);
				cMenu.Add(Tr.Translate("Turn Data Translation Off for all Protected/Public Classes"), CmDataTranslationOff);
				cMenu.AddSeparator();
				cMenu.Add(Tr.Translate("Turn Automated Data Translation On for all Protected/Public Classes"), CmAutomatedDataTranslationOn);
				cMenu.Add(Tr.Translate("Turn Automated Data Translation Off for all Protected/Public Classes"), CmAutomatedDataTranslationOff);
				cMenu.AddSeparator();
				// The third argument is a second callback passed alongside the action; the
				// Ce-prefixed methods in this class follow a pattern that sets entry.Enabled.
				cMenu.Add(Tr.Translate("Sort Properties by Name"), CmSortPropertiesByName, CeSortPropertiesByName);
			}
			else if (aNode.Tag is AlfaClass)
			{
				AlfaClass aClass = (AlfaClass)aNode.Tag;
				if (IsDesignMode == true)
				{
					cMenu.Add(Tr.Translate("Add New Sub-Class"), CmCreateChildClass);
					cMenu.Add(Tr.Translate("Turn Audit On for All Sub-Classes"), CmTurnAuditOnSubClasses);
					cMenu.Add(Tr.Translate("Turn Audit Off for All Sub-Classes"), CmTurnAuditOffSubClasses);
					cMenu.AddSeparator();
				}

				// Offered in every mode; CePrivateClassEnabler is passed as the second callback
				// for this and the other key entries.
				cMenu.Add(Tr.Translate("Add New Property"), CmCreateProperty, CePrivateClassEnabler);
				cMenu.Add(Tr.Translate("Add New Class Key"), CmCreateClassKey, CePrivateClassEnabler);
				// Audit keys are only offered when the class itself is audited.
				if (aClass.Audit == true)
				{
					cMenu.Add(Tr.Translate("Add New Audit Key"), CmCreateAuditKey, CePrivateClassEnabler);
				}

				cMenu.AddSeparator();
				if (IsDesignMode == true)
				{
					cMenu.Add(Tr.Translate("Make Class Root"), CmMakeClassRoot, CeRootClassEnabler);
					cMenu.Add(Tr.Translate("Add Parent(s)"), CmAddParent);
					cMenu.Add(Tr.Translate("Remove from Parent(s)"), CmRemoveFromParent, CeRootClassEnabler);
					cMenu.Add(Tr.Translate("Show Class Parents"), CmShowParents, CeRootClassEnabler);
					cMenu.AddSeparator();
					cMenu.Add(Tr.Translate("Show Class Usage In Type Info"), CmShowClassUsageInTypeInfo);
					cMenu.Add(Tr.Translate("Show Class Integrity Info"), CmShowClassIntegrityInfo);
					cMenu.Add(Tr.Translate("Propagate Visibility to Sub-Classes"), CmPropagateVisibilityToSubclasses);
					cMenu.Add(Tr.Translate("Propagate Automatically Managed Definition to Sub-Classes"), CmPropagateAutoManagedToSubclasses);
					cMenu.AddSeparator();
				}

				if (HasDatabase == true)
				{
					// Creates a submenu entry with no handler of its own; items added to dbEntry
					// appear under it.
					AlfaUniEntry dbEntry = new AlfaUniEntry("Database", Tr.Translate("Database"), null, false);
					cMenu.AddEntry(dbEntry);
					dbEntry.Add(Tr.Translate("Empty Instance Table"), CmEmptyInstanceTable, CeEmptyInstanceTable);
					dbEntry.Add(Tr.Translate("Change Class Technical Name"), CmChangeClassTechName, CeChangeClassTechName);
					if (IsDesignMode == true)
					{
						dbEntry.Add(Tr.Translate("Set Audit Flag"), CmSetClassAuditFlag, CeSetAuditFlag);
						dbEntry.Add(Tr.Translate("Remove Audit Flag"), CmRemoveClassAuditFlag, CeSetAuditFlag);
						// Squeezing reuses the technical-name callback rather than the audit-flag
						// one.
						dbEntry.Add(Tr.Translate("Squeeze Audit Table"), CmSqueezeAuditTable, CeChangeClassTechName);
					}

					if (IsDesignMode == true)
					{
						cMenu.AddSeparator();
						AlfaUniEntry mmEntry = new AlfaUniEntry("MetaModelAnalysis", Tr.Translate("Meta-Model Analysis"), null, false);
						cMenu.AddEntry(mmEntry);
						mmEntry.Add(Tr.Translate("Get Relations Report"), CmGetClassRelationsReport, null);
						mmEntry.Add(Tr.Translate("Get Integrity Report"), CmGetClassIntegrityReport, null);
						cMenu.AddSeparator();
						cMenu.Add(Tr.Translate("Show Instance Count"), CmShowInstanceCount, CeHasTableClassEnabler);
						cMenu.Add(Tr.Translate("Delete Instance..."), CmDeleteInstances, CeHasTableClassEnabler);

						cMenu.AddSeparator();
						cMenu.Add(Tr.Translate("Export Values..."), CmExportPropertyValues, CeHasTableClassEnabler);
						cMenu.Add(Tr.Translate("Import Values..."), CmImportPropertyValues, CeHasTableClassEnabler);
					}

				}

				// The editor generator needs both public properties on the class and the
				// bEnableGenerateCustomEditor field set on this manager.
				if (aClass.HasGlobalPublicProperties && this.bEnableGenerateCustomEditor)
				{
					cMenu.AddSeparator();
					cMenu.Add(Tr.Translate("Generate Custom Editor"), CmGenerateCustomEditor);
				}
			}
			else if (PROPERTIES.Equals(aNode.Tag))
			{
				// Property group nodes resolve their owning class through GetPropertyClass;
				// outside design mode the add entry is hidden for private classes.
				AlfaClass aClass = GetPropertyClass(aNode);
				if (IsDesignMode == true || aClass.IsPrivate == false)
				{
					cMenu.Add(Tr.Translate("Add New Property"), CmCreateProperty);
				}
				// The clipboard copy entry is limited to design mode and to one specific user
				// name.
				if (IsDesignMode == true && QuanoLix.MS.User.Name == "BRIRITOR")
				{
					cMenu.Add(Tr.Translate("Copy property names to clipboard"), CmCopyPropsIntoClipboard);
				}
			}
			else if (CALCULATED_PROPERTIES.Equals(aNode.Tag))
			{
				AlfaClass aClass = GetPropertyClass(aNode);
				if (IsDesignMode == true || aClass.IsPrivate == false)
				{
					cMenu.Add(Tr.Translate("Add New Calculated Property"), CmCreateCalculatedProperty);
				}
				if (IsDesignMode == true && QuanoLix.MS.User.Name == "BRIRITOR")
				{
					cMenu.Add(Tr.Translate("Copy property names to clipboard"), CmCopyPropsIntoClipboard);
				}
			}
			else if (aNode.Tag is AlfaProperty property)
			{
				// Calculated properties get no entries from this branch.
				if (property.IsCalculated == false)
				{
					if (HasDatabase == true)
					{
						AlfaUniEntry dbEntry = new AlfaUniEntry("Database", Tr.Translate("Database"), null, false);
						cMenu.AddEntry(dbEntry);
						dbEntry.Add(Tr.Translate("Change Property Technical Name"), CmChangePropertyTechName, CeChangePropertyTechName);
						cMenu.AddSeparator();
					}

					// The referenced-class lookup needs at least one entry in TypeInfo to search
					// from.
					if (IsDesignMode == true && property.IsReference() == true && property.TypeInfo.Count > 0)
					{
						cMenu.Add(Tr.Translate("Find Referenced Class..."), CmFindReferencedClass);
					}
				}
			}
			else if (KEYGROUP.Equals(aNode.Tag))
			{
				// The key group node's parent tag is cast to TorlafenClass directly, so a
				// non-class parent throws here.
				if (IsDesignMode == true || ((AlfaClass)(aNode.Parent.Tag)).IsPrivate == false)
				{
					cMenu.Add(Tr.Translate("Add New Class Key"), CmCreateClassKey);
					cMenu.AddSeparator();
					cMenu.Add(Tr.Translate("Delete All Public/Protected Class Keys"), CmDeleteClassKeys);
				}
			}
			else if (AUDITKEYGROUP.Equals(aNode.Tag))
			{
				cMenu.Add(Tr.Translate("Add New Audit Key"), CmCreateAuditKey);
				cMenu.AddSeparator();
				cMenu.Add(Tr.Translate("Delete All Public/Protected Audit Keys"), CmDeleteAuditKeys);
			}
			else if (GENERIC_OPERATIONS.Equals(aNode.Tag))
			{
				cMenu.Add(Tr.Translate("Add New Operation"), CmCreateOperation);
				AlfaUniEntry addDfltOp = new AlfaUniEntry("AddDefaultOperations", Tr.Translate("Add Default Operations"), null, false);
				addDfltOp.Handler += CmCreateDefaultOperations;
				// The parent of the operations group node is assumed to carry a TorlafenClass; any
				// other tag makes aClass null and the next line throws.
				AlfaClass aClass = aNode.Parent.Tag as AlfaClass;
				// Any one Create, Copy or Delete operation on the class disables the
				// default-operations entry, not only all three together.
				bool bAllOperationsExists = aClass.Operations.Any(op => op.Type == ButtonOperation.Create || op.Type == ButtonOperation.Copy || op.Type == ButtonOperation.Delete);
				if (bAllOperationsExists)
				{
					addDfltOp.Enabled = false;
				}

				// The entry is still added when disabled, so it shows but cannot be clicked.
				cMenu.AddEntry(addDfltOp);
			}
			else if (aNode == enumRoot)
			{
				cMenu.Add(Tr.Translate("Add New String Enum"), CmCreateStringEnum);
				cMenu.Add(Tr.Translate("Add New Integer Enum"), CmCreateIntegerEnum);
			}
			else if (aNode.Tag is AlfaEnum)
			{
				// Outside design mode, items can only be added to enums that are not private.
				if (IsDesignMode == true || ((AlfaEnum)(aNode.Tag)).IsPrivate == false)
				{
					cMenu.Add(Tr.Translate("Add New Enumeration Items..."), CmCreateNewEnumItems);
				}
				cMenu.Add(Tr.Translate("Show Usage in Meta-Model"), CmShowEnumUsageInProperties);
			}
			else if (aNode == mmCulRoot)
			{
				cMenu.Add(Tr.Translate("Add New Culture"), CmCreateMMCulture);
			}
			else if (aNode == apiCulRoot)
			{
				cMenu.Add(Tr.Translate("Add New API Culture"), CmCreateApiCulture);
			}
			else if (aNode.Tag is AlfaMMCulture)
			{
				AlfaMMCulture aCulture = (AlfaMMCulture)aNode.Tag;
				// Data translation can be switched on for any culture except the default one.
				if (aCulture.IsInstTrans == false)
				{
					if (aCulture.IsDefault == false)
					{
						cMenu.Add(Tr.Translate("Activate Support for Data Translation"), CmActivateInstanceTranslation);
					}
				}
				else
				{
					// Deactivation is offered unless this culture's base culture equals the
					// default culture's config culture, with an exception when the default's base
					// culture is 127. Example: default config culture 1033 and this base culture
					// 1031 shows the entry; 1033 and 1033 hides it.
					if (ms.MultiCultureManager.DefaultCulture.ConfigCulture != aCulture.BaseCulture || ms.MultiCultureManager.DefaultCulture.BaseCulture == 127)
					{
						cMenu.Add(Tr.Translate("Deactivate Support for Data Translation"), CmDeactivateInstanceTranslation);
					}
				}

				if (aCulture.IsDefault == true)
				{
					// For the default culture, either its base culture can become the
					// configuration culture, or, when they already match, a switch to culture 1033
					// is offered if that culture is present and not already in use.
					if (aCulture.ConfigCulture != aCulture.BaseCulture)
					{
						cMenu.Add(Tr.Translate("Use as Configuration Culture"), CmUseAsConfigurationCulture);
					}
					else
					{
						if (aCulture.ConfigCulture != 1033 && ms.MultiCultureManager.CultureLCIDs.Contains(1033))
						{
							cMenu.Add(Tr.Translate("Use Default Configuration Culture"), CmUseDefaultConfigurationCulture);
						}
					}
				}
			}
			else if (aNode == dbViewRoot || DBVIEW_GROUP.Equals(aNode.Tag))
			{
				// Both the view root and view group nodes allow new views; only the root offers
				// recreation.
				cMenu.Add(Tr.Translate("Add New Database View"), CmCreateDBView);
				if (aNode == dbViewRoot)
				{
					// Recreation is hidden while ExpandManager reports pending changes.
					if (ms.ExpandManager.Changed == false)
					{
						cMenu.Add(Tr.Translate("Recreate Database Views"), CmRecreateDbViews);
					}
				}
			}
			else if (aNode == propGrRoot)
			{
				cMenu.Add(Tr.Translate("Add New Property Group"), CmCreateNewPropGroup);
			}

			if (aNode.Tag is AlfaPropertyGroup)
			{
				cMenu.AddSeparator();
				cMenu.Add(Tr.Translate("Show Usage..."), this.CmShowPropGroupUsage);
			}
			// Added after the chain, so class nodes get the sub-model entry at the end of their
			// menu.
			if (this.IsDesignMode && aNode.Tag is AlfaClass)
			{
				cMenu.AddSeparator();
				cMenu.Add(Tr.Translate("Save Sub-Model As..."), this.CmSaveClassSubmodel);
			}
			// These checks test the tree's SelectedNode rather than aNode. The single-class branch
			// casts the parent's tag to the usage-info type without a type check.
			if (SelectedNode.Tag is AlfaReportClassPropertiesUsageInfo aClassUsageInfo && aClassUsageInfo.HasUsageInNativeQueries)
			{
				cMenu.Add(Tr.Translate("Add Properties..."), this.CmSemAnAddProperties);
				cMenu.AddSeparator();
			}
			else if (SelectedNode.Tag is AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo aReportClassUsage && ((AlfaReportClassPropertiesUsageInfo)SelectedNode.Parent.Tag).HasUsageInNativeQueries)
			{
				cMenu.Add(Tr.Translate("Add Properties..."), this.CmSemAnAddSingleClassProperties);
				// A class can be removed only when none of its listed properties is read-only.
				if (aReportClassUsage.PropertiesInfo.Values.All(p => !p.IsReadOnly))
				{
					cMenu.Add(Tr.Translate("Remove Class"), this.CmSemAnRemoveClass);
				}
				cMenu.AddSeparator();
			}
			else if (SelectedNode.Tag is AlfaReportClassPropertiesUsageInfo.ReportPropertyUsageInfo aReportPropertyUsage && !aReportPropertyUsage.IsReadOnly)
			{
				cMenu.Add(Tr.Translate("Remove Property"), this.CmSemAnRemoveProperty);
				cMenu.AddSeparator();
			}
			else if (SelectedNode.Tag is AlfaReportClassPropertiesUsageInfo.ColumnAliasPropertiesUsageCollection)
			{
				cMenu.Add(Tr.Translate("Add Alias"), this.CmSemAnAddColumnAlias);
				cMenu.AddSeparator();
			}
			else if (SelectedNode.Tag is AlfaReportClassPropertiesUsageInfo.ColumnAliasPropertiesUsageInfo { IsManual: true })
			{
				cMenu.Add(Tr.Translate("Remove Alias"), this.CmSemAnRemoveColumnAlias);
				cMenu.Add(Tr.Translate("Add Property"), this.CmSemAnAddColumnAliasProperty);
				cMenu.AddSeparator();
			}
			else if (SelectedNode.Tag is AlfaReportClassPropertiesUsageInfo.ColumnAliasClassPropertyUsageInfo { IsManual: true })
			{
				cMenu.Add(Tr.Translate("Remove Property"), this.CmSemAnRemoveColumnAliasProperty);
				cMenu.AddSeparator();
			}
		}

		/// <summary>
		/// Recomputes class configurations, creates a public settings entry for each new class and
		/// deletes settings for removed ones.
		/// </summary>
		private void CmRescanClassConfigurations(AlfaUniEntry entry)
		{
			try
			{
				// The wait cursor is reset only on the success path before the info message.
				this.Cursor = Cursors.WaitCursor;
				var new_classes = new AlfaInstArray();
				var deleted_classes = new AlfaClassSettingsArray();
				// The two arrays created above are replaced by the tuple returned from
				// RescanClassConfigurations.
				var especialClassesManager = new ClassSettingManager(ms);
				(new_classes, deleted_classes) = new ClassConfigurationManager(ms.Context).RescanClassConfigurations();
				foreach (AlfaInstance ins in new_classes)
				{
					string name = ins.GetStrValue("ClassName").Datum;
					string type = ins.GetStrValue("Stereotype").Datum;
					// The settings name joins class name and stereotype with a colon, e.g. "Order"
					// and "Document" give "Order:Document".
					especialClassesManager.Create(name + ":" + type, AlfaAccessibility.Public);
				}
				foreach (var especialClass in deleted_classes)
				{
					especialClassesManager.Delete(especialClass);
				}
				this.Cursor = Cursors.Default;
				AlfaGui.ShowInfo(Tr.Translate("Class Configuration rescanned successfully."));
			}
			catch (Exception ex)
			{
				// Any exception from the rescan or the settings updates is shown as a warning with
				// its message.
				AlfaGui.ShowWarning(ex.Message);
			}
		}

		public override bool CanCreateCutEntry(TreeNode aNode)
		{
			// Cut, copy and paste are design-mode only and never offered on class keys.
			return IsDesignMode == true && !(aNode.Tag is AlfaClassKey);
		}

		public override bool CanCreateCopyEntry(TreeNode aNode)
		{
			return IsDesignMode == true && !(aNode.Tag is AlfaClassKey);
		}

		public override bool CanCreateDeleteEntry(TreeNode aNode)
		{
			// Delete is offered on every node except the five fixed root nodes.
			return aNode != root && aNode != classRoot && aNode != enumRoot && aNode != mmCulRoot && aNode != apiCulRoot;
		}

		public override bool CanCreatePasteEntry(TreeNode aNode)
		{
			return IsDesignMode == true && !(aNode.Tag is AlfaClassKey);
		}

		/// <summary>
		/// Enables Delete for the selected node. System audit keys are never deletable. If neither
		/// design mode nor design-light mode is active, Enabled is left unchanged.
		/// </summary>
		internal void CeDelete(AlfaUniEntry entry)
		{
			TreeNode node = SelectedNode;
			if (node.Tag is AlfaAuditKey auditkey && auditkey.IsSystem == true)
			{
				entry.Enabled = false;
				return;
			}
			if (IsDesignMode == true)
			{
				// Design mode allows deletion of any design-light item, property and key groups,
				// cultures and enum items.
				entry.Enabled = node.Tag is IAlfaDesignLightInfo || PROPERTIES.Equals(node.Tag) || KEYGROUP.Equals(node.Tag) || node.Tag is AlfaApiCulture || node.Tag is AlfaMMCulture || node.Tag is AlfaEnumItem;
			}
			else if (IsDesignLightMode == true)
			{
				if (node.Tag is IAlfaDesignLightInfo)
				{
					// In design-light mode only private items can be deleted.
					entry.Enabled = ((IAlfaDesignLightInfo)node.Tag).Accessibility == AlfaAccessibility.Private;
				}
				else if (PROPERTIES.Equals(node.Tag))
				{
					AlfaClass aClass = (AlfaClass)(node.Parent.Tag);
					entry.Enabled = aClass.IsPrivate == false;
				}
				else if (KEYGROUP.Equals(node.Tag))
				{
					AlfaClass aClass = (AlfaClass)(node.Parent.Tag);
					entry.Enabled = aClass.IsPublic == true;
				}
				else if (node.Tag is AlfaMMCulture)
				{
					AlfaMMCulture aCulture = (AlfaMMCulture)node.Tag;
					int configCult = ms.MultiCultureManager.DefaultCulture.ConfigCulture;
					// A culture is deletable only if it is not default, its base culture is not
					// 1033, and it differs from the default's config culture. Example: base 1031
					// with config culture 1033 enables it; base 1033 never does.
					entry.Enabled = (!aCulture.IsDefault && aCulture.BaseCulture != 1033 && aCulture.BaseCulture != configCult);
				}
				else if (node.Tag is AlfaApiCulture)
				{
					entry.Enabled = true;
				}
				else if (node.Tag is AlfaEnumItem)
				{
					AlfaEnum aParentEnum = (AlfaEnum)node.Parent.Tag;
					// Enum items are deletable unless their parent enum is public.
					entry.Enabled = aParentEnum.Accessibility != AlfaAccessibility.Public;
				}
			}
		}

		/// <summary>
		/// Enables Cut for the selected node. Cultures, database views and system audit keys are
		/// always disabled first.
		/// </summary>
		internal void CeCut(AlfaUniEntry entry)
		{
			TreeNode node = SelectedNode;
			if (node.Tag is AlfaMMCulture)
			{
				entry.Enabled = false;
				return;
			}
			if (node.Tag is AlfaApiCulture)
			{
				entry.Enabled = false;
				return;
			}
			if (node == dbViewRoot || node.Tag is AlfaDbView)
			{
				entry.Enabled = false;
				return;
			}
			if (node.Tag is AlfaAuditKey auditKey && auditKey.IsSystem == true)
			{
				entry.Enabled = false;
				return;
			}
			if (IsDesignMode == true)
			{
				entry.Enabled = node.Tag is IAlfaDesignLightInfo || PROPERTIES.Equals(node.Tag) || KEYGROUP.Equals(node.Tag);
			}
			else if (IsDesignLightMode == true && node.Tag is IAlfaDesignLightInfo)
			{
				// In design-light mode only private items can be cut.
				entry.Enabled = ((IAlfaDesignLightInfo)node.Tag).Accessibility == AlfaAccessibility.Private;
			}
		}

		/// <summary>
		/// Enables Copy with the same early exclusions as cut.
		/// </summary>
		internal void CeCopy(AlfaUniEntry entry)
		{
			TreeNode node = SelectedNode;
			if (node.Tag is AlfaMMCulture)
			{
				entry.Enabled = false;
				return;
			}
			if (node.Tag is AlfaApiCulture)
			{
				entry.Enabled = false;
				return;
			}
			if (node == dbViewRoot || node.Tag is AlfaDbView)
			{
				entry.Enabled = false;
				return;
			}
			if (node.Tag is AlfaAuditKey auditKey && auditKey.IsSystem == true)
			{
				entry.Enabled = false;
				return;
			}
			if (IsDesignMode == true)
			{
				// Design-mode copy accepts any XML-serializable tag, a wider set than cut, which
				// requires IZalsaLioLightInfo.
				entry.Enabled = node.Tag is IAlfaXmlSerializable || PROPERTIES.Equals(node.Tag) || KEYGROUP.Equals(node.Tag);
			}
			else if (node.Tag is IAlfaDesignLightInfo)
			{
				// Outside design mode any design-light item can be copied regardless of
				// accessibility, unlike cut.
				entry.Enabled = true;
			}
		}

		/// <summary>
		/// Enables Paste only when the clipboard holds text and the target node accepts it; it
		/// starts disabled so every early return leaves it off.
		/// </summary>
		internal void CePaste(AlfaUniEntry entry)
		{
			entry.Enabled = false;
			TreeNode node = SelectedNode;
			if (node == null || node.Tag == null)
			{
				return;
			}
			if (node.Tag is AlfaAuditKey aKey && aKey.IsSystem == true)
			{
				entry.Enabled = false;
				return;
			}
			try
			{
				// The clipboard check is the only gate that turns the entry on; later branches can
				// only turn it off again or restrict it.
				if (Clipboard.GetDataObject().GetDataPresent(DataFormats.Text) == true)
				{
					entry.Enabled = true;
					if (node == mmCulRoot || node.Tag is AlfaMMCulture)
					{
						entry.Enabled = false;
					}
					else if (node == dbViewRoot || node.Tag is AlfaDbView)
					{
						entry.Enabled = false;
					}
					else if (node == apiCulRoot || node.Tag is AlfaApiCulture)
					{
						entry.Enabled = false;
					}
					else if (IsDesignLightMode == true)
					{
						if (node.Tag is IAlfaDesignLightInfo)
						{
							// In design-light mode, pasting into public items is refused.
							entry.Enabled = ((IAlfaDesignLightInfo)node.Tag).Accessibility != AlfaAccessibility.Public;
						}
						else if (PROPERTIES.Equals(node.Tag) || KEYGROUP.Equals(node.Tag))
						{
							// Property and key group nodes defer to their parent class; pasting
							// into a private class's groups is refused.
							AlfaClass aClass = (AlfaClass)(node.Parent.Tag);
							entry.Enabled = aClass.IsPrivate == false;
						}
						else
						{
							entry.Enabled = true;
						}
					}
				}
			}
			catch (Exception e)
			{
				// A clipboard access failure is logged and reported; the entry keeps the state it
				// had before the exception.
				LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
				AlfaGui.ShowWarning(Tr.Translate("The object cannot be pasted."));
			}
		}
	}
}
