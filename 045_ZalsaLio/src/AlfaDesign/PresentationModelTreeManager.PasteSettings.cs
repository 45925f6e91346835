/*
 * Pastes class settings held as XML (read from the clipboard, judging by the messages) into the
 * selected node of the design tree, with one method per kind of settings node. Each method finds
 * the target AlfaClassSettings through the Tag of the node's parent or grandparent and reads every
 * matching element from the XmlReader. Where the element has a ClassName, it must match the target
 * class before anything is merged. Each accepted set is merged by name into the matching
 * destination entry, or into a new entry when none exists. When at least one set was accepted,
 * SetChanges is called on the class settings and the node's children are rebuilt and the node is
 * selected; otherwise an error message is shown.
 */
using System;
using AlfaCore;
using QuanoLix;
using BellaTra;
using System.Windows.Forms;
using System.Xml;

namespace AlfaDesign {
	/// <summary>A DesignTreeManager for a presentation model.</summary>
	public partial class PresentationModelTreeManager : DesignTreeManager {
		#region pushes copied settings
		/// <summary>
		/// Pastes ClassPOSetting elements under the presentation-object settings node; aNode's
		/// parent must carry the AlfaClassSettings in its Tag.
		/// </summary>
		private void PasteInPOSettingsRoot(XmlReader xmlReader, TreeNode aNode) {
			TreeNode classSettingsNode = aNode.Parent;
			TreeNode grNode = aNode;
			AlfaClassSettings dstClassSettings = classSettingsNode.Tag as AlfaClassSettings;
			bool copied = false;
			// The reader is consumed to its end, so every matching element in the pasted XML is
			// handled in one call, not just the first.
			while(xmlReader.Read()) {
				if(xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "ClassPOSetting") {
					/* Читаем элемент чтобы проверить класс */
					ClassPOSettings srcSet = new ClassPOSettings();
					// ReadXml fills the set from the current element; its ClassName is compared
					// below before the destination is touched.
					srcSet.ReadXml(xmlReader);
					// String inequality is ordinal and case-sensitive, so "Doc" and "doc" differ;
					// two null names compare equal and pass. A mismatch shows a message and
					// returns without the tree refresh below.
					if(srcSet.ClassName != dstClassSettings.ClassName) {
						AlfaGui.ShowInfo(AlfaCore.Tr.Translate(AlfaInfo.ClsSetInvalidClass.GetDescription()));
						return;
					}
					/* Ищем такую же группу, в к-рой будем пытаться вставить копируемый сет */
					ClassPOSettings dstSet = dstClassSettings.POSettings.Find(c => c.Name == srcSet.Name);
					/* Если группы не существует - создаем новую */
					if(dstSet == null) {
						dstSet = new ClassPOSettings();
						dstClassSettings.POSettings.Add(dstSet);
					}
					// The source class names, its own and those of its button settings, are used
					// only by the check above and are cleared before CopyTo reads the set.
					srcSet.ClassName = null;
					srcSet.ButtonSettings.ForEach(c => c.ClassName = null);
					XmlSerializableUtils.CopyTo(srcSet, dstSet);
					copied = true;
				}
			}
			// copied stays false when the XML held no ClassPOSetting element, which is when the
			// error message is shown instead.
			if(copied) {
				SetChanges(dstClassSettings);
				// The whole child list is rebuilt from the model rather than patched, so
				// overwritten and newly added sets both show up; BeginUpdate and EndUpdate bracket
				// the rebuild.
				BeginUpdate();
				grNode.Nodes.Clear();
				dstClassSettings.POSettings.DoForEach(s => CreateClassPOSettingsNode(grNode, s, null));
				EndUpdate();
				SelectedNode = grNode;
			}
			else
				AlfaGui.ShowError(AlfaCore.Tr.Translate("Clipboard does not contain presentation object settings."));
		}

