/*
 * Implements the class tree's edit commands: delete, cut, copy and paste of model entries,
 * creation of a root class, and switching audit and data translation for classes. Each command
 * starts from SelectedNode and branches on the type of its Tag or on the PROPERTIES and KEYGROUP
 * group markers. It then asks for confirmation, changes the model through MMManager or the culture
 * and database-view managers, and sets ms.ExpandManager.Changed. Tree edits are wrapped in
 * BeginUpdate/EndUpdate. Copy and paste share one XML shape: CmCopy writes objects under a single
 * root element to the clipboard, and CmPaste parses them back into typed lists that PasteFromXml
 * routes to the helper that fits the target node.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using QuanoLix;
using AlfaCore;
using ZendeLin;
using BellaTra;

namespace AlfaDesign;

/// <include file='Help\ZalsaLioDoc.xml' path='doc/class/member[@name="T:ZalsaLio.ClassTreeNodeManager"]/*' />
public partial class ClassTreeManager : DesignTreeManager {

	#region commands

	#region entry commands

	/// <summary>
	/// Deletes the entry behind the selected node after a yes/no warning; declining returns before
	/// anything is changed. The entry parameter is not read. In most branches the selection moves
	/// to the parent node before the old node is removed, so the final EnsureVisible works on a
	/// node that is still in the tree.
	/// </summary>
	internal void CmDelete(AlfaUniEntry entry) {
		// With nothing selected, or a node that carries no Tag, the command does nothing.
		if (SelectedNode == null || SelectedNode.Tag == null) {
			return;
		}
		try {
			TreeNode pNode = SelectedNode;
			if (pNode.Tag is AlfaClass) {
				AlfaClass pClass = (AlfaClass)pNode.Tag;
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate(string.Format(Tr.Translate("Are you sure that you want to irrevocably delete the class {0}?"), pClass.Name)))) {
					return;
				}
				MMManager.DeleteClass(pClass.Name);
				ms.ExpandManager.Changed = true;
				ms.ViewManager.DeleteClass(pClass.Name);

				// The selection is moved off the class node first, because that node is among
				// those removed by DeleteClassNodes.
				SelectedNode = pNode.Parent;
				BeginUpdate();
				// The removal starts at classRoot, not at pNode.
				DeleteClassNodes(classRoot, pClass);
				EndUpdate();
				SelectedNode.EnsureVisible();

				// Open view designers bound to the deleted class are closed. The loop runs backwards
				// so RemoveDocument does not shift documents that are still to be checked.
				for (int i = designManager.Documents.Count - 1; i >= 0; i--) {
					Control con = designManager.Documents[i];
					if (con is AlfaViewDesigner && con.Tag is AlfaViewDef && ((AlfaViewDef)con.Tag).ClassName.Equals(pClass.Name)) {
						designManager.RemoveDocument(con);
					}
				}

			} else if (pNode.Tag is AlfaAuditKey) {
				AlfaAuditKey pKey = (AlfaAuditKey)pNode.Tag;
				// System audit keys are kept silently: no prompt and no change.
				if (pKey.IsSystem) {
					return;
				}
				// An audit key node sits two levels below its class node, so Parent.Parent yields
				// the owning class.
				AlfaClass pClass = (AlfaClass)pNode.Parent.Parent.Tag;
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate(string.Format(Tr.Translate("Are you sure that you want to irrevocably delete the class key {0}?"), pKey.Name)))) {
					return;
				}
				MMManager.DeleteAuditKey(pClass, pKey);
				ms.ExpandManager.Changed = true;

				SelectedNode = pNode.Parent;
				BeginUpdate();
				pNode.Remove();
				EndUpdate();
				SelectedNode.EnsureVisible();

			} else if (pNode.Tag is AlfaClassKey) {
				AlfaClassKey pKey = (AlfaClassKey)pNode.Tag;
				AlfaClass pClass = (AlfaClass)pNode.Parent.Parent.Tag;
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate(string.Format(Tr.Translate("Are you sure that you want to irrevocably delete the class key {0}?"), pKey.Name)))) {
					return;
				}
				MMManager.DeleteClassKey(pClass, pKey);
				ms.ExpandManager.Changed = true;

				SelectedNode = pNode.Parent;
				BeginUpdate();
				pNode.Remove();
				EndUpdate();
				SelectedNode.EnsureVisible();

			} else if (pNode.Tag is AlfaProperty) {
				// For properties, the class node and the class are looked up through helpers
				// instead of fixed Parent steps.
				TreeNode classNode = GetClassNode(pNode);
				AlfaClass pClass = GetPropertyClass(pNode);
				AlfaProperty pProp = (AlfaProperty)pNode.Tag;
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate(string.Format(Tr.Translate("Are you sure that you want to irrevocably delete the property {0}?"), pProp.Name)))) {
					return;
				}
				pClass.GetPropertyIndex(pProp.Name);
				MMManager.DeleteClassProperties(pClass, pProp.Name);
				ms.ExpandManager.Changed = true;
				pClass.TechInfo.ChangeTechInfo();

				SelectedNode = classNode;
				BeginUpdate();
				// The whole class subtree is rebuilt, not just the deleted node removed.
				RebuildClassNodes(classRoot, pClass);
				EndUpdate();
				// If the class still has global properties and the rebuilt class node has
				// children, the first child is selected. Otherwise the selection falls back to the
				// parent of the deleted property node.
				if (pClass.GlobalProperties.Count > 0 && SelectedNode.Nodes.Count > 0) {
					SelectedNode = SelectedNode.Nodes[0];
				} else {
					SelectedNode = pNode.Parent;
				}
				SelectedNode.Expand();
				SelectedNode.EnsureVisible();

			} else if (PROPERTIES.Equals(pNode.Tag)) {
				TreeNode classNode = SelectedNode.Parent;
				AlfaClass pClass = (AlfaClass)SelectedNode.Parent.Tag;
				if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("Are you sure that you want to delete all properties from '{0}'?"), pClass.Name))) {
					return;
				}
				// Builds a comma-separated name list. For example, properties A, B and C give
				// "A,B,C". In design light mode non-public properties are left out, so they
				// survive the delete.
				string sProps = "";
				for (int j = 0; j < pClass.Properties.Count; j++) {
					if (IsDesignLightMode && !pClass.Properties[j].IsPublic) {
						continue;
					}
					if (sProps != "") {
						sProps += ",";
					}
					sProps += pClass.Properties[j].Name;
				}
				MMManager.DeleteClassProperties(pClass, sProps);

				BeginUpdate();
				// The class node is rebuilt in place, and the selection stays on the group node in
				// this branch.
				BuildClassNode(classNode, null);
				EndUpdate();

				ms.ExpandManager.Changed = true;
				pClass.TechInfo.ChangeTechInfo();

			} else if (KEYGROUP.Equals(pNode.Tag)) {
				TreeNode classNode = SelectedNode.Parent;
				AlfaClass pClass = (AlfaClass)SelectedNode.Parent.Tag;
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete all class keys?"))) {
					return;
				}
				// Each key is deleted with its own MMManager call. Non-public keys are skipped in
				// design light mode.
				for (int i = 0; i < pClass.Keys.Count; i++) {
					AlfaClassKey pKey = pClass.Keys[i];
					if (IsDesignLightMode && !pKey.IsPublic) {
						continue;
					}
					MMManager.DeleteClassKey(pClass, pKey);
				}
				ms.ExpandManager.Changed = true;
				pClass.TechInfo.ChangeTechInfo();

				SelectedNode = pNode.Parent;
				BeginUpdate();
				BuildClassNode(classNode, pClass);
				EndUpdate();
				SelectedNode.EnsureVisible();


			} else if (pNode.Tag is ClassOperation) {
				ClassOperation pOp = (ClassOperation)pNode.Tag;
				AlfaClass pClass = (AlfaClass)pNode.Parent.Parent.Tag;
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate(string.Format(Tr.Translate("Are you sure that you want to irrevocably delete the operation {0}?"), pOp.Name)))) {
					return;
				}
				// The operation is removed from the class's list directly, so the class is flagged
				// through SetClassChanged rather than by a dedicated delete call.
				pClass.Operations.Remove(pOp);
				MMManager.SetClassChanged(pClass);
				ms.ExpandManager.Changed = true;
				SelectedNode = pNode.Parent;
				BeginUpdate();
				pNode.Remove();
				EndUpdate();
				SelectedNode.EnsureVisible();

			} else if (pNode.Tag is AlfaEnum) {
				AlfaEnum pEnum = (AlfaEnum)SelectedNode.Tag;
				if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("Are you sure that you want to irrevocably delete the enum '{0}'?"), pEnum.Name))) {
					return;
				}
				MMManager.DeleteEnum(pEnum.Name);
				ms.ExpandManager.Changed = true;
				BeginUpdate();
				SelectedNode = pNode.Parent;
				pNode.Remove();
				EndUpdate();
				SelectedNode.EnsureVisible();

			} else if (pNode.Tag is AlfaEnumItem) {
				AlfaEnumItem pItem = (AlfaEnumItem)SelectedNode.Tag;
				AlfaEnum pEnum = (AlfaEnum)SelectedNode.Parent.Tag;
				if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("Are you sure that you want to delete the enumeration item {0} from the enum {1}?"), pItem.NativeValue, pEnum.Name))) {
					return;
				}
				// Enum items are removed in memory. The enum, its tech info and
				// MMManager.EnumChanged are then flagged so the change is picked up.
				pEnum.Items.RemoveItem(pItem);
				pEnum.TechInfo.ChangeTechInfo();
				pEnum.Changed = true;
				MMManager.EnumChanged = true;
				ms.ExpandManager.Changed = true;
				BeginUpdate();
				SelectedNode = pNode.Parent;
				pNode.Remove();
				EndUpdate();
				SelectedNode.EnsureVisible();

			} else if (pNode.Tag is AlfaMMCulture) {
				AlfaMMCulture pCul = (AlfaMMCulture)SelectedNode.Tag;
				string sMessage = string.Format(Tr.Translate("Are you sure that you want to delete the culture settings for '{0}'?"), pCul.DisplayName);
				// When data translation is on for the culture (IsInstTrans), the prompt gets a
				// leading warning line about losing the data translations.
				if (pCul.IsInstTrans) {
					sMessage = Tr.Translate("All data translations will be removed.") + "\r\n" + sMessage;
				}
				if (!AlfaGui.ShowWarningYesNo(sMessage)) {
					return;
				}
				// Cultures live in the source's multi-culture manager rather than in MMManager, so
				// only MMManager.Changed is set.
				MS.SourceManager.MultiCultureManager.MMCultures.Remove(pCul);
				MMManager.Changed = true;
				ms.ExpandManager.Changed = true;
				BeginUpdate();
				SelectedNode.Remove();
				EndUpdate();
				// After removal the selection is reset to the culture root.
				SelectedNode = mmCulRoot;
				SelectedNode.EnsureVisible();

			} else if (pNode.Tag is AlfaApiCulture) {
				AlfaApiCulture pCul = (AlfaApiCulture)SelectedNode.Tag;
				if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("Are you sure that you want to delete the API culture settings for '{0}'?"), pCul.Name))) {
					return;
				}
				MS.SourceManager.MultiCultureManager.ApiCultures.Remove(pCul);
				MMManager.Changed = true;
				ms.ExpandManager.Changed = true;
				BeginUpdate();
				SelectedNode.Remove();
				EndUpdate();
				SelectedNode = apiCulRoot;
				SelectedNode.EnsureVisible();

			} else if (pNode.Tag is AlfaDbView) {
				AlfaDbView pView = (AlfaDbView)SelectedNode.Tag;
				if (!AlfaGui.ShowWarningYesNo(string.Format(Tr.Translate("Are you sure that you want to delete the database view '{0}'?"), pView.Name))) {
					return;
				}
				// The view is taken out of dbExtManager both through its Views list and through
				// RemoveObject.
				dbExtManager.Views.Remove(pView);
				dbExtManager.RemoveObject(pView);
				MMManager.Changed = true;
				ms.ExpandManager.Changed = true;
				BeginUpdate();
				SelectedNode.Remove();
				EndUpdate();
				SelectedNode = dbViewRoot;
				SelectedNode.EnsureVisible();

			} else {
				// Any Tag not matched above is handled as a property group.
				DeletePropertyGroup(pNode, SelectedNode);
			}
		} catch (Exception ex) {
			// An exception from a model call is shown as a warning, and the tree steps after the
			// failing call do not run.
			AlfaGui.ShowWarning(ex.Message);
		}
	}

	/// <summary>
	/// Only serializable entries and the properties group can be cut. Because the copy runs first,
	/// the clipboard holds the data even when the user then declines the delete prompt.
	/// </summary>
	internal void CmCut(AlfaUniEntry entry) {
		TreeNode pNode = SelectedNode;
		if (pNode == null || pNode.Tag == null) {
			return;
		}
		if ((!(pNode.Tag is IAlfaXmlSerializable)) && (pNode.Text != PROPERTIES)) {
			return;
		}
		CmCopy(entry);
		CmDelete(entry);
	}

	/// <summary>
	/// Writes the selection as a UTF-8 XML document with a TorlafenModelSource root and puts it on
	/// the clipboard as a string. For a class node, the user picks in a dialog which classes to
	/// include. Cancelling that dialog returns before the clipboard is touched.
	/// </summary>
	internal void CmCopy(AlfaUniEntry entry) {
		TreeNode pNode = SelectedNode;
		if (pNode == null || pNode.Tag == null) {
			return;
		}
		// The memory stream starts at 1024 bytes and grows as the XML is written.
		Stream pStream = new MemoryStream(1024);
		AlfaXmlWriter pWriter = new(pStream, Encoding.UTF8);
		pWriter.WriteStartDocument();
		pWriter.WriteStartElement("AlfaModelSource");

		// For the properties and key groups, every member is written in design mode. Otherwise
		// only members with Visibility.Visible are written.
		if (PROPERTIES.Equals(pNode.Tag)) {
			AlfaClass pClass = (AlfaClass)pNode.Parent.Tag;
			for (int i = 0; i < pClass.Properties.Count; i++) {
				AlfaProperty pProp = pClass.Properties[i];
				if (IsDesignMode || pProp.Visibility == Visibility.Visible) {
					pProp.WriteXml(pWriter);
				}
			}
		} else if (KEYGROUP.Equals(pNode.Tag)) {
			AlfaClass pClass = (AlfaClass)pNode.Parent.Tag;
			for (int i = 0; i < pClass.Keys.Count; i++) {
				AlfaClassKey pKey = pClass.Keys[i];
				if (IsDesignMode || pKey.Visibility == Visibility.Visible) {
					pKey.WriteXml(pWriter);
				}
			}
		} else if (pNode.Tag is AlfaClass) {
			// For a class node, the classes to copy come from the dialog's Selection, not only the
			// selected class.
			ClassesSelectDlg pDlg = new(MS, (AlfaClass)pNode.Tag);
			DialogResult res = pDlg.ShowDialog(tree);
			pDlg.Dispose();
			if (res != DialogResult.OK) {
				return;
			}
			AlfaClassArray pClasses = pDlg.Selection;
			for (int i = 0; i < pClasses.Count; i++) {
				pClasses[i].WriteXml(pWriter);
			}
		} else if (pNode.Tag is IAlfaXmlSerializable) {
			((IAlfaXmlSerializable)pNode.Tag).WriteXml(pWriter);
		}

		// The root element and document are closed before Flush so the stream holds complete XML.
		pWriter.WriteEndElement();
		pWriter.WriteEndDocument();
		pWriter.Flush();

		// The stream is rewound so the reader returns the whole document from its first byte.
		pStream.Position = 0;
		string sContent = new StreamReader(pStream, Encoding.UTF8).ReadToEnd();
		pWriter.Close();

		// Passing true asks Windows Forms to keep the data on the clipboard after the application
		// exits.
		Clipboard.SetDataObject(sContent, true);
	}

	/// <summary>
	/// Pastes XML from the clipboard into the selected node. Unicode text is preferred; plain text
	/// is first encoded to UTF-8 bytes and read from a stream. If neither text format is present,
	/// it returns silently.
	/// </summary>
	internal void CmPaste(AlfaUniEntry entry) {
		TreeNode pNode = SelectedNode;
		if (pNode == null || pNode.Tag == null) {
			return;
		}
		XmlTextReader pReader = null;
		try {
			IDataObject pObject = Clipboard.GetDataObject();
			if (pObject.GetDataPresent(DataFormats.UnicodeText)) {
				pReader = new XmlTextReader(new StringReader((string)pObject.GetData(DataFormats.UnicodeText)));
			} else if (pObject.GetDataPresent(DataFormats.Text)) {
				string sContent = (string)pObject.GetData(DataFormats.Text);
				Stream pStream = new MemoryStream(1024);
				byte[] buff = Encoding.UTF8.GetBytes(sContent);
				pStream.Write(buff, 0, buff.Length);
				pStream.Seek(0, SeekOrigin.Begin);
				pReader = new XmlTextReader(pStream);
			} else {
				return;
			}
			// DTD processing is prohibited and no resolver is set. Clipboard text that contains a
			// DTD therefore raises an XmlException, which the catch shows as a warning.
			pReader.DtdProcessing = DtdProcessing.Prohibit;
			pReader.XmlResolver = null;
			PasteFromXml(pNode, pReader);
		} catch (Exception ex) {
			AlfaGui.ShowWarning(ex.Message);
		} finally {
			// The reader is closed on every path once it has been created, including after a parse
			// error.
			if (pReader != null) {
				pReader.Close();
			}
		}
	}

	/// <summary>
	/// Reads every element of the document and collects the known element names into typed lists;
	/// other names, including the root element, are skipped. Each non-empty list is then handed to
	/// the paste helper that fits the type of the target node.
	/// </summary>
	private void PasteFromXml(TreeNode aNode, XmlTextReader reader) {
		AlfaClassArray classes = new AlfaClassArray();
		AlfaPropertyArray props = new AlfaPropertyArray();
		AlfaClassKeyArray keys = new AlfaClassKeyArray();
		AlfaAuditKeyArray auKeys = new AlfaAuditKeyArray();
		AlfaEnumArray enums = new AlfaEnumArray();
		AlfaMMCultureArray cultures = new AlfaMMCultureArray();
		AlfaPropertyGroupArray propGroups = new AlfaPropertyGroupArray();

		while (reader.Read()) {
			if (reader.NodeType != XmlNodeType.Element) {
				continue;
			}
			switch (reader.Name) {
				case "AlfaClass": {
						AlfaClass pClass = new AlfaClass();
						pClass.ReadXml(reader);
						classes.Add(pClass);
						break;
					}
				case "AlfaProp": {
						AlfaProperty pProp = new AlfaProperty();
						pProp.ReadXml(reader);
						props.Add(pProp);
						break;
					}
				case "AlfaClassKey": {
						AlfaClassKey pKey = new AlfaClassKey();
						pKey.ReadXml(reader);
						keys.Add(pKey);
						break;
					}
				case "AuditKey": {
						AlfaAuditKey pKey = new AlfaAuditKey();
						pKey.ReadXml(reader);
						auKeys.Add(pKey);
						break;
					}
				case "AlfaEnum": {
						AlfaEnum pEnum = new AlfaEnum();
						pEnum.ReadXml(reader);
						enums.Add(pEnum);
						break;
					}
				case "AlfaMMCulture": {
						AlfaMMCulture pCulture = new AlfaMMCulture();
						pCulture.ReadXml(reader);
						cultures.Add(pCulture);
						break;
					}
				case "AlfaPropertyGroup": {
						AlfaPropertyGroup pGroup = new AlfaPropertyGroup();
						pGroup.ReadXml(reader);
						propGroups.Add(pGroup);
						break;
					}
			}
		}
		// Each paste step combines its result with this flag, so one successful step is enough to
		// avoid the "nothing found" warning.
		bool bSomeThingDone = false;

		// Classes are pasted only when the target is a class node; anywhere else they are dropped
		// without a message.
		if (classes.Count > 0) {
			AlfaModelSource tmpMS = new AlfaModelSource(true);
			tmpMS.Classes.AddRange(classes);
			if (aNode.Tag is AlfaClass) {
				bSomeThingDone |= PasteInClass(aNode, tmpMS);
			}
		}
		// Properties can target the class node itself, its properties group one level down, or a
		// property node two levels down. Every path resolves to the class node.
		if (props.Count > 0) {
			if (aNode.Tag is AlfaClass) {
				bSomeThingDone |= PastePropertiesInClass(aNode, props);
			} else if (PROPERTIES.Equals(aNode.Tag)) {
				bSomeThingDone |= PastePropertiesInClass(aNode.Parent, props);
			} else if (aNode.Tag is AlfaProperty) {
				bSomeThingDone |= PastePropertiesInClass(aNode.Parent.Parent, props);
			}
		}
		// Class keys accept the same three kinds of target, using the key group and key nodes.
		if (keys.Count > 0) {
			if (aNode.Tag is AlfaClass) {
				bSomeThingDone |= PasteClassKeysInClass(aNode, keys);
			} else if (KEYGROUP.Equals(aNode.Tag)) {
				bSomeThingDone |= PasteClassKeysInClass(aNode.Parent, keys);
			} else if (aNode.Tag is AlfaClassKey) {
				bSomeThingDone |= PasteClassKeysInClass(aNode.Parent.Parent, keys);
			}
		}
		// Audit keys use the same targets as class keys.
		if (auKeys.Count > 0) {
			if (aNode.Tag is AlfaClass) {
				bSomeThingDone |= PasteAuditKeysInClass(aNode, auKeys);
			} else if (KEYGROUP.Equals(aNode.Tag)) {
				bSomeThingDone |= PasteAuditKeysInClass(aNode.Parent, auKeys);
			} else if (aNode.Tag is AlfaClassKey) {
				bSomeThingDone |= PasteAuditKeysInClass(aNode.Parent.Parent, auKeys);
			}
		}
		if (enums.Count > 0) {
			bSomeThingDone |= PasteInEnums(aNode, enums);
		}
		if (propGroups.Count > 0) {
			bSomeThingDone |= PasteInPropertyGroups(aNode, propGroups);
		}

		// The warning appears only if every helper returned false. For example, pasting only
		// properties and declining their prompt gives false, so the warning is shown.
		if (!bSomeThingDone) {
			AlfaGui.ShowWarning("No Content found to paste");
			return;
		}
	}

	/// <summary>
	/// Pastes classes without a prompt and always returns true. In design mode they are added as a
	/// sub-model under pClass and the subtree is rebuilt. Otherwise they are merged as
	/// configuration through a new AlfaMMDesignManager, and the tree is not rebuilt here.
	/// </summary>
	private bool PasteInClass(TreeNode aNode, AlfaModelSource tmpMS) {
		AlfaClass pClass = (AlfaClass)aNode.Tag;

		if (IsDesignMode) {
			MMManager.AddSubModel(tmpMS, pClass);
			BeginUpdate();
			RebuildClassNodes(classRoot, pClass);
			SelectClass(aNode, pClass.Name);
			EndUpdate();

		} else {
			AlfaMMDesignManager dMgr = new(MS);
			dMgr.MergeConfigClasses(tmpMS, null, true);
		}
		ms.ExpandManager.Changed = true;
		return true;
	}

	/// <summary>
	/// Returns false when the user declines, so that step counts as not done in PasteFromXml.
	/// </summary>
	private bool PastePropertiesInClass(TreeNode aNode, AlfaPropertyArray props) {
		if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to update the object class properties?"))) {
			return false;
		}
		AlfaClass pClass = (AlfaClass)aNode.Tag;

		// Design mode adds or overrides the properties on the class and rebuilds its nodes. Other
		// modes merge them as configuration without touching the tree.
		if (IsDesignMode) {
			MMManager.AddOverrideClassProperties(pClass, props);
			BeginUpdate();
			RebuildClassNodes(classRoot, pClass);
			SelectClass(aNode, pClass.Name);
			EndUpdate();

		} else {
			AlfaMMDesignManager dMgr = new(MS);
			dMgr.MergeConfigProperties(pClass, props, null, true);
		}
		ms.ExpandManager.Changed = true;
		return true;
	}

	/// <summary>
	/// Unlike the class and property helpers, this rebuilds the class node in both modes.
	/// </summary>
	private bool PasteClassKeysInClass(TreeNode aNode, AlfaClassKeyArray keys) {
		if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to update the class keys?"))) {
			return false;
		}
		AlfaClass pClass = (AlfaClass)aNode.Tag;
		if (IsDesignMode) {
			MMManager.AddOverrideClassKeys(pClass, keys);
		} else {
			AlfaMMDesignManager dMgr = new(MS);
			dMgr.MergeConfigClassKeys(pClass, keys);
		}
		ms.ExpandManager.Changed = true;
		BeginUpdate();
		BuildClassNode(aNode, pClass);
		EndUpdate();
		return true;
	}

	/// <summary>
	/// Follows the same prompt, design-mode branch and rebuild pattern as PasteClassKeysInClass,
	/// using the audit-key merge outside design mode.
	/// </summary>
	private bool PasteAuditKeysInClass(TreeNode aNode, AlfaAuditKeyArray keys) {
		if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to update the audit keys?"))) {
			return false;
		}
		AlfaClass pClass = (AlfaClass)aNode.Tag;
		if (IsDesignMode) {
			MMManager.AddOverrideClassKeys(pClass, keys);
		} else {
			AlfaMMDesignManager dMgr = new(MS);
			dMgr.MergeConfigAuditKeys(pClass, keys);
		}
		ms.ExpandManager.Changed = true;
		BeginUpdate();
		BuildClassNode(aNode, pClass);
		EndUpdate();
		return true;
	}

	/// <summary>
	/// A single enum pasted onto an enum node replaces that enum's content. Any number of enums
	/// pasted onto the enum root are merged. Every other target, or more than one enum on an enum
	/// node, returns false.
	/// </summary>
	private bool PasteInEnums(TreeNode aNode, AlfaEnumArray enums) {
		if (aNode.Tag is AlfaEnum && enums.Count == 1) {
			if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to replace the content of the enum?"))) {
				return false;
			}
			AlfaEnum pEnum = (AlfaEnum)aNode.Tag;
			// The target's name is saved and written back after Set, so the enum keeps its own
			// name whatever the pasted enum was called.
			string sName = pEnum.Name;
			pEnum.Set(enums[0]);
			pEnum.Name = sName;
			pEnum.TechInfo.ChangeTechInfo();
			pEnum.Changed = true;
			MMManager.EnumChanged = true;

			BeginUpdate();
			RescanEnumNode(aNode);
			EndUpdate();
			return true;
		} else if ((aNode == enumRoot) && enums.Count > 0) {
			if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to update the enums?"))) {
				return false;
			}
			if (IsDesignMode) {
				MS.EnumManager.MergeContent(enums, false);
			} else {
				AlfaMMDesignManager dMgr = new(MS);
				dMgr.MergeConfigEnums(enums);
			}
			BeginUpdate();
			// After a merge the enum subtree is cleared and rebuilt completely.
			enumRoot.Nodes.Clear();
			CreateEnumTree(null);
			EndUpdate();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Proposes a unique "NewClass" name and a free class id, and lets the dialog edit that
	/// temporary class. Only its Name and TechName are carried over to the class that MMManager
	/// then creates.
	/// </summary>
	private void CmCreateRootClass(AlfaUniEntry entry) {
		try {
			AlfaClass nClass = new(MMManager.GetClassUniqueName("NewClass"), (short)MMManager.GetFreeClassId());
			ClassCreateDialog pDlg = new(MMManager, nClass, designManager);
			DialogResult res = pDlg.ShowDialog();
			pDlg.Dispose();
			if (res != DialogResult.OK) {
				return;
			}

			AlfaClass pClass;
			// Developers, and models without a SEMANTICCLASS class, get a real root class.
			// Otherwise the new class is created as a child of SEMANTICCLASS.
			if ((ms.ExpandManager.IsDeveloper) || (!ms.Classes.Contains("SEMANTICCLASS"))) {
				pClass = MMManager.CreateRootClass(nClass.Name);
			} else {
				pClass = MMManager.CreateChildClass("SEMANTICCLASS", nClass.Name);
			}
			pClass.TechName = nClass.TechName;
			pClass.TechInfo.ChangeTechInfoAsCreated(false);
			// In design light mode the new class is made system-accessible and visible.
			if (IsDesignLightMode) {
				pClass.Accessibility = AlfaAccessibility.System;
				pClass.Visibility = Visibility.Visible;
			}

			BeginUpdate();
			CreateClassNode(classRoot, pClass, pClass);
			EndUpdate();
			SelectedNode.EnsureVisible();
			ms.ExpandManager.Changed = true;
		} catch (Exception ex) {
			MessageBox.Show(ex.Message);
		}
	}

	/// <summary>
	/// Turns audit on for every class in ms.Classes; errors are shown in a message box.
	/// </summary>
	private void CmTurnAuditOn(AlfaUniEntry entry) {
		try {
			AlfaClassDesigner.ChangeClassAudit(ms, ms.Classes, true);
		} catch (Exception ex) {
			MessageBox.Show(ex.Message);
		}
	}

	private void CmTurnAuditOff(AlfaUniEntry entry) {
		try {
			AlfaClassDesigner.ChangeClassAudit(ms, ms.Classes, false);
		} catch (Exception ex) {
			MessageBox.Show(ex.Message);
		}
	}

	/// <summary>
	/// Collects the selected class's descendants with GetAllChildren and turns their audit off. A
	/// selection whose Tag is not an AlfaClass makes the cast throw, which is reported as a
	/// warning.
	/// </summary>
	private void CmTurnAuditOffSubClasses(AlfaUniEntry entry) {
		try {
			AlfaClass pClass = (AlfaClass)SelectedNode.Tag;
			AlfaClassArray pCla = new AlfaClassArray();
			pClass.GetAllChildren(pCla);
			AlfaClassDesigner.ChangeClassAudit(ms, pCla, false);
		} catch (Exception ex) {
			AlfaGui.ShowWarning(ex.Message);
		}
	}

	/// <summary>
	/// Collects the selected class's descendants the same way and turns their audit on.
	/// </summary>
	private void CmTurnAuditOnSubClasses(AlfaUniEntry entry) {
		try {
			AlfaClass pClass = (AlfaClass)SelectedNode.Tag;
			AlfaClassArray pCla = new AlfaClassArray();
			pClass.GetAllChildren(pCla);
			AlfaClassDesigner.ChangeClassAudit(ms, pCla, true);
		} catch (Exception ex) {
			AlfaGui.ShowWarning(ex.Message);
		}
	}

	/// <summary>
	/// Turns data translation on for all classes and reports the returned count, for example "12
	/// Classes have been changed".
	/// </summary>
	private void CmDataTranslationOn(AlfaUniEntry entry) {
		try {
			int count = AlfaClassDesigner.ChangeClassDataTranslation(ms, ms.Classes, true, false);
			MessageBox.Show(string.Format(Tr.Translate("{0} Classes have been changed"), count));
		} catch (Exception ex) {
			AlfaGui.ShowWarning(ex.Message);
		}
	}

	/// <summary>
	/// Turns data translation off for all classes and reports the count the same way.
	/// </summary>
	private void CmDataTranslationOff(AlfaUniEntry entry) {
		try {
			int count = AlfaClassDesigner.ChangeClassDataTranslation(ms, ms.Classes, false, false);
			MessageBox.Show(string.Format(Tr.Translate("{0} Classes have been changed"), count));
		} catch (Exception ex) {
			AlfaGui.ShowWarning(ex.Message);
		}
	}

	#endregion

	#endregion
}