		/// <summary>
		/// Pastes ClassButtonSettings elements into one presentation-object set; here aNode is a
		/// set node whose Text names the set and whose grandparent carries the AlfaClassSettings.
		/// </summary>
		private void PasteInPOSetting(XmlReader xmlReader, TreeNode aNode) {
			TreeNode classSettingsNode = aNode.Parent.Parent;
			_ = aNode.Parent;
			TreeNode grNode = aNode;
			AlfaClassSettings dstClassSettings = classSettingsNode.Tag as AlfaClassSettings;
			bool copied = false;
			// The target set is found once by matching its Name to the node's text, before any XML
			// is read.
			ClassPOSettings dstPOSettings = dstClassSettings.POSettings.Find(c => c.Name == aNode.Text);
			while(xmlReader.Read()) {
				if(xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "ClassButtonSettings") {
					/* Читаем элемент чтобы проверить класс */
					ClassButtonSettings srcSet = new ClassButtonSettings();
					srcSet.ReadXml(xmlReader);
					if(srcSet.ClassName != dstClassSettings.ClassName) {
						AlfaGui.ShowInfo(AlfaCore.Tr.Translate(AlfaInfo.ClsSetInvalidClass.GetDescription()));
						return;
					}
					// When no set with the node's name exists, the element is still counted as
					// pasted but nothing is added.
					if(dstPOSettings != null) {
						/* Ищем параметр с таким же именем, в к-рый будем пытаться вставить копируемый сет */
						ClassButtonSettings dstSet = dstPOSettings.ButtonSettings.Find(c => c.OperName == srcSet.OperName);
						/* Если параметра не существует - создаем новый */
						if(dstSet == null) {
							// Only buttons whose OperName is not yet present are added; a button
							// with an existing OperName is left unchanged, yet copied is still set
							// below.
							dstSet = new ClassButtonSettings();
							dstPOSettings.ButtonSettings.Add(dstSet);
							srcSet.ClassName = null;
							XmlSerializableUtils.CopyTo(srcSet, dstSet);
						}
					}
					// copied marks that a ClassButtonSettings element passed the class check,
					// whether or not a button was added.
					copied = true;
				}
			}
			if(copied) {
				SetChanges(dstClassSettings);
				BeginUpdate();
				grNode.Nodes.Clear();
				// The set's node children are rebuilt from its full ButtonSettings list.
				dstPOSettings.ButtonSettings.ForEach(poSet => CreateClassPOButtonsSettingsNode(grNode, poSet));
				EndUpdate();
				SelectedNode = grNode;
			}
			else
				AlfaGui.ShowError(AlfaCore.Tr.Translate("Clipboard does not contain presentation object settings."));
		}

		/// <summary>
		/// Pastes ContentPageSetting elements into one content area; aNode's text names the area
		/// and its grandparent carries the AlfaClassSettings.
		/// </summary>
		private void PasteInClassContentAreaSettingsRoot(XmlReader xmlReader, TreeNode aNode) {
			TreeNode classSettingsNode = aNode.Parent.Parent;
			TreeNode grNode = aNode;
			AlfaClassSettings dstClassSettings = classSettingsNode.Tag as AlfaClassSettings;
			// A content area whose Name equals the node text is the destination for every page in
			// the pasted XML.
			ClassContentAreaSettings dstCASets = dstClassSettings.ContentAreas.Find(c => c.Name == aNode.Text);
			bool copied = false;
			while(xmlReader.Read()) {
				if(xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "ContentPageSetting") {
					/* Читаем элемент чтобы проверить класс */
					ClassContentPageSettings srcSet = new ClassContentPageSettings();
					srcSet.ReadXml(xmlReader);
					if(srcSet.ClassName != dstClassSettings.ClassName) {
						AlfaGui.ShowInfo(AlfaCore.Tr.Translate(AlfaInfo.ClsSetInvalidClass.GetDescription()));
						return;
					}
					// The class name is cleared right after the check, before the destination
					// lookup, whether or not an area was found.
					srcSet.ClassName = null;
					// Pages count as pasted only when the area exists, so a paste into an
					// unmatched area ends with the error message.
					if(dstCASets != null) {
						/* Ищем группу с таким же именем, в к-рый будем пытаться вставить копируемый сет */
						ClassContentPageSettings dstSet = dstCASets.Pages.Find(c => c.Name == srcSet.Name);
						/* Если группы не существует - создаем новую */
						if(dstSet == null) {
							dstSet = new ClassContentPageSettings();
							dstCASets.Pages.Add(dstSet);
						}
						XmlSerializableUtils.CopyTo(srcSet, dstSet);
						copied = true;
					}
				}
			}
			if(copied) {
				SetChanges(dstClassSettings);
				BeginUpdate();
				grNode.Nodes.Clear();
				// The area is checked again here, though copied can only be true when it was found
				// above.
				if(dstCASets != null) {
					dstCASets.Pages.ForEach(paSet => CreateContentPageSettingsNode(grNode, paSet));
				}
				EndUpdate();
				SelectedNode = grNode;
			}
			else
				AlfaGui.ShowError(AlfaCore.Tr.Translate("Clipboard does not contain a class content area settings."));
		}
		/// <summary>
		/// Pastes ClassPropSetting elements; isCalculatedPropertiesCollectionNode tells whether the
		/// target node lists calculated properties or ordinary ones.
		/// </summary>
		private void PasteInClassPropSettingsRoot(XmlReader xmlReader, TreeNode aNode, bool isCalculatedPropertiesCollectionNode) {
			TreeNode classSettingsNode = aNode.Parent;
			TreeNode grNode = aNode;
			AlfaClassSettings dstClassSettings = classSettingsNode.Tag as AlfaClassSettings;
			bool copied = false;
			// Pasted settings are collected first and merged only after the whole XML is read, so
			// a class mismatch on any element returns before the destination is changed.
			AlfaClassPropSettingsArray list = new AlfaClassPropSettingsArray();
			while(xmlReader.Read()) {
				if(xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "ClassPropSetting") {
					/* Читаем элемент чтобы проверить класс */
					AlfaClassPropSettings srcSet = new AlfaClassPropSettings();
					srcSet.ReadXml(xmlReader);
					if(srcSet.ClassName != dstClassSettings.ClassName) {
						// Unlike the other methods, the enum value is passed straight to Translate
						// here, without GetDescription.
						AlfaGui.ShowInfo(AlfaCore.Tr.Translate(AlfaInfo.ClsSetInvalidClass));
						return;
					}
					list.Add(srcSet);
					copied = true;
				}
			}
			// copied is true only if list has at least one entry, so list[0] below exists.
			if(copied) {
				string clsName = null;
				// The parsed class name goes to ms.FindClassByName, and the IsCalculated flag of
				// the first pasted property must equal the node kind; only that first property is
				// checked. Example: pasting a calculated property onto the ordinary-properties
				// node (flag false) makes the test true, shows the message and pastes nothing.
				if(!ms.FindClassByName(AlfaClass.ParseClassName(dstClassSettings.ClassName, ref clsName)).GetProperty(list[0].PropName).IsCalculated == isCalculatedPropertiesCollectionNode) {
					AlfaGui.ShowInfo(AlfaCore.Tr.Translate(AlfaInfo.PASTE_NOT_ALLOWED_DIFFERENT_PROP_SET));
					return;
				}
				// Each buffered setting is merged by PropName: an existing entry is overwritten
				// and a missing one appended, and all of them go into the one Properties list
				// whatever the node kind.
				foreach(AlfaClassPropSettings srcSet in list) {
					AlfaClassPropSettings dstSet = dstClassSettings.Properties.Find(c => c.PropName == srcSet.PropName);
					/* Если параметра не существует - создаем новый */
					if(dstSet == null) {
						dstSet = new AlfaClassPropSettings();
						dstClassSettings.Properties.Add(dstSet);
					}
					XmlSerializableUtils.CopyTo(srcSet, dstSet);
				}
				SetChanges(dstClassSettings);
				BeginUpdate();
				grNode.Nodes.Clear();
				// The rebuild iterates the whole Properties list.
				dstClassSettings.Properties.DoForEach(s => CreateClassPropSettingsNode(grNode, s, null));
				EndUpdate();
				SelectedNode = grNode;
			}
			else
				AlfaGui.ShowError(AlfaCore.Tr.Translate("Clipboard does not contain a class property settings."));
		}

		/// <summary>
		/// Pastes ClassPropGroups elements under the property-groups node; aNode's parent carries
		/// the AlfaClassSettings.
		/// </summary>
		private void PasteInClassPropGroupsRoot(XmlReader xmlReader, TreeNode aNode) {
			TreeNode classSettingsNode = aNode.Parent;
			TreeNode grNode = aNode;
			AlfaClassSettings dstClassSettings = classSettingsNode.Tag as AlfaClassSettings;
			bool copied = false;
			while(xmlReader.Read()) {
				if(xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "ClassPropGroups") {
					/* Читаем элемент чтобы проверить группу */
					AlfaClassPropGroups srcSet = new AlfaClassPropGroups();
					// These elements are read without a ClassName check, so groups from any class
					// are accepted.
					srcSet.ReadXml(xmlReader);
					/* Ищем такую же группу, в к-рой будем пытаться вставить копируемый сет */
					AlfaClassPropGroups dstSet = dstClassSettings.PropertyGroups.Find(c => c.Caption == srcSet.Caption);
					/* Если группы не существует - создаем новую */
					if(dstSet == null) {
						dstSet = new AlfaClassPropGroups();
						dstClassSettings.PropertyGroups.Add(dstSet);
					}
					XmlSerializableUtils.CopyTo(srcSet, dstSet);
					copied = true;
				}
			}
			if(copied) {
				SetChanges(dstClassSettings);
				BeginUpdate();
				grNode.Nodes.Clear();
				dstClassSettings.PropertyGroups.DoForEach(s => CreateClassPropGroupNode(grNode, s, null));
				EndUpdate();
				SelectedNode = grNode;
			}
			else
				AlfaGui.ShowError(AlfaCore.Tr.Translate("Clipboard does not contain property group."));
		}
		/// <summary>
		/// Pastes ContentAreaSetting elements under the content-areas node; areas are matched by
		/// Name, overwritten or appended.
		/// </summary>
		private void PasteInClassContentAreaSettingsArrayRoot(XmlReader xmlReader, TreeNode aNode) {
			TreeNode classSettingsNode = aNode.Parent;
			TreeNode grNode = aNode;
			AlfaClassSettings dstClassSettings = classSettingsNode.Tag as AlfaClassSettings;
			bool copied = false;
			while(xmlReader.Read()) {
				if(xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "ContentAreaSetting") {
					/* Читаем элемент чтобы проверить класс */
					ClassContentAreaSettings srcSet = new ClassContentAreaSettings();
					srcSet.ReadXml(xmlReader);
					if(srcSet.ClassName != dstClassSettings.ClassName) {
						AlfaGui.ShowInfo(AlfaCore.Tr.Translate(AlfaInfo.ClsSetInvalidClass.GetDescription()));
						return;
					}
					/* Ищем такую же группу, в к-рой будем пытаться вставить копируемый сет */
					ClassContentAreaSettings dstSet = dstClassSettings.ContentAreas.Find(c => c.Name == srcSet.Name);
					/* Если группы не существует - создаем новую */
					if(dstSet == null) {
						dstSet = new ClassContentAreaSettings();
						dstClassSettings.ContentAreas.Add(dstSet);
					}
					// The class names of the area and of each of its pages are cleared after the
					// check, before CopyTo reads the set.
					srcSet.ClassName = null;
					srcSet.Pages.ForEach(c => c.ClassName = null);
					XmlSerializableUtils.CopyTo(srcSet, dstSet);
					copied = true;
				}
			}
			if(copied) {
				SetChanges(dstClassSettings);
				BeginUpdate();
				grNode.Nodes.Clear();
				// The rebuild passes aNode as the third argument of each created node, as the
				// view, report and editor methods below also do.
				dstClassSettings.ContentAreas.ForEach(s => CreateContentAreaSettingsNode(grNode, s, aNode));
				EndUpdate();
				SelectedNode = grNode;
			}
			else
				AlfaGui.ShowError(AlfaCore.Tr.Translate("Clipboard does not contain a class content area settings."));
		}
		/// <summary>
		/// Pastes ViewSetting elements under the views node; aNode's parent carries the
		/// AlfaClassSettings and views are matched by Name.
		/// </summary>
		private void PasteInClassViewSettingsArrayRoot(XmlReader xmlReader, TreeNode aNode) {
			TreeNode classSettingsNode = aNode.Parent;
			TreeNode grNode = aNode;
			AlfaClassSettings dstClassSettings = classSettingsNode.Tag as AlfaClassSettings;
			bool copied = false;
			while(xmlReader.Read()) {
				if(xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "ViewSetting") {
					/* Читаем элемент чтобы проверить класс */
					ClassViewSettings srcSet = new ClassViewSettings();
					srcSet.ReadXml(xmlReader);
					if(srcSet.ClassName != dstClassSettings.ClassName) {
						AlfaGui.ShowInfo(AlfaCore.Tr.Translate(AlfaInfo.ClsSetInvalidClass.GetDescription()));
						return;
					}
					/* Ищем такую же группу, в к-рой будем пытаться вставить копируемый сет */
					ClassViewSettings dstSet = dstClassSettings.Views.Find(c => c.Name == srcSet.Name);
					/* Если группы не существует - создаем новую */
					if(dstSet == null) {
						dstSet = new ClassViewSettings();
						dstClassSettings.Views.Add(dstSet);
					}
					srcSet.ClassName = null;
					// The class name is cleared on the destination as well as the source before
					// CopyTo, both for a newly created view and for an existing one being
					// overwritten.
					dstSet.ClassName = null;
					XmlSerializableUtils.CopyTo(srcSet, dstSet);
					copied = true;
				}
			}
			if(copied) {
				SetChanges(dstClassSettings);
				BeginUpdate();
				grNode.Nodes.Clear();
				dstClassSettings.Views.ForEach(s => CreateClassViewSettingsNode(grNode, s, aNode));
				EndUpdate();
				SelectedNode = grNode;
			}
			else
				AlfaGui.ShowError(AlfaCore.Tr.Translate("Clipboard does not contain a class settings."));
		}

		/// <summary>
		/// Pastes ReportSetting elements under the reports node, using the same check, Name match
		/// and merge as the view method above.
		/// </summary>
		private void PasteIsClassReportSettingRoot(XmlReader xmlReader, TreeNode aNode) {
			TreeNode classSettingsNode = aNode.Parent;
			TreeNode grNode = aNode;
			AlfaClassSettings dstClassSettings = classSettingsNode.Tag as AlfaClassSettings;
			bool copied = false;
			while(xmlReader.Read()) {
				if(xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "ReportSetting") {
					/* Читаем элемент чтобы проверить класс */
					ClassReportSettings srcSet = new ClassReportSettings();
					srcSet.ReadXml(xmlReader);
					if(srcSet.ClassName != dstClassSettings.ClassName) {
						AlfaGui.ShowInfo(AlfaCore.Tr.Translate(AlfaInfo.ClsSetInvalidClass.GetDescription()));
						return;
					}
					/* Ищем такую же группу, в к-рой будем пытаться вставить копируемый сет */
					ClassReportSettings dstSet = dstClassSettings.Reports.Find(c => c.Name == srcSet.Name);
					/* Если группы не существует - создаем новую */
					if(dstSet == null) {
						dstSet = new ClassReportSettings();
						dstClassSettings.Reports.Add(dstSet);
					}
					// As with views, both class names are cleared before copying.
					srcSet.ClassName = null;
					dstSet.ClassName = null;
					XmlSerializableUtils.CopyTo(srcSet, dstSet);
					copied = true;
				}
			}
			if(copied) {
				SetChanges(dstClassSettings);
				BeginUpdate();
				grNode.Nodes.Clear();
				// Report nodes are rebuilt through CreateClassViewSettingsNode, the same call the
				// views use.
				dstClassSettings.Reports.ForEach(s => CreateClassViewSettingsNode(grNode, s, aNode));
				EndUpdate();
				SelectedNode = grNode;
			}
			else
				AlfaGui.ShowError(AlfaCore.Tr.Translate("Clipboard does not contain a class report settings."));
		}
		/// <summary>
		/// Pastes ClassExtReportSetting elements under the extension-reports node after the same
		/// class check.
		/// </summary>
		private void PasteInClassExtReportSettingRoot(XmlReader xmlReader, TreeNode aNode) {
			TreeNode classSettingsNode = aNode.Parent;
			TreeNode grNode = aNode;
			AlfaClassSettings dstClassSettings = classSettingsNode.Tag as AlfaClassSettings;
			bool copied = false;
			while(xmlReader.Read()) {
				if(xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "ClassExtReportSetting") {
					/* Читаем элемент чтобы проверить класс */
					AlfaClassExtReportSettings srcSet = new AlfaClassExtReportSettings();
					srcSet.ReadXml(xmlReader);
					if(srcSet.ClassName != dstClassSettings.ClassName) {
						AlfaGui.ShowInfo(AlfaCore.Tr.Translate(AlfaInfo.ClsSetInvalidClass.GetDescription()));
						return;
					}
					/* Ищем такую же группу, в к-рой будем пытаться вставить копируемый сет */
					AlfaClassExtReportSettings dstSet = dstClassSettings.ExtensionReports.Find(c => c.ReportName == srcSet.ReportName);
					/* Если группы не существует - создаем новую */
					if(dstSet == null) {
						dstSet = new AlfaClassExtReportSettings();
						dstClassSettings.ExtensionReports.Add(dstSet);
					}
					srcSet.ClassName = null;
					dstSet.ClassName = null;
					XmlSerializableUtils.CopyTo(srcSet, dstSet);
					copied = true;
				}
			}
			if(copied) {
				SetChanges(dstClassSettings);
				BeginUpdate();
				grNode.Nodes.Clear();
				// The children are rebuilt through CreateClassExtReportSettingsNode, with aNode
				// passed as the third argument.
				dstClassSettings.ExtensionReports.ForEach(s => CreateClassExtReportSettingsNode(grNode, s, aNode));
				EndUpdate();
				SelectedNode = grNode;
			}
			else
				AlfaGui.ShowError(AlfaCore.Tr.Translate("Clipboard does not contain a class configured report group settings."));
		}
		/// <summary>
		/// Pastes CustomEditorSetting elements under the custom-editors node; entries are matched
		/// by Name and overwritten or appended.
		/// </summary>
		private void PasteInClassCustomEditorSettingRoot(XmlReader xmlReader, TreeNode aNode) {
			TreeNode classSettingsNode = aNode.Parent;
			TreeNode grNode = aNode;
			AlfaClassSettings dstClassSettings = classSettingsNode.Tag as AlfaClassSettings;
			bool copied = false;
			while(xmlReader.Read()) {
				if(xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "CustomEditorSetting") {
					/* Читаем элемент чтобы проверить класс */
					ClassCustomEditorSettings srcSet = new ClassCustomEditorSettings();
					srcSet.ReadXml(xmlReader);
					if(srcSet.ClassName != dstClassSettings.ClassName) {
						AlfaGui.ShowInfo(AlfaCore.Tr.Translate(AlfaInfo.ClsSetInvalidClass.GetDescription()));
						return;
					}
					/* Ищем такую же группу, в к-рой будем пытаться вставить копируемый сет */
					ClassCustomEditorSettings dstSet = dstClassSettings.CustomEditors.Find(c => c.Name == srcSet.Name);
					/* Если группы не существует - создаем новую */
					if(dstSet == null) {
						dstSet = new ClassCustomEditorSettings();
						dstClassSettings.CustomEditors.Add(dstSet);
					}
					// Only the source class name is cleared here; the destination's is left as it
					// was.
					srcSet.ClassName = null;
					XmlSerializableUtils.CopyTo(srcSet, dstSet);
					copied = true;
				}
			}
			if(copied) {
				SetChanges(dstClassSettings);
				BeginUpdate();
				grNode.Nodes.Clear();
				// Custom editor nodes are rebuilt through CreateClassViewSettingsNode.
				dstClassSettings.CustomEditors.ForEach(s => CreateClassViewSettingsNode(grNode, s, aNode));
				EndUpdate();
				SelectedNode = grNode;
			}
			else
				AlfaGui.ShowError(AlfaCore.Tr.Translate("Clipboard does not contain a class custom editor settings."));
		}
		/// <summary>
		/// Pastes EditorSetting elements under the editors node, with the same class check and Name
		/// match as the view method.
		/// </summary>
		private void PasteIsClassEditorSettingRoot(XmlReader xmlReader, TreeNode aNode) {
			TreeNode classSettingsNode = aNode.Parent;
			TreeNode grNode = aNode;
			AlfaClassSettings dstClassSettings = classSettingsNode.Tag as AlfaClassSettings;
			bool copied = false;
			while(xmlReader.Read()) {
				if(xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "EditorSetting") {
					/* Читаем элемент чтобы проверить класс */
					ClassEditorSettings srcSet = new ClassEditorSettings();
					srcSet.ReadXml(xmlReader);
					if(srcSet.ClassName != dstClassSettings.ClassName) {
						AlfaGui.ShowInfo(AlfaCore.Tr.Translate(AlfaInfo.ClsSetInvalidClass.GetDescription()));
						return;
					}
					/* Ищем такую же группу, в к-рой будем пытаться вставить копируемый сет */
					ClassEditorSettings dstSet = dstClassSettings.Editors.Find(c => c.Name == srcSet.Name);
					/* Если группы не существует - создаем новую */
					if(dstSet == null) {
						dstSet = new ClassEditorSettings();
						dstClassSettings.Editors.Add(dstSet);
					}
					// Both class names are cleared before the copy, as for views and reports.
					srcSet.ClassName = null;
					dstSet.ClassName = null;
					XmlSerializableUtils.CopyTo(srcSet, dstSet);
					copied = true;
				}
			}
			if(copied) {
				SetChanges(dstClassSettings);
				BeginUpdate();
				grNode.Nodes.Clear();
				// Editor nodes are rebuilt through CreateClassViewSettingsNode, and the editors
				// node is then selected.
				dstClassSettings.Editors.ForEach(s => CreateClassViewSettingsNode(grNode, s, aNode));
				EndUpdate();
				SelectedNode = grNode;
			}
			else
				AlfaGui.ShowError(AlfaCore.Tr.Translate("Clipboard does not contain a class editor settings."));
		}
		#endregion
	}
}
